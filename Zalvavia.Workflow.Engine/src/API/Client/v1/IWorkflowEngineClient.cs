/*
 * Declares the calls one engine instance makes on another's local API. WorkflowEngineClient
 * implements each as an HTTP request with a fixed method and path, and a Task without a result
 * means the answer body is ignored.
 */
using Zalvavia.Workflow.Engine.API.v1.Models;

namespace Zalvavia.Workflow.Engine.API.Client.v1;

/// <summary>
/// Client of the engine's local web API (controllers in API/v1): one method per controller
/// action, named "Controller_ActionAsync".
/// </summary>
public interface IWorkflowEngineClient
{
    Task<string> WorkflowEngine_GetEngineStatusAsync();
    Task WorkflowEngine_LogAsync(LogRequest request);
    Task<string> WorkflowEngine_SendSignalAsync(string signal);
    Task<string> WorkflowEngine_GetXmlReportAsync(string reportName);
    /// <summary>
    /// keepReports travels in the query string of a PUT, not in a body.
    /// </summary>
    Task WorkflowEngine_AbortAsync(bool keepReports);
    Task<string> WorkflowEngine_GetAsync(GetVariableRequest request);
    Task WorkflowEngine_SetAsync(SetVariableRequest request);
    Task WorkflowEngine_SetActionParamAsync(SetActionParamRequest request);
    Task WorkflowEngine_ResetAsync(ResetRequest request);
    Task WorkflowEngine_RunAllAsync();
    Task WorkflowEngine_RunItemAsync(string itemGuid);
    Task WorkflowEngine_RunFromItemAsync(string itemGuid);
    Task WorkflowEngine_RunModuleAsync(RunModuleRequest request);
    Task WorkflowEngine_ResumeAsync(ResumeRequest request);
    Task WorkflowEngine_LoadProfileAsync(LoadProfileRequest request);
    /// <summary>
    /// Reads the answer of GET system/adam-ready as a JSON bool.
    /// </summary>
    Task<bool> System_IsReadyForAdamAsync();
    Task System_ConfigureLoggingAsync(ConfigureLoggingRequest request);
    Task System_SetupApplicationAsync(SetupApplicationRequest request);
    Task<string> System_CreateReportSnapshotAsync(bool isAbort);
    Task<string> Results_GetResultsAsync();
    Task<string> Results_GetResultDetailsAsync();
    Task<ICollection<SeverityDto>> Results_GetGroupResultsAsync(string guid);
    Task<string> Results_GetActivityResultDetailsAsync(string guid, bool returnFullDetails);
    Task Resources_LoadCustomResourcesAsync(LoadCustomResourcesRequest request);
    /// <summary>
    /// The Bool variants post the same request types as their plain forms, but to the custom-bool
    /// and purge-bool paths, and they read a bool from the answer.
    /// </summary>
    Task<bool> Resources_LoadCustomResourcesBoolAsync(LoadCustomResourcesRequest request);
    Task Resources_PurgeResourcesAsync(PurgeResourcesRequest request);
    Task<bool> Resources_PurgeResourcesBoolAsync(PurgeResourcesRequest request);
}
