/*
 * Runs the shared CheckXPathValue routine, with an XPath, a custom value and a custom relation, in
 * every file found for the backbones parameter. The parameters are read once. The backbone manager
 * then calls the lambda per file; the lambda loads the file into a navigator and namespace manager
 * and hands everything to CheckXPathValue. This variant has no hide_findings or save_error_to
 * parameter, so it passes false and an empty error variable to the check.
 */
using System.Collections.Generic;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.XmlGeneric
{
  public class CheckXPathValueBackbonesAction : IWorkflowExtensionAction
  {
    private readonly IWorkflowEngine _engine;
    private readonly IBackboneManager _backboneManager;
    private readonly ILogger<CheckXPathValueBackbonesAction> _logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
      "backbones",
      "xpath",
      "custom_value",
      "custom_relation",
      "xpath_ext_enum",
      "save_result_to",
      "report_load_problem",
      "findings_helper",
      "concat_chars",
      "parse_dtd",
      "namespaces",
      "database_subject_code",
      "database_item_id",
      "database_item_type"
    };

    public CheckXPathValueBackbonesAction(IWorkflowEngine engine, IBackboneManager backboneManager, ILogger<CheckXPathValueBackbonesAction> logger)
    {
      _engine = engine;
      _backboneManager = backboneManager;
      _logger = logger;
    }

    public string Id => ActionIds.CheckXPathValueBackbones.ToString();
    public string Category => "XML";
    public string Subject => "General";
    public string Name => "Check XPath Value (Backbones)";
    public string LicenseKey => "XML";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
      var backbones = parameters.GetParameterResolved("backbones", false);
      var xPath = parameters.GetParameterResolved("xpath");
      // custom_value is read twice, here with true as the second argument and again below with
      // false. CheckXPathValue receives both forms.
      var customValue = parameters.GetParameterResolved("custom_value", true);
      var customRelation = parameters.GetParameterResolved("custom_relation", false);
      var xPathExtEnum = parameters.GetParameterResolved("xpath_ext_enum", false);
      var saveResultTo = parameters.GetParameterResolved("save_result_to", false).Trim();
      var reportLoadProblem = _engine.BoolFromString(parameters.GetParameterResolved("report_load_problem", false, bool.FalseString));
      var findingsHelp = parameters.GetParameterResolved("findings_helper", false).Trim();
      var concatChars = parameters.GetParameterResolved("concat_chars", false);
      var parseDtd = _engine.BoolFromString(parameters.GetParameterResolved("parse_dtd"));
      var namespacesString = parameters.GetParameterResolved("namespaces", false);
      var databaseSubjectCode = parameters.GetParameterResolved("database_subject_code", false);
      var databaseItemId = parameters.GetParameterResolved("database_item_id", false);
      var databaseItemType = parameters.GetParameterResolved("database_item_type", false);

      // An empty or null xpath_ext_enum falls back to //item/value, so CheckXPathValue never
      // receives an empty expression for it.
      if (string.IsNullOrEmpty(xPathExtEnum))
      {
        xPathExtEnum = "//item/value";
      }

      var customValueUnhandled = parameters.GetParameterResolved("custom_value", false);

      // The iteration gets no hide flag and no error variable from this action: false, null and
      // false are passed.
      _backboneManager.ExecuteForEachBackboneOrMatchingFile(action, backbones, false, null, false, file =>
      {
        // Load problems are hidden unless report_load_problem is true, which defaults to false.
        // string.Empty is given as the error variable.
        if (!_backboneManager.TryGetXPathNavigatorAndNamespaceManager(action, file, parseDtd, string.Empty, !reportLoadProblem, out var nav, out var nsMgr, XmlHelper.ExtractNamespacesFromString(namespacesString)))
        {
          return;
        }

        // The literal false and string.Empty stand where the single-file action passes
        // hide_findings and save_error_to.
        WorkflowExtensionXmlGeneric.CheckXPathValue(action, _engine, _backboneManager, _logger, nav, nsMgr, file, xPath, customValue, customValueUnhandled, customRelation, xPathExtEnum, saveResultTo, findingsHelp, concatChars, false, string.Empty,databaseSubjectCode, databaseItemId, databaseItemType);
      });
    }
  }
}
