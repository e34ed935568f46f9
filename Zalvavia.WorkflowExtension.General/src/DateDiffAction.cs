/*
 * Parses two date strings with one exact format and stores their difference in a chosen time unit.
 * Execute first marks the success variable "true" and clears the error variable. It then parses,
 * subtracts and formats inside one try block, so a bad format, an unknown culture name, an
 * unparsable date or an unknown unit all end in the engine's HandleError.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections;

using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using System.Globalization;
using Microsoft.Extensions.DependencyInjection;


namespace Zalvavia.Workflow.Extension.General
{
	/// <summary>
	/// Get Date/Time Difference
	/// </summary>
	public class DateDiffAction : IWorkflowExtensionAction
	{

		#region Init

		private readonly IWorkflowEngine _engine;
		private readonly ILogger<DateDiffAction> _logger;

		public IEnumerable<string> Parameters
		{ get; } = new HashSet<string> { "date1", "date2", "save_result_to", "format", "save_error_to", "save_success_to", "report_error", "result_time_unit", "culture" };

		public DateDiffAction(IWorkflowEngine engine, ILogger<DateDiffAction> logger)
		{
			_engine = engine;
			_logger = logger;
		}


		#endregion

		public string Id { get => ActionIds.DateDiff.ToString(); }
		public string Category { get => "General"; }
		public string Subject { get => "Variable"; }
		public string Name { get => "Get Date/Time Difference"; }
		public string LicenseKey { get => "General"; }

		public void Execute(IWorkflowAction action, IActionParameters parameters)
		{

			string date1 = parameters.GetParameterResolved("date1")?.Trim() ?? string.Empty;
			string date2 = parameters.GetParameterResolved("date2")?.Trim() ?? string.Empty;
			var saveResultTo = parameters.GetParameterResolved("save_result_to");
			string format = parameters.GetParameterResolved("format", false, "yyyy-MM-dd");
			string resultTimeUnit = parameters.GetParameterResolved("result_time_unit");

			var saveSuccessTo = parameters.GetParameterResolved("save_success_to", true);
			var saveErrorTo = parameters.GetParameterResolved("save_error_to", true);
			var reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", true, "false"));
			// The culture only shapes how the resulting number is written, not how the dates are
			// read.
			string culture = parameters.GetParameterResolved("culture", false, "en-US");

			if (!string.IsNullOrEmpty(saveSuccessTo))
			{
				_engine.SetVariable(saveSuccessTo, "true");
			}
			if (!string.IsNullOrEmpty(saveErrorTo))
			{
				_engine.SetVariable(saveErrorTo, string.Empty);
			}


			try
			{

				// An empty format falls back to the engine default.
				if (string.IsNullOrEmpty(format))
				{
					format = _engine.GetDefaultDateTimeFormat();
				}

				if (string.IsNullOrEmpty(culture))
				{
					culture = "en-US";
				}

				CultureInfo outputCulture = new(culture);
				// Both dates are read with the invariant culture and must match the format
				// exactly; with format "HH:mm", the inputs "10:00" and "11:30" give a difference
				// of 1.5 hours.
				DateTime dateOne = DateTime.ParseExact(date1, format, CultureInfo.InvariantCulture);
				DateTime dateTwo = DateTime.ParseExact(date2, format, CultureInfo.InvariantCulture);
				// The result is negative when date2 lies before date1.
				var diff = dateTwo - dateOne;

				if (!string.IsNullOrEmpty(saveResultTo))
				{
					if (string.IsNullOrEmpty(resultTimeUnit))
					{
						// No unit means total seconds, so the 90-minute example stores 5400.
						resultTimeUnit = "s";
					}
					// Units without "p" give the whole span as a possibly fractional total, while
					// units ending in "p" give only that component of the span: for 1 hour 30
					// minutes, "m" yields 90, "h" yields 1.5 (written "1,5" under de-DE), "mp"
					// yields 30 and "hp" yields 1.
					_engine.SetVariable(saveResultTo, resultTimeUnit switch
					{
						"s" => diff.TotalSeconds.ToString(outputCulture),
						"m" => diff.TotalMinutes.ToString(outputCulture),
						"h" => diff.TotalHours.ToString(outputCulture),
						"d" => diff.TotalDays.ToString(outputCulture),
						"sp" => diff.Seconds.ToString(outputCulture),
						"mp" => diff.Minutes.ToString(outputCulture),
						"hp" => diff.Hours.ToString(outputCulture),
						"dp" => diff.Days.ToString(outputCulture),
						_ => throw new ArgumentException("Invalid result time unit \"" + resultTimeUnit + "\" specified"),
					});
				}
			}
			catch (Exception ex)
			{
				_engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, string.Empty, ex);
			}
		}
	}
}
