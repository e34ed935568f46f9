/*
 * Verifies that every document referenced from an XML index file exists, and records a finding for
 * each missing one. Execute reads XPath expressions and database lookup settings from the
 * parameters. It resolves the index file through the backbone manager and loads it together with
 * its namespace manager. Each node selected by the document XPath yields a file reference, which
 * is resolved against the index file's folder and checked through the backbone manager. Each
 * missing file gets a finding whose help key and details come from GetFindingsHelpInfo.
 */
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using System;
using System.Collections.Generic;
using System.Xml;

namespace Zalvavia.Workflow.Extension.VALMEMEX;

public class CheckFileExistence_VALMEMEXAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly IBackboneManager _backboneManager;

    public IEnumerable<string> Parameters { get; } =
        new HashSet<string> { "xml_file", "xpath_document", "xpath_document_file_ref", "xpath_title", "xpath_id", "xpath_for_progress_info",
                              "findings_helper", "parse_dtd", "database_subject_code", "database_item_id", "database_item_type" };

    public CheckFileExistence_VALMEMEXAction(IWorkflowEngine engine, IBackboneManager backboneManager)
    {
        _engine = engine;
        _backboneManager = backboneManager;
    }

    public string Id => ActionIds.CheckFileExistence_VALMEMEX.ToString();
    public string Category => "VALMEMEX (eCTD 4.0)";
    public string Subject => "General";
    public string Name => "Check if referenced documents exist";
    public string LicenseKey => "eCTD";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string xmlFile = parameters.GetParameterResolved("xml_file", false);
        string xpathDocument = parameters.GetParameterResolved("xpath_document", false, string.Empty);
        string xpathDocumentFileReference = parameters.GetParameterResolved("xpath_document_file_ref", false, string.Empty);
        string xpathTitle = parameters.GetParameterResolved("xpath_title", false, string.Empty);
        // Without an explicit progress XPath, each node's jp:title/@value is shown as progress
        // text.
        string xpathProgressInfo = parameters.GetParameterResolved("xpath_for_progress_info", false, "jp:title/@value");
        string findingsHelper = parameters.GetParameterResolved("findings_helper", false, string.Empty).Trim();
        bool parseDTD = _engine.BoolFromString(parameters.GetParameterResolved("parse_dtd", false));

        string dbSubject = parameters.GetParameterResolved("database_subject_code", false, string.Empty);
        string dbId = parameters.GetParameterResolved("database_item_id", false, string.Empty);
        string dbType = parameters.GetParameterResolved("database_item_type", false, string.Empty);

        xmlFile = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, xmlFile);
        // An empty resolved path ends the action silently, with no finding of its own.
        if (string.IsNullOrEmpty(xmlFile))
        {
            return;
        }

        XmlDocument doc = _engine.GetXmlDocument(xmlFile, parseDTD);
        XmlNamespaceManager ns = _engine.GetXmlNameSpaceManager(xmlFile, parseDTD);

        // If either the document or its namespace manager cannot be obtained, one finding naming
        // the file is added and no references are checked.
        if (doc == null || ns == null)
        {
            _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rpt_cannot_load_file"), true, false, false, xmlFile);
            return;
        }

        // Base path of document
        string documentPathBase = xmlFile.Substring(0, xmlFile.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);

        // References are resolved against documentPathBase, which keeps the path up to and
        // including the last directory separator, so a path ending in \0001\index.xml gives one
        // ending in \0001\. If the path has no separator, LastIndexOf returns -1, the length
        // becomes 0 and the base is empty.
        foreach (XmlNode node in doc.SelectNodes(xpathDocument, ns))
        {
            // Show feedback
            _engine.SetProgressText(action, new Progress
            {
                Message = XmlHelper.GetXmlValue(node, xpathProgressInfo, ns, string.Empty),
                Current = -1,
                Total = -1
            });

            // Get file name
            string fileName = XmlHelper.GetXmlValue(node, xpathDocumentFileReference, ns, string.Empty);
            string itemTitle = XmlHelper.GetXmlValue(node, xpathTitle, ns, string.Empty);

            // Nodes without a file reference are skipped and produce no finding.
            if (!string.IsNullOrEmpty(fileName))
            {
                // Resolve any path
                string documentPath = _backboneManager.BuildFullPath(documentPathBase, fileName, true);
                

                // Check if exists
                if (!_backboneManager.FileExists(documentPath))
                {
                    System.Xml.XPath.XPathNavigator nav = node.CreateNavigator();
                    // The text handed to the helper joins the title and the file name, e.g. "Cover
                    // letter: m1/cover.pdf". The helper returns the help key and an optional
                    // finding for the report entry below.
                    string helpKey = _backboneManager.GetFindingsHelpInfo(nav, ns, findingsHelper, dbSubject, dbId, dbType, out FindingDto? newFinding,false, $"{itemTitle}: {fileName}");

                    // The finding records the index file path with the application path removed.
                    // newFinding may be null when the helper produced none.
                    _engine.Reporting.AddFinding(action, newFinding, null, _engine.RemoveAppPathFromPath(xmlFile), false, false, false, helpKey);
                }
            }
        }
    }
}
