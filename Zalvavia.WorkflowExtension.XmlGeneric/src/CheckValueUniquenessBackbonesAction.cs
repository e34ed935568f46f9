/*
 * Runs the same uniqueness check as the single-file action, but once for each file the backbone
 * manager finds for the backbones parameter. ExecuteForEachBackboneOrMatchingFile calls the lambda
 * per file. Inside it, each file is loaded into its own navigator and namespace manager before
 * CheckUniqueness runs. The parameters are read once, before the loop, and shared by all files.
 */
using System.Collections.Generic;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.XmlGeneric
{
  public class CheckValueUniquenessBackbonesAction : IWorkflowExtensionAction
  {
    private readonly IWorkflowEngine _engine;
    private readonly IBackboneManager _backboneManager;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
      "backbones",
      "xpath",
      "parse_dtd",
      "report_missing_file",
      "findings_helper",
      "hide_findings",
      "save_error_to",
      "save_result_to",
      "namespaces",
      "database_subject_code",
      "database_item_id",
      "database_item_type"
    };

    public CheckValueUniquenessBackbonesAction(IWorkflowEngine engine, IBackboneManager backboneManager)
    {
      _engine = engine;
      _backboneManager = backboneManager;
    }

    public string Id => ActionIds.CheckValueUniquenessBackbones.ToString();
    public string Category => "XML";
    public string Subject => "General";
    public string Name => "Check value uniqueness (Backbones)";
    public string LicenseKey => "XML";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
      var backbones = parameters.GetParameterResolved("backbones", false);
      var xPath = parameters.GetParameterResolved("xpath");
      var parseDtd = _engine.BoolFromString(parameters.GetParameterResolved("parse_dtd"));
      var namespacesString = parameters.GetParameterResolved("namespaces", false);
      var findingsHelp = parameters.GetParameterResolved("findings_helper", false).Trim();
      var hideFindings = _engine.BoolFromString(parameters.GetParameterResolved("hide_findings", false, bool.FalseString));
      var saveErrorTo = parameters.GetParameterResolved("save_error_to", false);
      var saveResultTo = parameters.GetParameterResolved("save_result_to", false);
      var databaseSubjectCode = parameters.GetParameterResolved("database_subject_code", false);
      var databaseItemId = parameters.GetParameterResolved("database_item_id", false);
      var databaseItemType = parameters.GetParameterResolved("database_item_type", false);
      var reportMissingFileParameter = parameters.GetParameterResolved("report_missing_file", false, bool.TrueString);
      var reportMissingFile = string.IsNullOrEmpty(reportMissingFileParameter) || _engine.BoolFromString(reportMissingFileParameter);

      // hide_findings and save_error_to are handed to the iteration as well. The fifth argument is
      // true here, whereas the other backbones actions in this document pass false.
      _backboneManager.ExecuteForEachBackboneOrMatchingFile(action, backbones, hideFindings, saveErrorTo, true, file =>
      {
        // A file that fails to load only ends this lambda call, so the remaining files are still
        // processed. The namespace string is parsed again for each file.
        if (!_backboneManager.TryGetXPathNavigatorAndNamespaceManager(action, file, parseDtd, saveErrorTo, hideFindings, out var nav, out var nsMgr, XmlHelper.ExtractNamespacesFromString(namespacesString)))
        {
          return;
        }

        // Unlike the single-file action, file is passed as the final argument, so each call
        // receives the file it is checking.
        WorkflowExtensionXmlGeneric.CheckUniqueness(action, _engine, _backboneManager, nav, nsMgr, xPath, hideFindings, findingsHelp, databaseSubjectCode, databaseItemId, databaseItemType, saveResultTo, file);
      });
    }
  }
}
