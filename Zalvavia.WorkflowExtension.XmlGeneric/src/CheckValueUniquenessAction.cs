/*
 * Checks the values an XPath selects in one XML file for uniqueness; the shared CheckUniqueness
 * routine does the comparison and the reporting. Execute reads all parameters first. It then turns
 * the xml_file value into an index file through the backbone manager and loads that file into an
 * XPath navigator with a namespace manager. Only after both steps succeed does it call
 * CheckUniqueness, and either step can end the action without further output from this class.
 */
using System.Collections.Generic;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.XmlGeneric
{
  public class CheckValueUniquenessAction : IWorkflowExtensionAction
  {
    private readonly IWorkflowEngine _engine;
    private readonly IBackboneManager _backboneManager;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
      "xml_file",
      "xpath",
      "parse_dtd",
      "report_missing_file",
      "findings_helper",
      "hide_findings",
      "save_error_to",
      "namespaces",
      "save_result_to",
      "database_subject_code",
      "database_item_id",
      "database_item_type"
    };

    public CheckValueUniquenessAction(IWorkflowEngine engine, IBackboneManager backboneManager)
    {
      _engine = engine;
      _backboneManager = backboneManager;
    }

    public string Id => ActionIds.CheckValueUniqueness.ToString();
    public string Category => "XML";
    public string Subject => "General";
    public string Name => "Check value uniqueness";
    public string LicenseKey => "XML";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
      var file = parameters.GetParameterResolved("xml_file");
      var xpath = parameters.GetParameterResolved("xpath");
      var parseDtd = _engine.BoolFromString(parameters.GetParameterResolved("parse_dtd"));
      var namespaces = parameters.GetParameterResolved("namespaces", false);
      var findingsHelp = parameters.GetParameterResolved("findings_helper", false).Trim();
      var hideFindings = _engine.BoolFromString(parameters.GetParameterResolved("hide_findings", false, bool.FalseString));
      var saveErrorTo = parameters.GetParameterResolved("save_error_to", false);
      var saveResultTo = parameters.GetParameterResolved("save_result_to", false);
      var databaseSubjectCode = parameters.GetParameterResolved("database_subject_code", false);
      var databaseItemId = parameters.GetParameterResolved("database_item_id", false);
      var databaseItemType = parameters.GetParameterResolved("database_item_type", false);
      var reportMissingFile = parameters.GetParameterResolved("report_missing_file", false, bool.TrueString);
      // An empty report_missing_file counts as true. Any other value goes through BoolFromString,
      // and the parameter defaults to bool.TrueString.
      var resolveFile = string.IsNullOrEmpty(reportMissingFile) || _engine.BoolFromString(reportMissingFile);

      // Missing-file problems are reported only when report_missing_file is on and hide_findings
      // is off. The save_error_to variable is handed over as well.
      file = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, file, resolveFile && !hideFindings, saveErrorTo);

      // An empty result ends the action here without any check being run.
      if (string.IsNullOrEmpty(file))
      {
        return;
      }

      // The namespaces parameter is parsed by XmlHelper.ExtractNamespacesFromString and passed to
      // the manager. parse_dtd and hide_findings are passed through unchanged, and a failed load
      // returns before any check.
      if (!_backboneManager.TryGetXPathNavigatorAndNamespaceManager(action, file, parseDtd, saveErrorTo, hideFindings, out var nav, out var nsMgr, XmlHelper.ExtractNamespacesFromString(namespaces)))
      {
        return;
      }

      // The file itself is not passed here, unlike the backbones variant, which adds it as the
      // last argument.
      WorkflowExtensionXmlGeneric.CheckUniqueness(action, _engine, _backboneManager, nav, nsMgr, xpath, hideFindings, findingsHelp, databaseSubjectCode, databaseItemId, databaseItemType, saveResultTo);
    }
  }
}
