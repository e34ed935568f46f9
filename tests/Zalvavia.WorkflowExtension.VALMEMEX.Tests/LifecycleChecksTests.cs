using Zalvavia.Workflow.Engine.Testing;
using Zalvavia.Workflow.Engine.Tests;
using Zalvavia.Workflow.Extension.VALMEMEX;
using static Zalvavia.WorkflowExtension.VALMEMEX.Tests.EctdApplication;

// The engine runs share the config copy whose region settings the tests write.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zalvavia.WorkflowExtension.VALMEMEX.Tests;

/// <summary>
/// VALMEMEX's lifecycle checks through the engine with the local submission cache, against the
/// sample vocabularies shipped in config/Automator/DTD/ectd-4.0/cv (keyword code systems
/// 2.999.2.1 with a1 and 2.999.3.1 with b1, b2; sample_cou_a allows both and requires the first,
/// sample_cou_b only allows and requires the first). The local cache reads sequence 1 from its
/// folder when sequence 2 is validated; persisting leaves it as it is.
/// </summary>
public sealed class LifecycleChecksTests : IDisposable
{
    private const string A = "2.999.2.1", B = "2.999.3.1";

    private static readonly (string Check, Guid Action)[] Checks =
    [
        ("replaced", ActionIds.CheckExistenceOfReplacedContextOfUses),
        ("allowed", ActionIds.CheckAllowedKeywords),
        ("required", ActionIds.CheckRequiredKeywords),
        ("once", ActionIds.CheckKeywordsProvidedOnce),
        ("codes", ActionIds.ValidateKeywordCodes),
        ("code-systems", ActionIds.ValidateKeywordCodeSystems),
        ("documents", ActionIds.CheckUniquenessOfDocumentIdentifiers),
        ("priority", ActionIds.CheckUniquenessOfPriorityNumber),
        ("unit-id", ActionIds.CheckUniquenessOfSubmissionUnitIdentifier),
        ("submission-referenced", ActionIds.CheckSubmissionIdentifierReferenced),
        ("persist", ActionIds.PersistCurrentApplicationSequence),
    ];

    // With capitals: the engine and the cache keep the case of application paths.
    private readonly string _application = Path.Combine(Path.GetTempPath(), "Valmemex-" + Guid.NewGuid().ToString("N"), "123456");

    public LifecycleChecksTests()
    {
        File.WriteAllText(Path.Combine(EngineHarness.ConfigRoot, "Automator", "DTD", "eCTD4_settings.xml"), RegionSettings);
        WriteSubmissionUnit(_application, 1, "su-1", Document("doc-1", "One") + Document("doc-2", "Two"),
            ContextOfUse("cou-1", "sample_cou_a", 1, "doc-1", Keyword("a1", A)) +
            ContextOfUse("cou-2", "sample_cou_a", 2, "doc-2", Keyword("a1", A) + Keyword("b1", B)));
        // One fault per check: the unit id of sequence 1 again, doc-1 defined again, cou-4 with
        // cou-2's priority, code and keywords, cou-5 with a keyword its code does not allow, cou-6
        // without the required keyword but with two of one code system, and replacing cou-5 of the
        // same unit, cou-7 with a code its code system lacks, cou-8 with an unknown code system.
        WriteSubmissionUnit(_application, 2, "su-1", Document("doc-3", "Three") + Document("doc-1", "One again"),
            ContextOfUse("cou-3", "sample_cou_a", 1, "doc-3", Keyword("a1", A), replaces: "cou-1") +
            ContextOfUse("cou-4", "sample_cou_a", 2, "doc-3", Keyword("a1", A) + Keyword("b1", B)) +
            ContextOfUse("cou-5", "sample_cou_b", 5, "doc-3", Keyword("a1", A) + Keyword("b1", B)) +
            ContextOfUse("cou-6", "sample_cou_a", 6, "doc-3", Keyword("b1", B) + Keyword("b2", B), replaces: "cou-5") +
            ContextOfUse("cou-7", "sample_cou_a", 7, "doc-3", Keyword("a9", A)) +
            ContextOfUse("cou-8", "sample_cou_a", 8, "doc-3", Keyword("a1", A) + Keyword("x1", "2.999.7.1")));
    }

    [Fact]
    public void SequenceTwoIsValidatedAgainstSequenceOne()
    {
        // Sequence 1 is clean, but as the first unit of its submission no earlier one holds its id.
        var first = Run(1);
        Assert.All(Checks.Where(c => c.Check != "submission-referenced"), c => Assert.Empty(first[c.Check]));
        Assert.Equal(new[] { "No submission with the identifier sub-root was found." }, first["submission-referenced"]);

        var second = Run(2);
        Assert.Equal(new[] { "cou-5" }, second["replaced"]);
        Assert.Equal(new[] { "A keyword of sample keyword b is not allowed for context of use cou-5 (code sample_cou_b).",
            "A keyword of 2.999.7.1 is not allowed for context of use cou-8 (code sample_cou_a)." }, second["allowed"]);
        Assert.Equal(new[] { "A keyword of sample keyword a is required for context of use cou-6 (code sample_cou_a)." }, second["required"]);
        Assert.Equal(new[] { "More than one keyword of sample keyword b is given for context of use cou-6 (code sample_cou_a)." }, second["once"]);
        Assert.Equal(new[] { "The keyword code a9 is not defined in code system 2.999.2.1 (context of use cou-7).",
            "The keyword code x1 is not defined in code system 2.999.7.1 (context of use cou-8)." }, second["codes"]);
        Assert.Equal(new[] { "The code system 2.999.7.1 of context of use cou-8 is not defined (keyword code x1)." }, second["code-systems"]);
        Assert.Equal(new[] { "The document identifier doc-1 is already used in application 123456, sequence 1." }, second["documents"]);
        // cou-3 takes cou-1's priority but replaces it.
        Assert.Equal(new[] { "The priority number 2 of context of use cou-4 is already used by context of use cou-2 (code sample_cou_a) in sequence 1." }, second["priority"]);
        Assert.Equal(new[] { "The submission unit identifier su-1 is already used by application 123456, sequence 1." }, second["unit-id"]);
        Assert.Empty(second["submission-referenced"]);
        Assert.Empty(second["persist"]);
    }

    [Fact]
    public void PriorityNumberIsSharedOnlyByContextsOfUseWithTheSameKeywords()
    {
        // cou-x names a1 twice and cou-y a1 and b1: as many keywords, but not the same ones.
        WriteSubmissionUnit(_application, 2, "su-2", Document("doc-3", "Three"),
            ContextOfUse("cou-x", "sample_cou_a", 9, "doc-3", Keyword("a1", A) + Keyword("a1", A)) +
            ContextOfUse("cou-y", "sample_cou_a", 9, "doc-3", Keyword("a1", A) + Keyword("b1", B)) +
            ContextOfUse("cou-z", "sample_cou_a", 9, "doc-3", Keyword("b1", B) + Keyword("a1", A)));

        Assert.Equal(new[] { "The priority number 9 of context of use cou-z (code sample_cou_a) is also used by context of use cou-y." }, Run(2)["priority"]);
    }

    [Fact]
    public void ReplacementKeepsTheKeywordsBesideAnUnknownSenderDefinedOne()
    {
        // cou-3 replaces cou-1 and keeps its sender-defined keyword k1, beside k2 of the same code
        // system, which nobody defines. The General extension's WriteValueToFile saves the result.
        WriteSubmissionUnit(_application, 1, "su-1", """<referencedBy><keywordDefinition><code code="kt" codeSystem="kts" /><statusCode code="active" /><value><item code="k1" codeSystem="ks"><displayName value="kv" /></item></value></keywordDefinition></referencedBy>""" +
            Document("doc-1", "One"), ContextOfUse("cou-1", "sample_cou_a", 1, "doc-1", Keyword("k1", "ks")));
        WriteSubmissionUnit(_application, 2, "su-2", Document("doc-3", "Three"),
            ContextOfUse("cou-3", "sample_cou_a", 1, "doc-3", Keyword("k1", "ks") + Keyword("k2", "ks"), replaces: "cou-1"));

        using var harness = TestConfiguration.CreateHarness();
        var result = Path.Combine(harness.WorkFolder, "replacements.xml");
        var rules = Rule("replacements", ActionIds.CheckValidityOfContextOfUseReplacements, """<param name="save_result_to">p_replacements</param>""") +
            Rule("probe", new Guid("31ED659C-293F-4A4B-9A26-2CD54804CDC3"), $$$"""<param name="value">{{p_replacements_}}</param><param name="save_to_file">{{{result}}}</param>""");
        Findings(harness.RunJob(harness.WriteFile("profiles/replacements.xml", Profile("local", 2, "{{r_config_path}}/DTD/ectd-4.0/cv", rules)), _application));

        Assert.Equal("""<items><cou id="cou-3" section="sample_cou_a"><error code="related_cou_missing_unknown_code_system" old="cou-1"><keyword code="k2" /></error></cou></items>""",
            File.ReadAllText(result));
    }

    public void Dispose() => Directory.Delete(Path.GetDirectoryName(_application)!, true);

    /// <summary>Sets the scope on sequence N, runs every check and persists the sequence; the findings by check.</summary>
    private Dictionary<string, string[]> Run(int sequence)
    {
        using var harness = TestConfiguration.CreateHarness();
        var rules = string.Concat(Checks.Select(c => Rule(c.Check, c.Action,
            $"""<param name="save_success_to">p_{c.Check}_valid</param><param name="save_error_to" /><param name="save_result_to" />""")));
        var profile = harness.WriteFile("profiles/lifecycle.xml", Profile("local", sequence, "{{r_config_path}}/DTD/ectd-4.0/cv", rules));
        return Findings(harness.RunJob(profile, _application));
    }
}
