/*
 * Exposes each JobManagementServices v5 operation as one method that forwards to the private Send.
 * The method's own name becomes the operation, its filter arguments are packed into an anonymous
 * object for the query, and its one payload, if any, is passed as the body. Send hands these
 * values, the HttpClient and the stored authorization header to ServiceRequest.SendAsync, with
 * ApiException.Create as the error factory. It then either wraps the response as a FileResponse or
 * reads it as the result type. The only state besides the HttpClient is the authorization header,
 * which is read on each call.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Zalvavia.ServiceClients;

namespace Zalvavia.JobManagementServices.API.Client.v5
{
    /// <summary>
    /// HTTP client of JobManagementServices v5. Routes: each operation Tag_OperationAsync is sent to
    /// "api/v5/Tag/Operation" below the HttpClient's base address, e.g. Jobs_GetJobAsync("j1", true) to GET "api/v5/Jobs/GetJob?jobId=j1&amp;includeAttributes=true";
    /// the other arguments go in the query string (collections repeat the key, nulls are left out),
    /// the one body argument (a DTO, dictionary, object or required collection) as JSON with POST,
    /// and a call without a body is a GET. Answers are JSON (camelCase names, enums as strings);
    /// a file answer is handed over as a <see cref="FileResponse"/> stream and any status outside
    /// 2xx is thrown as an <see cref="ApiException"/>.
    /// </summary>
    public class JobManagementServicesClient : IJobManagementServicesClient
    {
        private readonly HttpClient _httpClient;
        /// <summary>
        /// Null until SetAuthorizationHeader is called; each call passes the value current when it
        /// starts, so a later SetAuthorizationHeader affects only calls made after it.
        /// </summary>
        private AuthenticationHeaderValue _authorization;

        public JobManagementServicesClient(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public void SetAuthorizationHeader(string scheme, string parameter)
        {
            _authorization = new AuthenticationHeaderValue(scheme, parameter);
        }

        /// <summary>
        /// The compiler fills operation with the calling method's name, e.g. Jobs_GetJobAsync, so
        /// renaming a public method changes the route it calls. The query is an anonymous object
        /// whose property names, taken from the parameter names, become the query keys, so renaming
        /// a parameter renames its key.
        /// </summary>
        private async Task<T> Send<T>(CancellationToken cancellationToken, object query = null, object body = null, [CallerMemberName] string operation = "")
        {
            var response = await ServiceRequest.SendAsync(_httpClient, _authorization, "api/v5/", operation, query, body, ApiException.Create, cancellationToken).ConfigureAwait(false);
            // A FileResponse takes over the unread response, and the caller must dispose it; any
            // other T is read from the body. Operations without a result use object and hand back
            // the Task<object> as a plain Task, which drops the value read.
            return typeof(T) == typeof(FileResponse) ? (T)(object)new FileResponse(response) : await ServiceRequest.ReadAsync<T>(response, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Only jobId goes in the query; the answer lists ReportArtifactTypeDto values, the type
        /// that Reports_GetArtifactAsync takes as artifactType.
        /// </summary>
        public Task<ICollection<ReportArtifactTypeDto>> Reports_GetAvailableArtifactsAsync(string jobId, CancellationToken cancellationToken = default) => Send<ICollection<ReportArtifactTypeDto>>(cancellationToken, new { jobId });

        /// <summary>
        /// artifactType is a non-nullable enum and is always in the query object; the five options
        /// are nullable. The caller must dispose the returned FileResponse.
        /// </summary>
        public Task<FileResponse> Reports_GetArtifactAsync(string jobId, ReportArtifactTypeDto artifactType, bool? regenerate = default, int? minSeverity = default, bool? keepInfoFindings = default, bool? createSubReports = default, int? maxFindingsPerSubReport = default, CancellationToken cancellationToken = default) => Send<FileResponse>(cancellationToken, new { jobId, artifactType, regenerate, minSeverity, keepInfoFindings, createSubReports, maxFindingsPerSubReport });

        /// <summary>
        /// path goes in the query beside jobId, and the file comes back as a stream.
        /// </summary>
        public Task<FileResponse> Reports_GetFileAsync(string jobId, string path, CancellationToken cancellationToken = default) => Send<FileResponse>(cancellationToken, new { jobId, path });

        public Task<ICollection<ReportContextDto>> ReportContexts_GetContextsAsync(string application = null, string sequence = null, string jobDescription = null, string context = null, CancellationToken cancellationToken = default) => Send<ICollection<ReportContextDto>>(cancellationToken, new { application, sequence, jobDescription, context });

        /// <summary>
        /// The id goes in the query and nothing goes in the body, the same shape as a read.
        /// </summary>
        public Task ReportContexts_DeleteReportContextAsync(string reportContextId, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, new { reportContextId });

        public Task<ICollection<JobTemplateDto>> JobTemplates_GetTemplatesAsync(bool? forcePermissionCheck = default, bool? includeNonUserSelectable = default, CancellationToken cancellationToken = default) => Send<ICollection<JobTemplateDto>>(cancellationToken, new { forcePermissionCheck, includeNonUserSelectable });

        public Task<JobTemplateDto> JobTemplates_GetTemplateAsync(string templateId, bool? forcePermissionCheck = default, CancellationToken cancellationToken = default) => Send<JobTemplateDto>(cancellationToken, new { templateId, forcePermissionCheck });

        /// <summary>
        /// templateId goes in the query and configurationData is the body; a null configurationData
        /// reaches Send the same as no body at all.
        /// </summary>
        public Task<JobDto> JobTemplates_CreateJobFromTemplateAsync(string templateId, object configurationData, CancellationToken cancellationToken = default) => Send<JobDto>(cancellationToken, new { templateId }, configurationData);

        /// <summary>
        /// Has the same shape as JobTemplates_CreateJobFromTemplateAsync; only the operation name
        /// and the answer type differ.
        /// </summary>
        public Task<JobConfigurationFormDto> JobTemplates_ConfigureTemplateAsync(string templateId, object configurationData, CancellationToken cancellationToken = default) => Send<JobConfigurationFormDto>(cancellationToken, new { templateId }, configurationData);

        public Task JobTemplates_ReloadTemplatesAsync(string context = null, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, new { context });

        /// <summary>
        /// Sends no query and no body, only the operation name.
        /// </summary>
        public Task<ICollection<JobTemplateAclInfoDto>> JobTemplateAccessControlLists_GetAclsAsync(CancellationToken cancellationToken = default) => Send<ICollection<JobTemplateAclInfoDto>>(cancellationToken);

        /// <summary>
        /// The named argument body: skips the query, so the ACL is sent only as the body.
        /// </summary>
        public Task<JobTemplateAclDto> JobTemplateAccessControlLists_CreateAsync(JobTemplateAclUpdateDto acl, CancellationToken cancellationToken = default) => Send<JobTemplateAclDto>(cancellationToken, body: acl);

        public Task<JobTemplateAclDto> JobTemplateAccessControlLists_GetAsync(string id, CancellationToken cancellationToken = default) => Send<JobTemplateAclDto>(cancellationToken, new { id });

        /// <summary>
        /// The parameter list puts acl first, but id goes in the query and acl is the body.
        /// </summary>
        public Task<JobTemplateAclDto> JobTemplateAccessControlLists_PutAsync(JobTemplateAclUpdateDto acl, string id, CancellationToken cancellationToken = default) => Send<JobTemplateAclDto>(cancellationToken, new { id }, acl);

        public Task JobTemplateAccessControlLists_DeleteAsync(string id, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, new { id });

        public Task<ICollection<JobTemplateDto>> JobTemplateAccessControlLists_GetMatchingTemplatesAsync(string aclId, CancellationToken cancellationToken = default) => Send<ICollection<JobTemplateDto>>(cancellationToken, new { aclId });

        /// <summary>
        /// Sixteen filters, each its own query key named after its parameter; collection filters
        /// such as owners carry several values, e.g. both a and b.
        /// </summary>
        public Task<JobListPageDto> Jobs_GetJobsAsync(DateTimeOffset? dateFrom = default, DateTimeOffset? dateTo = default, IEnumerable<string> results = null, IEnumerable<string> owners = null, IEnumerable<string> types = null, IEnumerable<string> jobIds = null, IEnumerable<Ordering> orderings = null, IEnumerable<JobStatus> status = null, int? pageSize = default, int? pageIndex = default, string text = null, string templateName = null, bool? includeAttributes = default, bool? isArchived = default, string runnerId = null, bool? hasParent = default, CancellationToken cancellationToken = default) => Send<JobListPageDto>(cancellationToken, new { dateFrom, dateTo, results, owners, types, jobIds, orderings, status, pageSize, pageIndex, text, templateName, includeAttributes, isArchived, runnerId, hasParent });

        public Task<JobDto> Jobs_GetJobAsync(string jobId, bool? includeAttributes = default, CancellationToken cancellationToken = default) => Send<JobDto>(cancellationToken, new { jobId, includeAttributes });

        /// <summary>
        /// jobId goes in the query and updateDto is the body.
        /// </summary>
        public Task<JobDto> Jobs_PatchJobAsync(string jobId, JobUpdateDto updateDto, CancellationToken cancellationToken = default) => Send<JobDto>(cancellationToken, new { jobId }, updateDto);

        public Task Jobs_DeleteJobAsync(string jobId, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, new { jobId });

        public Task Jobs_AbortJobAsync(string jobId, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, new { jobId });

        /// <summary>
        /// The ids travel as the JSON body, not in the query; Jobs_DeleteJobsAsync below has the
        /// same shape.
        /// </summary>
        public Task Jobs_AbortJobsAsync(IEnumerable<string> jobIds, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, body: jobIds);

        public Task Jobs_DeleteJobsAsync(IEnumerable<string> jobIds, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, body: jobIds);

        public Task<ICollection<JobPermissionDto>> Jobs_GetJobPermissionsAsync(string jobId, CancellationToken cancellationToken = default) => Send<ICollection<JobPermissionDto>>(cancellationToken, new { jobId });

        /// <summary>
        /// jobId goes in the query and the permission updates are the JSON body.
        /// </summary>
        public Task<ICollection<JobPermissionDto>> Jobs_SetJobPermissionsAsync(string jobId, IEnumerable<JobPermissionUpdateDto> permissions, CancellationToken cancellationToken = default) => Send<ICollection<JobPermissionDto>>(cancellationToken, new { jobId }, permissions);

        public Task<IDictionary<string, ICollection<string>>> Jobs_GetJobAttributesAsync(string jobId, CancellationToken cancellationToken = default) => Send<IDictionary<string, ICollection<string>>>(cancellationToken, new { jobId });

        /// <summary>
        /// The attributes are the body and jobId goes in the query; the answer has the same
        /// name-to-values shape as Jobs_GetJobAttributesAsync.
        /// </summary>
        public Task<IDictionary<string, ICollection<string>>> Jobs_PatchJobAttributesAsync(string jobId, IDictionary<string, IEnumerable<string>> attributes, CancellationToken cancellationToken = default) => Send<IDictionary<string, ICollection<string>>>(cancellationToken, new { jobId }, attributes);

        /// <summary>
        /// As in JobTemplates_CreateJobFromTemplateAsync, a null configurationData reaches Send the
        /// same as no body.
        /// </summary>
        public Task Jobs_ResumeJobAsync(string jobId, object configurationData, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, new { jobId }, configurationData);

        public Task Jobs_ArchiveJobAsync(string jobId, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, new { jobId });

        public Task Jobs_UnarchiveJobAsync(string jobId, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, new { jobId });

        public Task<ICollection<ActivityLogEntryDto>> Jobs_GetActivityLogAsync(string jobId, int? skip = default, int? take = default, CancellationToken cancellationToken = default) => Send<ICollection<ActivityLogEntryDto>>(cancellationToken, new { jobId, skip, take });

        public Task<IDictionary<string, ICollection<string>>> Jobs_GetActivityResultsAsync(string jobId, CancellationToken cancellationToken = default) => Send<IDictionary<string, ICollection<string>>>(cancellationToken, new { jobId });

        /// <summary>
        /// Answers a dictionary of scheduled-job lists keyed by string;
        /// ScheduledJobs_SearchScheduledJobsAsync takes the same filters plus includeDetails and
        /// answers a flat collection.
        /// </summary>
        public Task<IDictionary<string, ICollection<ScheduledJobDto>>> ScheduledJobs_GetAllJobsAsync(DateTimeOffset? from = default, DateTimeOffset? to = default, IEnumerable<string> categories = null, string searchText = null, CancellationToken cancellationToken = default) => Send<IDictionary<string, ICollection<ScheduledJobDto>>>(cancellationToken, new { from, to, categories, searchText });

        /// <summary>
        /// The whole request is the body, and the answer is read as a string.
        /// </summary>
        public Task<string> ScheduledJobs_CreateScheduledJobAsync(ScheduledJobCreationDto req, CancellationToken cancellationToken = default) => Send<string>(cancellationToken, body: req);

        public Task<JobDetailsDto> ScheduledJobs_GetJobDetailsAsync(string jobId, CancellationToken cancellationToken = default) => Send<JobDetailsDto>(cancellationToken, new { jobId });

        public Task ScheduledJobs_DeleteScheduledJobAsync(string jobId, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, new { jobId });

        public Task ScheduledJobs_UpdateJobAsync(string jobId, ScheduledJobUpdateDto req, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, new { jobId }, req);

        public Task<JobDuplicationInformationDto> ScheduledJobs_GetDuplicationInformationAsync(string jobId, CancellationToken cancellationToken = default) => Send<JobDuplicationInformationDto>(cancellationToken, new { jobId });

        /// <summary>
        /// userId is a non-nullable int, so it is always in the query object, 0 included.
        /// </summary>
        public Task ScheduledJobs_AssignUserToJobAsync(string jobId, int userId, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, new { jobId, userId });

        public Task ScheduledJobs_TriggerJobAsync(string jobId, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, new { jobId });

        public Task ScheduledJobs_DeactivateJobAsync(string jobId, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, new { jobId });

        public Task ScheduledJobs_ReactivateJobAsync(string jobId, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, new { jobId });

        public Task<ICollection<ScheduledJobSearchResultDto>> ScheduledJobs_SearchScheduledJobsAsync(DateTimeOffset? from = default, DateTimeOffset? to = default, IEnumerable<string> categories = null, string searchText = null, bool? includeDetails = default, CancellationToken cancellationToken = default) => Send<ICollection<ScheduledJobSearchResultDto>>(cancellationToken, new { from, to, categories, searchText, includeDetails });

        public Task<ICollection<string>> ScheduledJobs_GetScheduledJobsCategoriesAsync(CancellationToken cancellationToken = default) => Send<ICollection<string>>(cancellationToken);

        public Task<ResourceSnapshotDetailsDto> Findings_GetResourceSnapshotDetailsAsync(string context, CancellationToken cancellationToken = default) => Send<ResourceSnapshotDetailsDto>(cancellationToken, new { context });

        /// <summary>
        /// Sends the same query as Findings_GetResourceSnapshotDetailsAsync above; only the
        /// operation name, and so the route, differs.
        /// </summary>
        public Task<ResourceSnapshotDetailsDto> Findings_CreateResourceSnapshotAsync(string context, CancellationToken cancellationToken = default) => Send<ResourceSnapshotDetailsDto>(cancellationToken, new { context });

        public Task<JobResultsDto> Findings_GetJobResultsAsync(string jobId, string language = null, CancellationToken cancellationToken = default) => Send<JobResultsDto>(cancellationToken, new { jobId, language });

        public Task<ICollection<ReportStructureItemResultDto>> Findings_GetFindingsAsync(string jobId = null, string application = null, string sequence = null, string structureName = null, string structurePath = null, string language = null, CancellationToken cancellationToken = default) => Send<ICollection<ReportStructureItemResultDto>>(cancellationToken, new { jobId, application, sequence, structureName, structurePath, language });

        public Task Connections_RenewConnectionAsync(string connectionId, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, new { connectionId });

        /// <summary>
        /// Answers JobHistoryEntryDto values; all seven filters are nullable, so a call with none
        /// of them set sends only the operation.
        /// </summary>
        public Task<ICollection<JobHistoryEntryDto>> AuditTrail_GetAuditTrailAsync(DateTimeOffset? dateFrom = default, DateTimeOffset? dateTo = default, string jobId = null, string action = null, string eventCode = null, string text = null, int? userId = default, CancellationToken cancellationToken = default) => Send<ICollection<JobHistoryEntryDto>>(cancellationToken, new { dateFrom, dateTo, jobId, action, eventCode, text, userId });

        /// <summary>
        /// The image comes back as a FileResponse, and disposing it releases the response.
        /// </summary>
        public Task<FileResponse> Images_GetPreviewImageForTemplateAsync(string context, string pictureName, CancellationToken cancellationToken = default) => Send<FileResponse>(cancellationToken, new { context, pictureName });
    }
}
