namespace Zalvavia.JobManagementServices.API.Client.v4
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("NSwag", "14.1.0.0 (NJsonSchema v11.0.2.0 (Newtonsoft.Json v13.0.0.0))")]
	public interface IJobManagementServicesClient
	{
		void SetAuthorizationHeader(string scheme, string parameter);
		System.Threading.Tasks.Task<System.Collections.Generic.ICollection<ReportArtifactTypeDto>> Reports_GetAvailableArtifactsAsync(string jobId, System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task<FileResponse> Reports_GetArtifactAsync(string jobId, ReportArtifactTypeDto artifactType, bool? regenerate = null, int? minSeverity = null, bool? keepInfoFindings = null, bool? createSubReports = null, int? maxFindingsPerSubReport = null, System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task<FileResponse> Reports_GetFileAsync(string jobId, string path, System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task<System.Collections.Generic.ICollection<ReportContextDto>> ReportContexts_GetContextsAsync(string application = null, string sequence = null, string jobDescription = null, string context = null, System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task ReportContexts_DeleteReportContextAsync(string reportContextId, System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task<System.Collections.Generic.ICollection<JobTemplateDto>> JobTemplates_GetTemplatesAsync(bool? forcePermissionCheck = null, bool? includeNonUserSelectable = null, System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task<JobTemplateDto> JobTemplates_GetTemplateAsync(string templateId, bool? forcePermissionCheck = null, System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task<JobDto> JobTemplates_CreateJobFromTemplateAsync(string templateId, object configurationData, System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task<JobConfigurationFormDto> JobTemplates_ConfigureTemplateAsync(string templateId, object configurationData, System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task JobTemplates_ReloadTemplatesAsync(string context = null, System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task<System.Collections.Generic.ICollection<JobTemplateAclInfoDto>> JobTemplateAccessControlLists_GetAclsAsync(System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task<JobTemplateAclDto> JobTemplateAccessControlLists_CreateAsync(JobTemplateAclUpdateDto acl, System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task<JobTemplateAclDto> JobTemplateAccessControlLists_GetAsync(string id, System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task<JobTemplateAclDto> JobTemplateAccessControlLists_PutAsync(JobTemplateAclUpdateDto acl, string id, System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task JobTemplateAccessControlLists_DeleteAsync(string id, System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task<System.Collections.Generic.ICollection<JobTemplateDto>> JobTemplateAccessControlLists_GetMatchingTemplatesAsync(string aclId, System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task<JobListPageDto> Jobs_GetJobsAsync(System.DateTimeOffset? dateFrom = null, System.DateTimeOffset? dateTo = null, System.Collections.Generic.IEnumerable<string> results = null, System.Collections.Generic.IEnumerable<string> owners = null, System.Collections.Generic.IEnumerable<string> types = null, System.Collections.Generic.IEnumerable<string> jobIds = null, System.Collections.Generic.IEnumerable<Ordering> orderings = null, System.Collections.Generic.IEnumerable<JobStatus> status = null, int? pageSize = null, int? pageIndex = null, string text = null, string templateName = null, bool? includeAttributes = null, bool? isArchived = null, string runnerId = null, bool? hasParent = null, System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task<JobDto> Jobs_GetJobAsync(string jobId, bool? includeAttributes = null, System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task<JobDto> Jobs_PatchJobAsync(string jobId, JobUpdateDto updateDto, System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task Jobs_DeleteJobAsync(string jobId, System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task Jobs_AbortJobAsync(string jobId, System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task Jobs_AbortJobsAsync(System.Collections.Generic.IEnumerable<string> jobIds, System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task Jobs_DeleteJobsAsync(System.Collections.Generic.IEnumerable<string> jobIds, System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task<System.Collections.Generic.ICollection<JobPermissionDto>> Jobs_GetJobPermissionsAsync(string jobId, System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task<System.Collections.Generic.ICollection<JobPermissionDto>> Jobs_SetJobPermissionsAsync(string jobId, System.Collections.Generic.IEnumerable<JobPermissionUpdateDto> permissions, System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task<System.Collections.Generic.IDictionary<string, System.Collections.Generic.ICollection<string>>> Jobs_GetJobAttributesAsync(string jobId, System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task<System.Collections.Generic.IDictionary<string, System.Collections.Generic.ICollection<string>>> Jobs_PatchJobAttributesAsync(string jobId, System.Collections.Generic.IDictionary<string, System.Collections.Generic.IEnumerable<string>> attributes, System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task Jobs_ResumeJobAsync(string jobId, object configurationData, System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task Jobs_ArchiveJobAsync(string jobId, System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task Jobs_UnarchiveJobAsync(string jobId, System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task<System.Collections.Generic.ICollection<ActivityLogEntryDto>> Jobs_GetActivityLogAsync(string jobId, int? skip = null, int? take = null, System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task<System.Collections.Generic.IDictionary<string, System.Collections.Generic.ICollection<string>>> Jobs_GetActivityResultsAsync(string jobId, System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task<System.Collections.Generic.IDictionary<string, System.Collections.Generic.ICollection<ScheduledJobDto>>> ScheduledJobs_GetAllJobsAsync(System.DateTimeOffset? from = null, System.DateTimeOffset? to = null, System.Collections.Generic.IEnumerable<string> categories = null, string searchText = null, System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task<string> ScheduledJobs_CreateScheduledJobAsync(ScheduledJobCreationDto req, System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task<JobDetailsDto> ScheduledJobs_GetJobDetailsAsync(string jobId, System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task ScheduledJobs_DeleteScheduledJobAsync(string jobId, System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task ScheduledJobs_UpdateJobAsync(string jobId, ScheduledJobUpdateDto req, System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task<JobDuplicationInformationDto> ScheduledJobs_GetDuplicationInformationAsync(string jobId, System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task ScheduledJobs_AssignUserToJobAsync(string jobId, int userId, System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task ScheduledJobs_TriggerJobAsync(string jobId, System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task ScheduledJobs_DeactivateJobAsync(string jobId, System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task ScheduledJobs_ReactivateJobAsync(string jobId, System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task<System.Collections.Generic.ICollection<ScheduledJobSearchResultDto>> ScheduledJobs_SearchScheduledJobsAsync(System.DateTimeOffset? from = null, System.DateTimeOffset? to = null, System.Collections.Generic.IEnumerable<string> categories = null, string searchText = null, bool? includeDetails = null, System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task<System.Collections.Generic.ICollection<string>> ScheduledJobs_GetScheduledJobsCategoriesAsync(System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task<ResourceSnapshotDetailsDto> Findings_GetResourceSnapshotDetailsAsync(string context, System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task<ResourceSnapshotDetailsDto> Findings_CreateResourceSnapshotAsync(string context, System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task<JobResultsDto> Findings_GetJobResultsAsync(string jobId, string language = null, System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task<System.Collections.Generic.ICollection<ReportStructureItemResultDto>> Findings_GetFindingsAsync(string jobId = null, string application = null, string sequence = null, string structureName = null, string structurePath = null, string language = null, System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task<System.Collections.Generic.ICollection<JobHistoryEntryDto>> AuditTrail_GetAuditTrailAsync(System.DateTimeOffset? dateFrom = null, System.DateTimeOffset? dateTo = null, string jobId = null, string action = null, string eventCode = null, string text = null, int? userId = null, System.Threading.CancellationToken cancellationToken = default);
		System.Threading.Tasks.Task<FileResponse> Images_GetPreviewImageForTemplateAsync(string context, string pictureName, System.Threading.CancellationToken cancellationToken = default);
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "14.1.0.0 (NJsonSchema v11.0.2.0 (Newtonsoft.Json v13.0.0.0))")]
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

	[System.Flags]
	public enum JobOptionsDto
	{
		None = 0,
		EnableTraceLog = 1,
		DeleteProtected = 65536,
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "14.1.0.0 (NJsonSchema v11.0.2.0 (Newtonsoft.Json v13.0.0.0))")]
	[System.Flags]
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

	[System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "14.1.0.0 (NJsonSchema v11.0.2.0 (Newtonsoft.Json v13.0.0.0))")]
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

	[System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "14.1.0.0 (NJsonSchema v11.0.2.0 (Newtonsoft.Json v13.0.0.0))")]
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
