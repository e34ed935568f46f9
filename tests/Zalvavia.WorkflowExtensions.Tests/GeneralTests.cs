/*
 * Runs General extension rules through the engine harness and checks the variables they set, the
 * findings they report and their effects on files. Each test builds rules with Rule and runs them
 * with Run, which wraps them in the one-group profile from Profile and runs it on the app folder
 * under the work folder. The last rule of each job comes from WriteOut and writes the resolved
 * variables to out.txt, which ReadOut returns after the run. Findings then picks each rule's
 * finding texts out of the XML report. InternalTests and OfficeDocumentsTests reuse these helpers
 * through a static import.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;
using Xunit;
using Zalvavia.Workflow.Engine.Testing;
using Zalvavia.Workflow.Engine.Tests;

namespace Zalvavia.WorkflowExtensions.Tests;

/// <summary>
/// xUnit creates a new instance for each test, so every test gets its own harness, and Dispose
/// releases it after that test.
/// </summary>
public class GeneralTests : IDisposable
{
    // SM3 of "abc" (GB/T 32905-2016, example 1).
    private const string Sm3OfAbc = "66c7f0f462eeedd9d1f2d46bdc10e4e24167c4875cf2f7a2297da02b8f4ba8e0";

    // The General extension's action ids (its ActionIds).
    private const string Download = "153de618-82ad-4ba5-83cd-274d5a63e209", Checksum = "91e7173a-0dd7-4e95-af7b-550b017f0329",
        FileExistence = "196cfc86-d816-4b0e-8d72-a143cf753423", Copy = "a1a0395c-2e59-4030-a336-dee0470ee73a", CreateFolder = "ac9698d1-12e0-4c6d-9e29-320df26bde67",
        Delete = "15be0da3-91fa-4021-809b-299a873f4dc9", SetVariable = "f17195ad-44f0-4b71-b1f9-4ed579c79877", WriteValueToFile = "31ed659c-293f-4a4b-9a26-2cd54804cdc3",
        Encode = "2d6f2866-7d1f-42e2-a7d3-d37ef7d17184", Decode = "77c82fdb-ad53-4611-af45-19ce408c7e0c", SetInteger = "c7364e2e-0b84-4c2d-a303-fdd135a9ca17",
        CreateGuid = "006ab8d9-97d5-441a-871a-f088cd78b332", GetDate = "9751df14-96d8-4fd6-8b45-ccaa442d0867", DateDiff = "87612d83-b255-4d32-b39e-f910ef1e1d30",
        FileSizeInterval = "f2421d09-cb90-4908-96fe-4e0abfa44b60", FolderContent = "009beae8-2a7d-4dca-9153-22b6490fbf10", StringToRegex = "82318fdb-0f10-4511-8539-7ffd1dbc0655",
        FileContent = "18cc8178-4579-43b5-bd3b-a0fc1d12a017";

    private readonly EngineHarness _harness = TestConfiguration.CreateHarness();

    public void Dispose() => _harness.Dispose();

    /// <summary>A rule running action <paramref name="actionId"/> with the given parameters.</summary>
    internal static XElement Rule(string guid, string actionId, params (string Name, string Value)[] parameters)
        => new("rule", new XAttribute("guid", guid), new XAttribute("id", guid), new XAttribute("name", guid), new XAttribute("enabled", "true"),
            new XAttribute("visible", "true"), new XAttribute("progress_anchor", "0"), new XAttribute("severity", "3"),
            new XElement("implementation", new XAttribute("internal_id", "a_" + guid), new XElement("meta", new XAttribute("name", "id"), actionId),
                parameters.Select(p => new XElement("param", new XAttribute("name", p.Name), p.Value))));

    /// <summary>A profile of one group holding <paramref name="rules"/>, as a profile file's text.</summary>
    internal static string Profile(params XElement[] rules) => new XElement("profile", new XAttribute("name", "Job"), new XAttribute("format", "AppBased"),
        new XAttribute("version", "1.0"), new XAttribute("is_protected", "false"),
        new XElement("settings", new[] { "r_editor_debug:false", "r_keep_raw_xml_reports:false", "r_report_copy_to_zip_application:false", "r_module_context_activity:", "r_invoke_item_context_activity:" }
            .Select(setting => new XElement("setting", new XAttribute("name", setting.Split(':')[0]), setting.Split(':')[1]))),
        new XElement("severities", new XAttribute("default_color", "Green"),
            new XElement("severity", new XAttribute("level", "1"), new XAttribute("name", "info"), new XAttribute("reportcolor", "Blue")),
            new XElement("severity", new XAttribute("level", "3"), new XAttribute("name", "error"), new XAttribute("reportcolor", "Red"))),
        new XElement("group", new XAttribute("guid", "g1"), new XAttribute("id", "G1"), new XAttribute("name", "Checks"), new XAttribute("enabled", "true"),
            new XAttribute("visible", "true"), new XAttribute("progress_anchor", "0"), new XAttribute("show_in_summary", "true"), rules)).ToString();

    /// <summary>A last rule that writes <paramref name="value"/> (variables resolved) to out.txt in the work folder.</summary>
    internal static XElement WriteOut(EngineHarness harness, string value)
        => Rule("out", WriteValueToFile, ("value", value), ("save_to_file", Path.Combine(harness.WorkFolder, "out.txt")), ("encoding", "utf-8"));

    /// <summary>
    /// Reads back what the WriteOut rule wrote during the last run, with the variables already
    /// replaced by their values.
    /// </summary>
    internal static string ReadOut(EngineHarness harness) => File.ReadAllText(Path.Combine(harness.WorkFolder, "out.txt"));

    /// <summary>Runs the rules on the folder app/ below the work folder; returns the run and the XML report.</summary>
    internal static (JobRun Run, XDocument Report) Run(EngineHarness harness, params XElement[] rules)
    {
        // Writes the profile to profiles/job.xml and creates app before passing both paths to the
        // harness. CreateDirectory does nothing if a test has already written files into app.
        var run = harness.RunJob(harness.WriteFile("profiles/job.xml", Profile(rules)), Directory.CreateDirectory(Path.Combine(harness.WorkFolder, "app")).FullName);
        // A run that did not complete fails the test here, with the engine's output as the
        // message, so later asserts only ever see finished runs.
        Assert.True(run.Completed, run.Output);
        return (run, run.XmlReport);
    }

    /// <summary>
    /// Rule writes the same guid into guid, id and name, and the tests look up each rule's findings
    /// by that guid. A rule with no findings gives an empty array.
    /// </summary>
    internal static string[] Findings(XDocument report, string checkId)
        => report.Descendants("check").Where(check => (string?)check.Element("id") == checkId)
            .Elements("findings").Elements("subject").Elements("finding").Select(finding => finding.Value).ToArray();

    /// <summary>
    /// One job downloads a file from a local HTTP listener, checks its checksums, copies it into a
    /// newly created nested folder, deletes the original and then checks what the folder holds.
    /// </summary>
    [Fact]
    public async Task Job_downloads_checks_copies_and_reports_the_folder_findings()
    {
        using var server = new HttpListener();
        // FreePort supplies the port just before the listener binds it, on loopback only.
        var port = FreePort();
        server.Prefixes.Add($"http://127.0.0.1:{port}/");
        server.Start();
        // Answers exactly one request with the three ASCII bytes abc and then closes the response.
        // The Download rule makes that request while Run is executing.
        var served = Task.Run(async () =>
        {
            var context = await server.GetContextAsync();
            context.Response.OutputStream.Write(Encoding.ASCII.GetBytes("abc"));
            context.Response.Close();
        });
        var app = Path.Combine(_harness.WorkFolder, "app");
        var downloaded = Path.Combine(app, "data.txt");

        var (_, report) = Run(_harness,
            Rule("download", Download, ("uri", $"http://127.0.0.1:{port}/data.txt"), ("save_to", downloaded), ("save_success_to", "p_downloaded")),
            Rule("sm3", Checksum, ("file", downloaded), ("algorithm", "sm3"), ("expected_checksums", Sm3OfAbc), ("save_result_to", "p_sm3_ok")),
            Rule("md5", Checksum, ("file", downloaded), ("expected_checksums", "00,11")),
            Rule("create", CreateFolder, ("path", Path.Combine(app, "copies", "sub")), ("save_success_to", "p_created")),
            Rule("copy", Copy, ("path_from", downloaded), ("path_to", Path.Combine(app, "copies", "sub", "copy.txt"))),
            Rule("delete", Delete, ("path", downloaded), ("save_success_to", "p_deleted")),
            Rule("copies", FileExistence, ("path", app), ("filter", @"copy\.txt$"), ("check_mode", "files_recursively"), ("check_type", "1")),
            Rule("gone", FileExistence, ("path", app), ("filter", @"data\.txt$"), ("check_mode", "files_in_folder"), ("check_type", "?")),
            Rule("set", SetVariable, ("variable", "p_a, p_b"), ("value", " {{p_sm3_ok}} "), ("trim", "true"), ("case_mode", "to_upper"), ("prefix", "sm3:")),
            WriteOut(_harness, "{{p_downloaded}}|{{p_created}}|{{p_deleted}}|{{p_a}}|{{p_b}}"));

        // Awaits the serving task so that any exception inside it fails the test. The ten-second
        // limit makes the wait throw if no request ever arrived.
        await served.WaitAsync(TimeSpan.FromSeconds(10));
        // Worked example for the set rule: " {{p_sm3_ok}} " resolves to " true ", trim gives
        // "true", the prefix gives "sm3:true", and to_upper gives "SM3:TRUE". The prefix is
        // upper-cased too, so the case mode is applied last. Both variables named in "p_a, p_b"
        // receive the result.
        Assert.Equal("true|true|true|SM3:TRUE|SM3:TRUE", ReadOut(_harness));
        // The file holds abc, whose SM3 is the expected value, so the sm3 rule reports nothing.
        Assert.Empty(Findings(report, "sm3"));
        // The md5 rule names no algorithm and lists 00 and 11 as the expected values. Neither one
        // matches the file, so its single finding carries the hash string shown.
        Assert.Contains("900150983cd24fb0d6963f7d28e17f72", Assert.Single(Findings(report, "md5")));
        // copy.txt lies two levels below app, in copies/sub, and the files_recursively mode finds
        // it there.
        Assert.Empty(Findings(report, "copies"));
        // The gone rule runs after the delete rule, and its one finding names data.txt.
        Assert.Equal(new[] { "data.txt" }, Findings(report, "gone"));
        // The copy keeps the downloaded bytes even though the delete rule removed the source
        // afterwards.
        Assert.Equal("abc", File.ReadAllText(Path.Combine(app, "copies", "sub", "copy.txt")));
        Assert.False(File.Exists(downloaded));
    }

    /// <summary>
    /// Each rule gets an empty or non-existent path. Success variables turn false, error variables
    /// receive the messages, and findings appear only where the asserts expect them.
    /// </summary>
    [Fact]
    public void Rules_with_an_empty_parameter_take_their_error_path()
    {
        // Never created, so the copy target, the delete path and the existence check all point at
        // nothing.
        var missing = Path.Combine(_harness.WorkFolder, "app", "missing");
        // Spread into the rules that should add a finding when they fail.
        var error = new[] { ("report_error", "true") };

        var (_, report) = Run(_harness,
            Rule("download", Download, [("uri", ""), ("save_success_to", "p_dl"), ("save_error_to", "p_dl_error"), .. error]),
            Rule("checksum", Checksum, ("file", ""), ("expected_checksums", Sm3OfAbc), ("save_error_to", "p_sum_error")),
            Rule("create", CreateFolder, [("path", ""), ("save_success_to", "p_created"), .. error]),
            Rule("copy", Copy, [("path_from", ""), ("path_to", missing), ("save_success_to", "p_copied"), ("save_error_to", "p_copy_error"), .. error]),
            Rule("delete", Delete, [("path", missing), ("save_success_to", "p_deleted"), .. error]),
            Rule("exists", FileExistence, ("path", missing), ("check_mode", "files_in_folder")),
            Rule("set", SetVariable, ("variable", "p_set"), ("suffix", "!")),
            Rule("write", WriteValueToFile, [("value", "x"), ("save_to_file", ""), ("save_success_to", "p_written"), .. error]),
            WriteOut(_harness, "{{p_dl}}|{{p_created}}|{{p_copied}}|{{p_deleted}}|{{p_set}}|{{p_written}}\n{{p_sum_error}}\n{{p_copy_error}}\n{{p_dl_error}}"));

        // The WriteOut value contains real newline characters. Its four lines are the success
        // flags, the checksum error, the copy error and the download error.
        var lines = ReadOut(_harness).Split('\n');
        // The engine's error handler stores the failed flag as a bool ("False").
        Assert.Equal("false|false|false|false|!|false", lines[0], ignoreCase: true);
        // Both messages end with the empty path after the colon and the space.
        Assert.Equal(new[] { "File not found: ", "File system object does not exist: " }, lines[1..3]);
        // The download's error message only has to be non-empty.
        Assert.NotEmpty(lines[3]);
        Assert.Single(Findings(report, "download"));
        // The checksum rule reports one finding with empty text even without report_error, and the
        // copy rule does the same.
        Assert.Equal(new[] { "" }, Findings(report, "checksum"));
        Assert.Equal(new[] { "" }, Findings(report, "copy"));
        // The delete finding ends with the path that does not exist.
        Assert.Single(Findings(report, "delete"), finding => finding.EndsWith(missing));
        Assert.Equal(new[] { missing }, Findings(report, "exists"));
        // The create and write rules ask for report_error yet add no finding, and the set rule
        // adds none either.
        Assert.Empty(Findings(report, "create").Concat(Findings(report, "set")).Concat(Findings(report, "write")));
    }

    /// <summary>
    /// Encodes text to base64 and decodes it back, derives an integer from a string, creates a
    /// guid, and runs an Encode rule that has no place to save its result.
    /// </summary>
    [Fact]
    public void Variables_round_trip_through_base64_integers_and_guids()
    {
        var (_, report) = Run(_harness,
            Rule("encode", Encode, ("text", "Grüße"), ("save_to_variable", "p_b64")),
            Rule("decode", Decode, ("text", "{{p_b64}}"), ("save_to_variable", "p_plain"), ("save_success_to", "p_decoded")),
            Rule("int", SetInteger, ("variable", "p_int"), ("value", "size 12 KB"), ("regex", @"\d+"), ("modificator", "MUL:3")),
            Rule("guid", CreateGuid, ("save_to", "p_guid")),
            Rule("no_target", Encode, ("text", "x"), ("save_success_to", "p_no_target"), ("report_error", "true")),
            WriteOut(_harness, "{{p_b64}}|{{p_plain}}|{{p_decoded}}|{{p_int}}|{{p_no_target}}|{{p_guid}}"));

        var values = ReadOut(_harness).Split('|');
        // The encoded value must decode back to Grüße. SetInteger takes 12, the first match of \d+
        // in "size 12 KB", and MUL:3 turns it into 36. The no_target rule has no save_to_variable,
        // so its success flag is False.
        Assert.Equal(new[] { "R3LDvMOfZQ==", "Grüße", "true", "36", "False" }, values[..5]);
        // Only the format of the new guid is checked, because its value differs on every run.
        Assert.True(Guid.TryParse(values[5], out _), values[5]);
        // Because report_error is set, the missing result target becomes this finding.
        Assert.Equal(new[] { "Missing a file or a variable to save the result to." }, Findings(report, "no_target"));
    }

    /// <summary>
    /// Runs date, size, folder-content, copy, regex and file-content rules that rely on default
    /// formats, a bound given alone, and name patterns.
    /// </summary>
    [Fact]
    public void Rules_with_default_formats_lone_bounds_and_name_patterns_act_on_plain_files()
    {
        // app/data gets three files of 3, 100 and 2000 characters: data.txt, a.log and big.txt.
        var data = _harness.WriteFile("app/data/data.txt", "abc");
        _harness.WriteFile("app/data/a.log", new string('x', 100));
        _harness.WriteFile("app/data/big.txt", new string('x', 2000));
        var folder = Path.GetDirectoryName(data)!;
        // The copy target lies outside the data folder, directly under app.
        var copy = Path.Combine(_harness.WorkFolder, "app", "copy.txt");

        var (_, report) = Run(_harness,
            Rule("today", GetDate, ("variable", "p_today")),
            Rule("diff", DateDiff, ("date1", "2026-12-13"), ("date2", "2026-12-15"), ("save_result_to", "p_days"), ("result_time_unit", "d"), ("report_error", "true")),
            Rule("sizes", FileSizeInterval, ("path", folder), ("file_sizes_to", "1000,.log=10"), ("check_mode", "files_in_folder")),
            Rule("content", FolderContent, ("path", folder), ("file_list", @"\.txt$,^c"), ("check_type", "1"), ("save_success_to", "p_content")),
            Rule("copy", Copy, ("path_from", data), ("path_to", copy), ("pattern_files_regex", @"^data\.txt$")),
            Rule("regex", StringToRegex, ("variable", "p_regex"), ("value", "a.log")),
            Rule("tail", FileContent, ("file", data), ("save_to", "p_tail"), ("offset", "3"), ("save_success_to", "p_tail_read")),
            WriteOut(_harness, "{{p_today}}|{{p_days}}|{{p_content}}|{{p_regex}}|{{p_tail}}|{{p_tail_read}}"));

        var values = ReadOut(_harness).Split('|');
        // GetDate with no format parameter yields a yyyy-MM-dd date.
        Assert.Matches(@"^\d{4}-\d{2}-\d{2}$", values[0]);
        // 2026-12-13 to 2026-12-15 is 2 days. In the content rule, \.txt$ matches data.txt and
        // big.txt but ^c matches none of the three names, so p_content is false. StringToRegex
        // escapes the dot in a.log. Reading data.txt from offset 3, which is its full length,
        // gives an empty string and still counts as success.
        Assert.Equal(new[] { "2", "false", @"a\.log", "", "true" }, values[1..]);
        Assert.Empty(Findings(report, "diff"));
        // Against the bounds 1000 and .log=10, the single sizes finding names data.txt.
        Assert.Contains("/data/data.txt: ", Assert.Single(Findings(report, "sizes")));
        // The unmatched name pattern gives the content rule its single finding.
        Assert.Single(Findings(report, "content"));
        // The copy rule's regex matches the source file's name, so the file is copied.
        Assert.Equal("abc", File.ReadAllText(copy));
    }

    [Fact]
    public void Folder_content_with_an_invalid_pattern_takes_its_error_path()
    {
        // The file is written only so that the folder exists.
        var folder = Path.GetDirectoryName(_harness.WriteFile("app/data/data.txt", "abc"))!;

        var (_, report) = Run(_harness,
            Rule("content", FolderContent, ("path", folder), ("file_list", "data[.txt"), ("check_type", "1"), ("save_success_to", "p_content")),
            WriteOut(_harness, "{{p_content}}"));

        // The pattern data[.txt has an unclosed [ and is not a valid regex. The job still
        // completes, with p_content false.
        Assert.Equal("false", ReadOut(_harness), ignoreCase: true);
        // The finding quotes the invalid pattern.
        Assert.Contains("data[.txt", Assert.Single(Findings(report, "content")));
    }

    /// <summary>
    /// Asks the OS for a free loopback port by binding port 0 and releasing it at once, so that the
    /// HTTP listener can bind that number afterwards.
    /// </summary>
    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
