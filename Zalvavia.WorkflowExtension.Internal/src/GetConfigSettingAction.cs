/*
 * Reads a string setting from the engine configuration by key and stores it in a result variable,
 * passing default_value to the lookup as well. Both a key and a result variable name are required;
 * if either is blank, HandleError is called and the method returns. The success variable becomes a
 * bool saying whether a non-empty value was obtained. An empty value leaves the result variable
 * untouched.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Internal;

public class GetConfigSettingAction: IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<GetConfigSettingAction> _logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "setting_key",
        "save_result_to",
        "save_success_to",
        "save_errors_to",
        "report_errors",
        "default_value"
    };

    public GetConfigSettingAction(
        IWorkflowEngine engine,
        ILogger<GetConfigSettingAction> logger
    )
    {
        _engine = engine;
        _logger = logger;
    }
    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var key = parameters.GetParameterResolved("setting_key");
        // The default is trimmed, so a whitespace-only default behaves like no default.
        var defaultValue = parameters.GetParameterResolved("default_value").Trim();
        var resultVariable = parameters.GetParameterResolved("save_result_to").Trim();
        var successVariable = parameters.GetParameterResolved("save_success_to").Trim();
        var errorVariable = parameters.GetParameterResolved("save_errors_to").Trim();
        var reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_errors", defaultValue: "false"));


        // Only this check uses the trimmed key. Config.Get receives the key exactly as resolved.
        if (string.IsNullOrEmpty(key.Trim()))
        {
            _engine.HandleError(
                action, 
                successVariable, 
                errorVariable, 
                reportError, 
                string.Empty,
                "No setting key specified"
            );

            return;
        }

        if (string.IsNullOrEmpty(resultVariable.Trim()))
        {
            _engine.HandleError(
                action, 
                successVariable, 
                errorVariable, 
                reportError, 
                string.Empty,
                "No result variable specified"
            );

            return;
        }

        // The lookup reads the value as a string, with the trimmed default passed alongside the
        // key.
        var settingValue = _engine.Config.Get<string>(key, defaultValue);

        if (!string.IsNullOrEmpty(successVariable))
        {
            // Stored as a bool, not as the string "true" used by several other actions. It is
            // false when the value is empty.
            _engine.SetVariable(successVariable, !string.IsNullOrEmpty(settingValue));
        }

        // Example: if the lookup returns "" because the default is blank, success becomes false
        // and any earlier value of the result variable remains. Callers should therefore check the
        // success variable rather than the result.
        if (!string.IsNullOrEmpty(settingValue))
        {
            _engine.SetVariable(resultVariable, settingValue);
        }
    }

    public string Id { get; } = ActionIds.GetConfigSetting.ToString();
    public string Category { get; } = "Internal";
    public string Subject { get; } = "Job Control";
    public string Name { get; } = "Get Config Setting";
    public string LicenseKey { get; } = "General";
}
