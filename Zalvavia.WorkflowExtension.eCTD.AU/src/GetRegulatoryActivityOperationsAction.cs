/*
 * Reports the leaf operations for a range of sequences, from the related_sequence parameter to
 * current_sequence inclusive, as a root document of sequence and leaf elements. For each sequence
 * it reads the AU regional envelope to decide whether to include it, then runs the XPath against
 * that sequence's index file and records each match's operation, href, modified-file, ID and
 * absolute XPath. Leaves that modify another file's entry also get that entry's checksum. The
 * result is saved to a file and/or a variable.
 */
using System.Xml;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.eCTD.AU;

/// <summary>
/// Lists leaf operations for the sequences from related_sequence up to current_sequence, reading
/// each sequence's regional envelope to decide inclusion.
/// </summary>
public class GetRegulatoryActivityOperationsAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly IBackboneManager _backboneManager;
    private readonly ILogger<GetRegulatoryActivityOperationsAction> _logger;

    /// <summary>
    /// current_sequence and related_sequence are the required numeric bounds of the range; the
    /// other parameters mirror those of the two history actions.
    /// </summary>
    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "xml_file", 
        "xpath", 
        "parse_dtd", 
        "save_result_to_variable",
        "save_result_to_file",
        "current_sequence", 
        "related_sequence", 
    };

    public GetRegulatoryActivityOperationsAction(IWorkflowEngine engine,
        IBackboneManager backboneManager,
        ILogger<GetRegulatoryActivityOperationsAction> logger)
    {
        _engine = engine;
        _backboneManager = backboneManager;
        _logger = logger;
    }

    public string Id => ActionIds.GetRegulatoryActivityOperations.ToString();
    public string Category => MetaDataConstants.Category;
    public string Subject => MetaDataConstants.SubjectAu;
    public string Name => "Get Regulatory Activity Details";
    public string? LicenseKey => "eCTD";

    public void Execute(IWorkflowAction action,
        IActionParameters parameters)
    {
        var xmlFilespec = parameters.GetParameterResolved("xml_file", false, string.Empty);
        var xpath = parameters.GetParameterResolved("xpath", false, string.Empty);
        var parseDtd = _engine.BoolFromString(
            parameters.GetParameterResolved("parse_dtd", false));
        // "current_sequence"
        var currentSequence = parameters.GetParameterResolved("current_sequence", false,
            string.Empty);

        // "related_sequence"
        var relatedSequence = parameters.GetParameterResolved("related_sequence", false,
            string.Empty);
        var saveResultToVariable =
            parameters.GetParameterResolved("save_result_to_variable", false, string.Empty);
        var saveResultToFile = parameters.GetParameterResolved("save_result_to_file", false,
            "");

        xmlFilespec = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, xmlFilespec, true);

        if (string.IsNullOrEmpty(xmlFilespec)) return;

        var xDoc = _engine.GetXmlDocument(xmlFilespec, parseDtd);
        var xNsMgr = _engine.GetXmlNameSpaceManager(xmlFilespec, parseDtd);

        if (xNsMgr == null || xDoc == null) return;

        // Both bounds must be numeric; either failure is logged and the action stops with no
        // output.
        if (!_engine.IsNumeric(relatedSequence))
        {
            _logger.LogError(relatedSequence + " is not numeric");
            return;
        }

        if (!_engine.IsNumeric(currentSequence))
        {
            _logger.LogError(currentSequence + " is not numeric");
            return;
        }

        var minSequence = Convert.ToInt32(relatedSequence);
        var maxSequence = Convert.ToInt32(currentSequence);

        // seqBasePath keeps the resolved base path because xmlFilespec is reused for each
        // sequence's files in the loop.
        var seqBasePath = xmlFilespec;

        var results = new XmlDocument();
        results.AppendChild(results.CreateElement("root"));

        // the "relevant sequences" are the related ones + the current one
        for (; minSequence <= maxSequence; minSequence++)
        {
            xmlFilespec = _backboneManager.GetSpecifiedIndexFile(minSequence.ToString("0000"), seqBasePath);
            // When the sequence file is not the regional file itself, 'index.xml' in its path is
            // replaced by m1/au/au-regional.xml, joined with the platform separator, to reach the
            // envelope.
            if (!xmlFilespec.EndsWith("au-regional.xml"))
                xmlFilespec = xmlFilespec.Replace("index.xml", Path.Combine("m1", "au", "au-regional.xml"));

            var xDocSeq = _engine.GetXmlDocument(xmlFilespec, parseDtd);
            var xNsMgrSeq = _engine.GetXmlNameSpaceManager(xmlFilespec, parseDtd);

            // A sequence whose regional file cannot be loaded is skipped without a sequence
            // element.
            if (xNsMgrSeq == null || xDocSeq == null) continue;

            // Get the related sequence number specified in the envelope data
            var envelopeRelatedSequence = xDocSeq
                .SelectSingleNode("//jw:au-envelope/jw:related-sequence-number", xNsMgrSeq).InnerText;

            // Get the current sequence number specified in the envelope data
            var envelopeSequence = xDocSeq.SelectSingleNode("//jw:au-envelope/jw:sequence-number", xNsMgrSeq)
                .InnerText;

            var addDirectDoc = true;
            // A sequence is left out only when its envelope names itself as related sequence and
            // that number differs from the related_sequence parameter. With related_sequence
            // '0005': envelope 0005 relating to 0005 is kept, 0006 relating to 0005 is kept, 0007
            // relating to 0007 is dropped. The comparison is on strings, so '5' and '0005' differ.
            if (envelopeSequence.Equals(envelopeRelatedSequence)) if (!relatedSequence.Equals(envelopeRelatedSequence)) addDirectDoc = false;

            if (addDirectDoc)
            {
                xmlFilespec = _backboneManager.GetSpecifiedIndexFile(minSequence.ToString("0000"), seqBasePath);
                // If the index file is not the regional file, the XPath runs against the index
                // document instead; otherwise the regional document loaded above is reused.
                if (!xmlFilespec.EndsWith("au-regional.xml"))
                {
                    xDocSeq = _engine.GetXmlDocument(xmlFilespec, parseDtd);
                    xNsMgrSeq = _engine.GetXmlNameSpaceManager(xmlFilespec, parseDtd);
                    // Here a failed load skips the sequence before its sequence element is added.
                    if (xNsMgrSeq == null || xDocSeq == null) continue;
                }

                var seqNode = results.DocumentElement.AppendChild(XmlHelper.Child(results, "sequence", "",
                    XmlHelper.Attr(results, "number", minSequence.ToString("0000"))));
                // Only attributes present on the selected node are copied, with ID renamed to
                // lowercase id.
                foreach (XmlNode xmlNode in xDocSeq.SelectNodes(xpath, xNsMgrSeq))
                {
                    var node = XmlHelper.Child(results, "leaf", "");
                    if (xmlNode.Attributes["operation"] != null)
                        node.Attributes.Append(XmlHelper.Attr(results, "operation",
                            xmlNode.Attributes["operation"].Value));
                    if (xmlNode.Attributes["xlink:href"] != null)
                        node.Attributes.Append(XmlHelper.Attr(results, "href",
                            xmlNode.Attributes["xlink:href"].Value));
                    if (xmlNode.Attributes["modified-file"] != null)
                        node.Attributes.Append(XmlHelper.Attr(results, "modified-file",
                            xmlNode.Attributes["modified-file"].Value));
                    if (xmlNode.Attributes["ID"] != null)
                        node.Attributes.Append(XmlHelper.Attr(results, "id", xmlNode.Attributes["ID"].Value));
                    if (xmlNode.Attributes["modified-file"] != null) // ID referenced entity
                    {
                        // A modified-file value without '#' adds no checksum_org; for example
                        // '../0003/index.xml#leaf-12' splits into the path '../0003/index.xml' and
                        // entity ID 'leaf-12'.
                        var splitFile = xmlNode.Attributes["modified-file"].Value.IndexOf('#');
                        if (splitFile >= 0)
                        {
                            var filePath = xmlNode.Attributes["modified-file"].Value[..splitFile];
                            var entityId = xmlNode.Attributes["modified-file"].Value.Substring(splitFile + 1);
                            // The path is resolved against the directory of the file the XPath ran
                            // on, index or regional.
                            filePath = _backboneManager.BuildFullPath(new FileInfo(xmlFilespec).DirectoryName, filePath, true);
                            var sDoc = _engine.GetXmlDocument(filePath, parseDtd);
                            var seqNsMgr = _engine.GetXmlNameSpaceManager(filePath, parseDtd);
                            // The referenced leaf is found with the same xpath plus an ID filter,
                            // so its checksum is recorded as checksum_org. A referenced document
                            // that cannot be loaded gives no checksum_org; the leaf is still appended.
                            var sNode = seqNsMgr == null ? null : sDoc.SelectSingleNode(xpath + "[@ID='" + entityId + "']", seqNsMgr);
                            if (sNode != null)
                                if (sNode.Attributes["checksum"] != null)
                                    node.Attributes.Append(XmlHelper.Attr(results, "checksum_org",
                                        sNode.Attributes["checksum"].Value));
                        }
                    }

                    // Every leaf gets its absolute XPath in the source document, whatever other
                    // attributes it has.
                    node.Attributes.Append(XmlHelper.Attr(results, "xpath",
                        XmlHelper.GetAbsoluteNodePath(xmlNode, false)));
                    seqNode.AppendChild(node);
                }
            }
        }

        if (!string.IsNullOrEmpty(saveResultToFile))
        {
            // The file is written before the variable is set, and a save failure is not caught, so
            // it leaves the variable unset and propagates out of Execute.
            results.Save(saveResultToFile);
        }

        if (!string.IsNullOrEmpty(saveResultToVariable))
        {
            _engine.SetVariableWithIndirection(saveResultToVariable, results.OuterXml);
        }
    }
}
