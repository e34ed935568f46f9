/*
 * Command surface for an engine listener: it passes signals and key-value strings, runs all or
 * part of a profile, resumes from an item with values to set, loads profiles and resources, and
 * returns status, results and reports.
 */
using System.Collections.Generic;
using Zalvavia.Workflow.Engine.Reporting;

namespace Zalvavia.Workflow.Engine;

public interface IWorkflowEngineListener
{
    string SendSignal(string signal);

    bool IsReadyForAdam();

    void Abort(bool keepReports);

    /// <summary>
    /// Get returns object while Set accepts only string values; defaultValue itself defaults to
    /// null.
    /// </summary>
    object Get(string key, string defaultValue = null);

    void Set(string key, string value);

    void SetActionParam(string activityId, int actionIndex, string paramName, string value, bool isAdvancedMode = false);

    /// <summary>
    /// isInitEngine defaults to false here, unlike IEngineContainer.Reset where all four flags are
    /// required.
    /// </summary>
    void Reset(bool isResetExtensions, bool isResetProfileVariables, bool isResetRuntimeVariables, bool isInitEngine = false);

    void RunAll();

    void RunItem(string itemGuid);

    void RunModule(string moduleFile, bool isLoopContext);

    void RunFromItem(string itemGuid);

    void Resume(string itemGuid, Dictionary<string, object> valuesToSet);

    string GetEngineStatus();

    void LoadProfile(string profile, string culture);

    void SetupApplication(string pathOrDescription, string sequence, string reportPath);

    string CreateReportSnapshot(bool isAbort = false);

    string GetResults();

    IEnumerable<Severity> GetGroupResults(string guid);

    void ConfigureLogging(string logFile = null, bool? isEnabled = null, bool? isDebug = null, string logLevel = null);

    /// <summary>
    /// Each resource call has a void form and a Bool-suffixed form that returns a bool; the
    /// matching methods on IWorkflowEngineLocalization return bool.
    /// </summary>
    void LoadCustomResources(string resName, string culture, string resxPath, bool logErrors = true, string scope = null);

    bool LoadCustomResourcesBool(string resName, string culture, string resxPath, bool logErrors = true, string scope = null);

    void PurgeResources(string culture, string resName, string scope = null);

    bool PurgeResourcesBool(string culture, string resName, string scope = null);

    string GetActivityResultDetails(string guid, bool returnFullDetails);

    string GetResultDetails();

    string GetXmlReport(string reportName);

    void Log(string text, bool isError = false);
}
