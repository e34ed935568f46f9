using System.Reflection;
using System.Xml.Serialization;
using Xunit;
using Zalvavia.Workflow.Engine.Testing;
using Zalvavia.Workflow.Engine.Tests;
using static Zalvavia.WorkflowExtensions.Tests.GeneralTests;

namespace Zalvavia.WorkflowExtensions.Tests;

public class CvmTests : IDisposable
{
    private const string ValidateCategory = "9e0bcebf-2c34-49d2-a0b0-420b537e2a75";

    private const string English = "The committee reviewed the application and the clinical data that the company sent. It found that the study was well designed and that the results were clear. The report will be published in the next month, and the product may then be sold in all member states.";
    private const string German = "Der Ausschuss hat den Antrag und die klinischen Daten geprüft, die das Unternehmen eingereicht hat. Er stellte fest, dass die Studie gut geplant war und dass die Ergebnisse klar sind. Der Bericht wird im nächsten Monat veröffentlicht, und das Produkt darf dann in allen Mitgliedstaaten verkauft werden.";
    private const string EnglishText = "The agency has checked the labelling of the product and the data on its quality. It is of the opinion that the benefits outweigh the risks and that it can be used by all patients.";
    private const string GermanText = "Die Behörde hat die Kennzeichnung des Produkts und die Daten zu seiner Qualität geprüft. Sie ist der Meinung, dass der Nutzen die Risiken überwiegt und dass es von allen Patienten verwendet werden kann.";

    // The extension's own profilers and tokenizers, from the assembly the engine loads.
    private static readonly Assembly Cvm = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "Extensions", "Zalvavia.WorkflowExtension.CVM", "Zalvavia.WorkflowExtension.CVM.dll"));

    private readonly EngineHarness _harness = TestConfiguration.CreateHarness();

    public CvmTests()
    {
        // Profiled as the action profiles a text with its default limits (token lengths 2-5 or words up to 4 letters, 300 tokens).
        foreach (var (folder, category, text) in new[] { ("", "en", English), ("", "de", German), ("/eu", "de", German) })
        {
            // The sub-category folder eu/ holds German alone.
            if (folder == "")
                SaveProfile("ngram", category, New("Profiler.TokenProbabilityProfiler", 300), New("Tokenizers.NGramUnderscoreFillTokenizer", Enumerable.Range(2, 4)), text);
            SaveProfile("shortWords" + folder, category, New("Profiler.TokenCountProfiler", 300), New("Tokenizers.WordTokenizer", 4, Array.Empty<char>(), Array.Empty<char>()), text);
        }
    }

    public void Dispose() => _harness.Dispose();

    private static object New(string type, params object[] arguments) => Activator.CreateInstance(Cvm.GetType("Zalvavia.Workflow.Extension.CVM.Categorization." + type)!, arguments)!;

    private static void SaveProfile(string algorithm, string category, object profiler, object tokenizer, string text)
    {
        var profile = profiler.GetType().GetMethod("CreateProfile")!.Invoke(profiler, [category, tokenizer, text])!;
        var folder = Directory.CreateDirectory(Path.Combine(EngineHarness.ConfigRoot, "Automator", "Repositories", "CVM", "Profiles", algorithm)).FullName;
        using var file = File.Create(Path.Combine(folder, category + ".profile"));
        new XmlSerializer(profile.GetType()).Serialize(file, profile);
    }

    [Fact]
    public void Job_accepts_a_text_in_the_expected_language_and_reports_one_in_another()
    {
        var german = _harness.WriteFile("app/german.txt", GermanText);
        var (_, report) = Run(_harness,
            Rule("en", ValidateCategory, ("algorithm", "ngram"), ("expected_category", "en"), ("input_text", EnglishText), ("save_valid_to", "p_en_valid"), ("save_rank_to", "p_en_rank"), ("save_ranking_to", "p_ranking")),
            Rule("de", ValidateCategory, ("algorithm", "ngram"), ("expected_category", "en"), ("input_file", german), ("save_valid_to", "p_de_valid"), ("save_rank_to", "p_de_rank")),
            WriteOut(_harness, "{{p_en_valid}}|{{p_en_rank}}|{{p_de_valid}}|{{p_de_rank}}|{{p_ranking}}"));

        Assert.StartsWith("True|1|False|2|1;en;0.", ReadOut(_harness));
        Assert.Contains(";2;de;0.", ReadOut(_harness));
        Assert.Empty(Findings(report, "en"));
        Assert.Contains(german, Assert.Single(Findings(report, "de")));
    }

    [Fact]
    public void Short_words_judge_within_the_parent_category_and_against_the_minimum_confidence()
    {
        var (_, report) = Run(_harness,
            Rule("en", ValidateCategory, ("expected_category", "en"), ("input_text", EnglishText), ("save_valid_to", "p_en"), ("save_confidence_to", "p_confidence")),
            Rule("strict", ValidateCategory, ("expected_category", "en"), ("input_text", EnglishText), ("min_confidence", "101"), ("save_valid_to", "p_strict"), ("save_rank_to", "p_strict_rank")),
            Rule("eu", ValidateCategory, ("expected_category", "de"), ("input_text", GermanText), ("parent_category", "eu/"), ("save_valid_to", "p_eu"), ("save_ranking_to", "p_eu_ranking")),
            WriteOut(_harness, "{{p_en}}|{{p_strict}}|{{p_strict_rank}}|{{p_eu}}|{{p_eu_ranking}}|{{p_confidence}}"));

        var values = ReadOut(_harness).Split('|');
        Assert.Equal(new[] { "True", "False", "1", "True" }, values[..4]);
        Assert.Matches(@"^1;de;0\.\d+;$", values[4]);
        Assert.InRange(double.Parse(values[5], System.Globalization.CultureInfo.InvariantCulture), 50, 100);
        Assert.Single(Findings(report, "strict"));
        Assert.Empty(Findings(report, "en").Concat(Findings(report, "eu")));
    }

    [Fact]
    public void An_unknown_algorithm_or_category_and_a_missing_text_report_the_error()
    {
        var missing = Path.Combine(_harness.WorkFolder, "app", "missing.txt");
        var (_, report) = Run(_harness,
            Rule("algorithm", ValidateCategory, ("algorithm", "Bayes"), ("expected_category", "en"), ("input_text", EnglishText), ("save_error_to", "p_algorithm"), ("report_error", "true")),
            Rule("category", ValidateCategory, ("expected_category", "en"), ("input_text", EnglishText), ("parent_category", "eu/"), ("save_error_to", "p_category"), ("save_valid_to", "p_valid")),
            Rule("text", ValidateCategory, ("expected_category", "en"), ("input_file", missing), ("save_error_to", "p_text")),
            WriteOut(_harness, "{{p_algorithm}}|{{p_category}}|{{p_valid}}|{{p_text}}"));

        Assert.Equal($"\"bayes\" is not a valid algorithm|The expected category \"en\" is unknown|False|No text to validate. {missing}", ReadOut(_harness));
        Assert.Single(Findings(report, "algorithm"));
        Assert.Empty(Findings(report, "category"));
    }
}
