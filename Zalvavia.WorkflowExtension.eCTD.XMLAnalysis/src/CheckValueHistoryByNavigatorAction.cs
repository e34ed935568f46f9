using System.Xml;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System.Xml.XPath;

namespace Zalvavia.Workflow.Extension.eCTD.XMLAnalysis
{
    /// <summary>
    /// Subject: XML Analysis. Name: Check Value History (Navigator).
    /// </summary>
    public class CheckValueHistoryByNavigatorAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly IBackboneManager _backboneManager;
        private readonly ILogger<CheckValueHistoryByNavigatorAction> _logger;

        /// <summary>
        /// given parameters:
        /// xml_file
        /// xpath
        /// custom_relation ==
        /// options check_all_sequences, check_against_initial_sequence, check_against_previous_sequence
        /// namespace_prefix
        /// parse_dtd
        /// </summary>       
        public IEnumerable<string> Parameters { get; } = new HashSet<string>() { "xml_file", "xpath", "custom_relation", "options", "namespace_prefix", "parse_dtd"};

        public CheckValueHistoryByNavigatorAction(IWorkflowEngine engine, ILogger<CheckValueHistoryByNavigatorAction> logger,
            IBackboneManager backboneManager)
        {
            _engine = engine;
            _logger = logger;
            _backboneManager = backboneManager;
        }

        public string Id => ActionIds.CheckValueHistoryByNavigator.ToString();
        public string Category => "eCTD";
        public string Subject => "XML Analysis";
        public string Name => "Check Value History (Navigator)";
        public string LicenseKey { get; } = "eCTD";

        /// <summary>
        /// Check value history by using the xpath relative to the index file, by use of an xmlnavigator.
        /// </summary>
        /// <param name="action">extension data of the current action</param>
        /// <param name="parameters">extension parameters of the current action</param>
        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            //get parameters
            string xmlFile = parameters.GetParameterResolved("xml_file");
            string xPath = parameters.GetParameterResolved("xpath");
            string sCustomRelation = parameters.GetParameterResolved("custom_relation");
            bool parseDtd = _engine.BoolFromString(parameters.GetParameterResolved("parse_dtd"));
            string options = parameters.GetParameterResolved("options");
            string namespacePrefix = parameters.GetParameterResolved("namespace_prefix",false,"");

            //check if current sequence was supplied (or get the current backbone)
            xmlFile = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, xmlFile);
            // Without a resolvable index file there is nothing to compare, so the action ends
            // quietly with no finding.
            if (string.IsNullOrEmpty(xmlFile))
                return;

            // An unknown or empty relation becomes UnDefined, which matches none of the relation
            // branches in the comparison, so no value findings are raised.
            CustomRelation customRelation = Enum.TryParse(sCustomRelation, true, out CustomRelation enumValue) ? enumValue : CustomRelation.UnDefined;

            //check if the xml is well-formed
            XmlNamespaceManager currNsmgr = _engine.GetXmlNameSpaceManager(xmlFile, parseDtd);
            // A null namespace manager is how the engine signals a file that could not be loaded
            // or is not well-formed; it is reported once here so the checks below never run on a
            // broken current file.
            if (currNsmgr == null)
            {
                const bool isPath = true;
                const bool isExcluded = false;
                const bool ignoreCount = false;
                _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rpt_cannot_load_file"), isPath, isExcluded, ignoreCount, new[] { xmlFile });
                return;
            }
                
            // The options are matched by substring and are independent, so one run can do all
            // three checks, each adding its own findings.
            if (options.Contains("check_all_sequences"))
                CheckPreviousValuesCompleteByNavigator(action, xmlFile, xPath, customRelation, namespacePrefix, parseDtd);
            if (options.Contains("check_against_previous_sequence"))
                CheckPreviousValuesByNavigator(action, xmlFile, xPath, customRelation, false, namespacePrefix, parseDtd);
            if (options.Contains("check_against_initial_sequence"))
                CheckPreviousValuesByNavigator(action, xmlFile, xPath, customRelation, true, namespacePrefix, parseDtd);
        }

        /// <summary>
        /// Check the complete history of values.
        /// </summary>
        /// <param name="action">current action</param>
        /// <param name="indexFile">current index file</param>
        /// <param name="xPath">xpath to check</param>
        /// <param name="relation">xpath relation between current value and previous value.</param>
        /// <param name="namespacePrefix">namespace prefix</param>
        /// <param name="parseDtd">if the dtd needs to be parsed when loading the document</param>
        private void CheckPreviousValuesCompleteByNavigator(IWorkflowAction action, string indexFile, string xPath, CustomRelation relation, string namespacePrefix, bool parseDtd)
        {
            XmlDocument xDoc = _engine.GetXmlDocument(indexFile, parseDtd);
            XmlNamespaceManager nsmgr = _engine.GetXmlNameSpaceManager(indexFile, parseDtd);
            string appPath = _engine.GetVariable<string>("r_app_path");
            string currSeqNumber = _engine.GetVariable<string>("r_app_sequence");
            string initialSeqNumber = _engine.GetVariable<string>("r_app_sequence_initial");
            // The initial sequence has no history to compare against. The string comparison means
            // "0001" and "1" count as different sequences.
            if (currSeqNumber.Equals(initialSeqNumber))
                return;
            int i = 0;
            // If the sequence number does not parse it stays 0 and the loop never runs. For
            // current sequence "0003", sequences "0000", "0001" and "0002" are checked.
            int.TryParse(currSeqNumber, out int currSeqNumberInt);
            while (i < currSeqNumberInt)
            {
                _engine.SetProgressText(action, new Progress() { Message = i.ToString("0000"), Current = i, Total = currSeqNumberInt });
                //get the backbone from that sequence number
                string backbonefilePath = _backboneManager.GetSpecifiedIndexFile(i.ToString("0000"), indexFile);
                // An empty path means that sequence does not exist; only xml index files are
                // compared, so gaps in the numbering are skipped.
                if (!backbonefilePath.Length.Equals(0) && backbonefilePath.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        XmlDocument xDocCheck = _engine.GetXmlDocument(backbonefilePath, parseDtd);
                        XmlNamespaceManager nsmgrCheck = _engine.GetXmlNameSpaceManager(backbonefilePath, parseDtd);
                        // The relative path is used as the finding text so that the report shows
                        // which earlier sequence each deviation came from.
                        string relativeBackboneFilePath = backbonefilePath.Replace(appPath, "");
                        CompareNavigatorNodeValues(action, xDocCheck, nsmgrCheck, xDoc, nsmgr, xPath, relation, "",
                            relativeBackboneFilePath, namespacePrefix);
                    }
                    catch (Exception ex)
                    {
                        // A broken earlier sequence is logged and skipped so that the remaining
                        // sequences are still checked.
                        _logger.LogError(ex, "(CheckPreviousValuesCompleteByNavigator) Error loading file {0}", backbonefilePath);
                    }
                }
                i++;
            }
        }

        /// <summary>
        /// Check the value against the previous or initial sequence value.
        /// </summary>
        /// <param name="action">current action</param>
        /// <param name="indexFile">current index file</param>
        /// <param name="xPath">xpath to check</param>
        /// <param name="relation">xpath relation between current value and previous value.</param>
        /// <param name="checkAgainstInitialSequence">true if should check against initial sequence, false if should check against previous sequence</param>
        /// <param name="namespacePrefix">namespace prefix</param>
        /// <param name="parseDtd">if the dtd needs to be parsed when loading the document</param>
        private void CheckPreviousValuesByNavigator(IWorkflowAction action, string indexFile, string xPath, CustomRelation relation, bool checkAgainstInitialSequence, string namespacePrefix, bool parseDtd)
        {
            string sCurrSeqNumber = _engine.GetVariable<string>("r_app_sequence");
            string sInitialSeqNumber = _engine.GetVariable<string>("r_app_sequence_initial");
            if (sCurrSeqNumber.Equals(sInitialSeqNumber))
                return;
            // This stays the initial sequence when comparing against the initial one; for the
            // previous sequence it is replaced below, and the subject text is chosen from whether
            // it still equals the initial sequence.
            string referenceSeq = sInitialSeqNumber;
            string referenceBackboneFile;
            if (checkAgainstInitialSequence)
            {
                referenceBackboneFile = _backboneManager.GetSpecifiedIndexFile(sInitialSeqNumber, indexFile);
                if (referenceBackboneFile.Length.Equals(0))
                {
                    _engine.Reporting.AddFinding(action, null, null, _engine.RemoveAppPathFromPath(indexFile), false, false, false, new[] { _engine.Localization.AddWrapper("i18n_rpt_cannot_load_initial_sequence_index_file", sInitialSeqNumber) });
                    return;
                }
            }
            else
            {
                referenceBackboneFile = WorkflowExtensionEctdXMLAnalysis.GetPreviousIndexFile(_engine, _backboneManager, indexFile);
                if (referenceBackboneFile.Length.Equals(0))
                {
                    _engine.Reporting.AddFinding(action, null, null, _engine.RemoveAppPathFromPath(indexFile), false, false, false, _engine.Localization.AddWrapper("i18n_rpt_cannot_load_previous_sequence"));
                    return;
                }
                referenceSeq = Common.IO.GetSequenceFromFilePath(_engine, referenceBackboneFile);
            }
            //check if backbone is well-formed
            XmlDocument xDocBackbone;
            XmlNamespaceManager nsmgrBackbone;
            try
            {
                xDocBackbone = _engine.GetXmlDocument(referenceBackboneFile, parseDtd);
                nsmgrBackbone = _engine.GetXmlNameSpaceManager(referenceBackboneFile, parseDtd);
            }
            catch
            {
                _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rpt_cannot_load_file"), false, false, false, new[] { referenceBackboneFile });
                return;
            }
            XmlDocument xDoc = _engine.GetXmlDocument(indexFile, parseDtd);
            XmlNamespaceManager nsmgr = _engine.GetXmlNameSpaceManager(indexFile, parseDtd);
            // If the previous sequence is the initial one, the finding is worded as a comparison
            // with the initial sequence.
            string subjectText = !referenceSeq.Equals(sInitialSeqNumber) ?
                _engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_comparing_previous") :
                _engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_comparing_initial", sInitialSeqNumber);
            CompareNavigatorNodeValues(action, xDocBackbone, nsmgrBackbone, xDoc, nsmgr, xPath, relation, subjectText, "", namespacePrefix);
        }

        /// <summary>
        /// Compare the values of two XPath.
        /// by use of an xmlnavigator
        /// </summary>
        /// <param name="action">current action</param>
        /// <param name="xDocInitial">initial XmlDocument</param>
        /// <param name="nsmgrInitial">XmlNamespaceManager of initial XmlDocument</param>
        /// <param name="xDoc">XmlDocument to check</param>
        /// <param name="nsmgr">XmlNamespaceManager of XmlDocument to check</param>
        /// <param name="xPath">XPath location to check</param>
        /// <param name="relation">expected relation of current value against initial sequence value.</param>
        /// <param name="subjectText">text to use in the subject of the report finding</param>
        /// <param name="findingText">text to use to enhance the finding</param>
        /// <param name="namespacePrefix">namespace prefix</param>
        private void CompareNavigatorNodeValues(IWorkflowAction action, XmlDocument xDocInitial, XmlNamespaceManager nsmgrInitial, XmlDocument xDoc, XmlNamespaceManager nsmgr,
            string xPath, CustomRelation relation, string subjectText, string findingText, string namespacePrefix)
        {
            XPathNavigator navInitial = xDocInitial.CreateNavigator();
            XPathNavigator nav = xDoc.CreateNavigator();
            string subject = string.IsNullOrEmpty(subjectText)
                ? _engine.Localization.AddWrapper("i18n_txt_rpt_issues_found")
                : subjectText;

            XPathNodeIterator initialNodes = navInitial.Select(xPath, nsmgrInitial);

            while (initialNodes.MoveNext())
            {
                bool isFound = false;
                // The cursor path of each reference node is rebuilt as an absolute path, so each
                // node is compared only with nodes at the same position in the current document.
                string relPath = XmlHelper.GetXPathFromNavCursor(initialNodes.Current!.UnderlyingObject, namespacePrefix);
                foreach (XPathNavigator checkNode in FindNavigatorNodes("/" + relPath, nav, nsmgr, namespacePrefix))
                {
                    string finding = "";
                    if (!string.IsNullOrEmpty(findingText))
                        finding = findingText + " ===> ";
                    finding += relPath + " ====> [" + checkNode.InnerXml + "]/[" + initialNodes.Current.InnerXml + "]";
                    // Equal and NotEqual compare the raw inner XML, so any change in whitespace or
                    // markup also counts as a difference.
                    if (checkNode.InnerXml.Equals(initialNodes.Current.InnerXml) && relation.Equals(CustomRelation.NotEqual)
                        || !checkNode.InnerXml.Equals(initialNodes.Current.InnerXml) && relation.Equals(CustomRelation.Equal))
                    {
                        _engine.Reporting.AddFinding(action, null, null, subject, false, false, false, new[] { finding });
                    }

                    // EqualToSetValueTrue reports nothing per node; it only needs one matching
                    // current node, and the break stops the search at the first match.
                    if (relation.Equals(CustomRelation.EqualToSetValueTrue) && checkNode.InnerXml.Equals(initialNodes.Current.InnerXml))
                    {
                        isFound = true;
                        break;
                    }
                    // The ordering relations compare strings ordinally, not as numbers: "10" sorts
                    // below "9", so numeric values of different lengths can give unexpected
                    // findings.
                    if (relation.Equals(CustomRelation.GreaterThan) &&
                        string.Compare(checkNode.InnerXml, initialNodes.Current.InnerXml, StringComparison.Ordinal) <= 0)
                    {
                        _engine.Reporting.AddFinding(action, null, null, subject, false, false, false, new[] { finding });
                    }
                    if (relation.Equals(CustomRelation.GreaterThanOrEqualTo) &&
                        string.Compare(checkNode.InnerXml, initialNodes.Current.InnerXml, StringComparison.Ordinal) < 0)
                    {
                        _engine.Reporting.AddFinding(action, null, null, subject, false, false, false, new[] { finding });
                    }
                    if (relation.Equals(CustomRelation.SmallerThan) &&
                        string.Compare(checkNode.InnerXml, initialNodes.Current.InnerXml, StringComparison.Ordinal) >= 0)
                    {
                        _engine.Reporting.AddFinding(action, null, null, subject, false, false, false, new[] { finding });
                    }
                    if (relation.Equals(CustomRelation.SmallerThanOrEqualTo) &&
                        string.Compare(checkNode.InnerXml, initialNodes.Current.InnerXml, StringComparison.Ordinal) > 0)
                    {
                        _engine.Reporting.AddFinding(action, null, null, subject, false, false, false, new[] { finding });
                    }
                }
                // The reference value does not occur at the same path anywhere in the current
                // document.
                if (!isFound && relation.Equals(CustomRelation.EqualToSetValueTrue))
                {
                    _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_invalidvalueinhistory"), true, false, false, new[] { initialNodes.Current.InnerXml + " " + _engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_invalidvalueinhistory_notfound") });
                }
            }
        }

        /// <summary>
        /// Compare the navigator if it has the same xpath.
        /// </summary>
        /// <param name="xPath">XPath location to check</param>
        /// <param name="nav">Navigator to select from</param>
        /// <param name="nsmgr">XmlNamespaceManager of XmlDocument to check</param>
        /// <param name="namespacePrefix">namespace prefix</param>
        /// <returns></returns>
        private static IEnumerable<XPathNavigator> FindNavigatorNodes(string xPath, XPathNavigator nav, XmlNamespaceManager nsmgr, string namespacePrefix)
        {
            // The path selected here can also match nodes at other positions, so the rebuilt path
            // is compared again and only exact positional matches are returned.
            XPathNodeIterator nodes = nav.Select(xPath, nsmgr);
            while (nodes.MoveNext())
            {
                string navPath = "/" + XmlHelper.GetXPathFromNavCursor(nodes.Current!.UnderlyingObject, namespacePrefix);
                if (navPath.Equals(xPath))
                {
                    yield return nodes.Current;
                }
            }
        }
    }
}
