/*
 * Concatenates the results of several XPath expressions, for every file found for the backbones
 * parameter, through the shared ConcatXPathValues routine. The parameters are read once. The
 * backbone manager then calls the lambda per file, which loads the file and hands on the split
 * expression list, both separators, the duplicate flag and the output variables.
 */
using System.Collections.Generic;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.XmlGeneric
{
  public class ConcatMultipleXPathValuesBackbonesAction : IWorkflowExtensionAction
  {
    private readonly IWorkflowEngine _engine;
    private readonly IBackboneManager _backboneManager;

    public ConcatMultipleXPathValuesBackbonesAction(IWorkflowEngine engine, IBackboneManager backboneManager)
    {
      _engine = engine;
      _backboneManager = backboneManager;
    }

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
      "backbones",
      "xpaths",
      "separator_xpath_results",
      "separator_for_combined_results",
      "report_duplicates",
      "save_result_to",
      "hide_findings",
      "save_error_to"
    };

    public string Id => ActionIds.ConcatMultipleXPathValuesBackbones.ToString();
    public string Category => "XML";
    public string Subject => "General";
    public string Name => "Concatenate XPath values (Backbones)";
    public string LicenseKey => "XML";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
      var backbones = parameters.GetParameterResolved("backbones", false);
      // A null xpaths becomes an empty string, so Split below has a value to work on. An empty
      // string splits into a single empty expression.
      var xPaths = parameters.GetParameterResolved("xpaths", false) ?? string.Empty;
      var separatorMultiXPathResults = parameters.GetParameterResolved("separator_xpath_results", false);
      var separatorCombinedResults = parameters.GetParameterResolved("separator_for_combined_results", false);
      // report_duplicates defaults to false when not given.
      var reportDuplicates = _engine.BoolFromString(parameters.GetParameterResolved("report_duplicates", false, bool.FalseString));
      var saveResultTo = parameters.GetParameterResolved("save_result_to", false).Trim();
      var namespacesString = parameters.GetParameterResolved("namespaces", false);
      var hideFindings = _engine.BoolFromString(parameters.GetParameterResolved("hide_findings", false, bool.FalseString));
      var saveErrorTo = parameters.GetParameterResolved("save_error_to", false);

      _backboneManager.ExecuteForEachBackboneOrMatchingFile(action, backbones, hideFindings, saveErrorTo, false, file =>
      {
        // DTD parsing is fixed to true here; the Parameters set offers no parse_dtd.
        if (!_backboneManager.TryGetXPathNavigatorAndNamespaceManager(action, file, true, saveErrorTo, hideFindings, out var nav, out var nsMgr, XmlHelper.ExtractNamespacesFromString(namespacesString)))
        {
          return;
        }

        // xpaths is a semicolon-separated list, so "a/b;c" gives the two expressions a/b and c.
        // The string is split again for each file.
        WorkflowExtensionXmlGeneric.ConcatXPathValues(action, _engine, nav, nsMgr, xPaths.Split(';'), separatorMultiXPathResults, separatorCombinedResults, reportDuplicates, saveResultTo, hideFindings, saveErrorTo);
      });
    }
  }
}
