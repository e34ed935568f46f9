/*
 * Wraps an engine listener and forwards every member, with its arguments, unchanged.
 * WorkflowEngineListenerAdapter.GetEngineListener creates a new instance on each call. Through it
 * an extension can drive the engine: resetting, running items or modules, resuming, loading
 * profiles and resources, building reports and changing logging.
 */
using System.Collections.Generic;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Engine.Extensions.v1
{
    public class WorkflowEngineListenerAdapter : ExtensionContracts.v1.IWorkflowEngineListener
    {
        /// <summary>
        /// The wrapped engine listener; this adapter holds no other state.
        /// </summary>
        private readonly IWorkflowEngineListener _baseListener;
        public WorkflowEngineListenerAdapter(IWorkflowEngineListener baseListener)
        {
            _baseListener = baseListener;
        }

        public string SendSignal(string signal)
            => _baseListener.SendSignal(signal);

        public bool IsReadyForAdam()
            => _baseListener.IsReadyForAdam();

        public void Abort(bool keepReports)
            => _baseListener.Abort(keepReports);

        /// <summary>
        /// The default value is a string, but the result is typed object, and the wrapped listener
        /// decides what is returned.
        /// </summary>
        public object Get(string key, string defaultValue = null)
            => _baseListener.Get(key, defaultValue);

        public void Set(string key, string value)
            => _baseListener.Set(key, value);

        public void SetActionParam(string activityId, int actionIndex, string paramName, string value, bool isAdvancedMode)
            => _baseListener.SetActionParam(activityId, actionIndex, paramName, value, isAdvancedMode);

        /// <summary>
        /// isInitEngine defaults to false when an extension leaves it out.
        /// </summary>
        public void Reset(bool isResetExtensions, bool isResetProfileVariables, bool isResetRuntimeVariables, bool isInitEngine = false)
            => _baseListener.Reset(isResetExtensions, isResetProfileVariables, isResetRuntimeVariables, isInitEngine);

        public void RunAll()
            => _baseListener.RunAll();

        public void RunItem(string itemGuid)
            => _baseListener.RunItem(itemGuid);

        public void RunModule(string moduleFile, bool isLoopContext)
            => _baseListener.RunModule(moduleFile, isLoopContext);

        public void RunFromItem(string itemGuid)
            => _baseListener.RunFromItem(itemGuid);

        /// <summary>
        /// The dictionary is passed on as the same instance, so changes the listener makes to it
        /// are visible to the caller.
        /// </summary>
        public void Resume(string itemGuid, Dictionary<string, object> valuesToSet)
            => _baseListener.Resume(itemGuid, valuesToSet);

        public string GetEngineStatus()
            => _baseListener.GetEngineStatus();

        public void LoadProfile(string profile, string culture)
            => _baseListener.LoadProfile(profile, culture);

        public void SetupApplication(string pathOrDescription, string sequence, string reportPath)
            => _baseListener.SetupApplication(pathOrDescription, sequence, reportPath);

        public string CreateReportSnapshot(bool isAbort = false)
            => _baseListener.CreateReportSnapshot(isAbort);

        public string GetResults()
            => _baseListener.GetResults();

        /// <summary>
        /// Severities come back from the listener without conversion.
        /// </summary>
        public IEnumerable<ISeverity> GetGroupResults(string guid)
            => _baseListener.GetGroupResults(guid);

        /// <summary>
        /// Each optional argument defaults to null and is forwarded as given.
        /// </summary>
        public void ConfigureLogging(string? logFile = null, bool? isEnabled = null, bool? isDebug = null, string? logLevel = null)
            => _baseListener.ConfigureLogging(logFile, isEnabled, isDebug, logLevel);

        public void LoadCustomResources(string resName, string culture, string resxPath, bool logErrors = true, string scope = null)
            => _baseListener.LoadCustomResources(resName, culture, resxPath, logErrors, scope);

        /// <summary>
        /// The Bool variants return the wrapped listener's result, while their void twins above
        /// return nothing.
        /// </summary>
        public bool LoadCustomResourcesBool(string resName, string culture, string resxPath, bool logErrors = true, string scope = null)
            => _baseListener.LoadCustomResourcesBool(resName, culture, resxPath, logErrors, scope);

        public void PurgeResources(string culture, string resName, string scope = null)
            => _baseListener.PurgeResources(culture, resName, scope);

        public bool PurgeResourcesBool(string culture, string resName, string scope = null)
            => _baseListener.PurgeResourcesBool(culture, resName, scope);

        public string GetActivityResultDetails(string guid, bool returnFullDetails)
            => _baseListener.GetActivityResultDetails(guid, returnFullDetails);

        public string GetResultDetails()
            => _baseListener.GetResultDetails();

        public string GetXmlReport(string reportName)
            => _baseListener.GetXmlReport(reportName);

        /// <summary>
        /// isError defaults to false, and the text is forwarded unchanged.
        /// </summary>
        public void Log(string text, bool isError = false)
            => _baseListener.Log(text, isError);
    }
}
