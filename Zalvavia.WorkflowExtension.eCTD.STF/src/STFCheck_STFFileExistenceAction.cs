/*
 * Reports files referenced from an XML file that do not exist. The XML file is resolved through
 * the backbone manager and loaded, and the configured XPath selects nodes. Each node's text, or in
 * STF-specific modes the xlink:href of nodes that pass the filter, is resolved against the XML
 * file's folder and checked for existence.
 */
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using System.Xml;

namespace Zalvavia.Workflow.Extension.eCTD.STF;

public class STFCheck_STFFileExistenceAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly IBackboneManager _backboneManager;

    public IEnumerable<string> Parameters { get; } = new HashSet<string> {
            "xml_file", "xpath", "parse_dtd"
        };

	public STFCheck_STFFileExistenceAction(IWorkflowEngine engine, IBackboneManager backboneManager)
	{
		_engine = engine;
		_backboneManager = backboneManager;
	}

	public string Id => ActionIds.STFCheck_STFFileExistence.ToString();
    public string Category => "eCTD";
    public string Subject => "STF Analysis";
    public string Name => "STF file not found";
    public string LicenseKey => "eCTD";

	public void Execute(IWorkflowAction action, IActionParameters parameters)
	{
        var xmlFile = parameters.GetParameterResolved("xml_file");
        var xpath = parameters.GetParameterResolved("xpath");
        var parseDtd = _engine.BoolFromString(parameters.GetParameterResolved("parse_dtd"));

        xmlFile = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, xmlFile, true);
        // An empty result ends the action without any finding of its own.
        if (string.IsNullOrEmpty(xmlFile))
        {
            return;
        }

        var xmlDoc = _engine.GetXmlDocument(xmlFile, parseDtd);
        var nm = _engine.GetXmlNameSpaceManager(xmlFile, parseDtd);
        // A file that cannot be loaded yields one error finding naming it, and the check stops.
        if (nm == null || xmlDoc == null)
        {
            _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rpt_cannot_load_file"), true, false, false, xmlFile);
            return;
        }

        var stfLeafIds = new List<string>();
        // This call can rewrite xpath and fill stfLeafIds. In any mode other than None,
        // ShouldSkipStf filters each node by that list, and the node's xlink:href is used instead
        // of its text, skipping nodes that have none.
        int stfSpecificXPath = WorkflowExtensionEctdStf.GetStfSpecificXPath(_engine, ref xpath, ref stfLeafIds);

        var nodes = xmlDoc.SelectNodes(xpath, nm);
        foreach (XmlNode mainNode in nodes!)
        {
            XmlNode stfNode = mainNode;
            if (stfSpecificXPath != (int)WorkflowExtensionEctdStf.StfCheckFor.None)
            {
                if (WorkflowExtensionEctdStf.ShouldSkipStf(stfSpecificXPath, stfLeafIds, stfNode))
                {
                    continue;
                }
                stfNode = stfNode.SelectSingleNode("@xlink:href", nm);
                if (stfNode == null) continue;
            }
            // Paths are taken relative to the folder of the XML file. A missing file is reported
            // with the href text as written, not the resolved path.
            if (!_backboneManager.FileExists(_backboneManager.BuildFullPath(new FileInfo(xmlFile).DirectoryName, stfNode.InnerText)))
            {
                _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rpt_cannot_find_file"), false, false, false, stfNode.InnerText);
            }
        }
    }
}
