/*
 * Runs a PowerShell script as a workflow action, in one of two ways, and reports back through
 * workflow variables. PowerShellSimplifiedAction starts an external powershell.exe or pwsh process
 * and passes the action's extra parameters as quoted command-line arguments. It reads the process
 * output on pool threads while the calling thread waits with a timeout.
 * PowerShellSimplifiedHostedAction runs the script in an in-process runspace built on MyHost,
 * first importing this assembly as a module, and stops the pipeline when the timeout expires. Both
 * set the success variable to False before running, resolve the script through
 * WorkflowExtensionPowerShell, decrypt parameters whose names contain "password" or "pwd", and
 * write result, error and success variables only when their names are given.
 */
using System.Diagnostics;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Text;
using System.Text.RegularExpressions;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.PowerShell;

/// <summary>
/// Runs the script in a separate PowerShell process, and so also declares kill_after_timeout and
/// use_profile, which the hosted variant does not.
/// </summary>
public class PowerShellSimplifiedAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<PowerShellSimplifiedAction> _logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string> {
        ParameterNames.ScriptFile, ParameterNames.Script, ParameterNames.InteractiveMode, ParameterNames.TimeoutMilliseconds,
        ParameterNames.SaveResultTo, ParameterNames.ReportError, ParameterNames.SaveErrorTo, ParameterNames.SaveSuccessTo, ParameterNames.ProgressText,
        ParameterNames.KillAfterTimeout, ParameterNames.UseProfile
    };

    public PowerShellSimplifiedAction(IWorkflowEngine engine, ILogger<PowerShellSimplifiedAction> logger)
    {
        _engine = engine;
        _logger = logger;
    }

    public string Id => ActionIds.PowerShellSimplified;
    public string Category => "Custom Rules";
    public string Subject => "Scripting";
    public string Name => "Powershell, simplified";
    public string? LicenseKey => "PowerShell";

    /// <summary>
    /// Reads every setting first, then builds the argument string, starts the process and blocks
    /// until it exits or the timeout passes. The success variable becomes True only when the
    /// process exits in time; the exit code is not checked.
    /// </summary>
    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        // Get first, so they can be added to the reports
        var reportError = _engine.BoolFromString(parameters.GetParameterResolved(ParameterNames.ReportError, false, "false"));
        var saveErrorTo = parameters.GetParameterResolved(ParameterNames.SaveErrorTo).Trim();
        var saveSuccessTo = parameters.GetParameterResolved(ParameterNames.SaveSuccessTo).Trim();
        var saveResultTo = parameters.GetParameterResolved(ParameterNames.SaveResultTo).Trim();
        var useProfile = _engine.BoolFromString(parameters.GetParameterResolved(ParameterNames.UseProfile, false, "false"));
        var interactiveMode = _engine.BoolFromString(parameters.GetParameterResolved(ParameterNames.InteractiveMode, false, "false"));
        var consoleStyle = parameters.GetParameterResolved(ParameterNames.ConsoleStyle, false, "Hidden");
        var progressText = parameters.GetParameterResolved(ParameterNames.ProgressText);
        var killAfterTimeout = _engine.BoolFromString(parameters.GetParameterResolved(ParameterNames.KillAfterTimeout, false, "false"));
        var timeout = parameters.GetParameterResolved(ParameterNames.TimeoutMilliseconds);
        // A missing or non-numeric timeout becomes Int32.MaxValue milliseconds, about 24.8 days,
        // so WaitForExit effectively waits without limit.
        if(!int.TryParse(timeout, out var timeOut))
            timeOut = Int32.MaxValue;
        // Set to False up front, so an early return for a missing script, or a timeout, leaves the
        // variable False.
        if (!String.IsNullOrEmpty(saveSuccessTo))
            _engine.SetVariable(saveSuccessTo, Boolean.FalseString);

        // Get cmdlet script path
        var script = WorkflowExtensionPowerShell.GetScriptFromParameters(_engine, parameters, out bool isInline);
        // With no script there is nothing to run, and the result and error variables are left
        // untouched.
        if (String.IsNullOrEmpty(script))
            return;

        // Default
        if (String.IsNullOrEmpty(consoleStyle))
            consoleStyle = "Hidden";

        // Prepare command line/script parameters
        var reservedParameters = new List<string>();
        // Entries here configure the action and are never forwarded to the script; incoming names
        // are lowercased before the comparison, so the entries must be lowercase.
        reservedParameters.AddRange(ParameterNames.PowerShellParameters);
        reservedParameters.Add(ParameterNames.ConsoleStyle);
        reservedParameters.Add("save_rule_failed_to");
        reservedParameters.Add(ParameterNames.KillAfterTimeout);
        reservedParameters.Add(ParameterNames.UseProfile);
        reservedParameters.Add("error_separator");

        var commandLineParams = new List<string>();
        // Every other parameter becomes "-Name value", with the name in its original casing. For
        // example, Target = C:\out\ with a script file gives -Target "C:\out\\".
        foreach (var parameter in parameters.Names)
            if (!reservedParameters.Contains(parameter.ToLower()))
            {
                string value = parameters.GetParameterResolved(parameter);
                // Parameter names containing "password" or "pwd" in any casing hold encrypted
                // values, which are decrypted before being put on the command line.
                if (parameter.ToLower().Contains("password") || parameter.ToLower().Contains("pwd"))
                    value = _engine.Decrypt(value);
                commandLineParams.Add("-" + parameter + " " + QuoteArgument(value, isInline));
            }
        var commandLineParamString = string.Join(' ', commandLineParams);

        // Prepare command
        WorkflowExtensionPowerShell.SetProgressInfo(_engine, action, progressText, script);

        Process p = new Process();
        p.StartInfo.RedirectStandardOutput = true;
        p.StartInfo.RedirectStandardError = !String.IsNullOrEmpty(saveErrorTo);
        // -WindowStyle is added only on Windows; on other systems console_style affects only the
        // ProcessStartInfo settings below.
        var windowStyle = OperatingSystem.IsWindows() ? "-WindowStyle " + consoleStyle : "";
        p.StartInfo.Arguments =
            (!useProfile ? "-NoProfile " : " ") +
            (!interactiveMode ? "-NonInteractive " : " ") +
            windowStyle;
        // An inline script is passed after -Command as one quoted argument, and the parameter
        // strings after it were built as PowerShell literals for that case. A script file path is
        // wrapped in plain double quotes without escaping.
        if (isInline)
            p.StartInfo.Arguments += " -Command " + QuoteArgument(script, false) + " " + commandLineParamString;
        else
            p.StartInfo.Arguments += " -File \"" + script + "\" " + commandLineParamString;
        p.StartInfo.FileName = OperatingSystem.IsWindows() ? "powershell.exe" : "pwsh";
        p.StartInfo.UseShellExecute = false;
        // This Enum.TryParse overload is case-sensitive, so "hidden" or an unknown name falls back
        // to Hidden. Only Hidden sets CreateNoWindow.
        if (!Enum.TryParse(consoleStyle, out ProcessWindowStyle windowStyleResult))
            windowStyleResult = ProcessWindowStyle.Hidden;
        p.StartInfo.WindowStyle = windowStyleResult;
        p.StartInfo.CreateNoWindow = p.StartInfo.WindowStyle.Equals(ProcessWindowStyle.Hidden);

        // Execute
        bool isThreadStarted = false;
        // Shared with the reader threads: both stream readers and the timeout branch append to it.
        string error = "";
        p.Start();
        bool isErrorOutputComplete = false;
        // stderr is redirected, and therefore read, only when save_error_to is set. Otherwise its
        // completion flag starts as true, so the wait loop below does not wait on it.
        if (!String.IsNullOrEmpty(saveErrorTo))
            ThreadPool.QueueUserWorkItem(state => {
                try
                {
                    string line = p.StandardError.ReadLine();
                    while (line != null)
                    {
                        // Lines are joined without a separator, so "a" then "b" gives "ab". The
                        // variable is updated after every line, so partial error text is kept even
                        // if the script later times out.
                        error += line;
                        _engine.SetVariable(saveErrorTo, error);
                        _logger.LogError(line);
                        line = p.StandardError.ReadLine();
                    }
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Error binding to error output");
                }
                finally
                {
                    // Set in finally so the main thread's wait loop ends even when reading throws.
                    isErrorOutputComplete = true;
                }
            });
        else
            isErrorOutputComplete = true;
        bool isOutputComplete = false;
        ThreadPool.QueueUserWorkItem(o => {
            try
            {
                // Set before the blocking read, because the main thread polls this flag before it
                // calls WaitForExit.
                isThreadStarted = true;
                // ReadToEnd blocks until the process closes stdout, and the whole text goes into
                // save_result_to in a single write.
                string text = p.StandardOutput.ReadToEnd();
                if (!String.IsNullOrEmpty(saveResultTo))
                {
                    _engine.SetVariable(saveResultTo, text);
                }
            }
            catch(Exception ex)
            {
                isThreadStarted = true;
                _logger.LogError(ex, "Error executing script!");
                // A read failure appends "Error executing script:" and the message to any stderr
                // text, separated by a space, and reports a finding when report_error is set.
                error += (String.IsNullOrEmpty(error) ? "" : " ") + "Error executing script:" + ex.Message;
                if (!String.IsNullOrEmpty(saveErrorTo))
                    _engine.SetVariable(saveErrorTo, error);
                if (reportError)
                    _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rule_error_processing"), false, false, false, new string[] {
                        "Error executing script:" + ex.Message
                    });
            }
            finally
            {
                isOutputComplete = true;
            }
        });
        // Polls in 100 ms steps until the stdout reader thread is running, so the process is not
        // waited on before its output is being drained.
        while (!isThreadStarted)
        {
            Thread.Sleep(100);
        }

        // WaitForExit returns false when the timeout elapses while the process is still running.
        if (p.WaitForExit(timeOut))
        {
            // Success message
            if (!String.IsNullOrEmpty(saveSuccessTo))
                _engine.SetVariable(saveSuccessTo, Boolean.TrueString);

            // Workaround for threading issue with Process and read outputs, the debug output must be completed before proceeding
            // https://stackoverflow.com/questions/18280908/system-diagnostics-process-no-end-with-standard-output-error-readline
            while (!isOutputComplete || !isErrorOutputComplete)
                Thread.Sleep(100);
        }
        else
        {
            // Timeout
            if (killAfterTimeout)
            {
                try
                {
                    p.Kill();
                }
                catch { }
            }
            string errorMessage = "The script did not exit in time. Timeout was " + timeout + " ms";
            _logger.LogError(errorMessage);
            // The timeout message is appended, space-separated, to any stderr text collected so
            // far. The success variable keeps the False set at the start.
            error += (String.IsNullOrEmpty(error) ? "" : " ") + errorMessage;
            if (!String.IsNullOrEmpty(saveErrorTo))
                _engine.SetVariable(saveErrorTo, error);
            if (reportError)
                _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rule_error_processing"), false, false, false, new string[] {
                    errorMessage
                });
        }
    }

    /// <summary>
    /// Produces a single double-quoted command-line argument. Backslashes that precede a quote or
    /// the closing quote are doubled, and embedded quotes are escaped; null is treated as empty and
    /// gives "". For example, a\"b becomes "a\\\"b".
    /// </summary>
    private static string QuoteArgument(string? value, bool isInline)
    {
        value ??= string.Empty;
        // Inline commands are parsed as PowerShell code, so pass values as literal strings
        if (isInline)
            value = "'" + Regex.Replace(value, "['\u2018\u2019\u201A\u201B]", "$0$0") + "'";

        var quoted = new StringBuilder("\"");
        int backslashes = 0;
        foreach (var c in value)
        {
            if (c == '\\')
            {
                backslashes++;
                continue;
            }
            // Pending backslashes before a double quote are doubled plus one, so the quote itself
            // is escaped. Before any other character they are emitted unchanged.
            quoted.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
            quoted.Append(c);
            backslashes = 0;
        }
        // Trailing backslashes are doubled so the closing quote is not escaped; C:\dir\ becomes
        // "C:\dir\\".
        quoted.Append('\\', backslashes * 2);
        quoted.Append('"');
        return quoted.ToString();
    }
}

/// <summary>
/// Runs the script inside this process through a PowerShell runspace, and takes results from the
/// pipeline's output objects rather than from console text.
/// </summary>
public class PowerShellSimplifiedHostedAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<PowerShellSimplifiedHostedAction> _logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string> {
        ParameterNames.ScriptFile, ParameterNames.Script, ParameterNames.InteractiveMode, ParameterNames.TimeoutMilliseconds,
        ParameterNames.SaveResultTo, ParameterNames.ReportError, ParameterNames.SaveErrorTo, ParameterNames.SaveSuccessTo, ParameterNames.ProgressText
    };

    public PowerShellSimplifiedHostedAction(IWorkflowEngine engine, ILogger<PowerShellSimplifiedHostedAction> logger)
    {
        _engine = engine;
        _logger = logger;
    }

    public string Id => ActionIds.PowerShellSimplifiedHosted;
    public string Category => "Custom Rules";
    public string Subject => "Scripting";
    public string Name => "Powershell, simplified, hosted";
    public string? LicenseKey => "PowerShell";

    /// <summary>
    /// Builds a parameter dictionary, runs GetPsResults on a pool thread and blocks on its result.
    /// The timeout is enforced by cancelling a token that stops the pipeline.
    /// </summary>
    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        // Get first, so they can be added to the reports
        var reportError = _engine.BoolFromString(parameters.GetParameterResolved(ParameterNames.ReportError, false, "false"));
        var saveErrorTo = parameters.GetParameterResolved(ParameterNames.SaveErrorTo).Trim();
        var saveSuccessTo = parameters.GetParameterResolved(ParameterNames.SaveSuccessTo).Trim();
        var saveResultTo = parameters.GetParameterResolved(ParameterNames.SaveResultTo).Trim();
        var progressText = parameters.GetParameterResolved(ParameterNames.ProgressText);
        var timeout = parameters.GetParameterResolved(ParameterNames.TimeoutMilliseconds);
        if(!int.TryParse(timeout, out var timeOut))
            timeOut = Int32.MaxValue;
        if (!String.IsNullOrEmpty(saveSuccessTo))
            _engine.SetVariable(saveSuccessTo, Boolean.FalseString);

        // Get cmdlet script path
        var script = WorkflowExtensionPowerShell.GetScriptFromParameters(_engine, parameters, out bool isInline);
        if (String.IsNullOrEmpty(script))
            return;

        // Prepare command line/script parameters
        var reservedParameters = new List<string>();
        reservedParameters.AddRange(ParameterNames.PowerShellParameters);
        reservedParameters.Add(ParameterNames.ConsoleStyle);
        reservedParameters.Add("save_rule_failed_to");

        Dictionary<string, object> commandLineParamsPs = new Dictionary<string, object>();
        foreach (var parameter in parameters.Names)
            if (!reservedParameters.Contains(parameter.ToLower()))
            {
                string value = parameters.GetParameterResolved(parameter);
                if (parameter.ToLower().Contains("password") || parameter.ToLower().Contains("pwd"))
                    value = _engine.Decrypt(value);
                // Values are passed as strings keyed by the original parameter name, and
                // AddParameters later binds them as named parameters.
                commandLineParamsPs.Add(parameter, value);
            }

        // Prepare command
        WorkflowExtensionPowerShell.SetProgressInfo(_engine, action, progressText, script);

        try
        {
            // Creates a fresh host, runspace and PowerShell instance for each run, all disposed on
            // exit. Registering ps.Stop on the token makes the timeout interrupt a running
            // pipeline.
            async Task<PSDataCollection<PSObject>> GetPsResults(CancellationToken cancellationToken)
            {
                MyHost host = new MyHost();
                using (Runspace runspace = RunspaceFactory.CreateRunspace(host))
                {
                    runspace.Open();
                    using (System.Management.Automation.PowerShell ps = System.Management.Automation.PowerShell.Create())
                    {
                        await using (cancellationToken.Register(ps.Stop))
                        {
                            ps.Runspace = runspace;

                            // Importing the executing assembly makes the cmdlets defined in it,
                            // such as Get-BatchService, available to the script.
                            ps
                                .AddCommand("Import-Module")
                                .AddParameter("Assembly", System.Reflection.Assembly.GetExecutingAssembly());
                            await ps.InvokeAsync();
                            // Clears the import command so that the next invocation runs only the
                            // script.
                            ps.Commands.Clear();

                            // AddScript treats the text as PowerShell code, while AddCommand
                            // treats it as a command name or script path.
                            if (isInline)
                                ps.AddScript(script).AddParameters(commandLineParamsPs);
                            else
                                ps.AddCommand(script).AddParameters(commandLineParamsPs);

                            // If the timeout fired during runspace setup or the import, this stops
                            // the run with OperationCanceledException before the script starts.
                            cancellationToken.ThrowIfCancellationRequested();
                            return await ps.InvokeAsync();
                        }
                    }
                }
            }

            try
            {
                using (CancellationTokenSource tokenSource = new CancellationTokenSource())
                {
                    // The clock starts before the task is queued, so runspace creation and the
                    // module import count against the timeout.
                    tokenSource.CancelAfter(timeOut);

                    var cancellationToken = tokenSource.Token;
                    // Passing the token to Task.Run also cancels the task if it has not started by
                    // the time the timeout fires.
                    var resultsTask = Task.Run(() => GetPsResults(cancellationToken), cancellationToken);
                    bool isSuccess = true;
                    // Result blocks and rethrows task failures wrapped in AggregateException,
                    // which is why the timeout filter below inspects InnerException.
                    foreach (var res in resultsTask.Result)
                        try
                        {
                            // Each output object's text is written to save_result_to. An exception
                            // here sets success to False, puts its message in the error variable
                            // and clears isSuccess.
                            if (!String.IsNullOrEmpty(saveResultTo))
                                _engine.SetVariable(saveResultTo, res.ToString());
                            if (!String.IsNullOrEmpty(saveSuccessTo))
                                _engine.SetVariable(saveSuccessTo, Boolean.TrueString);
                        }
                        catch(Exception ex)
                        {
                            if (reportError)
                                _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rule_error_processing"), false, false, false, new string[] {
                                    ex.Message
                                });
                            _logger.LogError("Script did not return a valid result: {message}", ex.Message);
                            _logger.LogError(res?.ToString());
                            if (!String.IsNullOrEmpty(saveErrorTo))
                                _engine.SetVariable(saveErrorTo, ex.Message);
                            if (!String.IsNullOrEmpty(saveSuccessTo))
                                _engine.SetVariable(saveSuccessTo, Boolean.FalseString);
                            isSuccess = false;
                        }
                    // An empty result collection skips the loop and still counts as success.
                    if (isSuccess)
                        if (!String.IsNullOrEmpty(saveSuccessTo))
                            _engine.SetVariable(saveSuccessTo, Boolean.TrueString);
                }
            }
            catch (Exception e) when (e.InnerException is PipelineStoppedException || e.InnerException is OperationCanceledException) // Timeout
            {
                // PipelineStoppedException comes from ps.Stop interrupting a running script.
                // OperationCanceledException comes from ThrowIfCancellationRequested or from a
                // cancelled Task.Run.
                string errorMessage = "The script did not exit in time. Timeout was " + timeout + " ms";
                _logger.LogError(errorMessage);
                if (!String.IsNullOrEmpty(saveSuccessTo))
                    _engine.SetVariable(saveSuccessTo, Boolean.FalseString);
                if (!String.IsNullOrEmpty(saveErrorTo))
                    _engine.SetVariable(saveErrorTo, errorMessage);
                if (reportError)
                    _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rule_error_processing"), false, false, false, new string[] {
                        errorMessage
                    });
            }
        }
        catch(Exception ex)
        {
            // Any other failure lands here, for example a command that cannot be found or a
            // runspace that fails to open. save_success_to keeps the False set at the start.
            if (reportError)
                _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rule_error_processing"), false, false, false, new string[] {
                    ex.Message
                });
            _logger.LogError(ex.Message);
            if (!String.IsNullOrEmpty(saveErrorTo))
                _engine.SetVariable(saveErrorTo, ex.Message);
        }
    }
}

/// <summary>
/// Since a runspace needs a PSHost host, you need to create your own. Here is a very simple implementation.
/// </summary>
internal class MyHost : System.Management.Automation.Host.PSHost
{
    /// <summary>
    /// Cultures are captured from the thread that constructs the host and are returned unchanged
    /// for the host's lifetime.
    /// </summary>
    private readonly System.Globalization.CultureInfo _originalCultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
    private readonly System.Globalization.CultureInfo _originalUiCultureInfo = System.Threading.Thread.CurrentThread.CurrentUICulture;
    /// <summary>
    /// A new identity for every instance, which means one per hosted run.
    /// </summary>
    private readonly System.Guid _myId = System.Guid.NewGuid();

    public override System.Globalization.CultureInfo CurrentCulture
    {
        get { return _originalCultureInfo; }
    }

    public override System.Globalization.CultureInfo CurrentUICulture
    {
        get { return _originalUiCultureInfo; }
    }

    public override Guid InstanceId
    {
        get { return _myId; }
    }

    public override String Name
    {
        get { return "MySampleConsoleHostImplementation"; }
    }

    public override System.Management.Automation.Host.PSHostUserInterface UI
    {
        // No user interface object is supplied; null! only suppresses the nullable warning.
        get { return null!; }
    }

    public override Version Version
    {
        get { return new Version(1, 0, 0, 0); }
    }

    /// <summary>
    /// Nested prompts are not supported; both prompt methods throw NotImplementedException.
    /// </summary>
    public override void EnterNestedPrompt()
    {
        throw new NotImplementedException("The method or operation is not implemented.");
    }

    public override void ExitNestedPrompt()
    {
        throw new NotImplementedException("The method or operation is not implemented.");
    }

    public override void NotifyBeginApplication()
    {

    }

    public override void NotifyEndApplication() {}

    /// <summary>
    /// Exit requests are ignored, so a script calling exit does not end the host.
    /// </summary>
    public override void SetShouldExit(int exitCode) {}
}
