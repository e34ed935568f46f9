/*
 * Collects every file path referenced by a caller-chosen set of index files and XPath expressions,
 * then passes that list to WorkflowExtensionEctdReferencedFiles.FindUnreferencedFiles for the
 * given path. Each extra parameter, beyond the action's own names, carries an index file and an
 * XPath separated by '|'. These are grouped by file, so each index is loaded once. Load errors are
 * reported unless hidden, and they are gathered into a pipe-separated string that is handed to the
 * path check and to the search.
 */
using System.Xml;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.eCTD.ReferencedFiles;
// ===========================================================================================================================
// Find Unreferenced Files
// ===========================================================================================================================
public class FindUnreferencedFilesAction(IWorkflowEngine engine, IBackboneManager backboneManager, ILogger<FindUnreferencedFilesAction> logger) : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine = engine;
    private readonly IBackboneManager _backboneManager = backboneManager;
    private readonly ILogger<FindUnreferencedFilesAction> _logger = logger;
    public IEnumerable<string> Parameters { get; } = new HashSet<string>() { "path", "filter_ignore", "parse_dtd", "hide_findings", "save_result_to", "hide_path_error", "save_error_to" };
    public string Id => ActionIds.FindUnreferencedFiles.ToString();
    public string Category => "eCTD";
    public string Subject => "Files";
    public string Name => "Find unreferenced files";
    public string LicenseKey => "eCTD";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var path = parameters.GetParameterResolved("path", false);
        var ignore = parameters.GetParameterResolved("filter_ignore", true, "");
        var parseDtd = parameters.GetParameterResolved("parse_dtd", false, "true");
        // An empty parse_dtd still means DTD parsing stays on.
        if (string.IsNullOrEmpty(parseDtd))
        {
            parseDtd = "true";
        }

        var isParseDtd = _engine.BoolFromString(parseDtd);
        var hideFindings = _engine.BoolFromString(parameters.GetParameterResolved("hide_findings", false, "false"));
        var saveResultTo = parameters.GetParameterResolved("save_result_to", false, "");
        var saveErrorTo = parameters.GetParameterResolved("save_error_to", false, "");
        var hidePathError = _engine.BoolFromString(parameters.GetParameterResolved("hide_path_error", false, "false"));
        Dictionary<string, List<string>> pathAndBackboneSet = [];
        // Any parameter not named in Parameters and not "..." is read as file|xpath. For
        // "C:\s\index.xml|//leaf/@href", the text before the first '|' becomes the key and
        // //leaf/@href is added to its XPath list. Each such value must contain '|'.
        foreach (var parameterName in parameters.Names)
        {
            if (!parameterName.Equals("...") && !Parameters.Contains(parameterName))
            {
                var parameter = parameters.GetParameterResolved(parameterName, false);
                var backboneId = parameter[..parameter.IndexOf('|')];
                if (!pathAndBackboneSet.ContainsKey(backboneId))
                {
                    pathAndBackboneSet.Add(backboneId, []);
                }

                pathAndBackboneSet[backboneId].Add(parameter[(parameter.IndexOf('|') + 1)..]);
            }
        }

        var allReferencedFiles = new List<string>();
        var savedErrors = "";
        foreach (var (file, setList) in pathAndBackboneSet)
        {
            try
            {
                // DTDs are parsed or ignored according to parse_dtd. The r_offline_validation flag
                // and the configured UriMappings.xml are handed to the loader.
                var indexXml =
                    XmlHelper.LoadXmlFile(
                        file
                        , isParseDtd ? DtdProcessing.Parse : DtdProcessing.Ignore
                        , _engine.GetVariable("r_offline_validation", false)
                        , Path.Combine(_engine.Config.ConfigPath, "DTD", "UriMappings.xml"));
                var nm = new XmlNamespaceManager(indexXml.NameTable);
                XmlHelper.SetNamespaces(nm, indexXml);
                foreach (var set in setList)
                {
                    foreach (XmlNode node in indexXml.SelectNodes(set, nm))
                    {
                        var nodeValue = node.InnerText;
                        // build full path
                        if (!nodeValue.IsPathRooted())
                        {
                            // Relative values are resolved against the folder of the index file
                            // that referenced them.
                            nodeValue = _backboneManager.BuildFullPath(Path.GetDirectoryName(file), nodeValue, true);
                        }

                        // Empty results are dropped. A case-insensitive scan of the list finds
                        // duplicates, so each path is kept once regardless of letter case.
                        if (!string.IsNullOrEmpty(nodeValue) && !allReferencedFiles.Any(file => file.Equals(nodeValue, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            allReferencedFiles.Add(nodeValue);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure for one index file skips all of its XPaths but not the other files.
                // With save_error_to set, two failures build "Cannot load file:a|Cannot load
                // file:b".
                if (!hideFindings)
                {
                    _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rpt_cannot_load_file"), true, false, false, [file, ex.Message]);
                }

                _logger.LogError(ex, _engine.Localization.Get("i18n_rpt_cannot_load_file"));
                _logger.LogError(ex, "Cannot load file:{0}" , file);
                if (!string.IsNullOrEmpty(saveErrorTo))
                {
                    savedErrors += (!string.IsNullOrEmpty(savedErrors) ? "|" : "") + "Cannot load file:" + file;
                }
            }
        }

        // When TryFindPath returns false, the search is not run.
        if (!WorkflowExtensionEctdReferencedFiles.TryFindPath(path, hidePathError, hideFindings, saveErrorTo, savedErrors, _engine, action, _logger))
        {
            return;
        }

        // The final argument is false here, while the backbone-based action passes true.
        WorkflowExtensionEctdReferencedFiles.FindUnreferencedFiles(path, hideFindings, saveResultTo, saveErrorTo, savedErrors, ignore, allReferencedFiles, _engine, action, _logger, false);
    }
}
// ===========================================================================================================================
