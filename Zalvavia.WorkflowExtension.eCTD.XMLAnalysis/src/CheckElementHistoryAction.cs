/*
 * Compares the nodes an XPath selects in the current index file with the nodes it selects in an
 * earlier sequence's index file, and reports each node found in one file but not the other.
 * Execute resolves and test-loads the file, then reads the options string to choose the earlier
 * sequences: every lower-numbered sequence, the previous sequence, the initial sequence, or
 * previous and initial together. Every path reads the engine variables r_app_sequence and
 * r_app_sequence_initial and does nothing when they are equal. Each comparison runs
 * CompareNavigatorNodes twice with the documents swapped, which catches nodes that were both
 * removed and added.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using Microsoft.Extensions.Logging;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.eCTD.XMLAnalysis;

public class CheckElementHistoryAction : IWorkflowExtensionAction
{
    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "xml_file",
        "xpath",
        "options",
        "namespace_prefix",
        "parse_dtd"
    };

    public CheckElementHistoryAction(
        IWorkflowEngine engine,
        ILogger<CheckElementHistoryAction> logger,
        IBackboneManager backboneManager)
        : base()
    {
        _engine = engine;
        _logger = logger;
        _backboneManager = backboneManager;
    }

    public string Id => ActionIds.CheckElementHistory.ToString();
    public string Category => "eCTD";
    public string Subject => "XML Analysis";
    public string Name => "Check Element History";
    public string LicenseKey => "eCTD";
    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var paramXmlFile = parameters.GetParameterResolved("xml_file");
        var paramXpath = parameters.GetParameterResolved("xpath");
        var paramParseDtd = _engine.BoolFromString(parameters.GetParameterResolved("parse_dtd"));
        var paramOptions = parameters.GetParameterResolved("options");
        // The namespace prefix is passed down to every XPath that XmlHelper builds, so the
        // generated node paths and the lookups use the same prefix.
        var paramNamespacePrefix = parameters.GetParameterResolved("namespace_prefix", false, "");

        paramXmlFile = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, paramXmlFile, false);

        if (string.IsNullOrEmpty(paramXmlFile))
        {
            return;
        }

        // A null manager is taken as a failed load; the comparison methods below load their own
        // documents and managers.
        var nsmgr = _engine.GetXmlNameSpaceManager(paramXmlFile, paramParseDtd);

        if (nsmgr == null)
        {
            _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rpt_cannot_load_file"), true, false, false, paramXmlFile);

            return;
        }


        // "check_all_sequences" must equal the whole options string, while the other options are
        // found by Contains. So "check_against_previous_sequence,check_against_initial_sequence"
        // runs both the previous and the initial comparison, one after the other.
        if (paramOptions.Equals("check_all_sequences"))
        {
            CheckPreviousElementsComplete(action, paramXmlFile, paramXpath, paramNamespacePrefix);
        }
        else if (paramOptions.Contains("check_against_previous_sequence"))
        {
            // The previous-sequence comparison always loads both files with DTD parsing off, and
            // the initial one (line below) with it on; parse_dtd affects only the load check
            // above.
            CheckPreviousElement(action, paramXmlFile, paramXpath, false, paramNamespacePrefix, false);
        }

        if (paramOptions.Contains("check_against_initial_sequence"))
        {
            CheckPreviousElement(action, paramXmlFile, paramXpath, true, paramNamespacePrefix);
        }
    }

    /// <summary>
    /// Picks the earlier index file (initial or previous), loads it with the current file, and
    /// compares both ways. An empty path from the lookup means no such file and is reported rather
    /// than thrown.
    /// </summary>
    private void CheckPreviousElement(IWorkflowAction action, string indexFile, string xPath, bool checkAgainstInitialSequence, string namespacePrefix, bool parseDtd = true)
    {
        var applicationSequence = _engine.GetVariable<string>("r_app_sequence");
        var applicationSequenceInitial = _engine.GetVariable<string>("r_app_sequence_initial");

        if(applicationSequence.Equals(applicationSequenceInitial))
        {
            return;
        }

        // The label defaults to the initial sequence; on the previous-sequence path it is replaced
        // with the sequence number taken from the found file's path.
        var checkAgainstSequence = applicationSequenceInitial;

        string specifiedIndexFile;
        if (checkAgainstInitialSequence)
        {
            specifiedIndexFile = _backboneManager.GetSpecifiedIndexFile(applicationSequenceInitial, indexFile);
            if (specifiedIndexFile.Length == 0)
            {
                _engine.Reporting.AddFinding(action, null, null, _engine.RemoveAppPathFromPath(indexFile, false), false, false, false, _engine.Localization.AddWrapper("i18n_rpt_cannot_load_initial_sequence_index_file", new[] { applicationSequenceInitial }));

                return;
            }
        }
        else
        {
            specifiedIndexFile = WorkflowExtensionEctdXMLAnalysis.GetPreviousIndexFile(_engine, _backboneManager, indexFile, null);
            if (specifiedIndexFile.Length == 0)
            {
                _engine.Reporting.AddFinding(action, null, null, _engine.RemoveAppPathFromPath(indexFile, false), false, false, false, _engine.Localization.AddWrapper("i18n_rpt_cannot_load_previous_sequence"));

                return;
            }

            checkAgainstSequence = IO.GetSequenceFromFilePath(_engine, specifiedIndexFile);
        }

        XmlDocument xDocSpecified;
        XmlNamespaceManager? nsmgrSpecified;

        // Only the earlier file's loading is guarded; an exception while loading the current file
        // below propagates to the caller.
        try
        {
            xDocSpecified = _engine.GetXmlDocument(specifiedIndexFile, parseDtd);
            nsmgrSpecified = _engine.GetXmlNameSpaceManager(specifiedIndexFile, parseDtd);
        }
        catch
        {
            _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rpt_cannot_load_file"), false, false, false, specifiedIndexFile);

            return;
        }

        var xDocCurrent = _engine.GetXmlDocument(indexFile, parseDtd);
        var nsmgrCurrent = _engine.GetXmlNameSpaceManager(indexFile, parseDtd);

        // First call: nodes in the earlier file missing from the current one. Second call: the
        // reverse. The sequence labels swap with the documents, so each finding names the pair in
        // the direction of that check.
        CompareNavigatorNodes(action, xDocSpecified, nsmgrSpecified, xDocCurrent, nsmgrCurrent, xPath, checkAgainstSequence, applicationSequence, namespacePrefix);
        CompareNavigatorNodes(action, xDocCurrent, nsmgrCurrent, xDocSpecified, nsmgrSpecified, xPath, applicationSequence, checkAgainstSequence, namespacePrefix);
    }

    /// <summary>
    /// Same comparison against an explicitly named earlier sequence, with both labels given by the
    /// caller; used by the all-sequences loop. Any missing sequence is reported with the
    /// previous-sequence message.
    /// </summary>
    private void CheckPreviousElement(IWorkflowAction action, string indexFile, string xPath, string previousSequence, string sequence, string namespacePrefix, bool parseDtd = true)
    {
        var applicationSequence = _engine.GetVariable<string>("r_app_sequence");
        var applicationSequenceInitial = _engine.GetVariable<string>("r_app_sequence_initial");

        if (applicationSequence.Equals(applicationSequenceInitial))
        {
            return;
        }

        var specifiedIndexFile = _backboneManager.GetSpecifiedIndexFile(previousSequence, indexFile);
        if (specifiedIndexFile.Length == 0)
        {
            _engine.Reporting.AddFinding(action, null, null, _engine.RemoveAppPathFromPath(indexFile, false), false, false, false, _engine.Localization.AddWrapper("i18n_rpt_cannot_load_previous_sequence"));

            return;
        }

        XmlDocument xDocSpecified;
        XmlNamespaceManager? nsmgrSpecified;

        try
        {
            xDocSpecified = _engine.GetXmlDocument(specifiedIndexFile, parseDtd);
            nsmgrSpecified = _engine.GetXmlNameSpaceManager(specifiedIndexFile, parseDtd);
        }
        catch
        {
            _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rpt_cannot_load_file"), false, false, false, specifiedIndexFile);

            return;
        }

        var xDocCurrent = _engine.GetXmlDocument(indexFile, parseDtd);
        var nsmgrCurrent = _engine.GetXmlNameSpaceManager(indexFile, parseDtd);

        CompareNavigatorNodes(action, xDocSpecified, nsmgrSpecified, xDocCurrent, nsmgrCurrent, xPath, previousSequence, sequence, namespacePrefix);
        CompareNavigatorNodes(action, xDocCurrent, nsmgrCurrent, xDocSpecified, nsmgrSpecified, xPath, sequence, previousSequence, namespacePrefix);
    }

    private void CheckPreviousElementsComplete(IWorkflowAction action, string indexFile, string xPath, string namespacePrefix)
    {
        var applicationSequence = _engine.GetVariable<string>("r_app_sequence");
        var applicationSequenceInitial = _engine.GetVariable<string>("r_app_sequence_initial");

        if (applicationSequence.Equals(applicationSequenceInitial))
        {
            return;
        }

        var index = 0;
        // A non-numeric r_app_sequence yields 0, so the loop does not run and nothing is reported.
        // With "0003", sequences 0000, 0001 and 0002 are each compared with the current file,
        // labelled "0003".
        var maxIndex = int.TryParse(applicationSequence, out var mi) ? mi : 0;

        for (; index < maxIndex; index++)
        {
            _engine.SetProgressText(action, new Progress { Message = index.ToString("0000"), Current = index, Total = maxIndex });

            // The try wraps each sequence separately, so an exception such as a failed load of the
            // current file is logged and the loop continues with the next number.
            try
            {
                CheckPreviousElement(action, indexFile, xPath, index.ToString("0000"), maxIndex.ToString("0000"), namespacePrefix);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "(CheckPreviousElementsComplete) Error processing index file for predecessor of sequence {0:0000}", index);
            }
        }
    }

    /// <summary>
    /// For each node the XPath selects in the first document, builds that node's own absolute path,
    /// and looks for it in the second document using the second document's namespace manager. Each
    /// node not found produces one finding holding the two labels and the node's path.
    /// </summary>
    private void CompareNavigatorNodes(IWorkflowAction action, XmlDocument xDocPrevious, XmlNamespaceManager nsmgrPrevious, XmlDocument xDoc, XmlNamespaceManager nsmgr, string xPath, string seqInitial, string seqOther, string namespacePrefix)
    {
        var navPrevious = xDocPrevious.CreateNavigator();
        var nav = xDoc.CreateNavigator();

        var nodeItPrevious = navPrevious!.Select(xPath, nsmgrPrevious);

        while (nodeItPrevious.MoveNext())
        {
            var findThis = FindNavigatorNode("/" + XmlHelper.GetXPathFromNavCursor(nodeItPrevious.Current!.UnderlyingObject!, namespacePrefix), nav!, nsmgr, namespacePrefix);

            if (findThis == null)
            {
                _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_invalidhistory", new[] {seqInitial, seqOther}), true, false, false, XmlHelper.GetXPathFromNavCursor(nodeItPrevious.Current.UnderlyingObject!, namespacePrefix));
            }
        }
    }

    /// <summary>
    /// A hit counts only when the hit's regenerated path equals the query string exactly; the first
    /// such hit is returned, and null means the node is absent.
    /// </summary>
    private static XPathNavigator? FindNavigatorNode(string xPath, XPathNavigator nav, XmlNamespaceManager nsmgr, string namespacePrefix)
    {
        var nodeIt = nav!.Select(xPath, nsmgr);

        while (nodeIt.MoveNext())
        {
            var refXPath = "/" + XmlHelper.GetXPathFromNavCursor(nodeIt.Current!.UnderlyingObject!, namespacePrefix);

            if (refXPath.Equals(xPath))
            {
                return nodeIt.Current;
            }
        }

        return null;
    }

    private readonly IWorkflowEngine _engine;
    private readonly IBackboneManager _backboneManager;
    private readonly ILogger<CheckElementHistoryAction> _logger;
}
