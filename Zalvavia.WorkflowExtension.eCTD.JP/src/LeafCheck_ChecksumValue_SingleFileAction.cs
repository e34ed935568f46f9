/*
 * Verifies that each leaf of an eCTD JP index XML with both a checksum and an href records the
 * same value as the hash computed from the referenced file. Execute resolves and loads the index
 * file with its namespace manager. It then loads the backbone XPath definitions into the shared
 * static properties of WorkflowExtensionEctdJp, which every later XPath lookup reads, so that call
 * must come before the leaf loop. Leaves whose file cannot be located are skipped without a
 * finding, and each mismatch adds one finding.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using Progress = Zalvavia.Workflow.Engine.ExtensionContracts.v1.Progress;

namespace Zalvavia.Workflow.Extension.eCTD.JP;

public class LeafCheck_ChecksumValue_SingleFileAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly IBackboneManager _backboneManager;
    private readonly ILogger<LeafCheck_ChecksumValue_SingleFileAction> _logger;

    /// <summary>
    /// Parameter names the engine may supply; backbone_key picks the profile backbone definition
    /// whose XPaths drive the leaf lookups.
    /// </summary>
    public IEnumerable<string> Parameters { get; } = new HashSet<string> { "xml_file", "backbone_key", "parse_dtd" };

    public LeafCheck_ChecksumValue_SingleFileAction(IWorkflowEngine engine,
        IBackboneManager backboneManager,
        ILogger<LeafCheck_ChecksumValue_SingleFileAction> logger)
    {
        _engine = engine;
        _backboneManager = backboneManager;
        _logger = logger;
    }

    public string Id => ActionIds.LeafCheck_ChecksumValue_SingleFile.ToString();

    public string Category => "eCTD";

    public string Subject => "JP";

    public string Name => "Checksum for content files (single Xml file)";

    public string LicenseKey => "JP";

    /// <summary>
    /// Execute Action
    /// </summary>
    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string xmlFile = parameters.GetParameterResolved("xml_file", escape: false);
        // The third argument is the fallback, so without the parameter the "jp_1.0" backbone
        // definition supplies the XPaths.
        string backboneKeyFromAction = parameters.GetParameterResolved("backbone_key", false, "jp_1.0");

        bool parseDTD = _engine.BoolFromString(parameters.GetParameterResolved("parse_dtd", escape: false));

        // An empty result ends the action without a finding of its own.
        xmlFile = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, xmlFile, true);
        if (string.IsNullOrEmpty(xmlFile))
        {
            return;
        }

        XmlDocument xmlDocument = _engine.GetXmlDocument(xmlFile, parseDTD);
        XmlNamespaceManager nameSpaceManager = _engine.GetXmlNameSpaceManager(xmlFile, parseDTD);

        if (xmlDocument == null || nameSpaceManager == null)
        {
            _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rpt_cannot_load_file"), true,
                findingItems: xmlFile);
            return;
        }

        // Fills the shared static XPath properties; when any lookup fails the action only logs and
        // stops, because the leaf loop depends on them.
        if (WorkflowExtensionEctdJp.GetXPathDefinitions(_engine, backboneKeyFromAction) == false)
        {
            _logger.LogError("Error getting Xpath definitions for {0}", backboneKeyFromAction);
            return;
        }

        // Get the total leaf count
        int totalCount = xmlDocument.SelectNodes(WorkflowExtensionEctdJp.XPathLeaf, nameSpaceManager).Count;
        // Current advances only for leaves that reach the progress update, so the last reported
        // value can stay below Total.
        int currentCount = 0;

        foreach (XmlNode leaf in xmlDocument.SelectNodes(WorkflowExtensionEctdJp.XPathLeaf, nameSpaceManager))
        {
            string checkSum = XmlHelper.ValueFromNode<string>(leaf.SelectSingleNode(WorkflowExtensionEctdJp.XPathChecksum, nameSpaceManager));
            string href = XmlHelper.ValueFromNode<string>(leaf.SelectSingleNode(WorkflowExtensionEctdJp.XPathHref, nameSpaceManager));

            if (string.IsNullOrEmpty(checkSum) || string.IsNullOrEmpty(href))
            {
                continue;
            }

            // Hrefs use forward slashes, so they are converted to the local separator and joined
            // to the index file's folder before LocateFile looks them up: on Windows,
            // "m1/jp/a.pdf" beside "C:\seq\0001\index.xml" becomes "C:\seq\0001\m1\jp\a.pdf". A
            // null result skips the leaf silently.
            string exactPath = _backboneManager.LocateFile(Path.Combine(Path.GetDirectoryName(xmlFile)!, href.Replace('/', Path.DirectorySeparatorChar)));
            if (exactPath == null)
            {
                continue;
            }

            _engine.SetProgressText(action, new Progress
            {
                Message = Path.GetFileName(exactPath),
                Current = currentCount++,
                Total = totalCount
            });

            string hashstring = Zalvavia.Cryptography.HashAlgorithms.MD5.ComputeHashString(exactPath);
            // The comparison ignores case, so upper- and lower-case spellings of the same checksum
            // match.
            if (hashstring.Equals(checkSum, StringComparison.InvariantCultureIgnoreCase))
            {
                continue;
            }

            // The finding names the leaf by its description, then lists the computed value
            // followed by the value stored in the leaf.
            _engine.Reporting.AddFinding(action, null, null, WorkflowExtensionEctdJp.GetLeafDescriptionJp(leaf, nameSpaceManager), false, false, false,
                _engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_correct_checksum") + hashstring + " / " + _engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_provided_checksum") + checkSum);
        }
    }
}
