/*
 * Workflow action that runs the shared eCTD naming check in reuse mode. It follows the same steps
 * as the extensions action: read parameters, resolve the index XML file through the backbone
 * manager, then call WorkflowExtensionEctdNaming.CheckNamingConventions. Unlike that action, it
 * also reads a cross-application links flag.
 */
using System.Collections.Generic;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.eCTD.Naming;

public class Check_eCTD_FileReuseAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly IBackboneManager _backboneManager;
    private readonly ILogger<Check_eCTD_FileReuseAction> _logger;
    /// <summary>
    /// Declares include_cross_application_links, which the other two actions do not read.
    /// </summary>
    public IEnumerable<string> Parameters { get; } = new HashSet<string> { "xml_file", "backbone_key", "include_cross_application_links", "ignore_dtd" };

    public Check_eCTD_FileReuseAction(
        IWorkflowEngine engine,
        IBackboneManager backboneManager,
        ILogger<Check_eCTD_FileReuseAction> logger)
    {
        _engine = engine;
        _backboneManager = backboneManager;
        _logger = logger;
    }

    public string Id { get; } = ActionIds.Check_eCTD_FileReuse.ToString();

    public string Category { get; } = "eCTD";

    public string Subject { get; } = "Naming";

    public string Name { get; } = "File reuse";

    public string LicenseKey { get; } = "eCTD";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string xmlFile = parameters.GetParameterResolved("xml_file");
        string backboneKey = parameters.GetParameterResolved("backbone_key");
        // Both flags go through the engine's BoolFromString, so they share its text-to-bool rules.
        bool includeCrossApplicationLinks = _engine.BoolFromString(parameters.GetParameterResolved("include_cross_application_links"));
        bool ignoreDtd = _engine.BoolFromString(parameters.GetParameterResolved("ignore_dtd"));

        // The resolved index file replaces the raw xml_file value; a null or empty result skips
        // the check entirely.
        xmlFile = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, xmlFile);
        if (string.IsNullOrEmpty(xmlFile))
            return;

        // Only this call passes the extra cross-application argument; the other actions leave it
        // at its default.
        WorkflowExtensionEctdNaming.CheckNamingConventions(_engine, _backboneManager, _logger, action, backboneKey, xmlFile, ignoreDtd, CheckType.reuse, includeCrossApplicationLinks);
    }
}
