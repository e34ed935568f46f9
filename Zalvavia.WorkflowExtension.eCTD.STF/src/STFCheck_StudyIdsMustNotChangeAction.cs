/*
 * Checks that STF study identifiers stay constant. It resolves the index file, then passes it to
 * the shared STF study-ID history check along with the XPath and the current sequence from
 * r_app_sequence. The check_all_sequences option is still accepted as a parameter, but setting it
 * makes the action throw.
 */
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.eCTD.STF;

public class STFCheck_StudyIdsMustNotChangeAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly IBackboneManager _backboneManager;
    private readonly ILogger<STFCheck_StudyIdsMustNotChangeAction> _logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>()
    {
        "xml_file",
        "xpath",
        "check_all_sequences",
        "parse_dtd"
    };

    public STFCheck_StudyIdsMustNotChangeAction(IWorkflowEngine engine, IBackboneManager backboneManager, ILogger<STFCheck_StudyIdsMustNotChangeAction> logger)
    {
        _engine = engine;
        _backboneManager = backboneManager;
        _logger = logger;
    }

    public string Id => ActionIds.STFCheck_StudyIdsMustNotChange.ToString();

    public string Category => "eCTD";

    public string Subject => "STF Analysis";

    public string Name => "STF Study Ids must remain constant";

    public string LicenseKey => "eCTD";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var xmlFilename = parameters.GetParameterResolved("xml_file");
        var xpath = parameters.GetParameterResolved("xpath");
        var checkAllSequences = _engine.BoolFromString(parameters.GetParameterResolved("check_all_sequences"));
        var parseDtd = _engine.BoolFromString(parameters.GetParameterResolved("parse_dtd"));

        xmlFilename = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, xmlFilename);

        // If the key or file cannot be resolved to an index file, the action ends without running
        // the check.
        if (string.IsNullOrEmpty(xmlFilename))
            return;
            
        // The value is read from the engine and passed unchanged to the history check as the local
        // sequence.
        var localSequence = _engine.GetVariable<string>("r_app_sequence");

        WorkflowExtensionEctdStf.CheckStudyIdHistory(_engine, _backboneManager, _logger, action, xmlFilename, xpath, localSequence, parseDtd);
            
        // The exception is raised only after the history check for the local sequence has run, so
        // that work is already done when the action fails.
        if (checkAllSequences)
        {
            throw new Exception("Checking all sequences is no longer supported!");
        }
    }
}
