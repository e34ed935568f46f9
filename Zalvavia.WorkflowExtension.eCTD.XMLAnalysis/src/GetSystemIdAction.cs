/*
 * Reads the DOCTYPE system identifier of an XML file and stores it in the variable named by
 * save_result_to. The xml_file value is first resolved through the backbone manager. Every
 * failure, whether the file is unresolved, unreadable or has no usable DOCTYPE, goes to the
 * engine's HandleError with the success and error variable names and the report_error flag.
 */
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using System.Xml.Linq;

namespace Zalvavia.Workflow.Extension.eCTD.XMLAnalysis;

public class GetSystemIdAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly IBackboneManager _backboneManager;

    public IEnumerable<string> Parameters { get; } =
        new HashSet<string>(["xml_file", "report_error", "save_error_to", "save_success_to", "save_result_to"]);

    public GetSystemIdAction(IWorkflowEngine engine, IBackboneManager backboneManager)
    {
        _engine = engine;
        _backboneManager = backboneManager;
    }

    public string Id => ActionIds.GetSystemId.ToString();
    public string Category => "eCTD";
    public string Subject => "XML Analysis";
    public string Name => "Get System Id";
    public string LicenseKey => "eCTD";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var fileName = parameters.GetParameterResolved("xml_file");
        var responseVariable = parameters.GetParameterResolved("save_result_to");
        bool reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));
        var errorVariable = parameters.GetParameterResolved("save_error_to", false);
        var responseVariableName = parameters.GetParameterResolved("save_success_to");

        fileName = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, fileName, false);

        // Success is set to true before any check; what happens to it on failure is left to
        // HandleError, which receives this variable name.
        if (!string.IsNullOrEmpty(responseVariableName))
            _engine.SetVariable(responseVariableName, true);

        if (string.IsNullOrEmpty(fileName))
        {
            _engine.HandleError(action, responseVariableName, errorVariable, reportError, string.Empty, "Could not resolve backbone file", null);
            return;
        }

        try
        {
            // A file without a DOCTYPE gives a null DocumentType, so reading SystemId throws and
            // the catch reports it.
            XDocument doc = XDocument.Load(fileName);

            // Set the returning variable
            if (!string.IsNullOrEmpty(responseVariable))
                _engine.SetVariable(responseVariable, doc.DocumentType.SystemId);
        }
        catch (Exception ex)
        {
            _engine.HandleError(action, responseVariableName, errorVariable, reportError, string.Empty, "Error getting local SystemId", ex);
        }
    }
}
