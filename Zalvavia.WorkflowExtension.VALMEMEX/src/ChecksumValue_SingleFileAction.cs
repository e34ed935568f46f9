/*
 * Verifies SHA-256 checksums of content files referenced from one XML index file. Execute resolves
 * the file through the backbone manager, loads it with its namespace manager, and selects document
 * nodes with xpath_document. For each node it reads the file reference, checksum and title using
 * the other XPath parameters, with that node as context. A node without a checksum yields a
 * missing-checksum finding. Otherwise, the referenced file is located, hashed and compared
 * ignoring case, and a mismatch yields a finding showing both values. The finding target and
 * detail text come from GetFindingsHelpInfo, using findings_helper and the database_* parameters.
 */
using System.Xml;
using System.Xml.XPath;
using static Zalvavia.Cryptography.HashAlgorithms;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.VALMEMEX;

public class ChecksumValue_SingleFileAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly IBackboneManager _backboneManager;

    /// <summary>
    /// Unlike the sibling checks, there are no save_* or report_error parameters here; results
    /// reach the engine only as findings.
    /// </summary>
    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "xml_file",
        "xpath_document",
        "xpath_document_file_ref",
        "xpath_checksum",
        "xpath_title",
        "findings_helper",
        "parse_dtd",
        "database_subject_code",
        "database_item_id",
        "database_item_type"
    };
    public ChecksumValue_SingleFileAction(
        IWorkflowEngine engine,
        IBackboneManager backboneManager)
    {
        _engine = engine;
        _backboneManager = backboneManager;
    }

    public string Id => ActionIds.ChecksumValue_SingleFile.ToString();
    public string Category => "VALMEMEX (eCTD 4.0)";
    public string Subject => "General";
    public string Name => "Checksum for content files (single Xml file)";
    public string LicenseKey => "eCTD";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        // xml_file has no default and may name a backbone key instead of a path; it is resolved to
        // an index file below.
        var xmlFile = parameters.GetParameterResolved("xml_file", false);
        var xpathDocument = parameters.GetParameterResolved("xpath_document", false, "");
        var xpathDocumentFile = parameters.GetParameterResolved("xpath_document_file_ref", false, "");
        var xpathTitle = parameters.GetParameterResolved("xpath_title", false, "");
        var xpathChecksum = parameters.GetParameterResolved("xpath_checksum", false, "");
        // Advanced
        var helper = parameters.GetParameterResolved("findings_helper", false, "").Trim();
        // parse_dtd is passed to both the document load and the namespace manager load.
        var parseDTD = _engine.BoolFromString(parameters.GetParameterResolved("parse_dtd", false));
        var databaseItemSubjectCode = parameters.GetParameterResolved("database_subject_code", false, "");
        var databaseItemId = parameters.GetParameterResolved("database_item_id" ,false, "");
        var databaseItemType = parameters.GetParameterResolved("database_item_type", false, "");
        
        xmlFile = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, xmlFile);
        // An empty resolution ends the action with no finding.
        if (string.IsNullOrEmpty(xmlFile))
            return;

        var xmlDocument = _engine.GetXmlDocument(xmlFile, parseDTD);
        var xmlNamespaceManager = _engine.GetXmlNameSpaceManager(xmlFile, parseDTD);
        // If either the document or the namespace manager fails to load, one cannot-load finding
        // naming the file is added and the action stops.
        if (xmlDocument is null || xmlNamespaceManager is null)
        {
            _engine.Reporting.AddFinding(action,
                null,
                null,
                _engine.Localization.AddWrapper("i18n_rpt_cannot_load_file"),
                true,
                false,
                false,
                xmlFile);
            return;
        }
        
        var xmlSubmissionUnits = xmlDocument.SelectNodes(xpathDocument, xmlNamespaceManager);
        if (xmlSubmissionUnits is null)
            return;
        
        // Total is the count of all selected nodes, while Current advances only for files that are
        // located and hashed.
        var progressTotal = xmlSubmissionUnits.Count;
        var progress = 0;
        
        foreach (XmlNode nodeReference in xmlSubmissionUnits)
        {
            var referencedChecksum = nodeReference.SelectSingleNode(xpathChecksum, xmlNamespaceManager).ValueFromNode<string>();
            var referencedFile = nodeReference.SelectSingleNode(xpathDocumentFile, xmlNamespaceManager).ValueFromNode<string>();
            var title = XmlHelper.GetXmlValue(nodeReference, xpathTitle, xmlNamespaceManager);
            
            // A node without a file reference is skipped before its checksum is examined, so it
            // yields neither finding.
            if (string.IsNullOrEmpty(referencedFile)) continue;
            if (string.IsNullOrEmpty(referencedChecksum))
            {
                var navigator = nodeReference.CreateNavigator();
                var message = _backboneManager.GetFindingsHelpInfo(navigator, xmlNamespaceManager, helper, databaseItemSubjectCode, databaseItemId, databaseItemType, out var findingTarget, false, title + ": " + referencedFile);
                
                _engine.Reporting.AddFinding(action,
                    findingTarget,
                    findingItems: _engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_missing_checksum"),
                    subjectDetailsText: message);
            }
            else
            {
                // The reference is resolved against the index file's directory, with '/' turned
                // into the platform separator; for example, /sub/0001/index.xml and "m1/a.pdf"
                // give /sub/0001/m1/a.pdf on Linux.
                var referencedFilename = Path.Combine(Path.GetDirectoryName(xmlFile)!, referencedFile.Replace('/', Path.DirectorySeparatorChar));
                referencedFilename = _backboneManager.LocateFile(referencedFilename);
                // When LocateFile returns null, the node is skipped without a finding.
                if (referencedFilename is not null)
                {
                    // progress++ posts the value before incrementing, so the first located file
                    // shows Current 0.
                    _engine.SetProgressText(
                        action,
                        new Progress {Message = Path.GetFileName(referencedFilename), Current = progress++, Total = progressTotal});
                    var sha256Hash = SHA256.ComputeHashString(referencedFilename);
                    // A provided checksum that differs from the computed string only in letter
                    // case still counts as a match.
                    if (sha256Hash.Equals(referencedChecksum, StringComparison.InvariantCultureIgnoreCase)) continue;

                    var navigator = nodeReference.CreateNavigator();
                    var message = _backboneManager.GetFindingsHelpInfo(navigator, xmlNamespaceManager, helper, databaseItemSubjectCode, databaseItemId, databaseItemType, out var findingTarget, false, title + ": " + referencedFile);
                    
                    // The finding text places the computed hash first and the provided checksum
                    // second, each after its localized label.
                    _engine.Reporting.AddFinding(action,
                        findingTarget,
                        findingItems: _engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_correct_checksum") + sha256Hash + " / " + _engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_provided_checksum")+ referencedChecksum,
                        subjectDetailsText: message);
                }
            }
        }
    }
}
