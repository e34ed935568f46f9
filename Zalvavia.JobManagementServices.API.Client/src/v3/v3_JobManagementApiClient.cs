namespace Zalvavia.JobManagementServices.API.Client.v3
{
    #pragma warning disable 1591

    #pragma warning restore 1591

    /// <summary>Job Management Service</summary>
    [System.CodeDom.Compiler.GeneratedCode("NSwag", "14.0.3.0 (NJsonSchema v11.0.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public interface IJobManagementServicesClient
    {
        /// <summary>
        /// Sets the value of the Authorization header for requests created by that client instance.
        /// This can be used for auth tokens. Use SetApiKeyQueryParameter for API keys.
        /// </summary>
        void SetAuthorizationHeader(string scheme, string parameter);

        /// <summary>Returns available artifact types for job</summary>
        /// <param name="jobId">Job id</param>
        /// <returns>OK</returns>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<ReportArtifactTypeDto>> Reports_GetAvailableArtifactsAsync(string jobId, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Returns requested artifact</summary>
        /// <param name="jobId">Job id</param>
        /// <param name="artifactType">Artifact type</param>
        /// <returns>OK</returns>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task<FileResponse> Reports_GetArtifactAsync(string jobId, ReportArtifactTypeDto artifactType, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Returns requested file from reports directory</summary>
        /// <param name="jobId">Job id</param>
        /// <param name="path">Path to the file inside the reports directory</param>
        /// <returns>OK</returns>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task<FileResponse> Reports_GetFileAsync(string jobId, string path, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Get all of the existing report contexts.</summary>
        /// <param name="application">Application name</param>
        /// <param name="sequence">Sequence name</param>
        /// <param name="jobDescription">Job description</param>
        /// <param name="context">Context name</param>
        /// <returns>OK</returns>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<ReportContextDto>> ReportContexts_GetContextsAsync(string application = null, string sequence = null, string jobDescription = null, string context = null, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Delete an existing report context.</summary>
        /// <returns>No content</returns>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task ReportContexts_DeleteReportContextAsync(string reportContextId, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Get jobs templates list.</summary>
        /// <param name="forcePermissionCheck">Filter the result with templates only available to the requesting user.</param>
        /// <param name="includeNonUserSelectable">Include jobs which is not user selectable (ie, the user can not start them).</param>
        /// <returns>OK</returns>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<JobTemplateDto>> JobTemplates_GetTemplatesAsync(bool? forcePermissionCheck = default, bool? includeNonUserSelectable = default, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Get a Job template.</summary>
        /// <param name="templateId">Template id</param>
        /// <param name="forcePermissionCheck">Filter the result with templates only available to the requesting user.</param>
        /// <returns>OK</returns>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task<JobTemplateDto> JobTemplates_GetTemplateAsync(string templateId, bool? forcePermissionCheck = default, System.Threading.CancellationToken cancellationToken = default);

        /// <param name="templateId">Template id</param>
        /// <param name="configurationData">Job configuration data.</param>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task<JobDto> JobTemplates_CreateJobFromTemplateAsync(string templateId, object configurationData, System.Threading.CancellationToken cancellationToken = default);

        /// <param name="templateId">Template id</param>
        /// <param name="configurationData">Configuration data</param>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task<JobConfigurationFormDto> JobTemplates_ConfigureTemplateAsync(string templateId, object configurationData, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Reloads the templates in memory.</summary>
        /// <returns>No content</returns>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task JobTemplates_ReloadTemplatesAsync(string context = default, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Get all of the access control list.</summary>
        /// <returns>OK</returns>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<JobTemplateAclInfoDto>> JobTemplateAccessControlLists_GetAclsAsync(System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Create an ACL in template list.</summary>
        /// <returns>Created</returns>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task<JobTemplateAclDto> JobTemplateAccessControlLists_CreateAsync(JobTemplateAclUpdateDto acl, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Get an Access Control List.</summary>
        /// <param name="id">Access Control List id</param>
        /// <returns>OK</returns>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task<JobTemplateAclDto> JobTemplateAccessControlLists_GetAsync(string id, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Updates an ACL in template list.</summary>
        /// <param name="id">Acl id</param>
        /// <returns>OK</returns>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task<JobTemplateAclDto> JobTemplateAccessControlLists_PutAsync(JobTemplateAclUpdateDto acl, string id, System.Threading.CancellationToken cancellationToken = default);

        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task JobTemplateAccessControlLists_DeleteAsync(string id, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Get ACL matching templates</summary>
        /// <param name="aclId">Access Control List id</param>
        /// <returns>OK</returns>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<JobTemplateDto>> JobTemplateAccessControlLists_GetMatchingTemplatesAsync(string aclId, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Gets jobs Async</summary>
        /// <param name="dateFrom">From date</param>
        /// <param name="dateTo">To date</param>
        /// <param name="results">Result value</param>
        /// <param name="owners">Owner user id</param>
        /// <param name="types">Job types</param>
        /// <param name="jobIds">JobIds</param>
        /// <param name="orderings">Sorting order</param>
        /// <param name="status">Job status</param>
        /// <param name="pageSize">[deprecated] Number of item per page</param>
        /// <param name="pageIndex">[deprecated] Page index</param>
        /// <param name="text">search string</param>
        /// <param name="templateName">Filter based on job template name</param>
        /// <param name="includeAttributes">Include job attributes in the result.</param>
        /// <param name="isArchived">Job is archived</param>
        /// <param name="runnerId">Filter the jobs using this runner id.</param>
        /// <param name="hasParent">Filter on parent (or lack thereof)</param>
        /// <returns>OK</returns>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task<JobListPageDto> Jobs_GetJobsAsync(System.DateTimeOffset? dateFrom = default, System.DateTimeOffset? dateTo = default, System.Collections.Generic.IEnumerable<string> results = null, System.Collections.Generic.IEnumerable<string> owners = null, System.Collections.Generic.IEnumerable<string> types = null, System.Collections.Generic.IEnumerable<string> jobIds = null, System.Collections.Generic.IEnumerable<Ordering> orderings = null, System.Collections.Generic.IEnumerable<JobStatus> status = null, int? pageSize = default, int? pageIndex = default, string text = null, string templateName = null, bool? includeAttributes = default, bool? isArchived = default, string runnerId = default, bool? hasParent = default, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Gets a job.</summary>
        /// <param name="jobId">Id of the job</param>
        /// <param name="includeAttributes">Include job attributes in the request.</param>
        /// <returns>OK</returns>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task<JobDto> Jobs_GetJobAsync(string jobId, bool? includeAttributes = default, System.Threading.CancellationToken cancellationToken = default);

        /// <param name="jobId">Job id</param>
        /// <returns>No content</returns>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task<JobDto> Jobs_PatchJobAsync(string jobId, JobUpdateDto updateDto, System.Threading.CancellationToken cancellationToken = default);

        /// <param name="jobId">Job id</param>
        /// <returns>No content</returns>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task Jobs_DeleteJobAsync(string jobId, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Aborts a job.</summary>
        /// <param name="jobId">ID of the job</param>
        /// <returns>No content</returns>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task Jobs_AbortJobAsync(string jobId, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Aborts jobs.</summary>
        /// <returns>No content</returns>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task Jobs_AbortJobsAsync(System.Collections.Generic.IEnumerable<string> jobIds, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Deletes jobs.</summary>
        /// <returns>No content</returns>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task Jobs_DeleteJobsAsync(System.Collections.Generic.IEnumerable<string> jobIds, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Get permissions for job</summary>
        /// <param name="jobId">Job id</param>
        /// <returns>OK</returns>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<JobPermissionDto>> Jobs_GetJobPermissionsAsync(string jobId, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Set permissions for job</summary>
        /// <param name="jobId">Job id</param>
        /// <param name="permissions">List of permissions for a job. Missing users will get their permissions that remove by the request.</param>
        /// <returns>OK</returns>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<JobPermissionDto>> Jobs_SetJobPermissionsAsync(string jobId, System.Collections.Generic.IEnumerable<JobPermissionUpdateDto> permissions, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Get attributes for a job. Attributes are key/value list stored per user for a job.</summary>
        /// <param name="jobId">Id of the job.</param>
        /// <returns>OK</returns>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.IDictionary<string, System.Collections.Generic.ICollection<string>>> Jobs_GetJobAttributesAsync(string jobId, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Update attributes of a job.</summary>
        /// <param name="jobId">Job id</param>
        /// <param name="attributes">Attributes of a job is a key,value list. Value can be one or multiple elements. Only specified attributes will be updated. Attributes with null or empty will be deleted.</param>
        /// <returns>OK</returns>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.IDictionary<string, System.Collections.Generic.ICollection<string>>> Jobs_PatchJobAttributesAsync(string jobId, System.Collections.Generic.IDictionary<string, System.Collections.Generic.IEnumerable<string>> attributes, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Resume a job.</summary>
        /// <param name="jobId">Job id.</param>
        /// <param name="configurationData">Json data for job configuration.</param>
        /// <returns>No content</returns>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task Jobs_ResumeJobAsync(string jobId, object configurationData, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Archive a job.</summary>
        /// <param name="jobId">Job id.</param>
        /// <returns>No content</returns>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task Jobs_ArchiveJobAsync(string jobId, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Unarchive a job.</summary>
        /// <param name="jobId">Job id.</param>
        /// <returns>No content</returns>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task Jobs_UnarchiveJobAsync(string jobId, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Gets activity log for a job</summary>
        /// <param name="jobId">Job id</param>
        /// <param name="skip">Skip items</param>
        /// <param name="take">Max number of items to get</param>
        /// <returns>OK</returns>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<ActivityLogEntryDto>> Jobs_GetActivityLogAsync(string jobId, int? skip = default, int? take = default, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Get attributes for a job. Attributes are key/value list stored per user for a job.</summary>
        /// <param name="jobId">Id of the job.</param>
        /// <returns>OK</returns>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.IDictionary<string, System.Collections.Generic.ICollection<string>>> Jobs_GetActivityResultsAsync(string jobId, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Get all jobs from the job scheduler.</summary>
        /// <returns>OK</returns>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.IDictionary<string, System.Collections.Generic.ICollection<ScheduledJobDto>>> ScheduledJobs_GetAllJobsAsync(System.DateTimeOffset? from = default, System.DateTimeOffset? to = default, System.Collections.Generic.IEnumerable<string> categories = default, string searchText = default, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Schedule a job</summary>
        /// <returns>OK</returns>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task<string> ScheduledJobs_CreateScheduledJobAsync(ScheduledJobCreationDto req, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Get details of a job.</summary>
        /// <returns>OK</returns>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task<JobDetailsDto> ScheduledJobs_GetJobDetailsAsync(string jobId, System.Threading.CancellationToken cancellationToken = default);

        /// <param name="jobId">Job id</param>
        /// <returns>No content</returns>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task ScheduledJobs_DeleteScheduledJobAsync(string jobId, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Modify the scheduling for the job.</summary>
        /// <param name="jobId">Job id</param>
        /// <returns>No content</returns>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task ScheduledJobs_UpdateJobAsync(string jobId, ScheduledJobUpdateDto req, System.Threading.CancellationToken cancellationToken = default);

        /// <param name="jobId">Job id</param>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task<JobDuplicationInformationDto> ScheduledJobs_GetDuplicationInformationAsync(string jobId, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Update user of a scheduled job.</summary>
        /// <param name="jobId">Job id.</param>
        /// <param name="userId">Id of the user to assign to the job.</param>
        /// <returns>No content</returns>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task ScheduledJobs_AssignUserToJobAsync(string jobId, int userId, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Starts a job from the scheduler directly .</summary>
        /// <returns>No content</returns>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task ScheduledJobs_TriggerJobAsync(string jobId, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Deactivates a job</summary>
        /// <param name="jobId">Job id</param>
        /// <returns>No content</returns>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task ScheduledJobs_DeactivateJobAsync(string jobId, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Activate a deactivated job.</summary>
        /// <param name="jobId">Job id</param>
        /// <returns>No content</returns>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task ScheduledJobs_ReactivateJobAsync(string jobId, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Allow to search for scheduled jobs.</summary>
        /// <param name="from">Query results from this date</param>
        /// <param name="to">Query results to this date</param>
        /// <param name="includeDetails">Include extended summary details in the search results</param>
        /// <returns>OK</returns>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<ScheduledJobSearchResultDto>> ScheduledJobs_SearchScheduledJobsAsync(System.DateTimeOffset? from = default, System.DateTimeOffset? to = default, System.Collections.Generic.IEnumerable<string> categories = default, string searchText = default, bool? includeDetails = default, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Gets the categories for jobs.</summary>
        /// <returns>OK</returns>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<string>> ScheduledJobs_GetScheduledJobsCategoriesAsync(System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Returns a resource or data snapshot for given context.</summary>
        /// <param name="context">The context name for the context</param>
        /// <returns>OK</returns>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task<ResourceSnapshotDetailsDto> Findings_GetResourceSnapshotDetailsAsync(string context, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Creates a resource snapshot for context. If there is one old snapshot it will not update that.</summary>
        /// <param name="context">The context name for the context for which to take the snapshot</param>
        /// <returns>OK</returns>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task<ResourceSnapshotDetailsDto> Findings_CreateResourceSnapshotAsync(string context, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Gets to job results.</summary>
        /// <param name="jobId">Job id.</param>
        /// <param name="language">Result of job might have translation for contents. Currently only one additional language is supported (default is en).</param>
        /// <returns>OK</returns>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task<JobResultsDto> Findings_GetJobResultsAsync(string jobId, string language = default, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Gets the findings for given query.</summary>
        /// <param name="jobId">Job id</param>
        /// <param name="application">Application name</param>
        /// <param name="sequence">Sequence name</param>
        /// <param name="structureName">Structure name</param>
        /// <param name="structurePath">Structure path</param>
        /// <param name="language">Structure description language</param>
        /// <returns>OK</returns>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<ReportStructureItemResultDto>> Findings_GetFindingsAsync(string jobId = null, string application = null, string sequence = null, string structureName = null, string structurePath = null, string language = null, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Gets audit trail entries matching to a given data</summary>
        /// <param name="dateFrom">From date.</param>
        /// <param name="dateTo">To date.</param>
        /// <param name="jobId">Jobs related to the update.</param>
        /// <param name="action">Update job type.</param>
        /// <param name="eventCode">User event.</param>
        /// <param name="text">Audit trail entry text.</param>
        /// <param name="userId">User id, the one modifying the status.</param>
        /// <returns>OK</returns>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<JobHistoryEntryDto>> AuditTrail_GetAuditTrailAsync(System.DateTimeOffset? dateFrom = default, System.DateTimeOffset? dateTo = default, string jobId = null, string action = null, string eventCode = null, string text = null, int? userId = default, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Get a template preview image by image name. Image name is from template response dependencies.</summary>
        /// <param name="context">Report context</param>
        /// <param name="pictureName">pictureName returned in Template dependencies questionpackage Output section.</param>
        /// <returns>OK</returns>
        /// <exception cref="JobManagementServicesApiException">A server side error occurred.</exception>
        /// <exception cref="JobManagementServicesApiNotFoundException">Not found</exception>
        System.Threading.Tasks.Task<FileResponse> Images_GetPreviewImageForTemplateAsync(string context, string pictureName, System.Threading.CancellationToken cancellationToken = default);
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.0.3.0 (NJsonSchema v11.0.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum JobActionTypeDto
    {
        [System.Runtime.Serialization.EnumMember(Value = @"abort")]
        Abort = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"archive")]
        Archive = 1,
        [System.Runtime.Serialization.EnumMember(Value = @"unarchive")]
        Unarchive = 2,
        [System.Runtime.Serialization.EnumMember(Value = @"delete")]
        Delete = 3,
        [System.Runtime.Serialization.EnumMember(Value = @"restart")]
        Restart = 4,
        [System.Runtime.Serialization.EnumMember(Value = @"assign")]
        Assign = 5,
        [System.Runtime.Serialization.EnumMember(Value = @"pause")]
        Pause = 6,
        [System.Runtime.Serialization.EnumMember(Value = @"resume")]
        Resume = 7,
        [System.Runtime.Serialization.EnumMember(Value = @"history")]
        History = 8,
        [System.Runtime.Serialization.EnumMember(Value = @"edit")]
        Edit = 9,
        [System.Runtime.Serialization.EnumMember(Value = @"duplicate")]
        Duplicate = 10,
        [System.Runtime.Serialization.EnumMember(Value = @"trigger")]
        Trigger = 11,
    }

    [System.FlagsAttribute]
    public enum JobOptionsDto
    {
        None = 0,
        EnableTraceLog = 1,
        DeleteProtected = 65536,
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.0.3.0 (NJsonSchema v11.0.0.0 (Newtonsoft.Json v13.0.0.0))")]
    [System.FlagsAttribute]
    public enum JobPermissionsDto
    {
        [System.Runtime.Serialization.EnumMember(Value = @"none")]
        None = 1,
        [System.Runtime.Serialization.EnumMember(Value = @"view")]
        View = 2,
        [System.Runtime.Serialization.EnumMember(Value = @"control")]
        Control = 4,
        [System.Runtime.Serialization.EnumMember(Value = @"delete")]
        Delete = 8,
        [System.Runtime.Serialization.EnumMember(Value = @"all")]
        All = 16,
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.0.3.0 (NJsonSchema v11.0.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum OrderingColumn
    {
        [System.Runtime.Serialization.EnumMember(Value = @"description")]
        Description = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"comment")]
        Comment = 1,
        [System.Runtime.Serialization.EnumMember(Value = @"created")]
        Created = 2,
        [System.Runtime.Serialization.EnumMember(Value = @"started")]
        Started = 3,
        [System.Runtime.Serialization.EnumMember(Value = @"completed")]
        Completed = 4,
        [System.Runtime.Serialization.EnumMember(Value = @"status")]
        Status = 5,
        [System.Runtime.Serialization.EnumMember(Value = @"jobType")]
        JobType = 6,
        [System.Runtime.Serialization.EnumMember(Value = @"priority")]
        Priority = 7,
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.0.3.0 (NJsonSchema v11.0.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum ReportArtifactTypeDto
    {
        [System.Runtime.Serialization.EnumMember(Value = @"mainHtml")]
        MainHtml = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"summaryHtml")]
        SummaryHtml = 1,
        [System.Runtime.Serialization.EnumMember(Value = @"mainXml")]
        MainXml = 2,
        [System.Runtime.Serialization.EnumMember(Value = @"summaryXml")]
        SummaryXml = 3,
        [System.Runtime.Serialization.EnumMember(Value = @"pdf")]
        Pdf = 4,
        [System.Runtime.Serialization.EnumMember(Value = @"extendedResults")]
        ExtendedResults = 5,
        [System.Runtime.Serialization.EnumMember(Value = @"zip")]
        Zip = 6,
        [System.Runtime.Serialization.EnumMember(Value = @"profile")]
        Profile = 7,
    }

}
#pragma warning restore 1591
