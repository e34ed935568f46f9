/*
 * Fills the workflow variables for the sequence that comes before the current one and for the
 * referenced and missing sequence lists. It resolves the current index file and loads it, then
 * takes the previous sequence from the sorted sequence folders under the application path. Next it
 * passes the href and modified-file attribute values of each leaf element to AllocateSequence,
 * together with both lists. The lists are read from their variables first and written back at the
 * end, so entries already in those variables are kept and new ones are added to them.
 */
using System.Xml;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.eCTD.XMLAnalysis
{
    /// <summary>
    /// Subject: XML Analysis. Name: Create lists of referenced and missing sequences.
    /// </summary>
    public class CreateReferencedSequencesListAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly IBackboneManager _backboneManager;
        private readonly ILogger<CreateReferencedSequencesListAction> _logger;

        /// <summary>
        /// Parse parameters
        /// xml_file
        /// parse_dtd
        /// </summary>       
        public IEnumerable<string> Parameters { get; } = new HashSet<string>() { "xml_file", "parse_dtd"};

        public CreateReferencedSequencesListAction(IWorkflowEngine engine, ILogger<CreateReferencedSequencesListAction> logger,
            IBackboneManager backboneManager)
        {
            _engine = engine;
            _logger = logger;
            _backboneManager = backboneManager;
        }

        public string Id => ActionIds.CreateReferencedSequencesList.ToString();
        public string Category => "eCTD";
        public string Subject => "XML Analysis";
        public string Name => "Create lists of referenced and missing sequences";
        public string LicenseKey { get; } = "eCTD";

        /// <summary>
        /// Creates a list of references and missing sequences (variables r_RefdSeqsList, r_MissingSeqsList)
        /// from the index file.
        /// </summary>
        /// <param name="action">extension data of the current action</param>
        /// <param name="parameters">extension parameters of the current action</param>
        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            //get parameters
            string indexFile = parameters.GetParameterResolved("xml_file");
            bool parseDtd = _engine.BoolFromString(parameters.GetParameterResolved("parse_dtd"));

            // Leaves the action without doing anything when no index file can be resolved.
            indexFile = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, indexFile, false);
            if (string.IsNullOrEmpty(indexFile))
                return;
            XmlDocument indexFileXml = _engine.GetXmlDocument(indexFile, parseDtd);
            XmlNamespaceManager indexFileNsmgr = _engine.GetXmlNameSpaceManager(indexFile, parseDtd);

            // A null namespace manager means the index file could not be loaded, so the action
            // only logs the error and stops.
            if (indexFileNsmgr == null)
            {
                _logger.LogError("CreateReferencedSequencesList: {0}{1}", _engine.Localization.Get("i18n_rpt_cannot_load_file"), indexFile);
                return;
            }

            // Counts the leaf elements only to give the progress display its total.
            int nrOfLeafs = indexFileXml.SelectNodes("//xxx:leaf", indexFileNsmgr).Count;
            int leafCount = 0;
            SortedDictionary<string, string> allSeqFolders = _backboneManager.GetListOfAllSequenceFolders(_engine.GetVariable<string>("r_app_path"));
            string previousSeqNr = "";
            string currSeq = _engine.GetVariable<string>("r_app_sequence");
            // Keeps the last key in the dictionary's order that sorts ordinally below the current
            // sequence. For example, folders 0000, 0001 and 0003 with current 0003 give 0001. If
            // no key qualifies, previousSeqNr stays empty.
            foreach (string sequence in allSeqFolders.Keys.Where(s => string.Compare(s, currSeq, StringComparison.Ordinal) < 0))
            {
                previousSeqNr = sequence;
            }

            _engine.SetVariable<string>("r_previous_sequence", previousSeqNr);
            // The path is looked up only for a non-empty key, because indexing the dictionary with
            // an empty key would throw.
            _engine.SetVariable<string>("r_previous_sequence_path", string.IsNullOrEmpty(previousSeqNr) ? "" : allSeqFolders[previousSeqNr]);
            List<string> refSeqList = _engine.GetVariable<List<string>>("r_referenced_seqs", new List<string>());
            List<string> misSeqList = _engine.GetVariable<List<string>>("r_missing_seqs", new List<string>());
            foreach (XmlNode node in indexFileXml.SelectNodes("//xxx:leaf", indexFileNsmgr))
            {
                // The post-increment reports the count from before this leaf, so the first leaf
                // shows 0 of the total.
                _engine.SetProgressText(action, new Progress() { Message = leafCount.ToString(), Current = leafCount++, Total = nrOfLeafs });
                // Each leaf has its own try block, so an error on one leaf is swallowed and the
                // remaining leaves are still processed.
                try
                {
                    string xlinkhref = Common.XmlHelper.ValueFromNode(node.SelectSingleNode("@xlink:href", indexFileNsmgr), "");
                    WorkflowExtensionEctdXMLAnalysis.AllocateSequence(_backboneManager, _engine, xlinkhref, indexFile, refSeqList, misSeqList, allSeqFolders);
                    string modifiedFile = Common.XmlHelper.ValueFromNode(node.SelectSingleNode("@modified-file", indexFileNsmgr), "");
                    WorkflowExtensionEctdXMLAnalysis.AllocateSequence(_backboneManager, _engine, modifiedFile, indexFile, refSeqList, misSeqList, allSeqFolders);
                }
                catch
                {
                    //pass
                }
            }

            //set to navigator variables
            _engine.SetVariable<List<string>>("r_referenced_seqs", refSeqList);
            _engine.SetVariable<List<string>>("r_missing_seqs", misSeqList);
        }
    }
}
