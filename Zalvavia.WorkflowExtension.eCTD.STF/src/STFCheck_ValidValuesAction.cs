/*
 * Checks values in eCTD backbone XML against an external list of valid values. Execute reads its
 * parameters and takes the backbone list from the engine variable r_backbones_found. For each
 * backbone picked by the backbones parameter and in the current sequence, it runs the xpath query.
 * Every matched node goes to WorkflowExtensionEctdStf.CheckValidValues, which reports a finding
 * when the value is absent from the list. With no stored list, Execute reports one processing
 * error and stops.
 */
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Utilities;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.eCTD.STF;

public class STFCheck_ValidValuesAction(
    IWorkflowEngine engine,
    ILogger<STFCheck_ValidValuesAction> logger
)
    : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine = engine;
    private readonly ILogger<STFCheck_ValidValuesAction> _logger = logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        ParameterNames.Backbones,
        ParameterNames.Xpath,
        ParameterNames.FilepathValidValues,
        ParameterNames.XpathValidValues,
        ParameterNames.ParseDtd
    };

    public string Id => ActionIds.STFCheck_ValidValues.ToString();

    public string Category => MetaDataConstants.Category;
    public string Subject => MetaDataConstants.Subject;
    public string Name => "STF Valid Values";
    /// <summary>
    /// The license key reuses the category string.
    /// </summary>
    public string LicenseKey => MetaDataConstants.Category;

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string backbones = parameters.GetParameterResolved(ParameterNames.Backbones);
        string xpath = parameters.GetParameterResolved(ParameterNames.Xpath);
        string validValuesFile = parameters.GetParameterResolved(ParameterNames.FilepathValidValues);
        string xpathValidValues = parameters.GetParameterResolved(ParameterNames.XpathValidValues);
        // The parsed flag goes to both loaders below, so the navigator and the namespace manager
        // are built with the same DTD setting.
        bool parseDtd =
            _engine.BoolFromString(parameters.GetParameterResolved(ParameterNames.ParseDtd));

        List<IdentifiedBackbone>? backbonesFound =
            _engine.GetVariable<List<IdentifiedBackbone>>("r_backbones_found", null);

        if (backbonesFound == null)
        {
            _engine.Reporting.AddFinding(action, null, null,
                _engine.Localization.AddWrapper("i18n_rule_error_processing"),
                true, false, false, _engine.Localization.AddWrapper("i18n_rpt_no_backbones_found"));
            return;
        }

        foreach (var backbone in backbonesFound)
        {
            if (!backbone.IsBackboneSelectedAndInCurrentSequence(backbones)) continue;

            var xPathNavigator = _engine.GetXPathNavigator(backbone.FileName, parseDtd);
            var xmlNamespaceManager = _engine.GetXmlNameSpaceManager(backbone.FileName, parseDtd);
            // A backbone whose namespace manager is null is logged and skipped, so one unreadable
            // file does not stop the remaining backbones.
            if (xmlNamespaceManager == null)
            {
                _logger.LogError("Could not load xml file {0}", backbone.FileName);
                continue;
            }

            var xpathResult = xPathNavigator.Select(xpath, xmlNamespaceManager);
            while (xpathResult.MoveNext())
            {
                // Findings name the file with the application path removed. Each call loads the
                // valid-values file again.
                WorkflowExtensionEctdStf.CheckValidValues(_engine, action,
                    _engine.RemoveAppPathFromPath(backbone.FileName),
                    xpathResult.Current, validValuesFile, xpathValidValues);
            }
        }
    }
}
