/*
 * Runs the Processes actions through the engine with real programs. It reads stdout into
 * variables, feeds a lot of output to a file in a folder that does not exist, and checks failed
 * starts and timeouts. It also starts a background process, reads its status by pid and kills it.
 */
using Zalvavia.Workflow.Engine.Testing;
using Zalvavia.Workflow.Engine.Tests;
using Xunit;
using static Zalvavia.WorkflowExtensions.Tests.GeneralTests;
using static Zalvavia.WorkflowExtensions.Tests.UtilitiesTests;

namespace Zalvavia.WorkflowExtensions.Tests;

/// <summary>The Processes extension through the engine: start a program, check on it.</summary>
public sealed class ProcessesTests : IDisposable
{
    private const string StartProcess = "61e097bc-68d7-4a1b-af8d-9fb355d38db6";
    private const string CheckProcess = "151c370c-c277-4ab3-a6b7-4849dc05b740";

    private readonly EngineHarness _harness = TestConfiguration.CreateHarness();

    public void Dispose() => _harness.Dispose();

    [Fact]
    public void Job_starts_a_program_and_reads_its_output_lines()
    {
        // RunJob returns only the listed variables. p_lines# is read next to p_lines; after the
        // run it holds the last output line.
        var (_, variables) = RunJob(_harness, ["p_echo", "p_lines", "p_lines#"],
        [
            Rule("echo", StartProcess, ("file_path", "echo"), ("arguments", "hello world"), ("wait_for_completion", "true"), ("save_output_to_var", "p_echo")),
            Rule("lines", StartProcess, ("file_path", "printf"), ("arguments", @"%s\n first second"), ("wait_for_completion", "true"),
                ("save_output_to_var", "p_lines"), ("save_output_to_var_line_separator", ";")),
        ]);

        Assert.Equal("hello world", variables["p_echo"]);
        // printf repeats its format for each argument and outputs "first\nsecond\n". The ";"
        // separator joins these lines into "first;second".
        Assert.Equal("first;second", variables["p_lines"]);
        Assert.Equal("second", variables["p_lines#"]);
    }

    [Fact]
    public void Output_for_a_variable_and_a_file_in_a_missing_folder_does_not_stall_a_chatty_program()
    {
        // seq 200000 writes a lot of output. The output file's folder does not exist, so writing
        // the output fails while the variable is also being filled.
        var (_, variables) = RunJob(_harness, ["p_error"],
        [
            Rule("chatty", StartProcess, ("file_path", "seq"), ("arguments", "200000"), ("wait_for_completion", "true"), ("wait_for_completion_timeout", "10000"),
                ("kill_process_after_timeout", "true"), ("save_output_to_var", "p_out"), ("redirect_output_to_file", Path.Combine(_harness.WorkFolder, "missing", "out.txt")),
                ("save_error_to", "p_error")),
        ]);

        Assert.StartsWith("Error starting process (or reading its output)!", variables["p_error"]);
        // The error must come from the output failure, not from the 10000 ms wait timing out.
        Assert.DoesNotContain("did not exit in time", variables["p_error"]);
    }

    [Fact]
    public void Missing_program_and_timeout_are_errors_and_a_started_process_is_found_and_killed()
    {
        // The start rule does not wait for completion, so sleep keeps running. The check and kill
        // rules then reach it through the pid saved in p_pid.
        var (_, variables) = RunJob(_harness, ["p_missing_error", "p_slow_error", "p_pid", "p_status"],
        [
            Rule("missing", StartProcess, ("file_path", "/no/such/program"), ("save_error_to", "p_missing_error")),
            Rule("slow", StartProcess, ("file_path", "sleep"), ("arguments", "30"), ("wait_for_completion", "true"), ("wait_for_completion_timeout", "300"),
                ("kill_process_after_timeout", "true"), ("save_error_to", "p_slow_error")),
            Rule("start", StartProcess, ("file_path", "sleep"), ("arguments", "30"), ("save_process_id_to", "p_pid")),
            Rule("check", CheckProcess, ("process_id", "{{p_pid}}"), ("save_status_to", "p_status")),
            Rule("kill", CheckProcess, ("process_id", "{{p_pid}}"), ("process_action", "kill")),
        ]);

        Assert.Contains("/no/such/program", variables["p_missing_error"]);
        // The 300 ms timeout ends the wait and, with kill_process_after_timeout, the sleep process
        // too; the error text states the timeout.
        Assert.Equal("Process did not exit in time. Timeout was 300 ms", variables["p_slow_error"]);
        Assert.Equal("running", variables["p_status"]);
        // A Linux process's /proc entry disappears once the process has exited. Polling for up to
        // 5 s confirms that the kill rule ended it.
        Assert.True(SpinWait.SpinUntil(() => !Directory.Exists("/proc/" + int.Parse(variables["p_pid"]!)), 5000));
    }
}
