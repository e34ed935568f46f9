/*
 * Controls a running engine: signals, key-value get and set, action parameter edits and resets,
 * runs of the whole workflow, one item, a module or from an item, resuming, profile and resource
 * loading, application setup, logging setup, and status, results and report retrieval.
 */
using System.Collections.Generic;

namespace Zalvavia.Workflow.Engine.ExtensionContracts.v1
{
    public interface IWorkflowEngineListener
    {
        
        string SendSignal(string signal);

        bool IsReadyForAdam();

        void Abort(bool keepReports);

        /// <summary>
        /// Get takes a string default yet returns object, while Set accepts only strings.
        /// </summary>
        object Get(string key, string defaultValue = null);

        void Set(string key, string value);

        /// <summary>
        /// An action is addressed by its activity id and its index within that activity.
        /// </summary>
        void SetActionParam(string activityId, int actionIndex, string paramName, string value, bool isAdvancedMode);
        
        /// <summary>
        /// Three independent reset flags, plus isInitEngine, which is optional and false by
        /// default.
        /// </summary>
        void Reset(bool isResetExtensions, bool isResetProfileVariables, bool isResetRuntimeVariables, bool isInitEngine = false);
        
        void RunAll();
        
        void RunItem(string itemGuid);
        
        void RunModule(string moduleFile, bool isLoopContext);
        
        void RunFromItem(string itemGuid);
        
        /// <summary>
        /// Resuming takes the item guid and a dictionary of values keyed by string.
        /// </summary>
        void Resume(string itemGuid, Dictionary<string, object> valuesToSet);
        
        string GetEngineStatus();
        
        void LoadProfile(string profile, string culture);
        
        void SetupApplication(string pathOrDescription, string sequence, string reportPath);
        
        string CreateReportSnapshot(bool isAbort = false);
        
        string GetResults();

        IEnumerable<ISeverity> GetGroupResults(string guid);

        void ConfigureLogging(string logFile = null, bool? isEnabled = null, bool? isDebug = null, string logLevel = null);

        /// <summary>
        /// Each resource call has a twin ending in Bool with the same parameters that returns a
        /// bool instead of void.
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
}
