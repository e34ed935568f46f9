/*
 * Writes the current call stack for events at Error or above into a pattern layout, skipping
 * frames from log4net modules and from this converter.
 */
using log4net.Core;
using log4net.Layout.Pattern;
using System;
using System.Diagnostics;
using System.IO;

namespace Zalvavia.Workflow.Engine.Logging
{
	/// <summary>
	/// Returns custom StackTrace based on log4net implementation.
	/// </summary>
	public class StackTraceOnErrorPatternConverter : PatternLayoutConverter
	{
		protected override void Convert(TextWriter writer, LoggingEvent loggingEvent)
		{
			if (loggingEvent.Level < Level.Error)
				return;

			// The stack is captured where the layout formats the event, not where any exception
			// arose; frames print back to back as "<-module:method", plus ":lineN" when a line
			// number is available.
			var st = new StackTrace(true);

			foreach (var frame in st.GetFrames())
			{
				var method = frame.GetMethod();
				var module = method?.Module.Name;

				if (method == null || module == null || module.IndexOf("log4net", StringComparison.OrdinalIgnoreCase) >= 0)
					continue;

				if (method.DeclaringType == typeof(StackTraceOnErrorPatternConverter))
					continue;

				writer.Write("<-" + module + ":" + method.Name + (frame.GetFileLineNumber() != 0 ? ":line" + frame.GetFileLineNumber() : ""));
			}
		}
	}
}
