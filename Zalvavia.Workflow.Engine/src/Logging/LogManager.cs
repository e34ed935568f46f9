/*
 * Sets up the process-wide log4net root logger from configuration, command-line arguments or
 * runtime updates, and exposes the resulting settings. The argument-based Configure resolves path,
 * level, split size and separation, derives per-name and per-job file names, then hands everything
 * to the explicit Configure. That method sets the root level, builds the pattern layout, creates
 * or retargets a size-rolling file appender and drops a console appender. UpdateSettings reapplies
 * Configure from the stored properties with selective overrides, and can toggle the in-memory
 * buffer and delete the log file. The appenders live in the shared log4net repository, so the file
 * appender is looked up there on every access instead of being held in a field.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Zalvavia.Workflow.Common.Configuration;
using Zalvavia.Workflow.Engine.Utils;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Filter;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using log4net.Util;
using Microsoft.Extensions.Logging;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace Zalvavia.Workflow.Engine.Logging
{
	public class LogManager : ILogManager
	{
		#region Constants

		/// <summary>
		/// Marker placed before the job id in generated file names; a path that already contains
		/// it, or the message prefix, gets no further job suffix, so repeated configuration does
		/// not stack job ids.
		/// </summary>
		private const string JobIdPrefix = "_jobid_";
		private const string MessagePrefix = "_message_";

		/// <summary>
		/// The fixed log level to output log messages to file and memory buffer when executing in a workflow instance.
		/// </summary>
		private const string InSolutionLogLevel = "ALL";

		#endregion Constants

		#region Private attributes

		/// <summary>
		/// Fallback directory, used only when Path.GetDirectoryName returns null for the configured
		/// path while a specific log name is inserted into it.
		/// </summary>
		private readonly string _defaultLogFolder = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? @"C:\temp" : Path.GetTempPath();
		private readonly ILogger<LogManager> _logger;
		private readonly IConfiguration _configuration;


		#endregion Private attributes

		#region Properties

		/// <summary>
		/// In-memory buffer appender; it is null until the first SetDebugLogEnabled call, which
		/// attaches it to the root logger.
		/// </summary>
		private MemoryAppender LogDebug { get; set; }

		/// <summary>
		/// Looked up in the default log4net repository on every access, so it reflects appenders
		/// added or removed by Configure; it returns the first rolling file appender found, or
		/// null.
		/// </summary>
		private RollingFileAppender FileAppender =>
			(RollingFileAppender)log4net.LogManager.GetRepository().GetAppenders().FirstOrDefault(appender => appender is RollingFileAppender);

		/// <summary>
		/// Reads the file the appender actually writes, which can differ from LogFilePath after
		/// per-process naming; null when no rolling file appender exists.
		/// </summary>
		public string ActualLogFilePath => ((FileAppender) FileAppender)?.File;

		/// <summary>
		/// Path as passed to the explicit Configure, before any per-process name is applied.
		/// </summary>
		public string LogFilePath { get; private set; } = string.Empty;

		/// <summary>
		/// Defines the log level used by the log mechanism.
		/// </summary>
		/// <remarks>
		/// This value is overridden to "ALL" on execution in a workflow instance.
		/// </remarks>
		public string LogLevel { get; private set; } = "Info";

		public bool IsLogSeparationEnabled { get; private set; }

		/// <summary>
		/// Stays true once the buffer exists, even after its threshold has been set to Off.
		/// </summary>
		public bool IsInMemoryLogEnabled => LogDebug != null;

		public bool IsEnabled { get; private set; }

		private string LogMessageFormat { get; set; } = string.Empty;
		private int LogSplitBytes { get; set; }
		#endregion Properties

		public LogManager(ILogger<LogManager> logger, IConfiguration configuration)
		{
			_logger = logger;
			_configuration = configuration;

			// Use the fixed log level when executing in a workflow instance.
			if (_configuration.IsSolutionContext)
			{
				// The explicit Configure leaves LogLevel untouched in this context, so ALL holds
				// for the object's lifetime.
				LogLevel = InSolutionLogLevel;
			}
		}

		/// <summary>
		/// Applies settings straight to the root logger. logLevel is looked up by name in the
		/// repository's level map, and logSplitBytes is handed to the appender as a decimal string.
		/// With file output on but an empty logFilePath, an existing appender only receives the new
		/// layout.
		/// </summary>
		public void Configure(string logFilePath, int logSplitBytes, bool isLogSeparationEnabled, bool isLogFileEnabled, string logLevel, string messageFormat)
		{
			LogFilePath = logFilePath;
			LogSplitBytes = logSplitBytes;
			IsLogSeparationEnabled = isLogSeparationEnabled;

			if (!_configuration.IsSolutionContext)
			{
				LogLevel = logLevel;
			}

			LogMessageFormat = messageFormat;
			IsEnabled = isLogFileEnabled;

			// Published as a global context property so the default pattern's %property{pid} can
			// print it.
			GlobalContext.Properties["pid"] = Process.GetCurrentProcess().Id;

			Hierarchy hierarchy = (Hierarchy)(log4net.LogManager.GetRepository());

			hierarchy.Root.Level = hierarchy.LevelMap[LogLevel];

			// Configure file output
			if (isLogFileEnabled)
			{
				PatternLayout layout;
				// With no format given, one is built from the current culture's short date and
				// long time patterns, e.g. "M/d/yyyy h:mm:ss tt" under en-US, with fields joined
				// by semicolons.
				if (string.IsNullOrEmpty(messageFormat))
				{
					DateTimeFormatInfo dateTimeFormatInfo = CultureInfo.CurrentCulture.DateTimeFormat;
					string shortTimestampPattern = dateTimeFormatInfo.ShortDatePattern + ' ' + dateTimeFormatInfo.LongTimePattern;
					messageFormat = $"%date{{{shortTimestampPattern}}};%customLogLevel;%appdomain:%property{{pid}};%message;%customStackTrace;[Thread %thread];%newline";
				}

				layout = new PatternLayout() { ConversionPattern = messageFormat };
				// These registrations make %customLogLevel and %customStackTrace usable in any
				// conversion pattern, a caller-supplied one included; ActivateOptions follows so
				// the pattern is parsed with them.
				layout.AddConverter("customLogLevel", typeof(CustomLogLevelPatternConverter));
				layout.AddConverter("customStackTrace", typeof(StackTraceOnErrorPatternConverter));

				layout.ActivateOptions();

				if (!string.IsNullOrEmpty(logFilePath))
				{
					var actualOutputLogFilePath = logFilePath;

					if (isLogSeparationEnabled)
					{
						// Each process gets its own file name, so an exclusive lock held by one
						// process does not block the others.
						actualOutputLogFilePath = GetExclusiveLockFileName(actualOutputLogFilePath);
					}

					// Set up new appender
					if (FileAppender == null)
					{
						// MaxSizeRollBackups of -1 keeps every rolled file. With StaticLogFileName
						// the active file keeps its name, and size rolling moves older content to
						// numbered backups. Exclusive locking holds the file open, while minimal
						// locking opens it for each write.
						RollingFileAppender fileAppender = new RollingFileAppender
						{
							AppendToFile = true,
							File = actualOutputLogFilePath,
							MaxSizeRollBackups = -1,
							MaximumFileSize = logSplitBytes.ToString(),
							RollingStyle = RollingFileAppender.RollingMode.Size,
							StaticLogFileName = true,
							LockingModel = isLogSeparationEnabled ? (FileAppender.LockingModelBase)new FileAppender.ExclusiveLock() : new FileAppender.MinimalLock(),
							Layout = layout
						};
						fileAppender.ActivateOptions();
						hierarchy.Root.AddAppender(fileAppender);
					}
					// Reconfigure existing appender
					else
					{
						// Only path, size and locking change here; ActivateOptions reopens the
						// file with them.
						FileAppender.File = actualOutputLogFilePath;
						FileAppender.MaximumFileSize = logSplitBytes.ToString();
						FileAppender.LockingModel = isLogSeparationEnabled ? (FileAppender.LockingModelBase)new FileAppender.ExclusiveLock() : new FileAppender.MinimalLock();
						FileAppender.ActivateOptions();
					}
				}

				// Runs even when logFilePath is empty, so an existing appender still gets the new
				// layout while keeping its file.
				if (FileAppender != null)
				{
					FileAppender.Layout = layout;
					FileAppender.ActivateOptions();
				}
			}
			else
			{
				// Disabling file output detaches and closes the appender; a later call with file
				// output on creates a new one.
				var rollingFileAppender = FileAppender;
				if (rollingFileAppender != null)
				{
					hierarchy.Root.RemoveAppender(rollingFileAppender);
					rollingFileAppender.Close();
				}
			}

			// Remove console appender, if any
			IAppender consoleAppender = null;
			// Only the first console appender found is removed.
			foreach (IAppender appender in hierarchy.Root.Appenders)
			{
				if (appender is ConsoleAppender)
				{
					consoleAppender = appender;
					break;
				}
			}

			if (consoleAppender != null)
			{
				hierarchy.Root.RemoveAppender(consoleAppender);
			}

			// Marks the repository as configured, so log4net treats these programmatic settings as
			// its configuration.
			hierarchy.Configured = true;
		}

		/// <summary>
		/// Starts from the configuration values and lets each command-line argument override them.
		/// When separation is on, a specific log name and then the job id are inserted before the
		/// extension; the name is skipped if the path came from the log argument. For example,
		/// "logs/run.log" with name "_w1" and job "42" becomes "logs/run_w1_jobid_42.log". With
		/// allowSingleProcessLocking false these names are kept, but per-process naming and
		/// exclusive locking are turned off.
		/// </summary>
		public void Configure(Dictionary<string, string> commandLineArgs = null, string specificLogName = null, bool useJobIdInPath = true, bool allowSingleProcessLocking = true)
		{
			// If the ID is not specified we don't use it to dynamically generate log file names.
			var processedJobId = String.Empty;

			var processedLogFilePath = _configuration.LogFilePath;
			var processedIsLogEnabled = _configuration.LogEnabled;
			var processedIsLogSeparationEnabled = _configuration.LogSeparation;
			var processedLogSplitBytes = _configuration.LogSplitBytes;
			// Get current value in configuration
			var processedLogLevel = _configuration.LogLevel;
			var isLogFilePathFromArgs = false;

			// Analizamos parámetros de ejecución para descartar estos valores.
			if (commandLineArgs != null)
			{
				// The job id only feeds file naming; without it no job suffix is added.
				if (commandLineArgs.TryGetValue("r_job_id", out var jobId))
					processedJobId = jobId;

				if (commandLineArgs.TryGetValue("log", out string logFilePath))
				{
					processedLogFilePath = logFilePath;
					isLogFilePathFromArgs = true;
				}

				commandLineArgs.SetValueIfFlagIsInDictionary("log_enabled", enabled => processedIsLogEnabled = enabled);
				commandLineArgs.SetValueIfFlagIsInDictionary("log_separation", separation => processedIsLogSeparationEnabled = separation);

				// A value that Convert.ToInt32 rejects is ignored, and the configured split size
				// stays.
				if (commandLineArgs.TryGetValue("log_split_bytes", out string strBytes))
				{
					try
					{
						processedLogSplitBytes = Convert.ToInt32(strBytes);
					}
					catch
					{
					}
				}

				if (commandLineArgs.TryGetValue("log_level", out string strLevel))
				{
					processedLogLevel = strLevel;
				}
			}

			// A path given by the log argument is used as given, without the specific log name.
			if (!isLogFilePathFromArgs)
			{
				if (processedIsLogSeparationEnabled && !string.IsNullOrEmpty(specificLogName) && !string.IsNullOrEmpty(processedLogFilePath))
					processedLogFilePath = Path.Combine(Path.GetDirectoryName(processedLogFilePath) ?? _defaultLogFolder, $"{Path.GetFileNameWithoutExtension(processedLogFilePath)}{specificLogName}{Path.GetExtension(processedLogFilePath)}");
			}

			// Agregamos el JOB_ID al nombre del archivo de log (administracion de versiones). 
			if (processedIsLogSeparationEnabled && useJobIdInPath && !string.IsNullOrEmpty(processedLogFilePath)
				&& !string.IsNullOrEmpty(processedJobId) && !processedLogFilePath.Contains(JobIdPrefix) && !processedLogFilePath.Contains(MessagePrefix))
			{
				processedLogFilePath = Path.Combine(Path.GetDirectoryName(processedLogFilePath),
					$"{Path.GetFileNameWithoutExtension(processedLogFilePath)}{JobIdPrefix}{processedJobId}{Path.GetExtension(processedLogFilePath)}");
			}


			// Configure log manager
			Configure(processedLogFilePath, processedLogSplitBytes, allowSingleProcessLocking && processedIsLogSeparationEnabled, processedIsLogEnabled, processedLogLevel, _configuration.LogMessageFormat);
		}

		/// <summary>
		/// The appender is created and attached only once. Its filter accepts every level, so the
		/// threshold alone switches capture between all events and none. Disabling keeps the
		/// appender and its buffered events.
		/// </summary>
		public void SetDebugLogEnabled(bool enabled)
		{
			if (LogDebug == null)
			{
				LogDebug = new MemoryAppender();
				LogDebug.AddFilter(new LevelRangeFilter { AcceptOnMatch = true, LevelMin = Level.All, LevelMax = Level.Off });

				LogDebug.ActivateOptions();
				((Hierarchy) log4net.LogManager.GetRepository()).Root.AddAppender(LogDebug);
			}

			LogDebug.Threshold = enabled ? Level.All : Level.Off;
		}

		/// <summary>
		/// Deletes the file the rolling appender currently writes when one exists, otherwise
		/// basePath or its per-process name. A failed delete is ignored, and an empty basePath does
		/// nothing.
		/// </summary>
		public void DeleteLogFile(string basePath, bool isLogSeparationEnabled)
		{
			if (string.IsNullOrEmpty(basePath))
				return;

			RollingFileAppender fileAppender = FileAppender;
			string actualOutputLogFilePath = basePath;
			if (fileAppender == null)
			{
				if (isLogSeparationEnabled)
				{
					actualOutputLogFilePath = GetExclusiveLockFileName(basePath);
				}
			}
			else
			{
				actualOutputLogFilePath = fileAppender.File;
			}

			// Reconfigure appender in order to be able to write file
			bool wasLazyLocking = fileAppender?.LockingModel is FileAppender.ExclusiveLock;
			// An exclusive lock keeps the file open, so it is swapped for minimal locking during
			// the delete and restored afterwards.
			if (wasLazyLocking)
			{
				fileAppender.LockingModel = new FileAppender.MinimalLock();
				fileAppender.ActivateOptions();
			}

			try
			{
				File.Delete(actualOutputLogFilePath);
			}
			catch (Exception)
			{
				// Ignore...
			}

			if (wasLazyLocking)
			{
				fileAppender.LockingModel = new FileAppender.ExclusiveLock();
				fileAppender.ActivateOptions();
			}
		}

		/// <summary>
		/// Inserts a log4net %processid token before the extension and formats it, e.g.
		/// "/var/log/app.log" in process 1234 becomes "/var/log/app.[1234].log". Throws when the
		/// path's directory cannot be determined.
		/// </summary>
		private static string GetExclusiveLockFileName(string basePath)
		{
			FileInfo fileInfo = new FileInfo(basePath);
			if (fileInfo == null || string.IsNullOrEmpty(fileInfo.DirectoryName))
				throw new ArgumentException($"Unable to determine exclusive lock file name for base path '{basePath}'.", nameof(basePath));

			// Generated actual output log file path
			return new PatternString(Path.Combine(fileInfo.DirectoryName, $"{Path.GetFileNameWithoutExtension(fileInfo.Name)}.[%processid]{fileInfo.Extension}")).Format();
		}

		/// <summary>
		/// Returns null when the buffer was never created; startIndex skips events already read, so
		/// callers can fetch only new entries.
		/// </summary>
		public IEnumerable<string> GetInMemoryLog(int startIndex = 0)
		{
			var logDebug = LogDebug;

			if (logDebug == null)
			{
				return null;
			}

			// Get in-memory log
			var events = logDebug.GetEvents().Skip(startIndex);

			// Each line is the local time in the culture's general format, then "!" for Error and
			// above or a space, an empty field, and the rendered message.
			return events
				.Select(loggingEvent =>
					loggingEvent.TimeStamp.ToLocalTime().ToString("G")
					+ ";"
					+ (loggingEvent.Level < Level.Error ? " " : "!")
					+ ";;"
					+ loggingEvent.RenderedMessage)
				.ToArray();
		}

		/// <summary>
		/// Events are dropped, but the appender and its threshold stay.
		/// </summary>
		public void ClearInMemoryLog()
		{
			LogDebug?.Clear();
		}

		/// <summary>
		/// A null isEnabled or logLevel keeps the current value, and a non-empty newLogFilePath
		/// replaces the path and turns separation off. Split size and message format always come
		/// from the last Configure. In a solution context the level stays ALL whatever is passed.
		/// </summary>
		public void UpdateSettings(bool? isEnabled, bool deleteLogFile, string newLogFilePath, bool? isDebug = null, string logLevel = null)
		{
			string finalLogFilePath = LogFilePath;
			bool finalSeparationConfig = IsLogSeparationEnabled;

			// handle isEnabled's various states
			isEnabled ??= this.IsEnabled;


			// log level not specified as an argument, keep previous log level
			if (logLevel == null)
			{
				logLevel = LogLevel;
			}

			if (!string.IsNullOrEmpty(newLogFilePath))
			{
				// Use new path
				finalLogFilePath = newLogFilePath;

				// Disable log separation if a specific file is provided.
				finalSeparationConfig = false;
			}

			// Configure destination log file and splitting bytes
			Configure(finalLogFilePath, LogSplitBytes, finalSeparationConfig, isEnabled.Value, logLevel, LogMessageFormat);

			// Configure in-memory message log
			if (isDebug != null)
			{
				SetDebugLogEnabled(isDebug.Value);
			}

			// Should we delete old log?
			if (deleteLogFile)
			{
				try
				{
					// Runs after Configure, so it deletes the file the appender now targets, not
					// the one used before the update.
					DeleteLogFile(LogFilePath, IsLogSeparationEnabled);
				}
				catch (Exception e)
				{
					_logger.LogError(e, "Could not delete log file.");
				}
			}
		}
	}
}
