/*
 * Runs the shared CheckXPathValue routine for one XML file. Execute reads its parameters and
 * resolves xml_file into an index file through the backbone manager. It then loads that file into
 * an XPath navigator and namespace manager and calls CheckXPathValue inside a try block. A failed
 * resolution writes an error text to save_error_to, and a failed load returns early. An exception
 * from the check is logged, reported as a finding unless findings are hidden, and written to
 * save_error_to.
 */
using System;
using System.Collections.Generic;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.XmlGeneric
{
  public class CheckXPathValueSingleFileAction : IWorkflowExtensionAction
  {
    private readonly IWorkflowEngine _engine;
    private readonly IBackboneManager _backboneManager;
    private readonly ILogger<CheckXPathValueSingleFileAction> _logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
      "xml_file",
      "xpath",
      "custom_value",
      "custom_relation",
      "xpath_ext_enum",
      "save_result_to",
      "report_missing_file",
      "findings_helper",
      "concat_chars",
      "parse_dtd",
      "namespaces",
      "hide_findings",
      "save_error_to",
      "database_subject_code",
      "database_item_id",
      "database_item_type"
    };

    public CheckXPathValueSingleFileAction(IWorkflowEngine engine, IBackboneManager backboneManager, ILogger<CheckXPathValueSingleFileAction> logger)
    {
      _engine = engine;
      _backboneManager = backboneManager;
      _logger = logger;
    }

    public string Id => ActionIds.CheckXPathValueSingleFile.ToString();
    public string Category => "XML";
    public string Subject => "General";
    public string Name => "Check XPath Value (single Xml file)";
    public string LicenseKey => "XML";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
      var file = parameters.GetParameterResolved("xml_file", false);
      var xpath = parameters.GetParameterResolved("xpath", false);
      var customValue = parameters.GetParameterResolved("custom_value", true);
      var customRelation = parameters.GetParameterResolved("custom_relation", false);
      var xPathExtEnum = parameters.GetParameterResolved("xpath_ext_enum", false);
      var saveResultTo = parameters.GetParameterResolved("save_result_to", false).Trim();
      var reportMissingFile = parameters.GetParameterResolved("report_missing_file", false, bool.TrueString);
      var findingsHelp = parameters.GetParameterResolved("findings_helper", false).Trim();
      var concatChars = parameters.GetParameterResolved("concat_chars", false);
      var parseDtd = _engine.BoolFromString(parameters.GetParameterResolved("parse_dtd", false));      
      var namespacesString = parameters.GetParameterResolved("namespaces", false);      
      var hideFindings = _engine.BoolFromString(parameters.GetParameterResolved("hide_findings", false, bool.FalseString));
      var saveErrorTo = parameters.GetParameterResolved("save_error_to", false);
      var databaseSubjectCode = parameters.GetParameterResolved("database_subject_code", false);
      var databaseItemId = parameters.GetParameterResolved("database_item_id", false);
      var databaseItemType = parameters.GetParameterResolved("database_item_type", false);

      // Same fallback as the backbones variant: an empty xpath_ext_enum becomes //item/value.
      if (string.IsNullOrEmpty(xPathExtEnum))
      {
        xPathExtEnum = "//item/value";
      }

      var customValueUnhandled = parameters.GetParameterResolved("custom_value", false);
      // An empty report_missing_file counts as true. Any other value goes through BoolFromString,
      // and the parameter defaults to bool.TrueString.
      var resolveFile = string.IsNullOrEmpty(reportMissingFile) || _engine.BoolFromString(reportMissingFile);

      // The unresolved value is kept because file is overwritten next, and the error text below
      // must name what was given.
      var originalFile = file;

      file = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, file, resolveFile && !hideFindings, saveErrorTo);

      if (string.IsNullOrEmpty(file))
      {
        // The text is the localized cannot-load message, a colon and the original value; for
        // xml_file orders.xml it reads "<message>:orders.xml". It is written even when findings
        // are hidden.
        _engine.AddTextToVariable(saveErrorTo, $"{_engine.Localization.Get("i18n_rpt_cannot_load_file")}:{originalFile}");
        return;
      }

      // Load problems are hidden when hide_findings is on or when report_missing_file is off.
      if (!_backboneManager.TryGetXPathNavigatorAndNamespaceManager(action, file, parseDtd, saveErrorTo, hideFindings || !resolveFile, out var nav, out var nsMgr, XmlHelper.ExtractNamespacesFromString(namespacesString)))
      {
        return;
      }

      // Only the check itself is guarded; exceptions from resolving or loading above are not
      // caught here.
      try
      {
        WorkflowExtensionXmlGeneric.CheckXPathValue(action, _engine, _backboneManager, _logger, nav, nsMgr, file, xpath, customValue, customValueUnhandled, customRelation, xPathExtEnum, saveResultTo, findingsHelp, concatChars, hideFindings, saveErrorTo, databaseSubjectCode, databaseItemId, databaseItemType);
      }
      catch (Exception exception)
      {
        // Every exception is logged. The finding is added only when findings are not hidden, while
        // the message is always appended to save_error_to.
        _logger.LogError(exception, exception.Message);

        if (!hideFindings)
        {
          _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rule_error_processing"), true, false, false, exception.Message);
        }

        _engine.AddTextToVariable(saveErrorTo, exception.Message);
      }
    }
  }
}
