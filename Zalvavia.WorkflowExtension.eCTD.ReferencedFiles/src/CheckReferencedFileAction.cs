/*
 * Scans the index XML of each identified backbone that has no sequence and whose id matches a
 * configured prefix, and reports findings on the file paths it references. The backbone
 * definition's content XPath selects the path nodes. Each path is resolved to a full path and then
 * checked, according to substrings of check_mode, for being rooted, for lying outside the
 * application or sequence folder, and for leaf elements that share a modified-file target while at
 * least one is not an append. The loadedFiles dictionary is shared across the backbone loop, so a
 * target repeated in two backbones is reported when the later one is processed.
 */
using System.Xml;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.eCTD.ReferencedFiles;
// ===========================================================================================================================
// Check Referenced File
// ===========================================================================================================================
public class CheckReferencedFileAction(IWorkflowEngine engine, IBackboneManager backboneManager, ILogger<CheckReferencedFileAction> logger) : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine = engine;
    private readonly IBackboneManager _backboneManager = backboneManager;
    private readonly ILogger<CheckReferencedFileAction> _logger = logger;
    public IEnumerable<string> Parameters { get; } = new HashSet<string>() { "backbone_key", "check_mode", "xpath_leaf", "parse_dtd" };
    public string Id => ActionIds.CheckReferencedFile.ToString();
    public string Category => "eCTD";
    public string Subject => "Files";
    public string Name => "Check referenced files";
    public string LicenseKey => "eCTD";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        // backbone_key is a comma-separated list of id prefixes. For example, "ich_,eu_" accepts a
        // backbone with id "ICH_x", because StartsWith below ignores case.
        var backboneIds = parameters.GetParameterResolved("backbone_key", false).Split(',');
        var checkMode = parameters.GetParameterResolved("check_mode", false);
        var xpathLeaf = parameters.GetParameterResolved("xpath_leaf", false, "");
        var parseDtd = parameters.GetParameterResolved("parse_dtd", false, "true");
        // An empty parse_dtd is treated like a missing one, so DTD parsing stays on unless a value
        // is given.
        if (string.IsNullOrEmpty(parseDtd))
        {
            parseDtd = "true";
        }

        var isParseDtd = _engine.BoolFromString(parseDtd);
        // Keyed by backbone id. Each inner dictionary maps a modified-file value to the
        // description of the leaf that first recorded it, and is filled only when the
        // multiple_operations_on_same_target checks run.
        Dictionary<string, Dictionary<string, string>> loadedFiles = [];
        var backboneDefinitions = _engine.Profile.GetBackboneDefinitions();
        // r_backbones_found must already hold the identified backbones; without it the action
        // reports a processing error and stops.
        var backboneFound = _engine.GetVariable("r_backbones_found", (List<IdentifiedBackbone>?)null);
        if (backboneFound == null)
        {
            _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rule_error_processing"), true, false, false, _engine.Localization.AddWrapper("i18n_rpt_no_backbones_found"));
            return;
        }
        foreach (var backbone in backboneFound)
        {
            // Only backbones whose Sequence is empty are examined.
            if (string.IsNullOrEmpty(backbone.Sequence))
            {
                var validBackbone = false;
                foreach (var backbonePrefix in backboneIds)
                {
                    if (backbone.Id.StartsWith(backbonePrefix, StringComparison.InvariantCultureIgnoreCase))
                    {
                        validBackbone = true;
                    }
                }

                // In crossref mode, a backbone whose id starts with ich_ is also taken even if no
                // prefix matches; it feeds loadedFiles, but the same-index report below still
                // needs validBackbone. Because multiple_operations_on_same_target_crossref
                // contains multiple_operations_on_same_target, the crossref mode also switches on
                // the modified-file checks.
                if ((validBackbone || (checkMode.Contains("multiple_operations_on_same_target_crossref") && backbone.Id.StartsWith("ich_", StringComparison.InvariantCultureIgnoreCase))))
                {
                    try
                    {
                        var indexXml = _engine.GetXmlDocument(backbone.FileName, isParseDtd);
                        var nm = new XmlNamespaceManager(indexXml.NameTable);
                        XmlHelper.SetNamespaces(nm, indexXml);
                        // A definition without a content XPath skips the backbone; this continue
                        // moves to the next backbone.
                        if (string.IsNullOrEmpty(backboneDefinitions[backbone.Id].ContentXPath))
                        {
                            continue;
                        }

                        foreach (XmlNode node in indexXml.SelectNodes(backboneDefinitions[backbone.Id].ContentXPath, nm))
                        {
                            var filePath = node.InnerText;
                            if (!string.IsNullOrEmpty(filePath))
                            {
                                // Creates the backbone's entry on its first non-empty path, so
                                // later lookups by backbone.Id find it.
                                if (!loadedFiles.Any(file => file.Key.Equals(backbone.Id, StringComparison.InvariantCultureIgnoreCase)))
                                {
                                    loadedFiles.Add(backbone.Id, []);
                                }

                                try
                                {
                                    // Check if File path is rooted
                                    if (filePath.IsPathRooted() && checkMode.Contains("rooted"))
                                    {
                                        // Rooted paths are reported only when check_mode contains
                                        // rooted, and they still go through the folder checks
                                        // below.
                                        _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_txt_rpt_reffile_is_rooted"), false, false, false, filePath);
                                    }
                                    if (!filePath.IsPathRooted())
                                    {
                                        // Relative paths are resolved against the directory of the
                                        // index file itself.
                                        filePath = _backboneManager.BuildFullPath(Path.GetDirectoryName(backbone.FileName), filePath, false);
                                    }

                                    // Reads the modified-file attribute of the matched node's
                                    // parent; only a non-empty value runs the operation checks.
                                    var modifiedFile = XmlHelper.GetXmlValue(node, "../@modified-file");
                                    // check files with either operation=new or delete
                                    if (checkMode.Contains("multiple_operations_on_same_target") && !string.IsNullOrEmpty(modifiedFile))
                                    {
                                        // Both queries default to //leaf when xpath_leaf is empty.
                                        // For target "a/b.pdf" they become
                                        // //leaf[@modified-file='a/b.pdf'] and the same query with
                                        // @operation!='append' added. The second query counts the
                                        // leaves on that target whose operation attribute is
                                        // present and not append.
                                        var nodesLeafLike = indexXml.SelectNodes((string.IsNullOrEmpty(xpathLeaf) ? "//leaf" : xpathLeaf) + "[@modified-file='" + modifiedFile + "']", nm);
                                        var nodesLeafMultipleOperation = indexXml.SelectNodes((string.IsNullOrEmpty(xpathLeaf) ? "//leaf" : xpathLeaf) + "[@modified-file='" + modifiedFile + "' and @operation!='append']", nm);
                                        // Within one index, two or more leaves on the same target
                                        // with at least one non-append operation are all reported.
                                        // This happens only for prefix-matched backbones, and each
                                        // report gives the index file, the leaf ID, the target and
                                        // its operation.
                                        if (nodesLeafLike.Count > 1 && nodesLeafMultipleOperation.Count > 0 && validBackbone)
                                        {
                                            foreach (XmlNode nodeMultipleOperations in nodesLeafLike)
                                            {
                                                _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_txt_rpt_reffile_multiple_operations"), false, false, false, backbone.FileName + ": " + nodeMultipleOperations.Attributes["ID"].Value + " - " + modifiedFile + " (" + nodeMultipleOperations.Attributes["operation"].Value + ")");
                                            }
                                        }

                                        //if there are multiple operations in other files
                                        if (nodesLeafLike.Count > 0 && nodesLeafMultipleOperation.Count > 0)
                                        {
                                            // Keeps the text after the last slash, so
                                            // "../0001/m1/x.pdf" gives "x.pdf". With no slash,
                                            // LastIndexOf returns -1 and the whole value is kept.
                                            var modifiedFileName = modifiedFile [(modifiedFile.LastIndexOf('/') + 1)..];
                                            // check loadedFiles
                                            foreach (var fileMultipleOperations in loadedFiles)
                                            {
                                                // Only entries recorded by other backbones, which
                                                // were processed earlier in the loop, are compared.
                                                // A match reports the stored leaf description and
                                                // then every like leaf of the current index.
                                                if (!fileMultipleOperations.Key.Equals(backbone.Id, StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    foreach (var modifiedLeaf in fileMultipleOperations.Value)
                                                    {
                                                        // Matching is a case-insensitive file-name suffix
                                                        // test, so "b/x.pdf" and "c/x.pdf" match each other.
                                                        if (modifiedLeaf.Key.EndsWith(modifiedFileName, StringComparison.InvariantCultureIgnoreCase))
                                                        {
                                                            _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_txt_rpt_reffile_multiple_operations"), false, false, false, modifiedLeaf.Value);
                                                            foreach (XmlNode nodeMultipleOperations in nodesLeafLike)
                                                            {
                                                                _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_txt_rpt_reffile_multiple_operations"), false, false, false, backbone.FileName + ": " + nodeMultipleOperations.Attributes["ID"].Value + " - " + modifiedFile + " (" + nodeMultipleOperations.Attributes["operation"].Value + ")");
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        foreach (XmlNode nodeMultipleOperations in nodesLeafLike)
                                        {
                                            // save list to check loaded files for modified-files
                                            try
                                            {
                                                if (!string.IsNullOrEmpty(modifiedFile))
                                                {
                                                    // Dictionary.Add throws when the key is already
                                                    // present, and the empty catch absorbs it, so each
                                                    // backbone keeps only the first like leaf's
                                                    // description per target.
                                                    loadedFiles[backbone.Id].Add(modifiedFile, backbone.FileName + ": " + nodeMultipleOperations.Attributes["ID"].Value + " - " + modifiedFile + " (" + nodeMultipleOperations.Attributes["operation"].Value + ")");
                                                }
                                            }
                                            catch
                                            {
                                            }
                                        }
                                    }

                                    if (string.IsNullOrEmpty(filePath))
                                    {
                                        continue;
                                    }

                                    // Check if referenced file is in folder
                                    if (!_backboneManager.IsFileInContextFolder(filePath, _engine.GetVariable<string>("r_app_path"), true))
                                    {
                                        if (checkMode.Contains("xapp"))
                                        {
                                            _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_txt_rpt_reffile_is_not_in_this_app"), false, false, false, node.InnerText);
                                        }
                                    }
                                    else
                                    {
                                        if (!_backboneManager.IsFileInContextFolder(filePath, _engine.GetVariable<string>("r_sequence_path"), true) && checkMode.Contains("iapp"))
                                        {
                                            _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_txt_rpt_reffile_is_not_in_this_sequence"), false, false, false, node.InnerText);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // An error on one node is logged without a finding, and the
                                    // loop moves to the next node.
                                    _logger.LogError(ex, "Error in CheckReferencedFile for {0}", filePath);
                                }
                            }
                        }
                    }
                    catch (IOException ex)
                    {
                        // Only IOException is handled here: the failure is reported with the index
                        // file name and message, and the next backbone is processed.
                        _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rpt_cannot_load_file"), true, false, false, backbone.FileName + ":" + ex.Message);
                        continue;
                    }
                }
            }
        }
    }
}
// ===========================================================================================================================
