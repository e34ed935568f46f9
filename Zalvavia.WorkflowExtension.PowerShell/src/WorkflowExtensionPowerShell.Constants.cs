/*
 * Holds the action parameter names, all lowercase snake case, because the actions lowercase
 * incoming names before comparing them with these.
 */
namespace Zalvavia.Workflow.Extension.PowerShell;

public static class ParameterNames
{
    public const string ConsoleStyle = "console_style";
    public const string EvConsoleStyle = "ev_console_style";
    public const string EvScriptFile = "ev_script_file";
    public const string EvUseProfile = "ev_use_profile";
    public const string EvInteractiveMode = "ev_interactive_mode";
    public const string EvProgressText = "ev_progress_text";
    public const string HideErrorFromReport = "hide_error_from_report";
    public const string InteractiveMode = "interactive_mode";
    public const string KillAfterTimeout = "kill_after_timeout";
    public const string ProgressText = "progress_text";
    public const string ReportError = "report_error";
    public const string SaveErrorTo = "save_error_to";
    public const string SaveResultTo = "save_result_to";
    public const string SaveSuccessTo = "save_success_to";
    public const string Script = "script";
    public const string ScriptFile = "script_file";
    public const string TimeoutMilliseconds = "timeout_milliseconds";
    public const string UseProfile = "use_profile";

    /// <summary>
    /// These are the nine keys that both actions declare and withhold from the script's own
    /// parameters. The process action also withholds console_style, kill_after_timeout, use_profile
    /// and two literal names.
    /// </summary>
    public static readonly string[] PowerShellParameters = {
        ScriptFile, Script, InteractiveMode, TimeoutMilliseconds,
        SaveResultTo, ReportError, SaveErrorTo, SaveSuccessTo, ProgressText
    };
}
