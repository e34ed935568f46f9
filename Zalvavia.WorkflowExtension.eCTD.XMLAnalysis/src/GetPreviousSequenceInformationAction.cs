/*
 * Finds the index file of the sequence before the current one and writes its sequence number, its
 * path and, when an XPath is given, a version value into engine variables named by the parameters.
 * Execute first sets the success variable to "False". It then resolves the current index file
 * through the backbone manager and passes it to GetPreviousIndexFile. Each failure writes a
 * message to the error variable if one is named, logs it and returns early, so success becomes
 * "True" only at the end, after every step passes.
 */
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.eCTD.XMLAnalysis;

public class GetPreviousSequenceInformationAction : IWorkflowExtensionAction
{
    private readonly ILogger<GetPreviousSequenceInformationAction> _logger;
    private readonly IWorkflowEngine _engine;
    private readonly IBackboneManager _backboneManager;

    /// <summary>
    /// Names of the parameters Execute reads; all but backbone_id and version_xpath hold names of
    /// engine variables that receive results.
    /// </summary>
    public IEnumerable<string> Parameters { get; } =
        new HashSet<string>(["backbone_id", "save_version_to", "save_previous_index_file_path_to", "save_success_to", "save_error_to", "save_sequence_number_to", "version_xpath"]
        );

    public GetPreviousSequenceInformationAction(IWorkflowEngine engine, ILogger<GetPreviousSequenceInformationAction> logger, IBackboneManager backboneManager)
    {
        _engine = engine;
        _logger = logger;
        _backboneManager = backboneManager;
    }

    public string Id => ActionIds.GetPreviousSequenceInformation.ToString();
    public string Category => "eCTD";
    public string Subject => "XML Analysis";
    public string Name => "Get previous sequence details";
    public string LicenseKey => "eCTD";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var backboneId = parameters.GetParameterResolved("backbone_id");
        string responseVariableName = parameters.GetParameterResolved("save_success_to").Trim();
        string errorVariableName = parameters.GetParameterResolved("save_error_to").Trim();
        string responseVersionVar = parameters.GetParameterResolved("save_version_to").Trim();
        string? responseNumberVar = parameters.GetParameterResolved("save_sequence_number_to").Trim();
        string responsePreviousIndexFilePath = parameters.GetParameterResolved("save_previous_index_file_path_to").Trim();
        string versionXpath = parameters.GetParameterResolved("version_xpath");

        // Initialize Variables
        if (!string.IsNullOrEmpty(responseVariableName))
            _engine.SetVariable(responseVariableName, bool.FalseString);

        // Get current index file to know what the current sequence number is.
        string currBackboneFile = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, backboneId, true);

        // With no current index file there is nothing to step back from; the success variable
        // keeps the "False" set above.
        if (string.IsNullOrEmpty(currBackboneFile))
        {
            if (!string.IsNullOrEmpty(errorVariableName))
                _engine.SetVariable(errorVariableName, "Could not locate backbone file (current sequence).");

            _logger.LogError("Could not locate backbone file (current sequence). Parameter was {0}", backboneId);
            return;
        }

        // An empty result, checked by Length below, means no earlier sequence was found.
        string prevBackboneFile = WorkflowExtensionEctdXMLAnalysis.GetPreviousIndexFile(_engine, _backboneManager, currBackboneFile);

        if (prevBackboneFile.Length == 0)
        {
            if (!string.IsNullOrEmpty(errorVariableName))
                _engine.SetVariable(errorVariableName, "Could not locate previous backbone file.");

            _logger.LogError("Could not locate backbone file (previous sequence). Backbone parameter was {0}", backboneId);
            return;
        }

        // The sequence number comes from the previous file's path, not its contents. Both this and
        // the path are written before the version lookup, so they stay set even when that lookup
        // fails and success remains "False".
        if (!string.IsNullOrEmpty(responseNumberVar))
            _engine.SetVariable(responseNumberVar, IO.GetSequenceFromFilePath(_engine, prevBackboneFile));

        if (!string.IsNullOrEmpty(responsePreviousIndexFilePath))
            _engine.SetVariable(responsePreviousIndexFilePath, prevBackboneFile);

        try
        {
            // An empty version_xpath skips the lookup and still ends in success.
            if (!string.IsNullOrEmpty(versionXpath))
            {
                // Get and set the version of the previous sequence.
                var doc = _engine.GetXmlDocument(prevBackboneFile);
                // The namespace manager comes from the engine for the same file, so prefixed names
                // in version_xpath can resolve.
                var nsMgr = _engine.GetXmlNameSpaceManager(prevBackboneFile);

                // An XPath that matches no node ends in the catch below and is reported the same
                // way as a load error.
                if (!string.IsNullOrEmpty(responseVersionVar))
                    _engine.SetVariable(responseVersionVar, doc.SelectSingleNode(versionXpath, nsMgr).Value);
            }
        }
        catch (Exception ex)
        {
            if (!string.IsNullOrEmpty(errorVariableName))
                _engine.SetVariable(errorVariableName, "Could not retrieve version from previous backbone file.");

            _logger.LogError(ex, "Could not retrieve version from previous backbone file.");
            return;
        }

        // Reached only when no step returned early.
        if (!string.IsNullOrEmpty(responseVariableName))
            _engine.SetVariable(responseVariableName, bool.TrueString);
    }
}
