/*
 * Exposes a local workflow engine client through the synchronous IWorkflowEngineListener
 * interface. The constructor creates one local client for the given listener id, and every later
 * call goes through it. Each method copies its parameters into the matching request model, calls
 * the async client operation and blocks on it with GetAwaiter().GetResult(), so a failing call
 * throws its original exception rather than an AggregateException. Log is the only method that
 * does not wait: it starts the call and returns at once.
 */
namespace Zalvavia.Workflow.Engine;

using Zalvavia.Workflow.Engine.API.Client.v1;
using Zalvavia.Workflow.Engine.API.v1.Models;
using Zalvavia.Workflow.Engine.Reporting;

public class WorkflowEngineClientAdapter : IWorkflowEngineListener
{
    /// <summary>
    /// The single client for all calls; it is set once in the constructor and never replaced.
    /// </summary>
    private readonly IWorkflowEngineClient _baseClient;

    /// <summary>
    /// The listener id is passed to CreateLocalClient as is; the adapter keeps no other state.
    /// </summary>
    public WorkflowEngineClientAdapter(string listenerId) =>
        _baseClient = WorkflowEngineClient.CreateLocalClient(listenerId);

    /// <summary>
    /// GetAwaiter().GetResult() blocks the calling thread until the reply arrives, so calling these
    /// methods from a context that the async continuation needs can stall the call.
    /// </summary>
    public string SendSignal(string signal) => _baseClient.WorkflowEngine_SendSignalAsync(signal).GetAwaiter().GetResult();

    public bool IsReadyForAdam() => _baseClient.System_IsReadyForAdamAsync().GetAwaiter().GetResult();

    public void Abort(bool keepReports) => _baseClient.WorkflowEngine_AbortAsync(keepReports).GetAwaiter().GetResult();

    /// <summary>
    /// The key and the optional default go together in one GetVariableRequest; a null default is
    /// sent as null, and the reply is returned as a plain object.
    /// </summary>
    public object Get(string key, string? defaultValue = null) => _baseClient.WorkflowEngine_GetAsync(new GetVariableRequest { Key = key, DefaultValue = defaultValue }).GetAwaiter().GetResult();

    public void Set(string key, string value) => _baseClient.WorkflowEngine_SetAsync(new SetVariableRequest { Key = key, Value = value }).GetAwaiter().GetResult();

    public void SetActionParam(string activityId, int actionIndex, string paramName, string value, bool isAdvancedMode) => _baseClient.WorkflowEngine_SetActionParamAsync(new SetActionParamRequest
    {
        ActivityGuid = activityId,
        ActionIndex = actionIndex,
        ParamName = paramName,
        Value = value,
        IsAdvancedMode = isAdvancedMode,
    }).GetAwaiter().GetResult();

    /// <summary>
    /// isInitEngine defaults to false, so callers that pass only the three reset switches send
    /// IsInitEngine = false.
    /// </summary>
    public void Reset(bool isResetExtensions, bool isResetProfileVariables, bool isResetRuntimeVariables, bool isInitEngine = false) => _baseClient.WorkflowEngine_ResetAsync(new ResetRequest
    {
        IsResetExtensions = isResetExtensions,
        IsResetProfileVariables = isResetProfileVariables,
        IsResetRuntimeVariables = isResetRuntimeVariables,
        IsInitEngine = isInitEngine,
    }).GetAwaiter().GetResult();

    public void RunAll() => _baseClient.WorkflowEngine_RunAllAsync().GetAwaiter().GetResult();

    public void RunItem(string itemGuid) => _baseClient.WorkflowEngine_RunItemAsync(itemGuid).GetAwaiter().GetResult();

    /// <summary>
    /// Blocks until the module run finishes; any failure of the call is rethrown to the caller.
    /// </summary>
    public void RunModule(string moduleFile, bool isLoopContext) => _baseClient.WorkflowEngine_RunModuleAsync(new RunModuleRequest
    {
        ModuleFile = moduleFile,
        IsLoopContext = isLoopContext,
    }).GetAwaiter().GetResult();

    public void RunFromItem(string itemGuid) => _baseClient.WorkflowEngine_RunFromItemAsync(itemGuid).GetAwaiter().GetResult();

    /// <summary>
    /// The null-forgiving operator lets a null valuesToSet reach the request unchanged, even though
    /// the request property is declared non-nullable.
    /// </summary>
    public void Resume(string itemGuid, Dictionary<string, object>? valuesToSet) => _baseClient.WorkflowEngine_ResumeAsync(new ResumeRequest
    {
        ItemGuid = itemGuid,
        ValuesToSet = valuesToSet!
    }).GetAwaiter().GetResult();

    public string GetEngineStatus() => _baseClient.WorkflowEngine_GetEngineStatusAsync().GetAwaiter().GetResult();


    public void LoadProfile(string profile, string culture) => _baseClient.WorkflowEngine_LoadProfileAsync(new LoadProfileRequest
    {
        Profile = profile,
        Culture = culture,
    }).GetAwaiter().GetResult();

    public void SetupApplication(string pathOrDescription, string sequence, string reportPath) => _baseClient.System_SetupApplicationAsync(new SetupApplicationRequest
    {
        PathOrDescription = pathOrDescription,
        Sequence = sequence,
        ReportPath = reportPath,
    }).GetAwaiter().GetResult();

    /// <summary>
    /// isAbort defaults to false; the snapshot comes back as the string the client returns.
    /// </summary>
    public string CreateReportSnapshot(bool isAbort = false) => _baseClient.System_CreateReportSnapshotAsync(isAbort).GetAwaiter().GetResult();

    public string GetResults() => _baseClient.Results_GetResultsAsync().GetAwaiter().GetResult();

    /// <summary>
    /// The client's severity records are mapped to Reporting.Severity objects. Counter is not a
    /// constructor argument, so it is copied in the object initializer. The remote call completes
    /// here, but Select is lazy: each enumeration of the result builds new Severity instances from
    /// the same reply.
    /// </summary>
    public IEnumerable<Severity> GetGroupResults(string guid) => _baseClient.Results_GetGroupResultsAsync(guid).GetAwaiter().GetResult()
        .Select(severity => new Severity(severity.Level, severity.I18N, severity.Name, severity.Color)
        {
            Counter = severity.Counter,
        });

    /// <summary>
    /// Every parameter is optional, and nulls are sent as is, so a caller can change only some of
    /// the logging settings, for example ConfigureLogging(isDebug: true).
    /// </summary>
    public void ConfigureLogging(string? logFile = null, bool? isEnabled = null, bool? isDebug = null, string? logLevel = null) => _baseClient.System_ConfigureLoggingAsync(new ConfigureLoggingRequest
    {
        LogFile = logFile,
        IsEnabled = isEnabled,
        IsDebug = isDebug,
        LogLevel = logLevel,
    }).GetAwaiter().GetResult();

    /// <summary>
    /// A null resxPath or scope is sent as an empty string, whereas PurgeResources sends its scope
    /// unchanged and so may send null.
    /// </summary>
    public void LoadCustomResources(string resName, string culture, string resxPath, bool logErrors = true, string? scope = null) => _baseClient.Resources_LoadCustomResourcesAsync(new LoadCustomResourcesRequest
    {
        ResName = resName,
        Culture = culture,
        ResxPath = resxPath ?? string.Empty,
        LogErrors = logErrors,
        Scope = scope ?? string.Empty,
    }).GetAwaiter().GetResult();

    /// <summary>
    /// Builds the same request as LoadCustomResources but calls the Bool variant and returns its
    /// reply to the caller.
    /// </summary>
    public bool LoadCustomResourcesBool(string resName, string culture, string resxPath, bool logErrors = true, string? scope = null) => _baseClient.Resources_LoadCustomResourcesBoolAsync(new LoadCustomResourcesRequest
    {
        ResName = resName,
        Culture = culture,
        ResxPath = resxPath ?? string.Empty,
        LogErrors = logErrors,
        Scope = scope ?? string.Empty,
    }).GetAwaiter().GetResult();

    /// <summary>
    /// Unlike the load methods, scope is passed through without replacing null.
    /// </summary>
    public void PurgeResources(string culture, string resName, string? scope = null) => _baseClient.Resources_PurgeResourcesAsync(new PurgeResourcesRequest
    {
        Culture = culture,
        ResName = resName,
        Scope = scope,
    }).GetAwaiter().GetResult();

    public bool PurgeResourcesBool(string culture, string resName, string? scope = null) => _baseClient.Resources_PurgeResourcesBoolAsync(new PurgeResourcesRequest
    {
        Culture = culture,
        ResName = resName,
        Scope = scope,
    }).GetAwaiter().GetResult();

    public string GetActivityResultDetails(string guid, bool returnFullDetails) => _baseClient.Results_GetActivityResultDetailsAsync(guid, returnFullDetails).GetAwaiter().GetResult();

    public string GetResultDetails() => _baseClient.Results_GetResultDetailsAsync().GetAwaiter().GetResult();

    public string GetXmlReport(string reportName) => _baseClient.WorkflowEngine_GetXmlReportAsync(reportName).GetAwaiter().GetResult();

    /// <summary>
    /// The returned task is neither awaited nor blocked on, so Log returns before the message is
    /// delivered, and the caller never sees any exception from the call.
    /// </summary>
    public void Log(string text, bool isError = false) => _baseClient.WorkflowEngine_LogAsync(new LogRequest
    {
        Text = text,
        IsError = isError,
    });
}
