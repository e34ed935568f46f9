/*
 * Verifies the references that selected STF backbones of the current sequence make to leaves. For
 * each loadable backbone it selects the references, then acts according to check_target_exists.
 * Either it flags an STF with no references whose index leaf has operation "new", or it resolves
 * each "file#id" reference, loads the target file and reports references whose file cannot be
 * resolved or whose ID names no leaf there. The leaf ID list of the last loaded target is kept
 * across references and backbones, so consecutive references into the same file load it only once.
 */
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System.Xml;

namespace Zalvavia.Workflow.Extension.eCTD.STF;

public class STFCheck_ReferenceToLeavesAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly IBackboneManager _backboneManager;
    private readonly ILogger<STFCheck_ReferenceToLeavesAction> _logger;

    /// <summary>
    /// Names read through GetParameterResolved in Execute.
    /// </summary>
    public IEnumerable<string> Parameters { get; } = new HashSet<string> {
            "backbones", "check_target_exists", "parse_dtd"
        };

	public STFCheck_ReferenceToLeavesAction(IWorkflowEngine engine, IBackboneManager backboneManager, ILogger<STFCheck_ReferenceToLeavesAction> logger)
	{
		_engine = engine;
		_backboneManager = backboneManager;
		_logger = logger;
	}

	public string Id => ActionIds.STFCheck_ReferenceToLeaves.ToString();
    public string Category => "eCTD";
    public string Subject => "STF Analysis";
    public string Name => "STF must reference leaves";
    public string LicenseKey => "eCTD";

	public void Execute(IWorkflowAction action, IActionParameters parameters)
	{
        var backboneKeys = parameters.GetParameterResolved("backbones");
        var checkTargetExists = _engine.BoolFromString(parameters.GetParameterResolved("check_target_exists"));
        var parseDtd = _engine.BoolFromString(parameters.GetParameterResolved("parse_dtd"));

        // Without the backbone list from the shared engine variable nothing can be checked, so the
        // run stops with an error finding.
        var backbonesFound = _engine.GetVariable<List<IdentifiedBackbone>>(VariableNames.R_BACKBONES_FOUND);
        if(backbonesFound == null)
        {
            _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rule_error_processing"), true, false, false, _engine.Localization.AddWrapper("i18n_rpt_no_backbones_found"));
            return;
        }

        // previousChecked and xmlLeavesInSTF act as a one-entry cache: the path of the last target
        // loaded and the leaf IDs found in it. Both start empty, so the first resolved reference
        // always loads its target.
        string previousChecked = "";
        var xmlLeavesInSTF = new List<string>();
        int progCount;

        foreach (var backbone in backbonesFound)
        {
            if (!backbone.IsBackboneSelectedAndInCurrentSequence(backboneKeys))
            {
                continue;
            }

            var xmlDoc = _engine.GetXmlDocument(backbone.FileName, parseDtd);
            var xmlNm = _engine.GetXmlNameSpaceManager(backbone.FileName, parseDtd);
            if (xmlNm == null)
            {
                _logger.LogError("Could not load xml file {0}", backbone.FileName);
                continue;
            }

            // References are property elements named leaf-id for stf_2.0 backbones and the
            // xlink:href of doc-content otherwise.
            string xpath = "//doc-content/@xlink:href";
            if (backbone.Id.Equals("stf_2.0"))
            {
                xpath = "//doc-content/property[@name='leaf-id']";
            }

            var xmlNodes = xmlDoc!.SelectNodes(xpath, xmlNm);

            if (!checkTargetExists)
            {
                // if the STF references no leaves at all, it is likely that the intention of the sender is to remove ("deprecate") the model
                // we report a warning if the references to the other documents are defined as new
                if (xmlNodes!.Count == 0)
                {
                    // The index is taken from the current sequence folder and matched by the STF
                    // file name alone through contains(). The first leaf whose href contains that
                    // name is the one used.
                    var indexFile = Path.Combine(_engine.GetVariable<string>(VariableNames.R_SEQUENCE_PATH), "index.xml");
                    var indexDoc = _engine.GetXmlDocument(indexFile, parseDtd);
                    var indexNm = _engine.GetXmlNameSpaceManager(indexFile, parseDtd);
                    if (indexNm != null)
                    {
                        XmlNode? node = indexDoc!.SelectSingleNode("//leaf[contains(@xlink:href,'" + Path.GetFileName(backbone.FileName) + "')]", indexNm);
                        node = node?.SelectSingleNode("@operation");
                        // Only a leaf with operation "new" raises a finding. A missing leaf, a
                        // missing attribute, another operation or an index that cannot be loaded
                        // all stay silent.
                        if (node != null && node.InnerText.Equals("new"))
                        {
                            _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_txt_rpt_issues_found"), false, false, false, backbone.FileName);
                        }
                    }
                }
            }
            else
            {
                // Progress is throttled: only STFs with more than 100 references report, and only
                // once every 31 references. With 250 references the updates show 31, 62, and so on
                // up to 248 of 250.
                progCount = xmlNodes!.Count;
                int stepsSinceProgress = 0;
                int processedCount = 0;
                foreach (XmlNode node in xmlNodes)
                {
                    if (progCount > 100)
                    {
                        stepsSinceProgress++;
                        processedCount++;
                        if (stepsSinceProgress > 30)
                        {
                            _engine.SetProgressText(action, new Progress { Message = Path.GetFileName(backbone.FileName) + " " + processedCount + "/" + progCount, Current = processedCount, Total = progCount });
                            stepsSinceProgress = 0;
                        }
                    }
                    int pos = node.InnerText.IndexOf('#');
                    // References without '#', or starting with it (pos 0), are skipped without a
                    // finding. "target.xml#L7" splits into the file "target.xml" and the anchor
                    // "L7".
                    if (pos > 0)
                    {
                        string fn = node.InnerText[..pos];
                        string leafAnchor = node.InnerText[(pos + 1)..];
                        // The file part is resolved relative to the STF's own folder. An empty
                        // result means it could not be resolved, and the raw reference is
                        // reported.
                        fn = _backboneManager.BuildFullPath(new FileInfo(backbone.FileName).DirectoryName, fn);
                        if (string.IsNullOrEmpty(fn))
                        {
                            _engine.Reporting.AddFinding(action, null, null, _engine.RemoveAppPathFromPath(backbone.FileName, false), false, false, false, node.InnerText);
                        }
                        else
                        {
                            // A target is reloaded only when it differs from the previous one, so
                            // references that alternate between two files reload each file every
                            // time.
                            if (!previousChecked.Equals(fn))
                            {
                                var targetDoc = _engine.GetXmlDocument(fn, parseDtd);
                                var targetNm = _engine.GetXmlNameSpaceManager(fn, parseDtd);
                                if (targetNm == null || targetDoc == null)
                                {
                                    _logger.LogError("Could not load xml file {0}", fn);
                                    // A target that cannot be loaded skips only this reference,
                                    // with no finding. The cache is left untouched, so the next
                                    // reference to that file tries again.
                                    continue;
                                }
                                xmlLeavesInSTF!.Clear();
                                xmlLeavesInSTF = new List<string>();
                                // Leaves without an ID attribute throw inside the try and are left
                                // out of the list.
                                foreach (XmlNode targetLeaf in targetDoc.SelectNodes("//leaf")!)
                                {
                                    try
                                    {
                                        xmlLeavesInSTF.Add(targetLeaf.Attributes!["ID"]!.Value!);
                                    }
                                    catch { }
                                }
                                previousChecked = fn;
                                _logger.LogInformation("Built leaf list with " + xmlLeavesInSTF.Count + " for " + previousChecked);
                            }
                            // An anchor that names no leaf ID in the target is reported with the
                            // STF path, stripped of the application path, and the raw reference.
                            if (!xmlLeavesInSTF!.Contains(leafAnchor))
                            {
                                _engine.Reporting.AddFinding(action, null, null, _engine.RemoveAppPathFromPath(backbone.FileName, false), false, false, false, node.InnerText);
                                _logger.LogInformation(backbone.FileName + " 1833 Error found " + leafAnchor);
                            }
                            else if (backbone.Id.Equals("stf_2.0"))
                            {
                                // For STF 2.0 the matched property's parent doc-content must also
                                // carry an xlink:href that resolves to a full path. A missing href
                                // is reported with a localized prefix, and an unresolvable one
                                // with the reference text.
                                XmlNode? refAttr = node.SelectSingleNode("../@xlink:href", xmlNm);
                                if (refAttr != null)
                                {
                                    string refTargetStf = _backboneManager.BuildFullPath(new FileInfo(backbone.FileName).DirectoryName, refAttr.InnerText);
                                    if (string.IsNullOrEmpty(refTargetStf))
                                    {
                                        _engine.Reporting.AddFinding(action, null, null, _engine.RemoveAppPathFromPath(backbone.FileName, false), false, false, false, node.InnerText);
                                    }
                                }
                                else
                                {
                                    _engine.Reporting.AddFinding(action, null, null, _engine.RemoveAppPathFromPath(backbone.FileName, false), false, false, false, _engine.Localization.AddWrapper("i18n_txt_rpt_stf_missing_href") + node.InnerText);
                                }

                            }
                        }
                    }
                }
            }
        }
    }
}
