/*
 * Queries audit trail records by event code, event text, job id, user id, user name and a date
 * range, then saves the returned record set to a variable, an XML file, or both. All filters come
 * from parameters with empty defaults. The client is created with user id 0, so the user_id and
 * user parameters act only as query filters. Date bounds are parsed exactly with date_format and
 * date_culture, and an absent bound becomes DateTimeOffset.MinValue or MaxValue. The success
 * variable starts as "false" and becomes "true" only after every requested save; on an exception,
 * the message is logged, optionally reported and written to save_error_to.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Zalvavia.Workflow.Extension.JobHandling
{
    public class GetAuditTrailRecordsAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly ILogger<GetAuditTrailRecordsAction> _logger;

        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            "event_code",
            "event_text",
            "job_id",
            "user_id",
            "user",
            "date_from",
            "date_to",
            "report_error",
            "save_success_to",
            "save_details_to_var",
            "save_details_to_file",
            "save_error_to",
            "date_format",
            "date_culture",
        };

        public GetAuditTrailRecordsAction(IWorkflowEngine engine, ILogger<GetAuditTrailRecordsAction> logger)
        {
            _engine = engine;
            _logger = logger;
        }

        public string Id => ActionIds.GetAuditTrailRecords.ToString();
        public string Category => "Internal";
        public string Subject => "Job Control";
        public string Name => "Get Audit Trail Records";
        public string LicenseKey => "General";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            bool reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));
            string saveErrorTo = parameters.GetParameterResolved("save_error_to", false, "").Trim();
            string saveSuccessTo = parameters.GetParameterResolved("save_success_to", false, "").Trim();
            string saveDetailsToVar = parameters.GetParameterResolved("save_details_to_var", false, "").Trim();
            string saveDetailsToFile = parameters.GetParameterResolved("save_details_to_file", false, "").Trim();
            var eventCode = parameters.GetParameterResolved("event_code", false, "").Trim();
            var eventText = parameters.GetParameterResolved("event_text", false, "").Trim();
            var jobId = parameters.GetParameterResolved("job_id", false, "").Trim();
            var userId = parameters.GetParameterResolved("user_id", false, "").Trim();
            // Only a parseable integer filters by user id; an empty or non-numeric value is sent
            // as null.
            int? userIdNumeric = (int.TryParse(userId, out int parsedUserId)) ? parsedUserId : null;
            var userName = parameters.GetParameterResolved("user", false, "").Trim();
            var dateFrom = parameters.GetParameterResolved("date_from", false, "").Trim();
            var dateTo = parameters.GetParameterResolved("date_to", false, "").Trim();
            var dateFormat = parameters.GetParameterResolved("date_format", false, "").Trim();
            var dateCulture = parameters.GetParameterResolved("date_culture", false, "").Trim();

            // Success is set to "false" before the work so the catch block does not need to touch
            // it; it is not written again on failure.
            if (!string.IsNullOrEmpty(saveSuccessTo))
            {
                _engine.SetVariable(saveSuccessTo, "false");
            }

            try
            {
                var client = _engine.GetJobManagementServicesClient(0);

                if (string.IsNullOrEmpty(dateFormat))
                {
                    dateFormat = _engine.GetDefaultDateTimeFormat();
                }
                if (string.IsNullOrEmpty(dateCulture))
                {
                    dateCulture = "en-US";
                }
                // With no date_from or date_to, the range is unbounded on that side.
                DateTimeOffset minimumDate = DateTimeOffset.MinValue;
                DateTimeOffset maximumDate = DateTimeOffset.MaxValue;
                if (!string.IsNullOrEmpty(dateFrom))
                {
                    // ParseExact requires the text to match dateFormat exactly under dateCulture.
                    // A mismatch or an unknown culture name throws and ends in the catch block, so
                    // no query is made.
                    minimumDate = DateTimeOffset.ParseExact(dateFrom, dateFormat, new CultureInfo(dateCulture));
                }
                if (!string.IsNullOrEmpty(dateTo))
                {
                    maximumDate = DateTimeOffset.ParseExact(dateTo, dateFormat, new CultureInfo(dateCulture));
                }

                string resultSet = client.GetAuditTrailRecords(
                    eventCode,
                    eventText,
                    jobId,
                    userIdNumeric,
                    userName,
                    minimumDate,
                    maximumDate);

                // The variable receives the raw string. It is saved before the file, so it can be
                // set even when the file step fails.
                if (!string.IsNullOrEmpty(saveDetailsToVar))
                {
                    _engine.SetVariable(saveDetailsToVar, resultSet);
                }

                if (!string.IsNullOrEmpty(saveDetailsToFile))
                {
                    // The result is parsed as XML before saving, so a result set that is not
                    // well-formed XML throws here and success stays "false".
                    var doc = new XmlDocument();
                    doc.LoadXml(resultSet);
                    doc.Save(saveDetailsToFile);
                }

                if (!string.IsNullOrEmpty(saveSuccessTo))
                {
                    _engine.SetVariable(saveSuccessTo, "true");
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, e.Message);

                if (reportError)
                {
                    _engine.Reporting.AddFinding(action, null, null,
                        "Could not search for audit trail records", false, false, false, e.Message);
                }

                // The error variable is written only on failure and is not cleared beforehand, so
                // after a success it keeps any earlier value.
                if (!string.IsNullOrEmpty(saveErrorTo))
                {
                    _engine.SetVariable(saveErrorTo, e.Message);
                }
            }
        }
    }
}
