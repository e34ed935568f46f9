/*
 * Finds the index file of the earliest sequence that exists, from the initial sequence up to the
 * current one. It stores that file's sequence number, its path and, optionally, a version value
 * read through an XPath into variables whose names come from the action's parameters. The success
 * variable is set to False first and set to True only after every step has passed. Each early exit
 * can leave a short message in the error variable and also logs the failure.
 */
using System.Xml;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System.IO;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;

namespace Zalvavia.Workflow.Extension.eCTD.XMLAnalysis
{
    /// <summary>
    /// Subject: XML Analysis. Name: Get initial sequence details.
    /// </summary>
    public class GetInitialSequenceInformationAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly IBackboneManager _backboneManager;
        private readonly ILogger<GetInitialSequenceInformationAction> _logger;

        /// <summary>
        /// given parameters:
        /// backbone_id
        /// save_version_to
        /// save_initial_index_file_path_to
        /// save_success_to
        /// save_error_to
        /// save_sequence_number_to
        /// version_xpath
        /// </summary>       
        public IEnumerable<string> Parameters { get; } = new HashSet<string>() { "backbone_id", "save_version_to", "save_initial_index_file_path_to", "save_success_to", "save_error_to", "save_sequence_number_to", "version_xpath"};

        public GetInitialSequenceInformationAction(IWorkflowEngine engine, ILogger<GetInitialSequenceInformationAction> logger,
            IBackboneManager backboneManager)
        {
            _engine = engine;
            _logger = logger;
            _backboneManager = backboneManager;
        }

        public string Id => ActionIds.GetInitialSequenceInformation.ToString();
        public string Category => "eCTD";
        public string Subject => "XML Analysis";
        public string Name => "Get initial sequence details";
        public string LicenseKey { get; } = "eCTD";

        /// <summary>
        /// Get the initial sequence number and version.
        /// You need to have the initial and current folder in a heiarchy above the report.
        /// (vNext\0000)
        /// (vNext\0001)
        /// (vNext\report)
        /// </summary>
        /// <param name="action">extension data of the current action</param>
        /// <param name="parameters">extension parameters of the current action</param>
        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            //get parameters
            string backboneId = parameters.GetParameterResolved("backbone_id", false, "");
            string saveSuccess = parameters.GetParameterResolved("save_success_to").Trim();
            string saveError = parameters.GetParameterResolved("save_error_to").Trim();
            string saveToVersion = parameters.GetParameterResolved("save_version_to").Trim();
            string saveToSequenceNumber = parameters.GetParameterResolved("save_sequence_number_to").Trim();
            string saveToInitialIndexFilePath = parameters.GetParameterResolved("save_initial_index_file_path_to").Trim();
            string versionXpath = parameters.GetParameterResolved("version_xpath", false, "");

            // Starts as False, so every return below leaves the workflow seeing a failure.
            if (!string.IsNullOrEmpty(saveSuccess))
                _engine.SetVariable(saveSuccess, false.ToString());
            //check if current sequence was supplied (or get the current backbone)
            string indexFile = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, backboneId);
            if (string.IsNullOrEmpty(indexFile))
            {
                if (!string.IsNullOrEmpty(saveError))
                    _engine.SetVariable(saveError, "Could not locate backbone file (current sequence).");
                _logger.LogError("Could not locate backbone file (current sequence). Parameter was {0}", backboneId);
                return;
            }
            // An empty result means no index file was found between the initial and the current
            // sequence.
            string initialIndexFile = GetInitialIndexFile(indexFile);
            if (initialIndexFile.Length.Equals(0))
            {
                if (!string.IsNullOrEmpty(saveError))
                    _engine.SetVariable(saveError, "Could not locate initial backbone file.");
                _logger.LogError("Could not locate backbone file (initial sequence). Backbone parameter was {0}", backboneId);
                return;
            }
            if (!string.IsNullOrEmpty(saveToSequenceNumber))
                _engine.SetVariable(saveToSequenceNumber, IO.GetSequenceFromFilePath(_engine, initialIndexFile));
            if (!string.IsNullOrEmpty(saveToInitialIndexFilePath))
                _engine.SetVariable(saveToInitialIndexFilePath, initialIndexFile);
            // If the XPath matches no node, the null-forgiving Value access throws, and the catch
            // records this as a version retrieval error.
            try
            {
                if (!string.IsNullOrEmpty(versionXpath))
                {
                    XmlDocument info = _engine.GetXmlDocument(initialIndexFile);
                    XmlNamespaceManager nsmgrInfo = _engine.GetXmlNameSpaceManager(initialIndexFile);
                    if (!string.IsNullOrEmpty(saveToVersion))
                        _engine.SetVariable(saveToVersion, info.SelectSingleNode(versionXpath, nsmgrInfo)!.Value);
                }
            }
            catch (Exception ex)
            {
                if (!string.IsNullOrEmpty(saveError))
                    _engine.SetVariable(saveError, "Could not retrieve version from initial backbone file.");
                _logger.LogError(ex, "Could not retrieve version from initial backbone file.");
                return;
            }
            // Only reached when the index file was found and any version that was asked for was
            // read.
            if (!string.IsNullOrEmpty(saveSuccess))
                _engine.SetVariable(saveSuccess, true.ToString());
        }

        /// <summary>
        /// Get the index file of the first existing sequence, starting at the initial sequence.
        /// </summary>
        /// <param name="currentIndexFile">current index file</param>
        /// <param name="baseSequence">sequence to search up to, the current sequence if empty</param>
        /// <returns>path of the initial index file, or an empty string if none was found</returns>
        private string GetInitialIndexFile(string currentIndexFile, string? baseSequence = null)
        {
            // No call shown here passes baseSequence, so the current sequence comes from
            // r_app_sequence.
            string currentSequence = baseSequence;
            if (string.IsNullOrEmpty(baseSequence))
                currentSequence = _engine.GetVariable<string>("r_app_sequence");
            string initialSequence = _engine.GetVariable<string>("r_app_sequence_initial", "0000");
            // A current sequence that is not a number cannot set the search range, so an empty
            // result is returned.
            if (!int.TryParse(currentSequence, out int currentSeqNumber))
                return "";
            int initialSeqNumber = int.TryParse(initialSequence, out int parsedInitial) ? parsedInitial : 0;
            // An initial sequence of 0001 is moved back to 0000 when an index file for 0000
            // exists. For example, with initial 0001, a 0000 file present and current 0003, the
            // search starts at 0.
            if (initialSequence.Equals("0001") && File.Exists(_backboneManager.GetSpecifiedIndexFile("0000", currentIndexFile)))
                initialSeqNumber = 0;
            // When the current sequence is the initial one, the current index file is already the
            // answer.
            if (currentSeqNumber == initialSeqNumber)
                return currentIndexFile;
            // Scans upward through the range, including the current sequence, and returns the
            // first non-empty path. For example, with initial 0002, current 0005 and no file for
            // 0002, the file for 0003 is returned. If nothing earlier exists, the current
            // sequence's own file can be the result.
            for (int i = initialSeqNumber; i <= currentSeqNumber; i++)
            {
                string seqIndexFile = _backboneManager.GetSpecifiedIndexFile(i.ToString("0000"), currentIndexFile);
                if (!string.IsNullOrEmpty(seqIndexFile))
                    return seqIndexFile;
            }
            return "";
        }
    }
}
