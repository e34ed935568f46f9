namespace Zalvavia.SubmissionRepository.API.Client.v6
{
    using System = global::System;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NSwag", "14.1.0.0 (NJsonSchema v11.0.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public interface ISubmissionRepositoryClient
    {
        /// <param name="actionId">The identifier of the Action instance.</param>
        System.Threading.Tasks.Task<ActionDto> Action_GetActionAsync(string actionId, System.Threading.CancellationToken cancellationToken = default);
        
        /// <param name="actionId">The Action identifier.</param>
        System.Threading.Tasks.Task Action_DeleteAsync(string actionId, System.Threading.CancellationToken cancellationToken = default);
        
        /// <param name="actionId">The Action identifier.</param>
        /// <param name="request">Update request with updated message count.</param>
        System.Threading.Tasks.Task Action_UpdateAsync(string actionId, ActionUpdateRequestDto request = null, System.Threading.CancellationToken cancellationToken = default);
        
        /// <param name="itemId">The unique identifier of the item whose actions should be returned.</param>
        /// <param name="actionType">(optional) Optional action type filter. To get all possible action types please call the Get\Action\Types endpoint.</param>
        /// <returns>The collection of item actions.</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<ActionDto>> Action_GetActionsAsync(string itemId, string actionType = null, System.Threading.CancellationToken cancellationToken = default);
        
        /// <param name="itemId">The unique identifier of the application whose action summary should be returned.</param>
        /// <returns>The application action summary.</returns>
        System.Threading.Tasks.Task<ApplicationActionSummaryDto> Action_GetApplicationActionSummaryAsync(string itemId, System.Threading.CancellationToken cancellationToken = default);
        
        /// <param name="bulkOperation">The DTO describing the bulk action on SR actions.</param>
        System.Threading.Tasks.Task Action_BulkAsync(BulkOperationDto bulkOperation = null, System.Threading.CancellationToken cancellationToken = default);
        
        /// <param name="actionId">The ID of the action to download a file for.</param>
        /// <param name="fileType">The type of file to download e.g.: ReportFile.</param>
        /// <param name="path">The path of the file e.g.: OutputRTF/Action_{actionId}_This_is_a_file_caption.rtf.pdf.</param>
        /// <returns>The requested action file.</returns>
        System.Threading.Tasks.Task<FileResponse> Action_GetFileAsync(string actionId, string fileType, string path, System.Threading.CancellationToken cancellationToken = default);
        
        /// <param name="request">A WIP DTO Yet To Be Determined.</param>
        /// <returns>The search result.</returns>
        System.Threading.Tasks.Task<ApplicationResultDto> Application_GetAsync(ApplicationSearchRequestDto request = null, System.Threading.CancellationToken cancellationToken = default);
        
        /// <param name="applicationId">The identifier of the Application instance.</param>
        /// <returns>The specified application.</returns>
        System.Threading.Tasks.Task<ApplicationDto> Application_GetApplicationAsync(string applicationId, System.Threading.CancellationToken cancellationToken = default);
        
        /// <param name="applicationIds">A deserialized instance of the application IDs array.</param>
        System.Threading.Tasks.Task Application_DeleteApplicationsAsync(System.Collections.Generic.IEnumerable<string> applicationIds = null, System.Threading.CancellationToken cancellationToken = default);
        
        /// <param name="applicationId">The ID of the application for which sequences are being provided.</param>
        /// <param name="searchId">(optional) The ID of the search context.</param>
        /// <param name="actionType">(optional) The action type filter.</param>
        /// <param name="actionUserId">(optional) The Id of the user for whom to get the actions for.</param>
        /// <param name="actionFrom">(optional) The lower time limit of action creation.</param>
        /// <param name="actionTo">(optional) The upper time limit of action creation.</param>
        /// <param name="sequenceLastWriteFrom">(optional) The lower time limit of sequence modification.</param>
        /// <param name="sequenceLastWriteTo">(optional) The upper time limit of sequence modification.</param>
        /// <returns>The result container.</returns>
        System.Threading.Tasks.Task<SequenceResultDto> Application_GetSequencesAsync(string applicationId, string searchId = null, string actionType = null, int? actionUserId = null, System.DateTime? actionFrom = null, System.DateTime? actionTo = null, System.DateTime? sequenceLastWriteFrom = null, System.DateTime? sequenceLastWriteTo = null, System.Threading.CancellationToken cancellationToken = default);
        
        /// <param name="applicationId">The ID of the application instance.</param>
        /// <returns>The collection of document information.</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<ContainerInfoDto>> Application_GetInvalidApplicationInfoAsync(string applicationId, System.Threading.CancellationToken cancellationToken = default);
        
        /// <summary>Disconnect the application from DocuBridge.</summary>
        /// <param name="applicationId">The application ID that needs disconnect.</param>
        /// <param name="containerId">The applications owner container ID, that should be disconnected.</param>
        System.Threading.Tasks.Task Application_DisconnectDocuBridgeApplicationsAsync(string applicationId, string containerId, System.Threading.CancellationToken cancellationToken = default);
        
        /// <param name="applicationId">The ID of the application to validate.</param>
        /// <param name="sequenceIds">(optional) The optional subset of the application sequences to validate.</param>
        /// <param name="includeChildren">(optional) Should child applications be validated.</param>
        System.Threading.Tasks.Task Application_ValidateAsync(string applicationId, System.Collections.Generic.IEnumerable<string> sequenceIds = null, bool? includeChildren = null, System.Threading.CancellationToken cancellationToken = default);
        
        /// <param name="applicationId">The ID of the application to import.</param>
        /// <param name="sequenceIds">(optional) The optional subset of the application sequences to import.</param>
        /// <param name="includeChildren">(optional) Should child applications be imported.</param>
        /// <returns>The list of error messages resulting from the import.</returns>
        System.Threading.Tasks.Task<string> Application_ImportAsync(string applicationId, System.Collections.Generic.IEnumerable<string> sequenceIds = null, bool? includeChildren = null, System.Threading.CancellationToken cancellationToken = default);
        
        /// <param name="applicationId">The ID of the application to validate.</param>
        /// <param name="sequenceIds">(optional) The optional subset of the application sequences to load.</param>
        /// <param name="includeChildren">(optional) Should child applications be loaded.</param>
        /// <returns>The list of error messages resulting from the load.</returns>
        System.Threading.Tasks.Task<string> Application_LoadAsync(string applicationId, System.Collections.Generic.IEnumerable<string> sequenceIds = null, bool? includeChildren = null, System.Threading.CancellationToken cancellationToken = default);
        
        /// <param name="applicationId">The ID of the application to get a debug package for.</param>
        /// <param name="poolName">(optional) The name of the pool with debug package properties defined.</param>
        /// <returns>The debug packages file.</returns>
        System.Threading.Tasks.Task<FileResponse> Application_GetImportDebugPackageAsync(string applicationId, string poolName = null, System.Threading.CancellationToken cancellationToken = default);
        
        /// <param name="applicationId">The ID of the application to update.</param>
        System.Threading.Tasks.Task Application_UpdateAsync(string applicationId, System.Threading.CancellationToken cancellationToken = default);
        
        /// <param name="applicationId">The application's identifier.</param>
        /// <returns>The relocate template.</returns>
        System.Threading.Tasks.Task<RelocateTemplateDto> Application_GetRelocateTemplateAsync(string applicationId, System.Threading.CancellationToken cancellationToken = default);
        
        /// <param name="applicationId">The application's identifier.</param>
        /// <param name="request">Relocation of application request.</param>
        /// <returns>Result of relocation.</returns>
        System.Threading.Tasks.Task<string> Application_RelocateAsync(string applicationId, RelocateRequestDto request = null, System.Threading.CancellationToken cancellationToken = default);
        
        /// <param name="applicationId">The ID of the application for which the type should be set.</param>
        /// <param name="isLifeCycle">(optional) True if the application should be a life cycle type.</param>
        System.Threading.Tasks.Task Application_SetTypeAsync(string applicationId, bool? isLifeCycle = null, System.Threading.CancellationToken cancellationToken = default);
        
        /// <returns>Audit trail filter templates.</returns>
        System.Threading.Tasks.Task<AuditTrailFilterResponseDto> AuditTrail_GetFilterTemplatesAsync(System.Threading.CancellationToken cancellationToken = default);
        
        /// <param name="auditTrailRequestDto">(optional) Audit trail request configuration.</param>
        /// <returns>Audit trail records.</returns>
        System.Threading.Tasks.Task<AuditTrailResponseDto> AuditTrail_GetAuditTrailAsync(AuditTrailRequestDto auditTrailRequestDto = null, System.Threading.CancellationToken cancellationToken = default);
        
        /// <param name="id">The content identifier.</param>
        /// <param name="inline">(optional) If true, the content data will be provided inline.</param>
        /// <returns>The requested content data.</returns>
        System.Threading.Tasks.Task<FileResponse> Content_GetContentAsync(string id, bool? inline = null, System.Threading.CancellationToken cancellationToken = default);
        
        /// <param name="itemId">The ID of the item to get content meta data for.</param>
        /// <returns>The list of content meta data objects.</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<ContentDto>> Content_GetItemContentInfoAsync(string itemId, System.Threading.CancellationToken cancellationToken = default);
        
        /// <param name="contentUploadRequestDto">(optional) The content upload request data containing content and its metadata.</param>
        System.Threading.Tasks.Task Content_UploadContentAsync(ContentUploadRequestDto contentUploadRequestDto = null, System.Threading.CancellationToken cancellationToken = default);
        
        /// <param name="contentDeleteRequestDto">(optional) The delete request containing the list of content to be removed.</param>
        System.Threading.Tasks.Task Content_DeleteContentAsync(ContentDeleteRequestDto contentDeleteRequestDto = null, System.Threading.CancellationToken cancellationToken = default);
        
        /// <param name="functionRequestDto">(optional) Request to a list quick or dynamic functions.</param>
        /// <returns>The list of quick or dynamic functions.</returns>
        System.Threading.Tasks.Task<FunctionResultDto> Function_GetFunctionsAsync(FunctionRequestDto functionRequestDto = null, System.Threading.CancellationToken cancellationToken = default);
        
        /// <returns>The list of available job definitions.</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<AutomatorJobDefinitionDto>> Job_GetJobDefinitionsAsync(System.Threading.CancellationToken cancellationToken = default);
        
        /// <param name="payload">(optional) The automator job payload.</param>
        /// <returns>The automator job ID.</returns>
        System.Threading.Tasks.Task<string> Job_RunJobAsync(AutomatorJobPayloadDto payload = null, System.Threading.CancellationToken cancellationToken = default);
        
        /// <param name="actionId">The unique identifier of the action for which messages should be get.</param>
        /// <returns>The list of message records.</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<MessageDto>> Message_GetMessagesByActionAsync(string actionId, System.Threading.CancellationToken cancellationToken = default);
        
        /// <param name="itemId">The unique identifier of the item for which messages should be get.</param>
        /// <returns>The list of message records.</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<MessageDto>> Message_GetMessagesByItemAsync(string itemId, System.Threading.CancellationToken cancellationToken = default);
        
        /// <param name="messageId">The unique identifier of the message which content should be get.</param>
        /// <param name="index">(optional) The unique identifier index of the .eml file to be provided.</param>
        /// <returns>The response containing the .eml file.</returns>
        System.Threading.Tasks.Task<FileResponse> Message_GetMessageContentAsync(string messageId, int? index = null, System.Threading.CancellationToken cancellationToken = default);
        
        /// <param name="targetType">(optional) The optional message template target type filter - Application or Sequence templates.</param>
        /// <returns>The message template collection.</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<TemplateDto>> Message_GetTemplatesAsync(TemplateTargetTypeDto? targetType = null, System.Threading.CancellationToken cancellationToken = default);
        
        /// <param name="itemId">The item identifier.</param>
        /// <returns>The notification identifier.</returns>
        System.Threading.Tasks.Task<string> Message_PrepareMessageAsync(string itemId, System.Threading.CancellationToken cancellationToken = default);
        
        /// <param name="itemId">The item identifier.</param>
        /// <param name="templateId">The message template Id.</param>
        /// <returns>The message identifier.</returns>
        System.Threading.Tasks.Task<string> Message_SendMessageAsync(string itemId, string templateId, System.Threading.CancellationToken cancellationToken = default);
        
        /// <param name="messageId">The unique identifier of the message to be deleted.</param>
        System.Threading.Tasks.Task Message_DeleteMessageAsync(string messageId, System.Threading.CancellationToken cancellationToken = default);
        
        /// <param name="poolName">The ID of the pool containing the application.</param>
        /// <param name="applicationFolder">The application folder to be scanned.</param>
        /// <param name="sequenceFolder">(optional) The optional folder containing sequences.</param>
        /// <param name="applicationPath">(optional) The path to the application file.</param>
        /// <returns>The number of placed scan jobs.</returns>
        System.Threading.Tasks.Task<int> Pool_ScanApplicationAsync(string poolName, string applicationFolder, string sequenceFolder = null, string applicationPath = null, System.Threading.CancellationToken cancellationToken = default);
        
        /// <param name="poolName">The name.</param>
        /// <returns>The result.</returns>
        System.Threading.Tasks.Task<string> Pool_ScanPoolAsync(string poolName, System.Threading.CancellationToken cancellationToken = default);
        
        /// <returns>The report.</returns>
        System.Threading.Tasks.Task<string> Pool_ImportAsync(string poolName, System.Threading.CancellationToken cancellationToken = default);
        
        /// <returns>The application.</returns>
        System.Threading.Tasks.Task<ApplicationDto> Pool_GetApplicationAsync(string path = null, System.Threading.CancellationToken cancellationToken = default);
        
        /// <returns>The sequence.</returns>
        System.Threading.Tasks.Task<SequenceDto> Pool_GetSequenceAsync(string path = null, System.Threading.CancellationToken cancellationToken = default);
        
        /// <returns>List of pools.</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<PoolDto>> Pool_GetAllPoolsAsync(System.Threading.CancellationToken cancellationToken = default);
        
        /// <returns>The list of saved searches.</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<SearchDto>> Search_GetAsync(System.Threading.CancellationToken cancellationToken = default);
        
        /// <param name="sequenceId">The sequence identifier.</param>
        /// <returns>The sequence.</returns>
        System.Threading.Tasks.Task<SequenceDto> Sequence_GetAsync(string sequenceId, System.Threading.CancellationToken cancellationToken = default);
        
        /// <param name="sequenceId">The identifier of the sequence for which to delete the database tuple.</param>
        System.Threading.Tasks.Task Sequence_DeleteDELETEAsync(string sequenceId, System.Threading.CancellationToken cancellationToken = default);
        
        /// <param name="sequenceIds">The list of sequence IDs.</param>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<SequenceDto>> Sequence_GetAllAsync(System.Collections.Generic.IEnumerable<string> sequenceIds = null, System.Threading.CancellationToken cancellationToken = default);
        
        /// <param name="sequenceIds">The list of sequences to delete.</param>
        System.Threading.Tasks.Task Sequence_DeletePOSTAsync(System.Collections.Generic.IEnumerable<string> sequenceIds = null, System.Threading.CancellationToken cancellationToken = default);
        
        /// <param name="sequenceId">The sequence identifier.</param>
        /// <returns>The list of the sequence child sequences.</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<ChildSequenceDto>> Sequence_GetChildSequencesAsync(string sequenceId, System.Threading.CancellationToken cancellationToken = default);
        
        /// <param name="sequenceIds">The sequence IDs.</param>
        /// <returns>The number of sequence scans actually placed.</returns>
        System.Threading.Tasks.Task<int> Sequence_ScanAsync(System.Collections.Generic.IEnumerable<string> sequenceIds = null, System.Threading.CancellationToken cancellationToken = default);
        
        /// <param name="sequenceId">The ID of the sequence to validate.</param>
        /// <param name="includeChildren">(optional) Should child applications be validated.</param>
        /// <returns>The list of error messages resulting from the validation.</returns>
        System.Threading.Tasks.Task<string> Sequence_ValidateAsync(string sequenceId, bool? includeChildren = null, System.Threading.CancellationToken cancellationToken = default);
        
        /// <param name="sequenceId">The ID of the sequence to import.</param>
        /// <param name="includeChildren">(optional) Should child applications be imported.</param>
        /// <returns>The list of error messages resulting from the import.</returns>
        System.Threading.Tasks.Task<string> Sequence_ImportAsync(string sequenceId, bool? includeChildren = null, System.Threading.CancellationToken cancellationToken = default);
        
        /// <param name="sequenceId">The ID of the sequence to load.</param>
        /// <param name="includeChildren">(optional) Should child applications be imported.</param>
        /// <returns>The list of error messages resulting from the load.</returns>
        System.Threading.Tasks.Task<string> Sequence_LoadAsync(string sequenceId, bool? includeChildren = null, System.Threading.CancellationToken cancellationToken = default);
    }
    
    /// <summary>State list of report deliveries for item.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "14.1.0.0 (NJsonSchema v11.0.2.0 (Newtonsoft.Json v13.0.0.0))")]
    [System.Flags]
    public enum ActionStateDto
    {
        [System.Runtime.Serialization.EnumMember(Value = @"ok")]
        Ok = 1,
        
        [System.Runtime.Serialization.EnumMember(Value = @"warnings")]
        Warnings = 2,
        
        [System.Runtime.Serialization.EnumMember(Value = @"errors")]
        Errors = 4,
        
        [System.Runtime.Serialization.EnumMember(Value = @"notExecuted")]
        NotExecuted = 8,
        
        [System.Runtime.Serialization.EnumMember(Value = @"outdated")]
        Outdated = 16,
        
        [System.Runtime.Serialization.EnumMember(Value = @"pending")]
        Pending = 32,
        
        [System.Runtime.Serialization.EnumMember(Value = @"running")]
        Running = 64,
    }
}
