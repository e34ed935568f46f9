/*
 * Runs the category-validation action on one statement written in English, German and French, and
 * checks the job variables and report findings it leaves. Each test chains rules into one job with
 * Run. A last WriteOut step joins the saved variables with '|', and ReadOut reads them back for
 * splitting.
 */
using Xunit;
using Zalvavia.Workflow.Engine.Testing;
using Zalvavia.Workflow.Engine.Tests;
using static Zalvavia.WorkflowExtensions.Tests.GeneralTests;

namespace Zalvavia.WorkflowExtensions.Tests;

/// <summary>CVM against the category profiles that ship in config/Automator/Repositories/CVM/Profiles (en, de, fr).</summary>
public class CvmTests : IDisposable
{
    /// <summary>
    /// Action id run by every rule in this class.
    /// </summary>
    private const string ValidateCategory = "9e0bcebf-2c34-49d2-a0b0-420b537e2a75";

    /// <summary>
    /// The same statement in three languages, so only the language differs between the cases.
    /// </summary>
    private const string EnglishText = "The agency has checked the labelling of the product and the data on its quality. It is of the opinion that the benefits outweigh the risks and that it can be used by all patients.";
    private const string GermanText = "Die Behörde hat die Kennzeichnung des Produkts und die Daten zu seiner Qualität geprüft. Sie ist der Meinung, dass der Nutzen die Risiken überwiegt und dass es von allen Patienten verwendet werden kann.";
    private const string FrenchText = "L'agence a vérifié l'étiquetage du produit et les données sur sa qualité. Elle est d'avis que les bénéfices l'emportent sur les risques et qu'il peut être utilisé par tous les patients.";

    /// <summary>
    /// xUnit builds a new instance per test, so each test gets a harness and work folder of its
    /// own, which Dispose releases.
    /// </summary>
    private readonly EngineHarness _harness = TestConfiguration.CreateHarness();

    public void Dispose() => _harness.Dispose();

    [Fact]
    public void Job_accepts_a_text_in_the_expected_language_and_reports_one_in_another()
    {
        // The French text goes in through input_file, and the single finding for rule fr is
        // expected to name this path.
        var french = _harness.WriteFile("app/french.txt", FrenchText);
        var (_, report) = Run(_harness,
            Rule("en", ValidateCategory, ("algorithm", "ngram"), ("expected_category", "en"), ("input_text", EnglishText), ("save_valid_to", "p_en_valid"), ("save_rank_to", "p_en_rank"), ("save_ranking_to", "p_ranking")),
            Rule("fr", ValidateCategory, ("algorithm", "ngram"), ("expected_category", "en"), ("input_file", french), ("save_valid_to", "p_fr_valid"), ("save_rank_to", "p_fr_rank"), ("save_ranking_to", "p_fr_ranking")),
            WriteOut(_harness, "{{p_en_valid}}|{{p_en_rank}}|{{p_fr_valid}}|{{p_fr_rank}}|{{p_ranking}}|{{p_fr_ranking}}"));

        var values = ReadOut(_harness).Split('|');
        // English against expected en passes with rank 1. The French file, also judged against en,
        // fails, and en does not rank first for it.
        Assert.Equal(new[] { "True", "1", "False" }, values[..3]);
        Assert.NotEqual("1", values[3]);
        // A ranking entry reads rank;category;score, and a score beginning "0." lies below 1.
        // English ranks en first, and the French file ranks fr first.
        Assert.StartsWith("1;en;0.", values[4]);
        Assert.StartsWith("1;fr;0.", values[5]);
        Assert.Empty(Findings(report, "en"));
        Assert.Contains(french, Assert.Single(Findings(report, "fr")));
    }

    [Fact]
    public void Short_words_judge_against_the_minimum_confidence()
    {
        // These rules give no algorithm parameter, so the action's default algorithm decides.
        var (_, report) = Run(_harness,
            Rule("en", ValidateCategory, ("expected_category", "en"), ("input_text", EnglishText), ("save_valid_to", "p_en"), ("save_confidence_to", "p_confidence")),
            Rule("strict", ValidateCategory, ("expected_category", "en"), ("input_text", EnglishText), ("min_confidence", "101"), ("save_valid_to", "p_strict"), ("save_rank_to", "p_strict_rank")),
            Rule("de", ValidateCategory, ("expected_category", "de"), ("input_text", GermanText), ("save_valid_to", "p_de"), ("save_ranking_to", "p_de_ranking")),
            WriteOut(_harness, "{{p_en}}|{{p_strict}}|{{p_strict_rank}}|{{p_de}}|{{p_de_ranking}}|{{p_confidence}}"));

        var values = ReadOut(_harness).Split('|');
        // With min_confidence 101 the strict rule fails although en still ranks 1, so the
        // threshold is judged apart from the ranking.
        Assert.Equal(new[] { "True", "False", "1", "True" }, values[..4]);
        Assert.StartsWith("1;de;0.", values[4]);
        // The saved confidence is parsed with the invariant culture, so a '.' separator is
        // expected, and it must lie between 50 and 100.
        Assert.InRange(double.Parse(values[5], System.Globalization.CultureInfo.InvariantCulture), 50, 100);
        Assert.Single(Findings(report, "strict"));
        Assert.Empty(Findings(report, "en").Concat(Findings(report, "de")));
    }

    [Fact]
    public void An_unknown_algorithm_or_category_and_a_missing_text_report_the_error()
    {
        var missing = Path.Combine(_harness.WorkFolder, "app", "missing.txt");
        var (_, report) = Run(_harness,
            Rule("algorithm", ValidateCategory, ("algorithm", "Bayes"), ("expected_category", "en"), ("input_text", EnglishText), ("save_error_to", "p_algorithm"), ("report_error", "true")),
            Rule("category", ValidateCategory, ("expected_category", "es"), ("input_text", EnglishText), ("save_error_to", "p_category"), ("save_valid_to", "p_valid")),
            Rule("text", ValidateCategory, ("expected_category", "en"), ("input_file", missing), ("save_error_to", "p_text")),
            WriteOut(_harness, "{{p_algorithm}}|{{p_category}}|{{p_valid}}|{{p_text}}"));

        // The algorithm name comes back lower-cased in its message. The unknown category also
        // leaves p_valid False, and the missing file's message ends with its path.
        Assert.Equal($"\"bayes\" is not a valid algorithm|The expected category \"es\" is unknown|False|No text to validate. {missing}", ReadOut(_harness));
        // Only the rule with report_error true adds a finding; the category error is saved but not
        // reported.
        Assert.Single(Findings(report, "algorithm"));
        Assert.Empty(Findings(report, "category"));
    }
}
