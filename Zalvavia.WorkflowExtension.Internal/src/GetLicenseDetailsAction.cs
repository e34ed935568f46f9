/*
 * Collects the engine's license values into an XML document and stores it in a workflow variable.
 * Execute sets save_success_to to "true" before doing any work. It then walks the license values,
 * writing one setting element with a key attribute for each and skipping keys that start with
 * lickey_secured. A failure on a single value is only logged and the loop goes on; a failure
 * outside the loop goes to HandleError.
 */
using System.Xml;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Internal;

public class GetLicenseDetailsAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<GetLicenseDetailsAction> _logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "save_success_to",
        "save_error_to",
        "report_error",
        "save_result_to"
    };

    public GetLicenseDetailsAction(IWorkflowEngine engine, ILogger<GetLicenseDetailsAction> logger)
    {
        _engine = engine;
        _logger = logger;
    }

    public string Id => ActionIds.GetLicenseDetails.ToString();

    public string Category => "Internal";

    public string Subject => "Licensing";

    public string Name => "Get License Details";

    public string LicenseKey => "General";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var saveSuccessTo = parameters.GetParameterResolved("save_success_to", false, string.Empty);
        var saveResultTo = parameters.GetParameterResolved("save_result_to", false, string.Empty);
        var saveErrorTo = parameters.GetParameterResolved("save_error_to", false, string.Empty);
        var reportError =
            _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));

        // The success flag is written up front, and any later failure reports through HandleError
        // with the same variable name.
        if (!string.IsNullOrWhiteSpace(saveSuccessTo))
        {
            _engine.SetVariable(saveSuccessTo, "true");
        }

        try
        {
            var licenseDetails = new XmlDocument();
            var licenseRoot = licenseDetails.CreateElement("license");
            licenseDetails.AppendChild(licenseRoot);

            foreach (var licenseValue in _engine.License.GetLicenseValues())
            {
                // Errors are caught per entry, so one bad value still leaves the other settings in
                // the output.
                try
                {
                    if (licenseValue.Key.StartsWith("lickey_secured")) // We don't want the users to have access to these keys
                    {
                        continue;
                    }

                    licenseRoot.AppendChild(XmlHelper.Child(licenseDetails, "setting", licenseValue.Value,
                        XmlHelper.Attr(licenseDetails, "key", licenseValue.Key)));
                }
                catch (Exception exception)
                {
                    _logger.LogError(exception, exception.Message);
                }
            }

            // With no save_result_to, the document is built but not stored anywhere.
            if (!string.IsNullOrWhiteSpace(saveResultTo))
            {
                _engine.SetVariableWithIndirection(saveResultTo, licenseDetails.OuterXml);
            }
        }
        catch (Exception exception)
        {
            _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty,
                "Error getting license details", exception);
        }
    }
}
