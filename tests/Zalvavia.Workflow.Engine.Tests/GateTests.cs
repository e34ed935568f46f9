/*
 * Checks that the engine's authorization gate holds. In the first test the worker console, started
 * as a separate dotnet process with the harness config root, prints an authorization error and
 * writes no report. In the second, an engine from a harness with a no-op setup refuses Initialize
 * because of an invalid version file.
 */
using System.Diagnostics;
using Zalvavia.Workflow.Common.Configuration;
using Zalvavia.Workflow.Engine.Testing;
using Xunit;

namespace Zalvavia.Workflow.Engine.Tests;

/// <summary>
/// Without the tests' doubles the engine keeps its gate: no signed version.xml, and the licence
/// stand-in refuses.
/// </summary>
public class GateTests
{
    [Fact]
    public void Console_run_as_a_user_stops_at_the_authorization_gate()
    {
        using var harness = TestConfiguration.CreateHarness();
        var profile = harness.WriteFile("profiles/job.xml", JobTests.JobProfile());
        var application = Path.GetDirectoryName(harness.WriteFile("app/data.json", "{}"))!;
        var start = new ProcessStartInfo("dotnet", [Path.Combine(AppContext.BaseDirectory, "JobWorkerConsole.dll"),
            $"/profile:{profile}", $"/application:{application}", $"/report:{harness.WorkFolder}"])
        {
            RedirectStandardOutput = true,
            RedirectStandardInput = true,
            Environment = { ["ZALVAVIA_CONFIG"] = EngineHarness.ConfigRoot }
        };

        using var console = Process.Start(start)!;
        // Closing stdin at once leaves the console nothing to wait for on input. Starting to read
        // stdout before waiting keeps a full pipe from blocking the child.
        console.StandardInput.Close();
        var output = console.StandardOutput.ReadToEndAsync();
        Assert.True(console.WaitForExit(TimeSpan.FromMinutes(1)), "The console did not stop.");

        // The gate failure still exits with code 0, so the check rests on the printed Error line
        // and on the absence of any Report line.
        Assert.Equal(0, console.ExitCode);
        // Each line is trimmed so that a trailing \r from Windows line endings does not spoil the
        // match.
        Assert.Contains("Error:Error checking EngineContainer authorization or loading the license.", output.Result.Split('\n').Select(line => line.Trim()));
        Assert.DoesNotContain("Report:", output.Result);
    }

    [Fact]
    public void Engine_without_signed_version_file_refuses_to_initialize()
    {
        // The setup delegate does nothing, so this harness gets none of the setup that
        // CreateHarness applies.
        using var harness = new EngineHarness(_ => { });
        using var engine = harness.CreateEngine();

        // The listener is disabled, and the test checks the exception's reason, not only its type.
        var exception = Assert.Throws<EngineAuthorizationException>(() => engine.Initialize(disableListener: true));
        Assert.Equal(EngineAuthorizationExceptionReason.VersionFileInvalid, exception.Reason);
    }
}
