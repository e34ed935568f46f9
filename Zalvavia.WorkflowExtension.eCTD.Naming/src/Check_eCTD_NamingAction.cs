/*
 * Workflow action that runs the shared eCTD naming check in a mode chosen by its check_type
 * parameter. It resolves the index XML file first. It then maps check_type onto CheckType, falling
 * back to fullpath, and hands everything to WorkflowExtensionEctdNaming.CheckNamingConventions.
 */
using System.Collections.Generic;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.eCTD.Naming;

public class Check_eCTD_NamingAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly IBackboneManager _backboneManager;
    private readonly ILogger<Check_eCTD_NamingAction> _logger;
    public IEnumerable<string> Parameters { get; } = new HashSet<string> { "xml_file", "backbone_key", "check_type", "ignore_dtd" };

    public Check_eCTD_NamingAction(
        IWorkflowEngine engine,
        IBackboneManager backboneManager,
        ILogger<Check_eCTD_NamingAction> logger)
    {
        _engine = engine;
        _backboneManager = backboneManager;
        _logger = logger;
    }

    public string Id { get; } = ActionIds.Check_eCTD_Naming.ToString();

    public string Category { get; } = "eCTD";

    public string Subject { get; } = "Naming";

    public string Name { get; } = "Files and Folders";

    public string LicenseKey { get; } = "eCTD";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string xmlFile = parameters.GetParameterResolved("xml_file");
        string backboneKey = parameters.GetParameterResolved("backbone_key");
        // Lower-casing lets the case-sensitive Enum.TryParse below match lower-case members. For
        // example, "Reuse" becomes "reuse"; a missing parameter stays null.
        string checkType = parameters.GetParameterResolved("check_type")?.ToLower();
        bool ignoreDtd = _engine.BoolFromString(parameters.GetParameterResolved("ignore_dtd"));

        // This resolution runs before check_type is looked at, so an empty index file returns
        // before the mode matters.
        xmlFile = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, xmlFile);
        if (string.IsNullOrEmpty(xmlFile))
            return;

        // Text such as "Extensions" parses to CheckType.extensions. Null or unknown text fails the
        // parse and selects fullpath. Numeric text parses as the underlying enum value.
        if (!System.Enum.TryParse(checkType, out CheckType enumCheckType))
        {
            enumCheckType = CheckType.fullpath;
        }

        WorkflowExtensionEctdNaming.CheckNamingConventions(_engine, _backboneManager, _logger, action, backboneKey, xmlFile, ignoreDtd, enumCheckType);
    }
}
