/*
 * Fetches report contexts from the job management service, optionally filters them, and stores
 * them as XML in a workflow variable. The four lookup parameters are passed to the service as
 * resolved, each defaulting to an empty string. Two filters can follow: one drops the newest
 * report for each application and sequence pair, the other keeps only reports created on or before
 * a given date. The result is serialized through a ReportContextWrapper. save_success_to is set to
 * True before the work, and any failure, including an unparsable date, goes to HandleError.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Models;
using Microsoft.Extensions.Logging;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Zalvavia.Workflow.Extension.Internal;

public class GetReportContextsFromDatabaseAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<GetReportContextsFromDatabaseAction> _logger;

    /// <summary>
    /// Built once in the constructor and reused by every Execute call on this instance.
    /// </summary>
    private readonly XmlSerializer _reportContextSerializer;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "application_name",
        "application_sequence",
        "job_description",
        "context_identifier",
        "exclude_latest_report",
        "include_reports_before",
        "save_result_to",
        "save_success_to",
        "save_error_to",
        "report_error",
    };

    public GetReportContextsFromDatabaseAction(IWorkflowEngine engine, ILogger<GetReportContextsFromDatabaseAction> logger)
    {
        _engine = engine;
        _logger = logger;

        // Set up serialization
        _reportContextSerializer = new XmlSerializer(typeof(ReportContextWrapper));
    }

    public string Id => ActionIds.GetReportContextsFromDatabase.ToString();
    public string Category => "Internal";
    public string Subject => "Reporting";
    public string Name => "Get Report Contexts from Database";
    public string LicenseKey => "General";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        // Get context lookup parameters
        var applicationName =
            parameters.GetParameterResolved("application_name", false, string.Empty);
        var applicationSequence =
            parameters.GetParameterResolved("application_sequence", false, string.Empty);
        var jobDescription =
            parameters.GetParameterResolved("job_description", false, string.Empty);
        var contextIdentifier =
            parameters.GetParameterResolved("context_identifier", false, string.Empty);

        // Get filtering parameters
        var excludeLatestReport = _engine.BoolFromString(parameters.GetParameterResolved(
            "exclude_latest_report", false, bool.FalseString));
        var includeUntil =
            parameters.GetParameterResolved("include_reports_before", false, string.Empty);

        // Get action support parameters
        var saveResultTo = parameters.GetParameterResolved("save_result_to", false, string.Empty);
        var saveSuccessTo = parameters.GetParameterResolved("save_success_to", false, string.Empty);
        var saveErrorTo = parameters.GetParameterResolved("save_error_to", false, string.Empty);
        var reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, bool.FalseString));

        // The success flag is set before the service call; a later exception reports through
        // HandleError with the same variable name.
        if (!string.IsNullOrEmpty(saveSuccessTo))
        {
            _engine.SetVariable(saveSuccessTo, bool.TrueString);
        }

        try
        {
            var jobManagementServiceClient = _engine.GetJobManagementServicesClient();
            
            var reportContexts = jobManagementServiceClient.GetReportContextsFromDatabase(
                applicationName, applicationSequence, jobDescription, contextIdentifier);

            // Filter the report contexts according to the given parameters

            if (excludeLatestReport)
            {
                // Groups the contexts by the (Application, Sequence) pair, orders each group
                // newest first by Created, and skips one. Example: contexts for one pair created
                // on days 1, 2 and 3 leave days 2 and 1. A pair with a single context disappears
                // entirely.
                reportContexts = reportContexts
                    .GroupBy(context => (context.Application, context.Sequence))
                    .Select(group => group.OrderByDescending(r => r.Created).Skip(1))
                    .SelectMany(group => group);
            }
            
            // The date filter runs after the newest-report exclusion, so "newest" is judged across
            // all fetched contexts, not only those before the date.
            if (!string.IsNullOrEmpty(includeUntil))
            {
                // A date that does not parse raises ArgumentException, which the outer catch hands
                // to HandleError with the localized message.
                if (!DateTimeOffset.TryParse(includeUntil, out var selectedDateTimeOffset))
                {
                    throw new ArgumentException($"Could not parse the given date '{includeUntil}'");
                }

                // The comparison is inclusive, so a context created exactly at the given moment is
                // kept. The LINQ chain is only evaluated at ToArray below.
                reportContexts = reportContexts.Where(r => r.Created <= selectedDateTimeOffset);
            }
            
            // Supply report contexts as output

            var output = new XDocument();

            using (var writer = output.CreateWriter())
            {
                var namespaces = new XmlSerializerNamespaces();
                // Mapping the empty prefix to the empty namespace stops XmlSerializer from adding
                // its default xsi and xsd namespace declarations to the root element.
                namespaces.Add("", "");

                _reportContextSerializer.Serialize(writer, new ReportContextWrapper { ReportContexts = reportContexts.ToArray() }, namespaces);
            }
            
            // The XML is produced even when no target variable is given; it is then discarded.
            if (!string.IsNullOrEmpty(saveResultTo))
            {
                _engine.SetVariableWithIndirection(saveResultTo, output.ToString());
            }
        }
        catch (Exception exception)
        {
            _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty,
                _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_error_getting_report_contexts",
                    "Could not get report contexts."), exception);
        }
    }
}
