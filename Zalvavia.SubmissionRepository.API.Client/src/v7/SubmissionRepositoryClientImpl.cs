/*
 * Every public operation is a one-line wrapper over Send: it packs its simple arguments into an
 * anonymous object for the query, passes at most one body, and picks the result type. Send
 * supplies the calling method's own name as the operation. Because of that, a method's name and
 * its parameter names are what the service sees, so renaming either changes the route or the query
 * key. Send hands the request to ServiceRequest.SendAsync, then either deserializes the answer or
 * wraps its stream. The injected HttpClient is the only state.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Zalvavia.ServiceClients;

namespace Zalvavia.SubmissionRepository.API.Client.v7
{
    /// <summary>
    /// HTTP client of the SubmissionRepository service v7, over the request plumbing shared with
    /// the other service clients (ServiceRequest). Routes: each operation Tag_OperationAsync goes
    /// to "api/v7/Tag/Operation" below the HttpClient's base address, e.g.
    /// Application_GetSequencesAsync("A1") to GET "api/v7/Application/GetSequences?applicationId=A1";
    /// the simple arguments go in the query string, the one body argument (a DTO or a required
    /// collection) as JSON with POST, and a call without a body is a GET. Answers are JSON (camelCase
    /// names, enums as strings); a file answer is handed over as a FileResponse stream and any
    /// status outside 2xx is thrown as an ApiException.
    /// </summary>
    public class SubmissionRepositoryClient : ISubmissionRepositoryClient
    {
        /// <summary>
        /// Kept for the client's lifetime and never disposed here, so whoever passed it in stays
        /// responsible for it.
        /// </summary>
        private readonly HttpClient _httpClient;

        public SubmissionRepositoryClient(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        /// <summary>
        /// The compiler fills operation with the name of the calling member, so callers leave it
        /// out; passing it by hand would send the request to a different route. The query object's
        /// property names come from the variables captured in new { ... }, so they become the query
        /// parameter names.
        /// </summary>
        private async Task<T> Send<T>(CancellationToken cancellationToken, object query = null, object body = null, [CallerMemberName] string operation = "")
        {
            // The "api/v7/" prefix and ApiException.Create are the same for every call. The status
            // check happens inside SendAsync, so by the next line the response is a success.
            // ConfigureAwait(false) keeps the continuation off any captured synchronization
            // context.
            var response = await ServiceRequest.SendAsync(_httpClient, null, "api/v7/", operation, query, body, ApiException.Create, cancellationToken).ConfigureAwait(false);
            // Everything but FileResponse is deserialized. Operations that return a plain Task
            // call Send<object>, so their answer is read and then dropped when the Task<object> is
            // returned as Task.
            if (typeof(T) != typeof(FileResponse))
                return await ServiceRequest.ReadAsync<T>(response, cancellationToken).ConfigureAwait(false);
            // The response is not disposed here and its stream is handed over, so the caller must
            // dispose the FileResponse stream. The cast goes through object because C# has no
            // direct conversion from FileResponse to an unconstrained T.
            return (T)(object)new FileResponse(await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false));
        }

        /// <summary>
        /// Typical query-only getter: new { actionId } becomes the single query parameter actionId,
        /// and there is no body.
        /// </summary>
        public Task<ActionDto> Action_GetActionAsync(string actionId, CancellationToken cancellationToken = default) => Send<ActionDto>(cancellationToken, new { actionId });

        /// <summary>
        /// Same shape as the getter above; only the route, taken from the method name, makes it a
        /// delete, and the answer is discarded.
        /// </summary>
        public Task Action_DeleteAsync(string actionId, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, new { actionId });

        /// <summary>
        /// actionId travels in the query and request as the body; request defaults to null, so a
        /// call without it goes out with no body at all.
        /// </summary>
        public Task Action_UpdateAsync(string actionId, ActionUpdateRequestDto request = null, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, new { actionId }, request);

        public Task<ICollection<ActionDto>> Action_GetActionsAsync(string itemId, string actionType = null, CancellationToken cancellationToken = default) => Send<ICollection<ActionDto>>(cancellationToken, new { itemId, actionType });

        public Task<ApplicationActionSummaryDto> Action_GetApplicationActionSummaryAsync(string itemId, CancellationToken cancellationToken = default) => Send<ApplicationActionSummaryDto>(cancellationToken, new { itemId });

        /// <summary>
        /// Body only: the named argument skips the query, so no query object is passed.
        /// </summary>
        public Task Action_BulkAsync(BulkOperationDto bulkOperation = null, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, body: bulkOperation);

        /// <summary>
        /// fileType and path are plain query values next to actionId, and the caller owns the
        /// returned stream.
        /// </summary>
        public Task<FileResponse> Action_GetFileAsync(string actionId, string fileType, string path, CancellationToken cancellationToken = default) => Send<FileResponse>(cancellationToken, new { actionId, fileType, path });

        public Task Action_CreateSendActionAsync(CreateSendActionRequestDto request, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, body: request);

        /// <summary>
        /// The search request travels as the body, so this is a POST even though the method name
        /// says Get.
        /// </summary>
        public Task<ApplicationResultDto> Application_GetAsync(ApplicationSearchRequestDto request, CancellationToken cancellationToken = default) => Send<ApplicationResultDto>(cancellationToken, body: request);

        public Task<ApplicationDto> Application_GetApplicationAsync(string applicationId, CancellationToken cancellationToken = default) => Send<ApplicationDto>(cancellationToken, new { applicationId });

        /// <summary>
        /// The id collection is put in the query object rather than sent as a body, unlike
        /// Sequence_GetAllAsync and Sequence_DeletePOSTAsync; ServiceRequest decides how a
        /// collection becomes query text.
        /// </summary>
        public Task Application_DeleteApplicationsAsync(IEnumerable<string> applicationIds = null, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, new { applicationIds });

        /// <summary>
        /// Uses both channels: applicationId in the query, the optional filters as the body.
        /// </summary>
        public Task<SequenceResultDto> Application_GetSequencesAsync(string applicationId, SequencesRequestDto request = null, CancellationToken cancellationToken = default) => Send<SequenceResultDto>(cancellationToken, new { applicationId }, request);

        public Task<ICollection<ContainerInfoDto>> Application_GetInvalidApplicationInfoAsync(string applicationId, CancellationToken cancellationToken = default) => Send<ICollection<ContainerInfoDto>>(cancellationToken, new { applicationId });

        public Task Application_DisconnectDocuBridgeApplicationsAsync(string applicationId, string containerId, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, new { applicationId, containerId });

        /// <summary>
        /// Validate, Import and Load take the same arguments and differ only in route and result:
        /// Validate returns nothing, while Import and Load read the answer as a string.
        /// </summary>
        public Task Application_ValidateAsync(string applicationId, IEnumerable<string> sequenceIds = null, bool? includeChildren = null, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, new { applicationId, sequenceIds, includeChildren });

        public Task<string> Application_ImportAsync(string applicationId, IEnumerable<string> sequenceIds = null, bool? includeChildren = null, CancellationToken cancellationToken = default) => Send<string>(cancellationToken, new { applicationId, sequenceIds, includeChildren });

        public Task<string> Application_LoadAsync(string applicationId, IEnumerable<string> sequenceIds = null, bool? includeChildren = null, CancellationToken cancellationToken = default) => Send<string>(cancellationToken, new { applicationId, sequenceIds, includeChildren });

        /// <summary>
        /// poolName is optional; the package comes back as a stream the caller disposes.
        /// </summary>
        public Task<FileResponse> Application_GetImportDebugPackageAsync(string applicationId, string poolName = null, CancellationToken cancellationToken = default) => Send<FileResponse>(cancellationToken, new { applicationId, poolName });

        public Task Application_UpdateAsync(string applicationId, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, new { applicationId });

        public Task<RelocateTemplateDto> Application_GetRelocateTemplateAsync(string applicationId, CancellationToken cancellationToken = default) => Send<RelocateTemplateDto>(cancellationToken, new { applicationId });

        /// <summary>
        /// Query plus optional body, like Application_GetSequencesAsync, with the answer read as a
        /// string.
        /// </summary>
        public Task<string> Application_RelocateAsync(string applicationId, RelocateRequestDto request = null, CancellationToken cancellationToken = default) => Send<string>(cancellationToken, new { applicationId }, request);

        public Task Application_SetTypeAsync(string applicationId, bool? isLifeCycle = null, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, new { applicationId, isLifeCycle });

        /// <summary>
        /// No query and no body, so a plain GET of the route.
        /// </summary>
        public Task<AuditTrailFilterResponseDto> AuditTrail_GetFilterTemplatesAsync(CancellationToken cancellationToken = default) => Send<AuditTrailFilterResponseDto>(cancellationToken);

        public Task<AuditTrailResponseDto> AuditTrail_GetAuditTrailAsync(AuditTrailRequestDto auditTrailRequestDto, CancellationToken cancellationToken = default) => Send<AuditTrailResponseDto>(cancellationToken, body: auditTrailRequestDto);

        /// <summary>
        /// inline is an optional flag in the query next to id; the content is returned as a stream.
        /// </summary>
        public Task<FileResponse> Content_GetContentAsync(string id, bool? inline = null, CancellationToken cancellationToken = default) => Send<FileResponse>(cancellationToken, new { id, inline });

        public Task<ICollection<ContentDto>> Content_GetItemContentInfoAsync(string itemId, CancellationToken cancellationToken = default) => Send<ICollection<ContentDto>>(cancellationToken, new { itemId });

        public Task Content_UploadContentAsync(ContentUploadRequestDto contentUploadRequestDto = null, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, body: contentUploadRequestDto);

        public Task Content_DeleteContentAsync(ContentDeleteRequestDto contentDeleteRequestDto = null, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, body: contentDeleteRequestDto);

        public Task<FunctionResultDto> Function_GetFunctionsAsync(FunctionRequestDto functionRequestDto, CancellationToken cancellationToken = default) => Send<FunctionResultDto>(cancellationToken, body: functionRequestDto);

        public Task<ICollection<AutomatorJobDefinitionDto>> Job_GetJobDefinitionsAsync(CancellationToken cancellationToken = default) => Send<ICollection<AutomatorJobDefinitionDto>>(cancellationToken);

        /// <summary>
        /// The payload goes as the body, and the answer is read as a string.
        /// </summary>
        public Task<string> Job_RunJobAsync(AutomatorJobPayloadDto payload, CancellationToken cancellationToken = default) => Send<string>(cancellationToken, body: payload);

        public Task<ICollection<MessageDto>> Message_GetMessagesByActionAsync(string actionId, CancellationToken cancellationToken = default) => Send<ICollection<MessageDto>>(cancellationToken, new { actionId });

        public Task<ICollection<MessageDto>> Message_GetMessagesByItemAsync(string itemId, CancellationToken cancellationToken = default) => Send<ICollection<MessageDto>>(cancellationToken, new { itemId });

        /// <summary>
        /// index is optional; the message content comes back as a stream the caller disposes.
        /// </summary>
        public Task<FileResponse> Message_GetMessageContentAsync(string messageId, int? index = null, CancellationToken cancellationToken = default) => Send<FileResponse>(cancellationToken, new { messageId, index });

        public Task<ICollection<TemplateDto>> Message_GetTemplatesAsync(TemplateTargetTypeDto? targetType = null, CancellationToken cancellationToken = default) => Send<ICollection<TemplateDto>>(cancellationToken, new { targetType });

        public Task<TemplatePreviewDto> Message_GetTemplatesPreviewAsync(string itemId, TemplateTargetTypeDto? targetType = null, CancellationToken cancellationToken = default) => Send<TemplatePreviewDto>(cancellationToken, new { itemId, targetType });

        public Task<string> Message_PrepareMessageAsync(string itemId, CancellationToken cancellationToken = default) => Send<string>(cancellationToken, new { itemId });

        public Task<string> Message_SendMessageAsync(string itemId, string templateId, CancellationToken cancellationToken = default) => Send<string>(cancellationToken, new { itemId, templateId });

        public Task Message_DeleteMessageAsync(string messageId, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, new { messageId });

        /// <summary>
        /// The answer is deserialized as an int; the three optional locators go in the query with
        /// poolName and applicationFolder.
        /// </summary>
        public Task<int> Pool_ScanApplicationAsync(string poolName, string applicationFolder, string sequenceFolder = null, string applicationPath = null, CancellationToken cancellationToken = default) => Send<int>(cancellationToken, new { poolName, applicationFolder, sequenceFolder, applicationPath });

        public Task<string> Pool_ScanPoolAsync(string poolName, CancellationToken cancellationToken = default) => Send<string>(cancellationToken, new { poolName });

        public Task<string> Pool_ImportAsync(string poolName, CancellationToken cancellationToken = default) => Send<string>(cancellationToken, new { poolName });

        /// <summary>
        /// path is optional, so a call with no arguments still passes a query object, holding only
        /// a null path.
        /// </summary>
        public Task<ApplicationDto> Pool_GetApplicationAsync(string path = null, CancellationToken cancellationToken = default) => Send<ApplicationDto>(cancellationToken, new { path });

        public Task<SequenceDto> Pool_GetSequenceAsync(string path = null, CancellationToken cancellationToken = default) => Send<SequenceDto>(cancellationToken, new { path });

        public Task<ICollection<PoolDto>> Pool_GetAllPoolsAsync(CancellationToken cancellationToken = default) => Send<ICollection<PoolDto>>(cancellationToken);

        public Task<ICollection<SearchDto>> Search_GetAsync(CancellationToken cancellationToken = default) => Send<ICollection<SearchDto>>(cancellationToken);

        public Task<SequenceDto> Sequence_GetAsync(string sequenceId, CancellationToken cancellationToken = default) => Send<SequenceDto>(cancellationToken, new { sequenceId });

        /// <summary>
        /// One id goes in the query, while Sequence_DeletePOSTAsync deletes a list sent as the
        /// body. Both method names are route names, so neither can be renamed without moving its
        /// route.
        /// </summary>
        public Task Sequence_DeleteDELETEAsync(string sequenceId, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, new { sequenceId });

        /// <summary>
        /// The id collection itself is the body, serialized as a JSON array; the parameter has no
        /// default, so callers must pass it.
        /// </summary>
        public Task<ICollection<SequenceDto>> Sequence_GetAllAsync(IEnumerable<string> sequenceIds, CancellationToken cancellationToken = default) => Send<ICollection<SequenceDto>>(cancellationToken, body: sequenceIds);

        public Task Sequence_DeletePOSTAsync(IEnumerable<string> sequenceIds, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, body: sequenceIds);

        public Task<ICollection<ChildSequenceDto>> Sequence_GetChildSequencesAsync(string sequenceId, CancellationToken cancellationToken = default) => Send<ICollection<ChildSequenceDto>>(cancellationToken, new { sequenceId });

        /// <summary>
        /// Same body as Sequence_GetAllAsync, with the answer read as an int.
        /// </summary>
        public Task<int> Sequence_ScanAsync(IEnumerable<string> sequenceIds, CancellationToken cancellationToken = default) => Send<int>(cancellationToken, body: sequenceIds);

        /// <summary>
        /// Single-sequence counterparts of Application_ValidateAsync, ImportAsync and LoadAsync,
        /// but here Validate also returns a string.
        /// </summary>
        public Task<string> Sequence_ValidateAsync(string sequenceId, bool? includeChildren = null, CancellationToken cancellationToken = default) => Send<string>(cancellationToken, new { sequenceId, includeChildren });

        public Task<string> Sequence_ImportAsync(string sequenceId, bool? includeChildren = null, CancellationToken cancellationToken = default) => Send<string>(cancellationToken, new { sequenceId, includeChildren });

        public Task<string> Sequence_LoadAsync(string sequenceId, bool? includeChildren = null, CancellationToken cancellationToken = default) => Send<string>(cancellationToken, new { sequenceId, includeChildren });
    }
}
