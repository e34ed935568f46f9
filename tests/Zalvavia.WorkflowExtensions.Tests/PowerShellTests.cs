using Zalvavia.Workflow.Engine.Testing;
using Zalvavia.Workflow.Engine.Tests;
using Xunit;
using static Zalvavia.WorkflowExtensions.Tests.GeneralTests;
using static Zalvavia.WorkflowExtensions.Tests.UtilitiesTests;

namespace Zalvavia.WorkflowExtensions.Tests;

/// <summary>
/// The PowerShell extension through the engine: a script run by the pwsh command (the
/// PowerShell dotnet tool, on PATH) and one run in process (Microsoft.PowerShell.SDK). The
/// action's other parameters reach the script as its named parameters.
/// </summary>
public sealed class PowerShellTests
{
    private const string External = "6dac5fe1-3630-4132-8013-4667ffe729e8";
    private const string Hosted = "ee7c91e4-aa98-46a4-b947-65756a9159e8";

    // One engine for the class, as the console has one per process: PowerShell in process stays
    // bound to the extension load context that ran it first, and each harness loads the extensions anew.
    private static readonly EngineHarness Harness = CreateHarness();

    private readonly EngineHarness _harness = Harness;

    private static EngineHarness CreateHarness()
    {
        var harness = TestConfiguration.CreateHarness();
        AppDomain.CurrentDomain.ProcessExit += (_, _) => harness.Dispose();
        return harness;
    }

    [Fact]
    public void Job_runs_a_script_file_in_pwsh_and_inline_in_process_and_keeps_their_output()
    {
        var script = _harness.WriteFile("greet.ps1", "param($Name)\n\"Hello $Name from $($PSVersionTable.PSEdition)\"\n");
        var (_, variables) = RunJob(_harness, ["p_external", "p_external_ok", "p_hosted", "p_hosted_ok"],
        [
            Rule("external", External, ("script_file", script), ("name", "file's user"), ("save_result_to", "p_external"), ("save_success_to", "p_external_ok")),
            Rule("hosted", Hosted, ("script", "param($Name) 'skipped'; \"Hello $Name\""), ("name", "host"), ("save_result_to", "p_hosted"), ("save_success_to", "p_hosted_ok")),
        ]);

        Assert.Equal("Hello file's user from Core\n", variables["p_external"]);
        Assert.Equal(("True", "True"), (variables["p_external_ok"], variables["p_hosted_ok"]));
        // In process each output object overwrites the variable: the last one stays.
        Assert.Equal("Hello host", variables["p_hosted"]);
    }

    [Fact]
    public void Inline_script_in_pwsh_keeps_its_double_quoted_strings()
    {
        var (_, variables) = RunJob(_harness, ["p_inline"],
            [Rule("inline", External, ("script", "\"Hello  big   world\""), ("save_result_to", "p_inline"))]);

        Assert.Equal("Hello  big   world\n", variables["p_inline"]);
    }

    [Fact]
    public void Script_over_its_timeout_and_a_throwing_script_are_errors()
    {
        var (run, variables) = RunJob(_harness, ["p_slow_ok", "p_slow_error", "p_throw_ok", "p_throw_error"],
        [
            Rule("slow", External, ("script", "Start-Sleep -Seconds 30"), ("timeout_milliseconds", "1500"), ("kill_after_timeout", "true"),
                ("save_success_to", "p_slow_ok"), ("save_error_to", "p_slow_error"), ("report_error", "true")),
            Rule("throw", Hosted, ("script", "throw 'broken input'"), ("save_success_to", "p_throw_ok"), ("save_error_to", "p_throw_error")),
        ]);

        Assert.Equal(("False", "False"), (variables["p_slow_ok"], variables["p_throw_ok"]));
        Assert.Equal("The script did not exit in time. Timeout was 1500 ms", variables["p_slow_error"]);
        Assert.Equal(new[] { "The script did not exit in time. Timeout was 1500 ms" }, Findings(run, "slow"));
        Assert.Contains("(broken input)", variables["p_throw_error"]);
    }
}
