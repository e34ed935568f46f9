/*
 * Parses a date string with an exact input format and culture, shifts it from one time zone to
 * another, and stores it rendered with a second format string. An empty zone name means the
 * machine's local zone, and "user" means the zone the engine reports for the user; other names are
 * looked up as system zone ids. The success flag is set to "true" before the attempt and reset to
 * "false" if any step throws. In that case the exception message, a log entry and optionally a
 * report finding record the failure.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.General;

/// <summary>
/// Converts data from one format to another
/// </summary>
public class ConvertDateAction(IWorkflowEngine engine, ILogger<ConvertDateAction> logger)
    : IWorkflowExtensionAction
{
    public IEnumerable<string> Parameters { get; } = new HashSet<string>
        { "variable","format_from","time_zone_from", "culture","format_to","time_zone_to", "save_result_to","report_error","error_message","save_success_to","save_error_to" };

    public string Id => ActionIds.ConvertDate.ToString();
    public string Category => "General";
    public string Subject => "Variable";
    public string Name => "Convert Date";
    public string LicenseKey => "General";

    /// <summary>
    /// Maps a zone parameter to a TimeZoneInfo, with "user" matched ignoring case. An unknown id
    /// throws from FindSystemTimeZoneById, and Execute's catch turns that into the error path.
    /// </summary>
    private TimeZoneInfo GetTimeZoneInfo(string timeZone)
    {
        if (string.IsNullOrEmpty(timeZone))
        {
            return TimeZoneInfo.Local;
        }

        return timeZone.Equals("user", StringComparison.OrdinalIgnoreCase) ? engine.GetUserTimeZoneInfo() : TimeZoneInfo.FindSystemTimeZoneById(timeZone);
    }

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var sVariable = parameters.GetParameterResolved("variable", false);
        var sFormatFrom = parameters.GetParameterResolved("format_from");
        var sTimeZoneFrom = parameters.GetParameterResolved("time_zone_from");
        var sTimeZoneTo = parameters.GetParameterResolved("time_zone_to");
        var sCulture = parameters.GetParameterResolved("culture", false, "en-US");
        var sFormatTo = parameters.GetParameterResolved("format_to");
        var sSaveToVarName = parameters.GetParameterResolved("save_result_to").Trim();
        var bReportError = engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));
        var sErrorMessage = parameters.GetParameterResolved("error_message");
        var sSaveSuccessTo = parameters.GetParameterResolved("save_success_to");
        var sSaveErrorTo = parameters.GetParameterResolved("save_error_to");

        // A missing input becomes an empty string, so the parse and the log message below receive
        // a string rather than null.
        if (string.IsNullOrEmpty(sVariable))
        {
            sVariable = string.Empty;
        }

        // The flag is written before the attempt, and the catch overwrites it with "false", so a
        // caller sees "true" only when nothing threw.
        if (!string.IsNullOrEmpty(sSaveSuccessTo))
        {
            engine.SetVariable(sSaveSuccessTo, "true");
        }

        try
        {
            // The input must match format_from exactly under the given culture; a format such as
            // "dd.MM.yyyy" requires a two-digit day and month separated by dots.
            var dDate = DateTime.ParseExact(sVariable, sFormatFrom, new CultureInfo(sCulture));
            if (!string.IsNullOrEmpty(sFormatFrom) || !string.IsNullOrEmpty(sFormatTo))
            {
                // convert to another timezone (an empty time zone means the local one)
                dDate = TimeZoneInfo.ConvertTime(dDate, GetTimeZoneInfo(sTimeZoneFrom), GetTimeZoneInfo(sTimeZoneTo));
            }

            if (!string.IsNullOrEmpty(sSaveToVarName))
            {
                // The format is spliced into a composite format string, so format_to "yyyy-MM-dd"
                // gives "{0:yyyy-MM-dd}". string.Format here uses the current thread culture, not
                // the culture parameter, for month and day names.
                engine.SetVariable(sSaveToVarName, string.Format("{0:" + sFormatTo + "}", dDate));
            }
        }
        catch (Exception e)
        {
            if (!string.IsNullOrEmpty(sSaveSuccessTo))
            {
                engine.SetVariable(sSaveSuccessTo, "false");
            }

            if (!string.IsNullOrEmpty(sSaveErrorTo))
            {
                engine.SetVariable(sSaveErrorTo, e.Message);
            }

            // The input and the target format are logged whether or not a finding is reported.
            logger.LogError(e, "Error in date conversion. Input was: {0} Target format:{1}", sVariable, sFormatTo);
            if (bReportError)
            {
                // A custom error_message replaces the default text, which names the input and the
                // expected input format.
                if (!string.IsNullOrEmpty(sErrorMessage))
                {
                    engine.Reporting.AddFinding(action, null, parameters.ModParams, "Error in Data Format", false, false, false, sErrorMessage);
                }
                else
                {
                    engine.Reporting.AddFinding(action, null, parameters.ModParams, "Error in Data Format", false, false, false, sVariable + " does not have the expected format " + sFormatFrom);
                }
            }
        }
    }
}
