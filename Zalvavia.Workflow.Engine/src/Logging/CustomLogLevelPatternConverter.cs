/*
 * Writes one marker character for a log event's level into a pattern layout: "!" for Error and
 * above, "D" for Debug, "T" for Trace, and a space for every other level.
 */
using log4net.Core;
using log4net.Layout.Pattern;
using System.IO;

namespace Zalvavia.Workflow.Engine.Logging
{
	public class CustomLogLevelPatternConverter : PatternLayoutConverter
	{
		protected override void Convert(TextWriter writer, LoggingEvent loggingEvent)
		{
			// Calculate left space
			string leftSpace = " ";

			if (loggingEvent.Level >= Level.Error)
			{
				leftSpace = "!";
			}
			else if (loggingEvent.Level == Level.Debug)
			{
				leftSpace = "D";
			}
			else if (loggingEvent.Level == Level.Trace)
			{
				leftSpace = "T";
			}

			writer.Write(leftSpace);
		}
	}
}
