/*
 * Keys the actions read through GetParameterResolved; each string value is the key a workflow
 * definition must use.
 */
namespace Zalvavia.Workflow.Extension.Processes;

public static class ParameterNames
{
	public const string Arguments = "arguments";
	public const string FilePath = "file_path";
	/// <summary>
	/// Takes effect only when wait_for_completion is set and the timeout elapses before the process
	/// exits.
	/// </summary>
	public const string KillProcessAfterTimeout = "kill_process_after_timeout";
	public const string ProcessAction = "process_action";
	public const string ProcessId = "process_id";
	public const string ProcessName = "process_name";
	public const string RedirectOutputToFile = "redirect_output_to_file";
	public const string SaveErrorTo = "save_error_to";
	public const string SaveOutputToVar = "save_output_to_var";
	/// <summary>
	/// Placed between consecutive stdout lines collected into save_output_to_var.
	/// </summary>
	public const string SaveOutputToVarLineSeparator = "save_output_to_var_line_separator";
	/// <summary>
	/// StartProcessAction reads this with a default of "false"; when it is true, the decrypted
	/// password is logged.
	/// </summary>
	public const string ShowDecryptedPasswordInLog = "show_decrypted_password_in_log";
	public const string SaveProcessIdTo = "save_process_id_to";
	public const string SaveStatusTo = "save_status_to";
	public const string UseShellExecute = "use_shell_execute";
	public const string UserDomain = "user_domain";
	public const string UserName = "user_name";
	public const string UserPassword = "user_password";
	public const string Verb = "verb";
	public const string WaitForCompletion = "wait_for_completion";
	/// <summary>
	/// Milliseconds; a value that cannot be parsed falls back to -1, which waits with no limit.
	/// </summary>
	public const string WaitForCompletionTimeout = "wait_for_completion_timeout";
	public const string WindowStyle = "window_style";
	public const string WorkingDirectory = "working_directory";
}
