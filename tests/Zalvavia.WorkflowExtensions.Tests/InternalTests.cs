/*
 * Runs Internal extension rules that add report panels, sections and items, change another rule's
 * severity, write and read alternate data streams, format localized text and build URLs. Each test
 * checks the resulting variables, the XML report and the run's Results line. Rule, Run, WriteOut,
 * ReadOut and Findings come from GeneralTests through a static import. MissingFolderCheck gives a
 * check on an absent folder, which yields one finding for the severity change to act on.
 */
using Xunit;
using Zalvavia.Workflow.Engine.Testing;
using Zalvavia.Workflow.Engine.Tests;
using static Zalvavia.WorkflowExtensions.Tests.GeneralTests;

namespace Zalvavia.WorkflowExtensions.Tests;

/// <summary>
/// Like GeneralTests, each test gets a fresh harness that Dispose releases.
/// </summary>
public class InternalTests : IDisposable
{
    // The Internal extension's action ids (its ActionIds), and General's file existence check.
    private const string AddPanel = "b74abd44-69b3-411f-b602-163aa2756bb5", AddSection = "b4461562-7609-41b9-a400-1272893ab82b",
        AddSectionItems = "7ac12821-8bca-4c06-8b21-f630dbc1bbdb", ChangeSeverity = "19c62709-25bd-4b8c-83f2-31f87a7f4356",
        AddAds = "00c62851-8870-4c0f-afcd-defe7c88d2b2", FileExistence = "196cfc86-d816-4b0e-8d72-a143cf753423",
        GetAds = "d4144e82-51b5-4a04-910c-5a5adba4c28e",
        LocalizeFormatted = "6e107324-7403-441b-9197-bde59fb5c6dc", MakeUrl = "d59c8e0d-7547-4206-9a7c-c5e5923d4662";

    private readonly EngineHarness _harness = TestConfiguration.CreateHarness();

    public void Dispose() => _harness.Dispose();

    /// <summary>
    /// A file existence check on /no/such/folder. It yields one finding at severity 3, the level
    /// Rule gives every rule, unless another rule lowers it.
    /// </summary>
    private static System.Xml.Linq.XElement MissingFolderCheck(string guid)
        => Rule(guid, FileExistence, ("path", "/no/such/folder"), ("check_mode", "files_in_folder"));

    [Fact]
    public void Job_adds_a_report_section_and_lowers_a_severity()
    {
        // The lower rule names the check by its guid and comes before it in the group.
        var (run, report) = Run(_harness,
            Rule("panel", AddPanel, ("panel_id", "p1"), ("title", "Summary"), ("save_success_to", "p_panel")),
            Rule("section", AddSection, ("panel_id", "p1"), ("section_id", "s1"), ("title", "Counts"), ("h1", "Name"), ("h2", "Value")),
            Rule("items", AddSectionItems, ("section_id", "s1"), ("i1", "files"), ("i2", "{{p_panel}}"), ("save_success_to", "p_items")),
            Rule("lower", ChangeSeverity, ("activity_guid", "check"), ("severity", "1"), ("save_success_to", "p_lowered")),
            MissingFolderCheck("check"),
            WriteOut(_harness, "{{p_items}}|{{p_lowered}}"));

        // p_items holds True while p_lowered holds true, and the assert keeps this difference in
        // case.
        Assert.Equal("True|true", ReadOut(_harness));
        // The profile defines severity levels 1 and 3. Once lowered, the check's one finding
        // counts under 1 and none counts under 3.
        Assert.Equal("1:1;3:0;", run.Line("Results"));
        var panel = report.Root!.Elements("panel").Single(panel => (string?)panel.Attribute("id") == "p1");
        Assert.Equal("Summary", (string?)panel.Element("title"));
        var section = panel.Elements("section").Single(section => (string?)section.Attribute("id") == "s1");
        // The title and the two header cells are the section's leaf elements, in this order.
        Assert.Equal(new[] { "Counts", "Name", "Value" }, section.Elements().Where(element => !element.HasElements).Select(element => element.Value));
        // i2 resolved {{p_panel}}, the panel rule's success flag, to True.
        Assert.Equal(new[] { "files", "True" }, section.Elements("item").Single().Elements("value").Select(value => value.Value));
    }

    [Fact]
    public void Empty_or_unknown_targets_and_data_streams_off_NTFS_take_the_error_path()
    {
        var file = _harness.WriteFile("app/data.txt", "x");
        var (run, report) = Run(_harness,
            Rule("empty", ChangeSeverity, ("activity_guid", "check"), ("severity", ""), ("save_error_to", "p_empty_error"), ("report_error", "true")),
            Rule("unknown", ChangeSeverity, ("activity_guid", "nothing"), ("severity", "1"), ("save_success_to", "p_unknown")),
            Rule("items", AddSectionItems, ("section_id", ""), ("i1", "x"), ("save_success_to", "p_items")),
            Rule("ads", AddAds, ("file", file), ("stream_name", "note"), ("stream_value", "x"), ("save_success_to", "p_ads"), ("save_error_to", "p_ads_error")),
            MissingFolderCheck("check"),
            WriteOut(_harness, "{{p_unknown}}|{{p_items}}|{{p_ads}}|{{p_empty_error}}|{{p_ads_error}}"));

        var values = ReadOut(_harness).Split('|');
        // The unknown target, the empty section id and the failed data-stream write each leave
        // their success flag False.
        Assert.Equal(new[] { "False", "False", "False" }, values[..3]);
        // An empty severity value is rejected as non-numeric.
        Assert.Contains("Value for severity must be numeric.", values[3]);
        // Alternate data streams are NTFS-only: elsewhere the action takes its error path.
        Assert.StartsWith("Error adding data stream note to " + file, values[4]);
        Assert.Single(Findings(report, "empty"));
        // An unknown target adds no finding and changes nothing.
        Assert.Empty(Findings(report, "unknown"));
        // The check's finding stays at level 3, next to the empty rule's error finding, which
        // makes two under 3.
        Assert.Equal("1:0;3:2;", run.Line("Results"));
    }

    [Fact]
    public void Reading_a_data_stream_of_a_missing_file_takes_the_error_path()
    {
        var file = Path.Combine(_harness.WorkFolder, "app", "missing.txt");
        Run(_harness,
            Rule("get", GetAds, ("file", file), ("stream_name", "note"), ("save_to_var", "p_note"), ("save_success_to", "p_get"), ("save_error_to", "p_get_error")),
            WriteOut(_harness, "{{p_get}}|{{p_get_error}}"));

        // The success flag False comes first, followed by the error text naming the stream and the
        // missing file.
        Assert.StartsWith("False|Error getting ADS note from " + file, ReadOut(_harness));
    }

    [Fact]
    public void A_text_short_of_arguments_an_unresolved_lookup_and_a_url_leave_their_results()
    {
        var (_, report) = Run(_harness,
            Rule("panel", AddPanel, ("panel_id", "p1"), ("title", "Summary")),
            Rule("section", AddSection, ("panel_id", "p1"), ("section_id", "s1"), ("title", "Counts"), ("h1", "Name"), ("h2", "Value")),
            Rule("items", AddSectionItems, ("section_id", "s1"), ("i1", "files"), ("i2", "[xpath]//title[file]nokey"), ("save_success_to", "p_items")),
            Rule("text", LocalizeFormatted, ("i18n", "i18n_txt_rpt_ectd_xpt_unknown_column_name"), ("save_result_to", "p_text"), ("save_success_to", "p_text_ok"), ("report_errors", "true")),
            Rule("url", MakeUrl, ("file", "a.pdf"), ("save_result_to", "p_url"), ("save_success_to", "p_url_ok")),
            WriteOut(_harness, "{{p_items}}|{{p_text}}|{{p_text_ok}}|{{p_url_ok}}"));

        // The unresolved [xpath] lookup makes p_items False. LocalizeFormatted, given no
        // arguments, leaves the {0} placeholder in the text and reports failure. MakeUrl succeeds.
        Assert.Equal("False|Unknown column name: {0}|False|true", ReadOut(_harness));
        // report_errors turns the localizing failure into a finding.
        Assert.Single(Findings(report, "text"));
        var section = report.Descendants("section").Single(section => (string?)section.Attribute("id") == "s1");
        // The failed lookup adds no value, so the item holds only files.
        Assert.Equal(new[] { "files" }, section.Elements("item").Single().Elements("value").Select(value => value.Value));
    }
}
