/*
 * Workflow action that runs the shared eCTD naming check in extensions mode. It reads its three
 * parameters and resolves the index XML file through the backbone manager. It then passes the
 * engine, backbone manager, logger and parameters to
 * WorkflowExtensionEctdNaming.CheckNamingConventions.
 */
using System.Collections.Generic;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.eCTD.Naming;

public class Check_eCTD_FileExtensionsAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly IBackboneManager _backboneManager;
    private readonly ILogger<Check_eCTD_FileExtensionsAction> _logger;
    /// <summary>
    /// The set of parameter names this action reads in Execute; a name missing here would not be
    /// among those declared for the action.
    /// </summary>
    public IEnumerable<string> Parameters { get; } = new HashSet<string> { "xml_file", "backbone_key", "ignore_dtd" };

    public Check_eCTD_FileExtensionsAction(
        IWorkflowEngine engine,
        IBackboneManager backboneManager,
        ILogger<Check_eCTD_FileExtensionsAction> logger)
    {
        _engine = engine;
        _backboneManager = backboneManager;
        _logger = logger;
    }

    public string Id { get; } = ActionIds.Check_eCTD_FileExtensions.ToString();

    public string Category { get; } = "eCTD";

    public string Subject { get; } = "Naming";

    public string Name { get; } = "File extensions";

    public string LicenseKey { get; } = "eCTD";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string xmlFile = parameters.GetParameterResolved("xml_file");
        string backboneKey = parameters.GetParameterResolved("backbone_key");
        // The raw text is turned into a bool by the engine's BoolFromString rather than
        // bool.Parse.
        bool ignoreDtd = _engine.BoolFromString(parameters.GetParameterResolved("ignore_dtd"));

        // The xml_file value is replaced by what the backbone manager returns for the action and
        // that value.
        xmlFile = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, xmlFile);
        // A null or empty result ends the action quietly, with no check run and nothing logged
        // here.
        if (string.IsNullOrEmpty(xmlFile))
            return;

        WorkflowExtensionEctdNaming.CheckNamingConventions(_engine, _backboneManager, _logger, action, backboneKey, xmlFile, ignoreDtd, CheckType.extensions);
    }
}
