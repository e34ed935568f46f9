/*
 * Builds the list of files referenced by the identified backbones that have no sequence and whose
 * id matches a prefix from the backbones parameter. It then runs the same TryFindPath check and
 * FindUnreferencedFiles search as the parameter-driven action, passing true as the last argument.
 * Each index is loaded with the chosen DTD handling, and the content XPath from its backbone
 * definition selects the path nodes. Each non-empty path is resolved against the index folder and
 * kept once, ignoring case. Failures per index or per node are logged and collected into a
 * pipe-separated error string, and processing continues.
 */
using System.Xml;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.eCTD.ReferencedFiles;
// ===========================================================================================================================
// Find Unreferenced Files Using The Identified Backbones
// ===========================================================================================================================
public class FindUnreferencedFilesUsingIdentifiedBackbonesAction(
    IWorkflowEngine engine,
    ILogger<FindUnreferencedFilesUsingIdentifiedBackbonesAction> logger)
    : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine = engine;
    private readonly ILogger<FindUnreferencedFilesUsingIdentifiedBackbonesAction> _logger = logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>() { "path", "backbones", "filter_ignore", "parse_dtd", "hide_findings", "save_result_to", "hide_path_error", "save_error_to" };
    public string Id => ActionIds.FindUnreferencedFilesUsingIdentifiedBackbones.ToString();
    public string Category => "eCTD";
    public string Subject => "Files";
    public string Name => "Find unreferenced files using the identified backbones";
    public string LicenseKey => "eCTD";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var path = parameters.GetParameterResolved("path", false);
        var backbones = parameters.GetParameterResolved("backbones", false).Split(',');
        var parseDtd = parameters.GetParameterResolved("parse_dtd", false, "true");
        if (string.IsNullOrEmpty(parseDtd))
        {
            parseDtd = "true";
        }

        var isParseDtd = _engine.BoolFromString(parseDtd);
        var hideFindings = _engine.BoolFromString(parameters.GetParameterResolved("hide_findings", false, "false"));
        var saveResultTo = parameters.GetParameterResolved("save_result_to", false, "");
        var hidePathError = _engine.BoolFromString(parameters.GetParameterResolved("hide_path_error", false, "false"));
        var ignore = parameters.GetParameterResolved("filter_ignore", true, "");
        var saveErrorTo = parameters.GetParameterResolved("save_error_to", false, "");
        var allReferencedFiles = new List<string>();
        var backboneDefinitions = _engine.Profile.GetBackboneDefinitions();
        var backboneFound = _engine.GetVariable("r_backbones_found", (List<IdentifiedBackbone>?)null);
        // Without r_backbones_found, the action stops before any search. It reports the problem
        // unless hide_findings is true, and it writes "No backbones found" to the save_error_to
        // variable when one is given.
        if (backboneFound == null)
        {
            if (!hideFindings)
            {
                _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rule_error_processing"), true, false, false, _engine.Localization.AddWrapper("i18n_rpt_no_backbones_found"));
            }
            if (!string.IsNullOrEmpty(saveErrorTo))
            {
                _engine.SetVariable(saveErrorTo, "No backbones found");
            }
            return;
        }

        var savedErrors = "";
        foreach (var backbone in backboneFound)
        {
            // Only backbones with an empty Sequence are read.
            if (string.IsNullOrEmpty(backbone.Sequence))
            {
                var validBackbone = false;
                // Prefixes from the comma-split backbones parameter are matched case-insensitively
                // at the start of the id; any single match selects the backbone.
                foreach (var backbonePrefix in backbones)
                {
                    if (backbone.Id.StartsWith(backbonePrefix, StringComparison.InvariantCultureIgnoreCase))
                    {
                        validBackbone = true;
                    }
                }

                if (validBackbone)
                {
                    // Declared outside the try, so the node loop runs only after loading and
                    // selection have succeeded.
                    XmlNodeList indexNodes;
                    try
                    {
                        var indexXml =
                            XmlHelper.LoadXmlFile(
                                backbone.FileName
                                , isParseDtd ? DtdProcessing.Parse : DtdProcessing.Ignore
                                , _engine.GetVariable("r_offline_validation", false)
                                , Path.Combine(_engine.Config.ConfigPath, "DTD", "UriMappings.xml"));
                        var nm = new XmlNamespaceManager(indexXml.NameTable);
                        XmlHelper.SetNamespaces(nm, indexXml);
                        // A definition without a content XPath skips the backbone. A backbone id
                        // missing from the definitions throws inside the try and is handled like a
                        // load failure.
                        if (string.IsNullOrEmpty(backboneDefinitions[backbone.Id].ContentXPath))
                        {
                            continue;
                        }
                        indexNodes = indexXml.SelectNodes(backboneDefinitions[backbone.Id].ContentXPath, nm);
                    }
                    catch (Exception err)
                    {
                        if (!hideFindings)
                        {
                            // The reported file name has the application path removed, while the
                            // log and the saved error keep the full name.
                            _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rpt_cannot_process_index_file"), true, false, false, _engine.RemoveAppPathFromPath(backbone.FileName) + ":" + err.Message);
                        }

                        _logger.LogError(err, "Cannot process index file:{0}" , backbone.FileName);
                        if (!string.IsNullOrEmpty(saveErrorTo))
                        {
                            // Errors are joined with '|', so two failures give "Cannot load
                            // file:a|Cannot load file:b".
                            savedErrors += (!string.IsNullOrEmpty(savedErrors) ? "|" : "") + "Cannot load file:" + backbone.FileName;
                        }

                        continue;
                    }

                    foreach (XmlNode node in indexNodes)
                    {
                        try
                        {
                            // Nodes with empty text are skipped before any path handling.
                            if (string.IsNullOrEmpty(node.InnerText))
                            {
                                continue;
                            }

                            var filePath = node.InnerText;
                            if (!filePath.IsPathRooted())
                            {
                                // Relative paths are resolved against the index file's folder with
                                // IO.BuildFullPath1.
                                filePath = IO.BuildFullPath1(Path.GetDirectoryName(backbone.FileName), filePath);
                            }

                            // OrdinalIgnoreCase keeps one entry per path regardless of letter
                            // case.
                            if (!allReferencedFiles.Contains(filePath, StringComparer.OrdinalIgnoreCase))
                            {
                                allReferencedFiles.Add(filePath);
                            }
                        }
                        catch (Exception err)
                        {
                            // A failing node is logged, and with save_error_to its message is
                            // appended; the remaining nodes are still processed.
                            _logger.LogError(err, "Error when processing xml node.");
                            if (!string.IsNullOrEmpty(saveErrorTo))
                            {
                                savedErrors += (!string.IsNullOrEmpty(savedErrors) ? "|" : "") + "Error when processing xml node: " + err.Message;
                            }
                        }
                    }
                }
            }
        }

        // A false result from TryFindPath ends the action before the search.
        if (!WorkflowExtensionEctdReferencedFiles.TryFindPath(path, hidePathError, hideFindings, saveErrorTo, savedErrors, _engine, action, _logger))
        {
            return;
        }

        // The errors gathered above are passed on together with the collected paths.
        WorkflowExtensionEctdReferencedFiles.FindUnreferencedFiles(path, hideFindings, saveResultTo, saveErrorTo, savedErrors, ignore, allReferencedFiles, _engine, action, _logger, true);
    }
}
// ===========================================================================================================================
