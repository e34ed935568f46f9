/*
 * Builds an XML "current view" of study documents from docuBridge for one sequence and saves it to
 * a file, a variable, or both. Execute first reads the sequence's local index.xml and picks the
 * leaves whose ID is in a colon-separated list and whose operation is replace or append. It turns
 * each picked leaf's modified-file reference into a key in hashList. It then asks docuBridge for
 * the previous sequence and folder and fetches the current view for them with those keys. Each
 * returned document's file path, section and file tag are rewritten using two lookup XML files
 * under the engine's config path.
 */
using System.Xml;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Connector;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.docuBridge
{
    public class GetCurrentViewAction(IWorkflowEngine engine, IBackboneManager backboneManager, IConnectionManager connectionManager, ILogger<GetCurrentViewAction> logger) : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine = engine;
        private readonly IBackboneManager _backboneManager = backboneManager;
        private readonly IConnectionManager _connectionManager = connectionManager;
        private readonly ILogger<GetCurrentViewAction> _logger = logger;

        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            // docuBridge
            "docubridge_user", "docubridge_password", "report_error", "save_error_to", "save_errorcode_to", "save_success_to", "docubridge_user_mode_connection", "progress_text", "docubridge_use_new_connection", "foundation_url",
            // extension specific parameters
            "stf_leaf_ids", "app_name", "sequence", "toc_sections", "save_result_to_var", "save_result_to_file", "search_app_attribute", "grouping_app", "grouping_seq", "parse_dtd"
        };

        public string Id => ActionIds.GetCurrentView.ToString();
        public string Category => "docuBridge";
        public string Subject => "Other";
        public string Name => "Get Current View";
        public string LicenseKey => "General";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            WorkflowExtensionDocuBridge.GetDefaultParameters(_engine, parameters, out var docuBridgeUser, out var docuBridgePassword, out var docuBridgeUserMode, out var docuBridgeUseNewConnection, out var foundationUrl, out var reportError, out var saveErrorTo, out var saveErrorCodeTo, out var saveSuccessTo, out var progressText);

            var appName = parameters.GetParameterResolved("app_name", false, string.Empty).Trim();
            var sequence = parameters.GetParameterResolved("sequence", false, string.Empty).Trim();
            var leafIds = parameters.GetParameterResolved("stf_leaf_ids", false, string.Empty).Trim();
            var tocSections = parameters.GetParameterResolved("toc_sections", false, string.Empty).Trim();
            var saveVar = parameters.GetParameterResolved("save_result_to_var", false, string.Empty).Trim();
            var saveFile = parameters.GetParameterResolved("save_result_to_file", false, string.Empty).Trim();
            var searchAppAttr = parameters.GetParameterResolved("search_app_attribute", false, string.Empty).Trim();
            var groupingApp = parameters.GetParameterResolved("grouping_app", false, string.Empty).Trim();
            var groupingSeq = parameters.GetParameterResolved("grouping_seq", false, string.Empty).Trim();
            var parseDtd = _engine.BoolFromString(parameters.GetParameterResolved("parse_dtd", false, "false"));
            // The default "XAF" applies only when search_app_attribute is empty; the value goes
            // unchanged to GetPreviousSequenceAndFolderId.
            if (string.IsNullOrEmpty(searchAppAttr))
                searchAppAttr = "XAF";

            _engine.SetVariablesToEmptyString(saveErrorTo, saveErrorCodeTo);
            if (!string.IsNullOrEmpty(saveSuccessTo))
                _engine.SetVariable<string>(saveSuccessTo, bool.FalseString);

            // Falls back to the workflow variable r_stf_leaf_ids, or "" when that variable is
            // unset.
            if (string.IsNullOrEmpty(leafIds))
                leafIds = _engine.GetVariable<string>("r_stf_leaf_ids", "");
            // The default XPath selects leaf elements under the listed eCTD module 4 toxicity and
            // carcinogenicity sections and module 5 pharmacology and clinical study-report
            // sections. A toc_sections value replaces it completely.
            if (string.IsNullOrEmpty(tocSections))
                tocSections = "//leaf[ancestor::m4-2-3-1-single-dose-toxicity or ancestor::m4-2-3-2-repeat-dose-toxicity or ancestor::m4-2-3-4-carcinogenicity or ancestor::m5-3-1-1-bioavailability-study-reports or ancestor::m5-3-1-2-comparative-ba-and-bioequivalence-study-reports or ancestor::m5-3-3-1-healthy-subject-pk-and-initial-tolerability-study-reports or ancestor::m5-3-3-2-patient-pk-and-initial-tolerability-study-reports or ancestor::m5-3-3-3-intrinsic-factor-pk-study-reports or ancestor::m5-3-3-4-extrinsic-factor-pk-study-reports or ancestor::m5-3-4-reports-of-human-pharmacodynamics-pd-studies or ancestor::m5-3-5-1-study-reports-of-controlled-clinical-studies-pertinent-to-the-claimed-indication or ancestor::m5-3-5-2-study-reports-of-uncontrolled-clinical-studies]";

            try
            {
                // Unlike GetContentAction, a file destination is optional here; its folder is
                // checked only when save_result_to_file is given.
                if (!string.IsNullOrEmpty(saveFile) && !Directory.Exists(Path.GetDirectoryName(saveFile)))
                    throw new Exception("Destination folder does not exist.");

                WorkflowExtensionDocuBridge.SetProgressText(_engine, action, progressText);

                var docuBridge = _connectionManager.GetConnection(docuBridgeUser, docuBridgePassword, docuBridgeUserMode, docuBridgeUseNewConnection, foundationUrl);
                var parsedLeafIds = new List<string>();
                var hashList = new List<string>();
                // "L1:L2" splits into ["L1","L2"]. An empty leafIds gives one empty entry, so only
                // a node whose ID attribute is "" could match.
                parsedLeafIds.AddRange(leafIds.Split(':'));

                // When both grouping_app and grouping_seq are set, the grouping sequence is used
                // for index.xml and for the docuBridge previous-sequence lookup. For example,
                // r_app_path "C:\apps\X" with groupingSeq "0003" reads "C:\apps\X\0003\index.xml".
                var seq = sequence;
                if (!string.IsNullOrEmpty(groupingApp) && !string.IsNullOrEmpty(groupingSeq))
                    seq = groupingSeq;
                var indexPath = Path.Combine(_engine.GetVariable<string>("r_app_path", ""), seq, "index.xml");
                var xmlDoc = _engine.GetXmlDocument(indexPath, parseDtd);
                var namespaceManager = _engine.GetXmlNameSpaceManager(indexPath, parseDtd);
                if (xmlDoc==null || namespaceManager==null)
                    throw new Exception(_engine.Localization.GetWithDefault("i18n_txt_rpt_error_loading_xml_file","XML file could not be loaded")+":"+indexPath);
                // Leaf file paths below are resolved against this folder plus the sequence
                // parameter, not the grouping sequence.
                var appPathParent = Path.Combine(_engine.GetVariable<string>("r_app_path_parent", ""), appName);
                var nodeList = xmlDoc.SelectNodes(tocSections, namespaceManager);

                if (nodeList != null)
                    foreach (XmlNode node in nodeList)
                    {
                        var nodeId = node.Attributes?["ID"]?.Value;
                        // Nodes with no ID attribute, or whose ID is not in the leaf list, are
                        // skipped.
                        if (nodeId==null || !parsedLeafIds.Contains(nodeId)) continue;
                        var op = XmlHelper.GetXmlValue(node, "@operation", namespaceManager,"");
                        var modifiedFile = XmlHelper.GetXmlValue(node, "@modified-file", namespaceManager,"");
                        if (!string.IsNullOrEmpty(XmlHelper.GetXmlValue(node, "@ID", namespaceManager,"")))
                        {
                            // Only leaves that replace or append an earlier file add a key; the
                            // comparison is ordinal and case-sensitive.
                            if (op.Equals("replace") || op.Equals("append"))
                            {
                                if (!string.IsNullOrEmpty(modifiedFile))
                                {
                                    // modifiedFile has the form path#id. For
                                    // "../0001/index.xml#leaf12", the part before the last '#' is
                                    // resolved to a full path and "leaf12" is kept. A value with
                                    // no '#' makes Substring(0, -1) throw, which sends the whole
                                    // action to SetError.
                                    var fullPath = _backboneManager.BuildFullPath(Path.Combine(appPathParent, sequence), modifiedFile.Substring(0, modifiedFile.LastIndexOf('#')), false);
                                    // The key is the value IO.GetSequenceFromFilePath returns for
                                    // that path, then "ectd:ectd", then the leaf id, joined with
                                    // Path.Combine's separator.
                                    hashList.Add(Path.Combine(IO.GetSequenceFromFilePath(_engine, fullPath),"ectd:ectd",modifiedFile[(modifiedFile.LastIndexOf('#')+1)..]));
                                }
                            }
                        }
                    }
                var previousSequenceAndFolderId = docuBridge.GetPreviousSequenceAndFolderId(appName, seq, searchAppAttr);
                // With no previous sequence the action logs and returns. Nothing is saved, no
                // error is set, and the success variable stays False.
                if (previousSequenceAndFolderId.Item1 == null)
                {
                    _logger.LogInformation("No previous sequence in docuBridge for {appName}/{sequenceToCheck}", appName, seq);
                    return;
                }
                var currentView = docuBridge.GetCurrentView(previousSequenceAndFolderId.Item1!, previousSequenceAndFolderId.Item2, hashList);
                var xmlDocEctd = new XmlDocument();
                // Both lookup files are loaded before any document is processed. A missing file
                // makes Load throw and the action end in SetError.
                xmlDocEctd.Load(Path.Combine(_engine.Config.ConfigPath, "Repositories" , "docuBridge" , "ectd_3.2.xml"));
                var xmlDocStudy = new XmlDocument();
                xmlDocStudy.Load(Path.Combine(_engine.Config.ConfigPath, "Repositories" , "docuBridge" , "study_2.2.xml"));
                var documents = currentView.SelectNodes("//document");
                if (documents!=null)
                    foreach (XmlNode document in documents)
                    {
                        // Errors are caught per document and logged at debug level. A malformed
                        // document keeps whatever fields were converted before the failure, while
                        // the other documents are still processed and the view is still saved.
                        try
                        {
                            var filePathNode = document.SelectSingleNode("file_path");
                            if (filePathNode!=null)
                            {
                                var val = filePathNode.InnerText;
                                // file_path holds a prefix, "::", one more character and a
                                // relative path. For "app/0002::/m5/study.pdf", BuildFullPath
                                // resolves "app/0002", and the +3 skips "::/", appending
                                // "m5/study.pdf". With no "::", IndexOf returns -1 and Substring
                                // throws into the catch below.
                                var path = _backboneManager.BuildFullPath(_engine.GetVariable<string>("r_app_path_parent",""), val.Substring(0, val.IndexOf("::", StringComparison.Ordinal)),false);
                                path = Path.Combine(path,val.Substring(val.IndexOf("::", StringComparison.Ordinal)+3));
                                filePathNode.InnerText = path;
                            }
                            var section = document.SelectSingleNode("study/section");
                            if (section==null)
                                continue;
                            var sectionValue = section.InnerText;
                            // These two steps keep the text from the last "ectd:ectd#3.2" up to
                            // the next "/ectd:study". For example,
                            // "x/ectd:ectd#3.2/m5/ectd:study#y" becomes "ectd:ectd#3.2/m5".
                            sectionValue = sectionValue.Substring(sectionValue.LastIndexOf("ectd:ectd#3.2", StringComparison.Ordinal));
                            sectionValue = sectionValue.Substring(0, sectionValue.IndexOf("/ectd:study", StringComparison.Ordinal));
                            // The section code is replaced by the name of the ectd_3.2.xml element
                            // whose code attribute equals it, or by an empty string when none
                            // matches.
                            section.InnerText = xmlDocEctd.SelectSingleNode("//*[@code='"+sectionValue+"']")?.Name ?? string.Empty;
                            var fileTag = document.SelectSingleNode("study/file-tag");
                            // A document without a file-tag keeps its converted section and the
                            // loop moves on.
                            if (fileTag==null)
                                continue;
                            sectionValue = fileTag.InnerText;
                            sectionValue = sectionValue.Substring(sectionValue.LastIndexOf("ectd:study", StringComparison.Ordinal));
                            // The tag text from its last "ectd:study" onward is looked up as a
                            // file-tag code in study_2.2.xml. It is replaced by that entry's name
                            // attribute, or by an empty string when nothing matches.
                            fileTag.InnerText = xmlDocStudy.SelectSingleNode("//file-tag[@code='"+sectionValue+"']/@name")?.Value ?? string.Empty;
                        }
                        catch
                        {
                            _logger.LogDebug("Could not resolve current view data.");
                        }
                    }
                // The saved view holds the rewritten paths and names. The file is written first,
                // then the variable through indirection.
                if (!string.IsNullOrEmpty(saveFile))
                    currentView.Save(saveFile);
                if (!string.IsNullOrEmpty(saveVar))
                    _engine.SetVariableWithIndirection<string>(saveVar, currentView.OuterXml);
                // Success is set only after both optional saves have returned.
                if (!string.IsNullOrEmpty(saveSuccessTo))
                    _engine.SetVariable<string>(saveSuccessTo, bool.TrueString);
            }
            catch (Exception e)
            {
                WorkflowExtensionDocuBridge.SetError(_engine, _logger, action, e, "Error getting current view", reportError, saveErrorTo, saveErrorCodeTo);
            }
        }
    }
}
