/*
 * Tests how a JobController starts a Runner per job, runs a worker executable and turns its output
 * lines into calls on the recording presenter. Each test either writes a shell script as the
 * worker, printing the lines that the controller parses, or calls controller and Runner members
 * directly to check result parsing and the worker's command line. The engine and user
 * configuration come from one harness per test instance. MaxParallel is set to 1 before any
 * controller is made, so a second job cannot start while one runs.
 */
using System.Collections.ObjectModel;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Zalvavia.eValidator.BatchProcessing.Model;
using Zalvavia.eValidator.SharedLib.Utilities;
using Zalvavia.Workflow.Common.Configuration;
using Zalvavia.Workflow.Common.Extensions;
using Zalvavia.Workflow.Engine;
using Zalvavia.Workflow.Engine.Configuration;
using Zalvavia.Workflow.Engine.Testing;
using Xunit;

namespace Zalvavia.eValidator.BatchProcessing.Tests;

/// <summary>
/// Batch processing's job runs: the controller starts a Runner, which starts the worker console
/// and turns its output lines into row updates for the presenter. The worker is a script the test
/// writes that prints what JobWorkerConsole prints in batch mode.
/// </summary>
public sealed class RunnerTests : IDisposable
{
    private readonly EngineHarness _harness = new(_ => { });
    private readonly IEngineContainer _engine;
    private readonly IUserConfiguration _userConfiguration;
    private readonly PMainForm _presenter = new();

    public RunnerTests()
    {
        _engine = _harness.CreateEngine();
        // ActivatorUtilities resolves the constructor's services from the harness and takes
        // Context.Automator as the extra argument that the container cannot supply.
        _userConfiguration = ActivatorUtilities.CreateInstance<UserConfiguration>(_harness.Services, Context.Automator);
        // With a limit of one job, the parallel-limit test can rely on the second StartJob being
        // refused while the first worker sleeps.
        _userConfiguration.MaxParallel = 1;
    }

    public void Dispose() => _harness.Dispose();

    [Fact]
    public void A_job_run_hands_the_workers_progress_results_and_report_to_the_presenter()
    {
        // Each echo mimics one kind of worker line: progress, the result counts with their colours
        // after the bar, the report path, and *** as the last line.
        var controller = CreateController(Worker("echo 'Progress:50%;a.xml;1/2;x'",
            "echo 'L10NResults:Errors:2;Warnings:0|#FF0000;#FFAA00'", "echo 'Report:/reports/0001/report.html'", "echo '***'"));

        // StartJob returns true when the job could be started.
        Assert.True(controller.StartJob("job1", new() { ["_jobid"] = "job1", ["profile"] = "p.xml" }));
        // The row updates come from another thread; the timeout keeps a hung worker from blocking
        // the test run.
        Assert.True(_presenter.Completed.Wait(TimeSpan.FromSeconds(30)));

        // Warnings is reported before Errors although the line lists Errors first, and the last
        // row holds the localized completed text.
        Assert.Equal(
        [
            ("job1", "Progress/Result", "50%;a.xml;1/2;x"),
            ("job1", "Warnings", "Warnings:0"),
            ("job1", "Errors", "Errors:2"),
            ("job1", "Progress/Result", _engine.Localization.GetWithDefault("i18n_batch_completed", "Completed")),
        ], _presenter.Rows);
        // The colour is the first non-zero count's colour.
        Assert.Equal("#FF0000", _presenter.Colors["job1"]);
        // The Report: prefix is stripped and the rest kept as the job's report path.
        Assert.Equal("/reports/0001/report.html", _presenter.Reports["job1"]);
        // Once Completed is set, the job no longer counts as running.
        Assert.False(controller.IsJobRunning("job1"));
    }

    [Fact]
    public void A_worker_error_line_ends_the_row_with_its_message()
    {
        // The text after Error:! becomes the row's final value; the script then exits with code 3.
        var controller = CreateController(Worker("echo 'Error:!The application folder does not exist'", "exit 3"));

        controller.StartJob("job2", new() { ["_jobid"] = "job2" });
        Assert.True(_presenter.Completed.Wait(TimeSpan.FromSeconds(30)));

        Assert.Equal(("job2", "Progress/Result", "The application folder does not exist"), _presenter.Rows.Last());
    }

    [Fact]
    public void A_worker_that_cannot_be_started_ends_its_row_with_the_start_error()
    {
        // No file exists at this path, so the worker process cannot start.
        var controller = CreateController(Path.Combine(_harness.WorkFolder, "missing-worker"));

        controller.StartJob("job3", new() { ["_jobid"] = "job3" });
        Assert.True(_presenter.Completed.Wait(TimeSpan.FromSeconds(30)));

        Assert.Equal("job3", _presenter.Rows.Last().Key);
        // The last row must not be the completed text; the exact start error is not pinned.
        Assert.NotEqual(_engine.Localization.GetWithDefault("i18n_batch_completed", "Completed"), _presenter.Rows.Last().Value);
        Assert.False(controller.IsJobRunning());
    }

    [Fact]
    public void No_more_jobs_start_than_the_parallel_limit_allows()
    {
        // The worker sleeps one second, so the first job is still running when the second start is
        // tried.
        var controller = CreateController(Worker("sleep 1", "echo '***'"));

        Assert.True(controller.StartJob("first", new() { ["_jobid"] = "first" }));
        Assert.False(controller.StartJob("second", new() { ["_jobid"] = "second" }));
        Assert.True(controller.IsJobRunning());
        Assert.True(_presenter.Completed.Wait(TimeSpan.FromSeconds(30)));
    }

    [Fact]
    public void All_zero_counts_give_the_default_or_the_given_result_colour()
    {
        // An empty worker path is enough because UpdateResults is called directly and no worker
        // starts.
        var controller = CreateController("");

        // With all counts zero, a gets the default #00AA00 while b's third part, #0000FF, is used
        // instead.
        controller.UpdateResults("a", "L10NResults:Errors:0;Warnings:0|#FF0000;#FFAA00");
        controller.UpdateResults("b", "L10NResults:Errors:0;Warnings:0|#FF0000;#FFAA00|#0000FF");

        Assert.Equal("#00AA00", _presenter.Colors["a"]);
        Assert.Equal("#0000FF", _presenter.Colors["b"]);
    }

    [Fact]
    public void The_worker_command_line_carries_the_settings_user_job_and_grouped_submission()
    {
        var controller = CreateController("");
        // The last argument is the worker path; AddArguments only fills the collection and starts
        // nothing.
        var runner = new Runner(controller, _engine, NullLogger.Instance, "worker");
        var arguments = new Collection<string>();

        // Keys starting with _ become r_ options (e.g. _user gives /r_user_name), the empty report
        // value is left out, and grouped_app and grouped_seq appear both as plain options and as
        // r_grouped_child_ options.
        runner.AddArguments(arguments, "ignored", new()
        {
            ["_jobid"] = "job4", ["_user"] = "alice", ["profile"] = "p.xml", ["report"] = "", ["grouped_app"] = "123456", ["grouped_seq"] = "0002",
        });

        // The batch-mode and progress switches come first, then profile and the grouped options in
        // the dictionary's order.
        Assert.Equal(["/batch_mode", "/show_progress_info", "/profile:p.xml", "/grouped_app:123456", "/grouped_seq:0002"], arguments.Take(5));
        Assert.Contains("/r_user_name:alice", arguments);
        Assert.Contains("/r_job_id:job4", arguments);
        Assert.Contains("/r_grouped_child_application_number:123456", arguments);
        Assert.Contains("/r_grouped_child_sequence_number:0002", arguments);
        // No submission id option is derived from the grouped values.
        Assert.DoesNotContain(arguments, a => a.StartsWith("/report") || a.StartsWith("/_") || a.StartsWith("/r_grouped_child_submission_id"));
    }

    [Fact]
    public void Configured_console_params_reach_the_worker_as_separate_options()
    {
        // The test edits the shared system.config, so the finally block restores it even if an
        // assertion fails; otherwise later harnesses would read the extra setting.
        var systemConfig = Path.Combine(EngineHarness.ConfigRoot, "Automator", "system.config");
        var original = File.ReadAllText(systemConfig);
        var document = XDocument.Parse(original);
        // The setting holds two options in one string, one with a quoted value containing a space;
        // the worker has to receive them as separate options with the quotes removed.
        document.Root!.Element("appSettings")!.Add(new XElement("add", new XAttribute("key", "jobhandler_svc_console_params"),
            new XAttribute("value", "/p_copy_profile_to_report /alt_root_folder:\"/data/Old Sequences\"")));
        document.Save(systemConfig);
        try
        {
            // A new harness is needed so that its engine reads the changed config; the class's own
            // engine was created before the edit.
            using var harness = new EngineHarness(_ => { });
            var arguments = new Collection<string>();
            new Runner(CreateController(""), harness.CreateEngine(), NullLogger.Instance, "worker").AddArguments(arguments, "job5", new());

            // As JobWorkerConsole reads its command line.
            var parameters = arguments.ToArray().ParseCommandLineArgs();
            // An option without a value parses to an empty string.
            Assert.Equal("", parameters["p_copy_profile_to_report"]);
            Assert.Equal("/data/Old Sequences", parameters["alt_root_folder"]);
        }
        finally
        {
            File.WriteAllText(systemConfig, original);
        }
    }

    private JobController CreateController(string workerPath)
    {
        // RunnerExecutablePath is what the controller runs for each job: a written script, a
        // missing path or an empty string.
        var controller = new JobController(_engine, NullLogger.Instance, UtilityWith(_userConfiguration)) { RunnerExecutablePath = workerPath };
        // Initialize hands over the presenter that receives the row, colour, report and completion
        // calls.
        controller.Initialize(_engine.Configuration.ConfigPath, _presenter);
        return controller;
    }

    private string Worker(params string[] lines)
    {
        // A random name keeps the scripts of different tests apart; the shebang lets the OS run
        // the file directly.
        var path = _harness.WriteFile("worker-" + Guid.NewGuid().ToString("N") + ".sh", "#!/bin/sh\n" + string.Join("\n", lines) + "\n");
        // Setting Unix file modes makes the script executable; this call is only supported on
        // Unix-like systems.
        File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        return path;
    }

    /// <summary>The job controller reads only the user configuration from the utility.</summary>
    private static IUtility UtilityWith(IUserConfiguration configuration)
    {
        // DispatchProxy builds an IUtility at run time whose every member call goes to Invoke.
        var utility = DispatchProxy.Create<IUtility, UtilityDouble>();
        ((UtilityDouble)(object)utility).Configuration = configuration;
        return utility;
    }

    public class UtilityDouble : DispatchProxy
    {
        internal IUserConfiguration Configuration;

        /// <summary>
        /// Only the Configuration getter answers; any other member throws NotSupportedException
        /// with its name, so an unexpected call by the controller fails the test visibly.
        /// </summary>
        protected override object? Invoke(MethodInfo? targetMethod, object?[]? args) =>
            targetMethod!.Name == "get_Configuration" ? Configuration : throw new NotSupportedException(targetMethod.Name);
    }
}
