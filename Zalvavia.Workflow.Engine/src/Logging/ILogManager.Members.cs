using System.Collections.Generic;

namespace Zalvavia.Workflow.Engine.Logging;

/// <summary>
/// Controls file logging, log separation and an in-memory log.
/// </summary>
public partial interface ILogManager
{
    string LogFilePath { get; }

    /// <summary>
    /// May differ from LogFilePath, which is the configured path.
    /// </summary>
    string ActualLogFilePath { get; }

    bool IsEnabled { get; }

    bool IsLogSeparationEnabled { get; }

    bool IsInMemoryLogEnabled { get; }

    string LogLevel { get; }

    /// <summary>
    /// logSplitBytes is the size at which the log file is split.
    /// </summary>
    void Configure(string logFilePath, int logSplitBytes, bool isLogSeparationEnabled, bool isLogFileEnabled, string logLevel, string messageFormat);

    /// <summary>
    /// Every parameter has a default, so this overload can be called with no arguments.
    /// </summary>
    void Configure(Dictionary<string, string>? commandLineArgs = null, string? specificLogName = null, bool useJobIdInPath = true, bool allowSingleProcessLocking = true);

    /// <summary>
    /// Returns the current in memory log output, using the index as a measurement after reaching the log output ring buffer maximum capacity.
    /// </summary>
    IEnumerable<string> GetInMemoryLog(int startIndex = 0);

    void ClearInMemoryLog();

    /// <summary>
    /// Null arguments leave the matching setting unchanged.
    /// </summary>
    void UpdateSettings(bool? isEnabled, bool deleteLogFile, string newLogFilePath, bool? isDebug = null, string? logLevel = null);
}
