/*
 * Reports STF references that point at a leaf whose own file is itself an STF. STF leaf IDs are
 * read from an engine variable as a colon-separated string. For each reference in a selected,
 * loadable backbone, a target inside the current sequence folder is judged by that ID list alone.
 * Any other target, or every target when the list is empty, is opened, and its leaf's xlink:href
 * is matched against an stf-*.xml file name. Findings carry the referring backbone path and the
 * raw reference.
 */
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System.Text.RegularExpressions;
using System.Xml;

namespace Zalvavia.Workflow.Extension.eCTD.STF;

public partial class STFCheck_ReferenceToOtherSTFAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly IBackboneManager _backboneManager;
    private readonly ILogger<STFCheck_ReferenceToOtherSTFAction> _logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string> {
            "backbones", "parse_dtd", "variable_with_stf_leaf_ids"
        };

	public STFCheck_ReferenceToOtherSTFAction(IWorkflowEngine engine, IBackboneManager backboneManager, ILogger<STFCheck_ReferenceToOtherSTFAction> logger)
	{
		_engine = engine;
		_backboneManager = backboneManager;
		_logger = logger;
	}

	public string Id => ActionIds.STFCheck_ReferenceToOtherSTF.ToString();
    public string Category => "eCTD";
    public string Subject => "STF Analysis";
    public string Name => "STF cannot reference STF";
    public string LicenseKey => "eCTD";

	public void Execute(IWorkflowAction action, IActionParameters parameters)
	{
        var backboneKeys = parameters.GetParameterResolved("backbones");
        var parseDtd = _engine.BoolFromString(parameters.GetParameterResolved("parse_dtd"));
        // An empty or unset variable_with_stf_leaf_ids falls back to the R_STF_LEAF_IDS variable
        // name.
        var codedVarWithStfLeaves = parameters.GetParameterResolved("variable_with_stf_leaf_ids", false, "");
        if(string.IsNullOrEmpty(codedVarWithStfLeaves))
        {
            codedVarWithStfLeaves = VariableNames.R_STF_LEAF_IDS;
        }

        var backbonesFound = _engine.GetVariable<List<IdentifiedBackbone>>(VariableNames.R_BACKBONES_FOUND);
        if(backbonesFound == null)
        {
            _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rule_error_processing"), true, false, false, _engine.Localization.AddWrapper("i18n_rpt_no_backbones_found"));
            return;
        }

        var stfLeafIds = new List<string>();
        // Empty segments are dropped, so "L1::L2:" yields L1 and L2. An unset variable gives an
        // empty list, which makes every reference go through the file-opening check.
        stfLeafIds.AddRange(_engine.GetVariable<string>(codedVarWithStfLeaves, "").Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries));

        int backboneCount = 0;
        int progCount;
        int stepsSinceProgress;
        int processedCount;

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

            // backboneCount advances only for backbones that loaded, while Total counts all found
            // backbones.
            _engine.SetProgressText(action, new Progress { Message = Path.GetFileName(backbone.FileName), Current = backboneCount++, Total = backbonesFound.Count });

            // Only the xlink:href of doc-content is read here, for stf_2.0 backbones too.
            var xmlNodes = xmlDoc!.SelectNodes("//doc-content/@xlink:href", xmlNm);

            progCount = xmlNodes!.Count;
            stepsSinceProgress = 0;
            processedCount = 0;
            foreach (XmlNode node in xmlNodes)
            {
                // Progress is reported only for more than 100 references, once every 31 of them.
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
                // References without '#', or starting with it, are ignored. The file part is
                // resolved against the STF's folder, and the text after '#' is the leaf ID.
                if (pos > 0)
                {
                    string fn = node.InnerText[..pos];
                    fn = _backboneManager.BuildFullPath(new FileInfo(backbone.FileName).DirectoryName, fn);
                    string leafId = node.InnerText[(pos+1)..];
                    // The ID list decides only when it has entries and the resolved file lies in
                    // the current sequence folder, taken from the backslash form of the sequence
                    // path. Otherwise the cited file is opened.
                    if(stfLeafIds.Count == 0 || !_backboneManager.IsFileInContextFolder(fn, _engine.GetVariable<string>(VariableNames.R_SEQUENCE_PATH_BACKSLASH, ""), true))
                    {
                        // normal check
                        if(!string.IsNullOrEmpty(fn))
                        {
                            var stfCitedDoc = _engine.GetXmlDocument(fn, parseDtd);
                            var stfCitedNsMgr = _engine.GetXmlNameSpaceManager(fn, parseDtd);
                            if(stfCitedNsMgr == null || stfCitedDoc == null)
                            {
                                _logger.LogError("Could not load xml file {0}", fn);
                                continue;
                            }
                            // The leaf is looked up by ID using the xxx prefix, which must be
                            // known to the cited file's namespace manager. A missing leaf, or a
                            // leaf without an href, raises nothing.
                            var leafNode = (stfCitedDoc.SelectSingleNode(string.Format("//xxx:leaf[@ID='{0}']", leafId), stfCitedNsMgr));
                            if (leafNode != null)
                            {
                                string xlinkHref = leafNode.GetXmlValue("@xlink:href", stfCitedNsMgr, "");
                                if(!string.IsNullOrEmpty(xlinkHref) && StfFileXmlRegex().IsMatch(xlinkHref))
                                {
                                    _engine.Reporting.AddFinding(action, null, null, _engine.RemoveAppPathFromPath(backbone.FileName, false), false, false, false, node.InnerText);
                                }
                            }
                        }
                    }
                    else
                    {
                        // stf refers to other stf
                        if(stfLeafIds.Contains(leafId))
                        {
                            _engine.Reporting.AddFinding(action, null, null, _engine.RemoveAppPathFromPath(backbone.FileName, false), false, false, false, node.InnerText);
                        }
                    }
				}
            }
        }
    }

    /// <summary>
    /// Matches a path whose last segment, after a slash, starts with stf- and ends in .xml.
    /// "../docs/stf-abc.xml" matches, but "stf-abc.xml" with no slash and "stf-abc.xml.bak" do not.
    /// </summary>
    [GeneratedRegex("/stf-[^/]+\\.xml$")]
    private static partial Regex StfFileXmlRegex();
}
