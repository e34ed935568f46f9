/*
 * Runs Utilities rules through the engine and checks the variables they leave behind. RunJob
 * appends one WriteValueToFile rule per requested variable after the caller's rules, each writing
 * its variable's final value to its own file. It then reads those files back into a dictionary.
 * Tests compare these values, the findings in the job report and the files on disk. Other test
 * classes call RunJob and Findings too.
 */
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Zalvavia.Workflow.Engine.Testing;
using Zalvavia.Workflow.Engine.Tests;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using Zalvavia.Workflow.Engine;
using static Zalvavia.WorkflowExtensions.Tests.GeneralTests;

namespace Zalvavia.WorkflowExtensions.Tests;

/// <summary>
/// The Utilities extension through the engine: archives, checksums, format detection and
/// locks. Its RunJob reads back the variables a job set; the other extensions' tests here use it.
/// </summary>
public sealed class UtilitiesTests : IDisposable
{
    /// <summary>
    /// Activity identifiers passed to Rule after each rule id.
    /// </summary>
    private const string CompressToZip = "9f7943df-0e24-46ca-887c-6f53fba46389";
    private const string CompressToTarGz = "3e1fe452-b92b-4f72-86af-151135f92e02";
    private const string ProcessZip = "9b204eb1-dfc6-497a-87b6-21242ed87431";
    private const string ExtractArchive = "0a6fbe5f-7764-4959-8e09-92294f27606a";
    private const string Checksum = "3a4df182-12d8-4091-8cf9-e01f92ead455";
    private const string AutoDetect = "b1806836-b0b0-42cf-a1ce-ecf15bcff194";
    private const string RequestLock = "13d7d8c0-2049-4c22-aa45-80ed4e71633e";
    private const string ReleaseLock = "50d8cdba-52ad-4d2c-8ce6-b34f156d8cab";
    private const string WriteValueToFile = "31ed659c-293f-4a4b-9a26-2cd54804cdc3";
    private const string ReadProfileConfig = "65c76fa3-ddd4-42b8-b064-24f73d103a39";

    /// <summary>
    /// A new harness per test instance; its work folder holds every file a test writes.
    /// </summary>
    private readonly EngineHarness _harness = TestConfiguration.CreateHarness();

    /// <summary>
    /// Disposes the per-test harness.
    /// </summary>
    public void Dispose() => _harness.Dispose();

    /// <summary>
    /// Runs the rules (in GeneralTests' profile) with the arguments and returns the run and the values
    /// of <paramref name="variables"/> after it, each written to a file by a last rule.
    /// </summary>
    internal static (JobRun Run, Dictionary<string, string?> Variables) RunJob(EngineHarness harness, string[] variables, XElement[] rules, params string[] arguments)
    {
        // A new folder for every call, so the variable files of two jobs in one harness never mix.
        var folder = Directory.CreateDirectory(Path.Combine(harness.WorkFolder, "variables", Guid.NewGuid().ToString("N"))).FullName;
        // The doubled braces in the interpolated string come out single: for p_zipped the value is
        // {{p_zipped}}, which the engine fills in when the rule v_p_zipped runs after all caller
        // rules. Each file is named after its variable.
        var profile = XElement.Parse(Profile([.. rules, .. variables.Select(name => Rule("v_" + name, WriteValueToFile, ("value", $"{{{{{name}}}}}"), ("save_to_file", Path.Combine(folder, name)), ("encoding", "utf-8")))]));
        // No context activities: a value there names the activity that takes the findings ("false" names none, so a finding stops the job).
        foreach (var setting in profile.Descendants("setting").Where(setting => ((string)setting.Attribute("name")!).EndsWith("_context_activity")))
            setting.Value = "";
        // Every profile gets its own file name. The job's folder "app" is created if it is
        // missing, and the arguments are passed through unchanged.
        var run = harness.RunJob(harness.WriteFile($"profiles/{Guid.NewGuid():N}.xml", profile.ToString()), Directory.CreateDirectory(Path.Combine(harness.WorkFolder, "app")).FullName, arguments);
        // Failing here shows the engine's output as the assertion message.
        Assert.True(run.Completed, run.Output);
        // A variable whose file was never written maps to null, which keeps it apart from one that
        // was written empty ("").
        return (run, variables.ToDictionary(name => name, name => File.Exists(Path.Combine(folder, name)) ? File.ReadAllText(Path.Combine(folder, name)) : null));
    }

    /// <summary>
    /// Finds a rule's findings by its id in the run's XML report.
    /// </summary>
    internal static string[] Findings(JobRun run, string ruleId) => GeneralTests.Findings(run.XmlReport, ruleId);

    /// <summary>
    /// Builds a two-file tree, one file in a subfolder, so the archive tests also cover nested
    /// paths. It returns the tree's root.
    /// </summary>
    private string MakeFolder(string name)
    {
        var folder = Path.Combine(_harness.WorkFolder, name);
        _harness.WriteFile(Path.Combine(name, "a.txt"), "first");
        _harness.WriteFile(Path.Combine(name, "sub", "b.xml"), "<b>second</b>");
        return folder;
    }

    /// <summary>
    /// Keys are paths relative to the root, such as a.txt and sub/b.xml, so trees unpacked at
    /// different places compare equal when their files match.
    /// </summary>
    private static Dictionary<string, string> Contents(string folder)
        => Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories).ToDictionary(file => Path.GetRelativePath(folder, file), File.ReadAllText);

    [Fact]
    public void Job_zips_and_tars_a_folder_and_unpacks_both_again()
    {
        // The source tree holds a.txt and sub/b.xml.
        var source = MakeFolder("source");
        var output = Directory.CreateDirectory(Path.Combine(_harness.WorkFolder, "out")).FullName;
        // r_extraction_folder is not saved by any rule setting shown; it is read back after the
        // extraction.
        var (_, variables) = RunJob(_harness, ["p_zipped", "p_unzipped", "p_unzip_path", "p_untarred", "r_extraction_folder"],
        [
            Rule("zip", CompressToZip, ("path", source), ("zip_name", Path.Combine(output, "data.zip")), ("save_success_to", "p_zipped")),
            Rule("unzip", ProcessZip, ("file", Path.Combine(output, "data.zip")), ("extract_to", output), ("save_path_name_to", "p_unzip_path"), ("save_success_to", "p_unzipped")),
            Rule("tar", CompressToTarGz, ("path", source), ("archive_name", Path.Combine(output, "data.tar.gz")), ("include_root_folder", "true")),
            Rule("untar", ExtractArchive, ("file", Path.Combine(output, "data.tar.gz")), ("extract_to", output), ("use_file_name_as_root_folder", "true"), ("save_success_to", "p_untarred")),
        ]);

        // All three steps report the text "true".
        Assert.Equal(("true", "true", "true"), (variables["p_zipped"], variables["p_unzipped"], variables["p_untarred"]));
        // Extracting data.zip gives a folder named after the archive without ".zip".
        Assert.Equal(Path.Combine(output, "data"), variables["p_unzip_path"]);
        Assert.Equal(Contents(source), Contents(Path.Combine(output, "data")));
        // "data.tar.gz" unpacks below "data.tar"; the archive kept the folder's own name.
        Assert.Equal(Path.Combine(output, "data.tar"), variables["r_extraction_folder"]);
        // The tar contents sit one level deeper, under "source", because include_root_folder was
        // set.
        Assert.Equal(Contents(source), Contents(Path.Combine(output, "data.tar", "source")));
    }

    [Fact]
    public void Archives_named_without_a_folder_are_written_to_the_current_folder()
    {
        // Checks that bare archive names resolve against the process's current directory, not the
        // harness folder.
        var source = MakeFolder("bare");
        // Random names keep these files from clashing with other files in the shared current
        // directory.
        string zip = $"bare-{Guid.NewGuid():N}.zip", tar = $"bare-{Guid.NewGuid():N}.tar.gz";
        try
        {
            var (_, variables) = RunJob(_harness, ["p_zipped", "p_tarred"],
            [
                Rule("zip", CompressToZip, ("path", source), ("zip_name", zip), ("save_success_to", "p_zipped")),
                Rule("tar", CompressToTarGz, ("path", source), ("archive_name", tar), ("save_success_to", "p_tarred")),
            ]);

            Assert.Equal(("true", "true"), (variables["p_zipped"], variables["p_tarred"]));
            // File.Exists resolves the bare names against the same current directory.
            Assert.True(File.Exists(zip) && File.Exists(tar));
        }
        finally
        {
            // Runs even when an assertion fails. File.Delete does not throw for a file that does
            // not exist.
            File.Delete(zip);
            File.Delete(tar);
        }
    }

    [Fact]
    public void Password_zip_opens_with_its_password_only_and_a_missing_archive_is_an_error()
    {
        // The tree that gets zipped with a password.
        var source = MakeFolder("secret");
        // The archive sits in the work folder, and the error case uses this path plus ".none".
        var zip = Path.Combine(_harness.WorkFolder, "secret.zip");
        (string, string)[] Extract(string target, string password, string file) =>
            [("file", file), ("extract_to", Directory.CreateDirectory(Path.Combine(_harness.WorkFolder, target)).FullName), ("password", password),
             ("save_success_to", $"p_{target}_ok"), ("save_error_to", $"p_{target}_error"), ("report_error", "true")];
        // Each extraction gets its own target folder and its own variables, p_{target}_ok and
        // p_{target}_error; for "wrong" these are p_wrong_ok and p_wrong_error.
        var (run, variables) = RunJob(_harness, ["p_right_ok", "p_wrong_ok", "p_wrong_error", "p_missing_ok", "p_missing_error"],
        [
            Rule("zip", CompressToZip, ("path", source), ("zip_name", zip), ("password", "s3cret")),
            Rule("right", ExtractArchive, Extract("right", "s3cret", zip)),
            Rule("wrong", ExtractArchive, Extract("wrong", "guess", zip)),
            Rule("missing", ExtractArchive, Extract("missing", "s3cret", zip + ".none")),
        ]);

        // Only the right password reproduces the source tree.
        Assert.Equal("true", variables["p_right_ok"]);
        Assert.Equal(Contents(source), Contents(Path.Combine(_harness.WorkFolder, "right")));
        // A wrong password gives "false" and, with report_error on, at least one finding.
        Assert.Equal("false", variables["p_wrong_ok"]);
        Assert.NotEmpty(Findings(run, "wrong"));
        Assert.Equal("false", variables["p_missing_ok"]);
        // The saved error ends in ": " followed by the missing path.
        Assert.EndsWith(": " + zip + ".none", variables["p_missing_error"]);
        // The finding for the missing archive is exactly its path.
        Assert.Equal(new[] { zip + ".none" }, Findings(run, "missing"));
    }

    [Fact]
    public void Checksums_of_text_and_file_by_algorithm_and_missing_file_is_an_error()
    {
        // The file holds the bytes of "checksum me".
        var file = _harness.WriteFile("data.bin", "checksum me");
        // The rules cover a text source, a file source, a non-default algorithm and a missing
        // file.
        var (_, variables) = RunJob(_harness, ["p_md5", "p_sha", "p_sm3", "p_missing_error"],
        [
            Rule("md5", Checksum, ("source_string", "abc"), ("save_checksum_to", "p_md5")),
            Rule("sha", Checksum, ("source_file", file), ("algorithm", "SHA-256"), ("save_checksum_to", "p_sha")),
            Rule("sm3", Checksum, ("source_string", "abc"), ("algorithm", "sm3"), ("save_checksum_to", "p_sm3")),
            Rule("missing", Checksum, ("source_file", file + ".none"), ("save_error_to", "p_missing_error")),
        ]);

        // No algorithm is given, and the expected value is the lowercase MD5 hex digest of the
        // UTF-8 bytes of "abc".
        Assert.Equal(Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes("abc"))), variables["p_md5"]);
        Assert.Equal(Convert.ToHexStringLower(SHA256.HashData(File.ReadAllBytes(file))), variables["p_sha"]);
        // The SM3 result is compared with a fixed lowercase digest rather than one computed here.
        Assert.Equal("66c7f0f462eeedd9d1f2d46bdc10e4e24167c4875cf2f7a2297da02b8f4ba8e0", variables["p_sm3"]);
        // The error names the missing path after "File not found: ".
        Assert.Equal("File not found: " + file + ".none", variables["p_missing_error"]);
    }

    [Fact]
    public void Auto_detection_finds_nees_by_legacy_rules_and_by_the_config_file()
    {
        // The folder holds ctd-toc.pdf and an m1/eu subfolder; GetDirectoryName gives back the
        // folder that WriteFile created.
        var nees = Path.GetDirectoryName(_harness.WriteFile("nees/ctd-toc.pdf", "%PDF"))!;
        Directory.CreateDirectory(Path.Combine(nees, "m1", "eu"));
        var unknown = Path.GetDirectoryName(_harness.WriteFile("unknown/readme.txt", "-"))!;
        // The same folder is detected once in default mode and once in "New" mode. A folder
        // holding only a text file is tried with both modes combined.
        var (_, variables) = RunJob(_harness, ["p_legacy", "p_new", "p_unknown"],
        [
            Rule("legacy", AutoDetect, ("path", nees), ("save_result_to", "p_legacy")),
            Rule("new", AutoDetect, ("path", nees), ("auto_detection_mode", "New"), ("save_result_to", "p_new")),
            Rule("unknown", AutoDetect, ("path", unknown), ("auto_detection_mode", "Legacy, New"), ("save_result_to", "p_unknown")),
        ]);

        // Default detection adds "|EU" after the format, while "New" mode returns the format
        // alone.
        Assert.Equal("format_nees|EU", variables["p_legacy"]);
        Assert.Equal("format_nees", variables["p_new"]);
        // "?" is what the test expects when neither mode recognizes the folder.
        Assert.Equal("?", variables["p_unknown"]);
    }

    [Fact]
    public void Profile_config_reads_variable_lists_written_with_a_space_after_each_comma()
    {
        // The config sets p_a, p_b and p_c to 1, 2 and 3.
        var config = _harness.WriteFile("job.config", "<settings><setting name=\"p_a\">1</setting><setting name=\"p_b\">2</setting><setting name=\"p_c\">3</setting></settings>");
        var (_, variables) = RunJob(_harness, ["p_ok", "p_error", "p_b", "p_c"],
            [Rule("config", ReadProfileConfig, ("config_file", config), ("variables_required", "p_a, p_b"), ("variables_ignored", "md5, p_c"), ("save_success_to", "p_ok"), ("save_error_to", "p_error"))]);

        // The success flag is "true" and the error is empty but written, so it reads as "" rather
        // than null; p_b takes the config's 2.
        Assert.Equal(("true", "", "2"), (variables["p_ok"], variables["p_error"], variables["p_b"]));
        // p_c is in the ignored list, so it must not take the config's 3. After trimming the
        // space, "md5" is just another ignored name.
        Assert.NotEqual("3", variables["p_c"]);
    }

    [Fact]
    public void Lock_is_held_once_and_released_once()
    {
        (string, string)[] Lock(string step, string wait = "") =>
            [("lock_name", "batch"), ("lock_path", Path.Combine(_harness.WorkFolder, "locks")), ("create_lock_folder", "true"), ("save_success_to", $"p_{step}_ok"), ("save_error_to", $"p_{step}_error"), ("timeout_wait", wait)];
        // Another job holds the lock for 5 s: its own provider with its own handle on the lock file, as another process has.
        ActivatorUtilities.CreateInstance<LockProvider>(_harness.Services).AcquireLock("batch", Path.Combine(_harness.WorkFolder, "locks"), true, 0, 5, "other");
        // The rules run in order against the same lock name and lock folder. The waits are "1" for
        // blocked, "20" for first and empty for the rest.
        var (_, variables) = RunJob(_harness, ["p_blocked_ok", "p_blocked_error", "p_first_ok", "p_second_ok", "p_second_error", "p_release_ok", "p_again_ok", "p_again_error"],
        [
            Rule("blocked", RequestLock, Lock("blocked", "1")),
            Rule("first", RequestLock, Lock("first", "20")),
            Rule("second", RequestLock, Lock("second")),
            Rule("release", ReleaseLock, Lock("release")),
            Rule("again", ReleaseLock, Lock("again")),
        ]);

        // A 1-second wait ends while the other holder's 5-second hold is still active.
        Assert.Equal("False", variables["p_blocked_ok"]);
        Assert.StartsWith("Could not obtain lock in time", variables["p_blocked_error"]);
        // The 20-second wait outlasts the other hold, so "first" gets the lock. "second" fails
        // because the job already holds it, the release succeeds, and releasing again fails.
        Assert.Equal(("true", "False", "true", "False"), (variables["p_first_ok"], variables["p_second_ok"], variables["p_release_ok"], variables["p_again_ok"]));
        Assert.Equal("Lock already set:batch", variables["p_second_error"]);
        Assert.Equal("Lock not found:batch", variables["p_again_error"]);
        // After the release, no lock file named after the lock is left in the lock folder.
        Assert.False(File.Exists(Path.Combine(_harness.WorkFolder, "locks", "batch")));
    }
}
