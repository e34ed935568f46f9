/*
 * Collects list-valued attributes from every parameter whose name starts with attribute_ and hands
 * them to the engine's reporting in a single AddAttributes call. Each value has the form key=list,
 * where the list is split on a separator that defaults to #|#. When a key appears in several
 * parameters, its values are merged in the order the parameter names are listed. The success
 * variable is reset to False and the error variable to an empty string before any work, and
 * success becomes True only after AddAttributes returns.
 */
using Microsoft.Extensions.Logging;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.Internal;

public class AddContextAttributesAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<AddContextAttributesAction> _logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string> {
        "attribute_1",
        "separator",
        "save_success_to",
        "save_error_to",
        "report_error"
    };

    public AddContextAttributesAction(IWorkflowEngine engine, ILogger<AddContextAttributesAction> logger)
    {
        _engine = engine;
        _logger = logger;
    }

    public string Id => ActionIds.AddContextAttributes.ToString();

    public string Category => "Internal";

    public string Subject => "Reporting";

    public string Name => "Add Context Attributes";

    public string LicenseKey => "General";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string splitter = parameters.GetParameterResolved("separator", false, string.Empty);
        string success = parameters.GetParameterResolved("save_success_to", false, string.Empty);
        string error = parameters.GetParameterResolved("save_error_to", false, string.Empty);
        bool reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));

        if (String.IsNullOrEmpty(splitter))
        {
            splitter = "#|#";
        }

        if (!String.IsNullOrEmpty(success))
        {
            _engine.SetVariable(success, bool.FalseString);
        }

        if (!String.IsNullOrEmpty(error))
        {
            _engine.SetVariable(error, "");
        }

        try
        {
            Dictionary<string, string[]> attributes = [];

            foreach (var paramName in parameters.Names)
            {
                if (paramName.StartsWith("attribute_"))
                {
                    string attrValue = parameters.GetParameterResolved(paramName, false, string.Empty);

                    // A value without '=' is logged and skipped without failing the action, so the
                    // success variable can still become True.
                    if (!attrValue.Contains('='))
                    {
                        _logger.LogError($"No '=' found in value '{attrValue}' for parameter '{paramName}'.");
                        continue;
                    }

                    // Only the first '=' splits the value, so a=b=c gives key a and value b=c. The
                    // key is not trimmed, which makes "a " and "a" different keys.
                    string[] defParts = attrValue.Split(['='], 2);
                    if (defParts.Length == 2)
                    {
                        string key = defParts[0];
                        // Empty entries are dropped. With the default separator, k=x#|##|#y gives
                        // [x, y], and k= gives an empty array.
                        string[] vals = defParts[1].Split([splitter], StringSplitOptions.RemoveEmptyEntries);

                        if (attributes.ContainsKey(key))
                        {
                            // A repeated key appends to its values: attribute_1 set to k=x and
                            // attribute_2 set to k=y give k -> [x, y].
                            attributes[key] = [.. attributes[key].Concat(vals)];
                        }
                        else
                        {
                            attributes.Add(key, vals);
                        }
                    }
                }
            }

            _engine.Reporting.AddAttributes(attributes);

            if (!String.IsNullOrEmpty(success))
            {
                _engine.SetVariable(success, bool.TrueString);
            }
        }
        catch (Exception e)
        {
            _engine.HandleError(action, success, error, reportError, string.Empty, _engine.Localization.AddWrapper("i18n_txt_rpt_internal_error_adding_context_attributes"), e);
        }
    }
}
