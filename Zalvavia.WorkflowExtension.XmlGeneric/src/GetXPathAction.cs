/*
 * Selects a node relative to the loop variable's XmlNode, builds an XPath string for it with
 * XmlHelper.GetXPathFromNavCursor, and stores that string in a variable. The success variable is
 * set to "true" before any work starts. Failures, including a missing result variable name, go
 * through _engine.HandleError together with the success and error variable names. Unless
 * ignore_root is true, the stored path always starts with '/'.
 */
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using System.Xml;

namespace Zalvavia.Workflow.Extension.XmlGeneric
{
    public class GetXPathAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        public IEnumerable<string> Parameters { get; } = new HashSet<string>() { "xml_file", "xpath", "parse_dtd", "save_result_to_variable", "save_error_to", "hide_findings", "save_success_to", "loop_var_name" };

        public GetXPathAction(IWorkflowEngine engine)
        {
            _engine = engine;
        }

        public string Id
        {
            get
            {
                return ActionIds.GetXPath.ToString();
            }
        }

        public string Category
        {
            get
            {
                return "XML";
            }
        }

        public string Subject
        {
            get
            {
                return "Loop context";
            }
        }

        public string Name
        {
            get
            {
                return "Loop Context: Get XPath";  //your extension name
            }
        }

        public string LicenseKey
        {
            get
            {
                return "XML";
            }
        }

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            var xpath = parameters.GetParameterResolved("xpath");
            var saveAs = parameters.GetParameterResolved("save_result_to_variable").Trim();
            var errorTo = parameters.GetParameterResolved("save_error_to");
            var saveSuccessTo = parameters.GetParameterResolved("save_success_to");
            var hideFindings = _engine.BoolFromString(parameters.GetParameterResolved("hide_findings", false, bool.FalseString));
            var loopVarName = parameters.GetParameter("loop_var_name", "loop_variable")?.Trim();
            // ignore_root is not among the names in Parameters. It defaults to false.
            var ignoreRoot = _engine.BoolFromString(parameters.GetParameterResolved("ignore_root", false, bool.FalseString));

            if (string.IsNullOrEmpty(loopVarName)) loopVarName = "loop_variable";

            // The success flag is written before the work runs, so a later failure leaves it to
            // HandleError to record the outcome.
            if (!string.IsNullOrEmpty(saveSuccessTo)) _engine.SetVariable(saveSuccessTo, "true");

            if (!string.IsNullOrEmpty(saveAs))
            {
                try
                {
                    // If nothing is stored under the loop name, the navigator is null. In that
                    // case null reaches GetXPathFromNavCursor.
                    var loopNodeNavigator = ((XmlNode?)parameters.ModParams.GetParameterRaw(loopVarName))?.CreateNavigator();
                    // For a navigator created from an XmlNode, UnderlyingObject is the selected
                    // XmlNode. It is null when the XPath matches nothing.
                    var selectedObject = loopNodeNavigator?.SelectSingleNode(xpath)?.UnderlyingObject;
                    var res = XmlHelper.GetXPathFromNavCursor(selectedObject, "");
                    try
                    {
                        // Everything before the first '/' is cut off. For example, "root/a/b"
                        // becomes "/a/b", and "/root/a" is unchanged because IndexOf returns 0.
                        if (ignoreRoot)
                        {
                            var path = res;
                            res = path.Substring(path.IndexOf('/'));
                        }
                    }
                    catch
                    {
                        // With no '/', IndexOf returns -1 and Substring throws, so the result
                        // becomes an empty string instead of failing the action.
                        res = "";
                    }

                    // A leading slash is added only when ignore_root is off, so "root/a" becomes
                    // "/root/a". An empty result becomes "/".
                    if (!ignoreRoot && !res.StartsWith("/"))
                    {
                        res = "/" + res;
                    }

                    _engine.SetVariable(saveAs, res);
                }
                catch (Exception e)
                {
                    // Any other exception is passed to HandleError. Findings are requested unless
                    // hide_findings is set.
                    _engine.HandleError(action, saveSuccessTo, errorTo, !hideFindings, "", "Error", e);
                }
            }
            else
            {
                // If no result variable name is given, nothing is computed, and the localized
                // missing-variable message goes to HandleError without an exception.
                _engine.HandleError(action, saveSuccessTo, errorTo, !hideFindings, "", _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_error_missing_variable_to_save_result", "Missing variable to store result"), null);
            }

        }
    }
}
