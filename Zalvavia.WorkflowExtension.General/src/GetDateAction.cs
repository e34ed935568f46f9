/*
 * Produces the current date and time as a formatted string in a workflow variable. The value can
 * be shifted to another time zone and offset by days, hours, minutes and seconds. Execute resolves
 * parameters with defaults and calls GetTimeZoneInfo only when a zone is given. It applies the
 * offsets after the zone conversion and formats through String.Format. Any exception goes to
 * HandleError, and the target variable is then cleared.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace Zalvavia.Workflow.Extension.General
{
    public class GetDateAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly ILogger<GetDateAction> _logger;

        public IEnumerable<string> Parameters { get; } = new HashSet<string>() { "variable", "add_days", "add_hours", "add_minutes", "add_seconds", "format", "time_zone", "save_error_to", "save_success_to", "report_error" };

        public GetDateAction(IWorkflowEngine engine, ILogger<GetDateAction> logger)
        {
            _engine = engine;
            _logger = logger;
        }

        public string Id => ActionIds.GetDate.ToString();

        public string Category => "General";

        public string Subject => "Variable";

        public string Name => "Get Date";

        public string LicenseKey => "General";

        /// <summary>
        /// Maps the time_zone text to a TimeZoneInfo: empty gives the machine's local zone and
        /// "user" in any letter case asks the engine for the user's zone. Anything else is looked
        /// up as a system zone id, which throws for an unknown id and is caught in Execute.
        /// </summary>
        private TimeZoneInfo GetTimeZoneInfo(string timeZone)
        {
            if (string.IsNullOrEmpty(timeZone))
            {
                return TimeZoneInfo.Local;
            }

            if (timeZone.Equals("user", StringComparison.OrdinalIgnoreCase))
            {
                return _engine.GetUserTimeZoneInfo();
            }

            return TimeZoneInfo.FindSystemTimeZoneById(timeZone);
        }

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            string variable = parameters.GetParameterResolved("variable", false, string.Empty).Trim();
            string addDays = parameters.GetParameterResolved("add_days", false, "0");
            string addHours = parameters.GetParameterResolved("add_hours", false, "0");
            string addMinutes = parameters.GetParameterResolved("add_minutes", false, "0");
            string addSeconds = parameters.GetParameterResolved("add_seconds", false, "0");
            string format = parameters.GetParameterResolved("format", false, "yyyy-MM-dd");
            string timeZone = parameters.GetParameterResolved("time_zone", false, string.Empty);

            string savedVariable = parameters.GetParameterResolved("save_success_to", true, string.Empty);
            string saveErrorTo = parameters.GetParameterResolved("save_error_to", true, string.Empty);
            bool reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", true, "false"));

            // The success variable is set to "true" before any work; its name is passed to
            // HandleError if a later step fails.
            if (!string.IsNullOrEmpty(savedVariable)) _engine.SetVariable(savedVariable, "true");
            if (!string.IsNullOrEmpty(saveErrorTo)) _engine.SetVariable(saveErrorTo, string.Empty);

            try
            {
                // An empty format is replaced by the engine's default date-time format.
                if (string.IsNullOrEmpty(format))
                    format = _engine.GetDefaultDateTimeFormat();

                var dateTime = DateTime.Now;

                if (!string.IsNullOrEmpty(timeZone))
                {
                    var timeZoneInfo = GetTimeZoneInfo(timeZone);
                    // DateTime.Now has Local kind, so ConvertTime treats it as machine-local time
                    // and returns the wall-clock time in the target zone.
                    dateTime = TimeZoneInfo.ConvertTime(dateTime, timeZoneInfo);
                }

                // Non-integer text such as "1.5" or "abc" counts as 0; negative values shift
                // backwards.
                if (!int.TryParse(addDays, out int addDaysInt)) addDaysInt = 0;
                if (!int.TryParse(addHours, out int addHoursInt)) addHoursInt = 0;
                if (!int.TryParse(addMinutes, out int addMinutesInt)) addMinutesInt = 0;
                if (!int.TryParse(addSeconds, out int addSecondsInt)) addSecondsInt = 0;

                // The format is spliced into a composite format item, so "yyyy-MM-dd" becomes
                // "{0:yyyy-MM-dd}", and a format containing braces makes String.Format throw into
                // the catch. Offsets add up, e.g. add_days "1" with add_hours "-2" moves 22 hours
                // ahead.
                _engine.SetVariable(variable, String.Format("{0:" + format + "}", dateTime.AddDays(addDaysInt).AddHours(addHoursInt).AddMinutes(addMinutesInt).AddSeconds(addSecondsInt)));
            }
            catch (Exception ex)
            {
                _engine.HandleError(action, savedVariable, saveErrorTo, reportError, string.Empty, string.Empty, ex);
                // Runs after HandleError, so the target variable ends up empty rather than keeping
                // an older value.
                _engine.SetVariable(variable, string.Empty);
            }
        }
    }
}
