/*
 * Loads the application sequences for a named application from the reporting database as an XML
 * document. The document's text can be stored in a variable and the document saved to a file. The
 * success variable starts as "true" and drops to "false" when the document holds no element below
 * its root. A blank application name goes to HandleError and returns early. A file-write failure
 * is caught by an inner handler, after the variable has already been set, and any other failure
 * goes to the outer handler with an empty message.
 */
using System.Xml.XPath;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Internal;

public class GetAppSeqsFromDatabaseAction: IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<GetAppSeqsFromDatabaseAction> _logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "application_name",
        "save_results_to_var",
        "save_results_to_file",
        "save_success_to",
        "save_errors_to",
        "report_errors",
    };

    public GetAppSeqsFromDatabaseAction(
        IWorkflowEngine engine,
        ILogger<GetAppSeqsFromDatabaseAction> logger
    )
    {
        _engine = engine;
        _logger = logger;
    }
    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var appName =
            parameters.GetParameterResolved("application_name");

        var resultsFileName = parameters.GetParameterResolved("save_results_to_file").Trim();
        var resultsVarName =
            parameters.GetParameterResolved("save_results_to_var").Trim();
        var successVariable = parameters.GetParameterResolved("save_success_to").Trim();
        var errorVariable =  parameters.GetParameterResolved("save_errors_to").Trim();
        // These parameter names use the plural forms "save_errors_to" and "report_errors", unlike
        // most other actions, so workflows must use exactly these spellings.
        var reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_errors", defaultValue: "false"));

        // Set success variable
        if (!string.IsNullOrEmpty(successVariable))
        {
            // Set before validation, so even the blank-name path below runs with success already
            // "true" when it reaches HandleError.
            _engine.SetVariable(successVariable, "true");
        }

        // Check arguments
        if (string.IsNullOrEmpty(appName.Trim()))
        {
            _engine.HandleError(action, successVariable, 
                errorVariable, reportError, string.Empty,
                _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_error_missing_app", "No application specified"), null);
            return;
        }

        try
        {
            // Get sequence determination results from DB
            var appSequence = _engine.Reporting.GetAppSequencesFromDatabase(appName);

            // Check result document 
            if (appSequence.XPathSelectElements("//*").Count() == 1)
            {
                if (!String.IsNullOrEmpty(successVariable))
                {
                    _engine.SetVariable(successVariable, "false");
                }
            }
           
            // Set variable to result
            if (!String.IsNullOrEmpty(resultsVarName))
            {
                _engine.SetVariableWithIndirection(resultsVarName, appSequence.ToString());
            }

            // Save result file if specified
            if (!String.IsNullOrEmpty(resultsFileName))
            {
                // The inner try reports a write failure with the file name appended to the
                // message. The variable set above keeps its value.
                try
                {
                    appSequence.Save(resultsFileName);
                }
                catch (Exception ex)
                {
                    _engine.HandleError(action, successVariable, 
                        errorVariable, reportError, string.Empty,
                        _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_error_writing_to_file", "Could not write results to file ") + resultsFileName, ex);
                }
            }
        }
        catch (Exception ex)
        {
            // The message is empty here, so the only detail HandleError gets is the exception.
            _engine.HandleError(action, successVariable, 
                errorVariable, reportError, string.Empty,
                "", ex);
        }
    }

    public string Id { get; } = ActionIds.GetAppSeqsFromDatabase.ToString();
    public string Category { get; } = "Internal";
    public string Subject { get; } = "Reporting";
    public string Name { get; } = "Get Application Sequences from Database";
    public string LicenseKey { get; } = "General";
}
