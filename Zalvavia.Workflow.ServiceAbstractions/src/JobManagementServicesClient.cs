/*
 * Adapts the versioned job management service client to the workflow engine's extension contract,
 * turning typed service DTOs into flat string dictionaries, semicolon-separated progress strings
 * and XML text, and turning those forms back into patches and creation requests. Each call blocks
 * until its asynchronous service method completes. Job reads all go through MapJob, whose
 * underscore-prefixed keys GetJobProgress and GetJobResults then index into. AddJob and
 * AddScheduledJob first resolve a template from the "profile" setting and may rewrite the
 * "application" setting through the storage service. User names become numeric ids through the
 * shared user information source.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Zalvavia.JobManagementServices.API.Client.v5;
using Zalvavia.UserInformation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Models = Zalvavia.Workflow.Engine.ExtensionContracts.v1.Models;

namespace Zalvavia.Workflow.ServiceAbstractions
{
    public class JobManagementServicesClient : Zalvavia.Workflow.Engine.ExtensionContracts.v1.IJobManagementServicesClient
    {
        /// <summary>
        /// Every public method delegates to this client and waits with GetAwaiter().GetResult(), so
        /// a failing call throws its original exception rather than an AggregateException.
        /// </summary>
        private readonly IJobManagementServicesClient _baseClient;
        /// <summary>
        /// Known users are searched by name substring in GetJobs and looked up by exact name
        /// through the indexer in SetUser and GetAuditTrailRecords.
        /// </summary>
        private readonly IUserInformation _userInformation;
        /// <summary>
        /// Read only by ReplaceApplicationIfInsideStorageLocation, which maps an application value
        /// to a storage location path.
        /// </summary>
        private readonly IStorageServices _storageServices;

        public JobManagementServicesClient(IJobManagementServicesClient baseClient,
            IUserInformation userInformation, IStorageServices storageServices)
        {
            _baseClient = baseClient;
            _userInformation = userInformation;
            _storageServices = storageServices;
        }

        public void SetComment(string jobId, string comment)
        {
            // The update object carries only Comment, so this patch sends no other job field.
            _baseClient.Jobs_PatchJobAsync(jobId, new JobUpdateDto {Comment = comment}).GetAwaiter().GetResult();
        }

        public Dictionary<string, string> GetJob(string jobId)
        {
            // The returned DTO is flattened by MapJob, the same mapping GetJobs applies to each
            // job in a page.
            var job = _baseClient.Jobs_GetJobAsync(jobId, true).GetAwaiter().GetResult();
            return MapJob(job);
        }

        /// <summary>
        /// Drops the last '|' and everything after it. For example, "Ok|Warn|3" gives "Ok|Warn", a
        /// string without '|' comes back unchanged, and null or empty gives an empty string.
        /// </summary>
        private static string ConvertToLegacyResultsString(string original)
        {
            if (string.IsNullOrEmpty(original))
                return string.Empty;
            var separatorIndex = original.LastIndexOf('|');
            if (separatorIndex < 0)
                return original;
            return original.Substring(0, separatorIndex);
        }

        /// <summary>
        /// Writes "percent;message;" for the outer progress and, if there is an inner progress,
        /// appends the same pair for it. With Current 25, Total 200 and message "Copying", 25/200 =
        /// 0.125 is formatted with "P" in the invariant culture, giving "12.50 %;Copying;". A Total
        /// of zero or less yields "-1.00 %", and a job without progress yields an empty string.
        /// </summary>
        private static string ExtractLegacyProgressString(JobDto job)
        {
            var result = new StringBuilder();
            if (job.Progress != null)
            {
                result.Append(job.Progress.Total > 0 ? (((double) job.Progress.Current) / job.Progress.Total).ToString("P", CultureInfo.InvariantCulture) : "-1.00 %").Append(';').Append(job.Progress.Message ?? String.Empty).Append(';');
                if (job.Progress.InnerProgress != null)
                {
                    result.Append(job.Progress.InnerProgress.Total > 0 ? (((double) job.Progress.InnerProgress.Current) / job.Progress.InnerProgress.Total).ToString("P", CultureInfo.InvariantCulture) : "-1.00 %").Append(';').Append(job.Progress.InnerProgress.Message ?? String.Empty).Append(';');
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Chooses the layout by the number of ';'-separated parts. One part is an outer
        /// percentage, two parts are outer and inner percentages, and four parts carry a message in
        /// the second part. A null progress throws NullReferenceException at Split.
        /// </summary>
        public void SetProgress(string jobId, string progress)
        {
            var progressParts = progress.Split(';');
            var patchJob = new JobUpdateDto();
            switch (progressParts.Length)
            {
                // Splitting "42.7" gives one part, so the result is Current 42 of Total 100. The
                // cast truncates toward zero, and a part that is not an invariant-culture number
                // throws FormatException from double.Parse.
                case 1:
                    patchJob.Progress = new()
                    {
                        Current = (int) double.Parse(progressParts[0], CultureInfo.InvariantCulture),
                        Total = 100
                    };
                    break;
                // For "40;75", the outer progress is 40 of 100 and the inner progress is 75 of
                // 100.
                case 2:
                    patchJob.Progress = new()
                    {
                        Current = (int) double.Parse(progressParts[0], CultureInfo.InvariantCulture),
                        Total = 100,
                        InnerProgress = new()
                        {
                            Current = (int) double.Parse(progressParts[1], CultureInfo.InvariantCulture),
                            Total = 100   
                        }
                    };
                    break;
                // For "x;Copying;y;z", only "Copying" is read. Total is set to -1 and Current
                // keeps its default, so ExtractLegacyProgressString will render this as "-1.00 %".
                case 4:
                    patchJob.Progress = new()
                    {
                        Message = progressParts[1],
                        Total = -1   
                    };
                    break;
                // Any other count of parts, such as three or five, is rejected. Split always
                // returns at least one part, so a count of zero cannot reach this case.
                default:
                    throw new FormatException($"Unable to parse progress from '{progress}'.");
            }
            // The patch is sent only after a layout has matched, so a parse failure leaves the job
            // unchanged on the service.
            _baseClient.Jobs_PatchJobAsync(jobId, patchJob).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Each call fetches and maps the whole job again. The value is in
        /// ExtractLegacyProgressString's format and is empty when the job has no progress.
        /// </summary>
        public string GetJobProgress(string jobId)
        {
            var details = GetJob(jobId);
            return details["_progress_info"];
        }

        /// <summary>
        /// Also fetches the whole job. The value has already been cut at its last '|' by
        /// ConvertToLegacyResultsString.
        /// </summary>
        public string GetJobResults(string jobId)
        {
            var details = GetJob(jobId);
            return details["_results"];
        }

        public Dictionary<string, Dictionary<string, string>> GetJobs(DateTimeOffset fromDate, DateTimeOffset toDate,
            Dictionary<string, string> dicTextFilters, IEnumerable<string> statusFilterStrings, int? limit, IEnumerable<string> jobTypes, string runnerId)
        {
            string description = null;
            HashSet<string> assignedToIds = null;
            string[] results = null;
            string profileName = null;
            // Only the keys "description", "user", "results" and "profile" are read; all other
            // keys are skipped without error.
            foreach (var filter in dicTextFilters)
            {
                switch (filter.Key)
                {
                    case "description":
                        description = filter.Value;
                        break;
                    case "user":
                        // A value such as "op|adm" is split into search terms, and each term is
                        // matched case-insensitively as a substring of every known user's name.
                        // The term "op" matches both "Operator" and "Shop1". Ids go into a set, so
                        // a user matched by several terms is listed once.
                        var searchedUsers = filter.Value.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                        assignedToIds = new();
                        foreach (var user in searchedUsers)
                        {
                            foreach (var knownUser in _userInformation.Users)
                            {
                                if (knownUser.Name.IndexOf(user, StringComparison.InvariantCultureIgnoreCase) >= 0)
                                {
                                    assignedToIds.Add(knownUser.Id.ToString(CultureInfo.InvariantCulture));
                                }
                            }
                        }
                        // A filter that matches no user throws instead of continuing without a
                        // user restriction. A value made only of '|' characters yields no terms
                        // and also ends up here.
                        if (!assignedToIds.Any())
                        {
                            throw new ArgumentException($"Unable to find any matching users for user filter '{filter.Value}'.");
                        }
                        break;
                    case "results":
                        // A value of only '|' characters produces an empty array rather than null,
                        // and that array is passed to the service as is.
                        results = filter.Value.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                        break;
                    case "profile":
                        profileName = filter.Value;
                        break;
                }
            }

            // Status names are parsed case-insensitively, and strings that do not parse are
            // dropped without error. Enum.TryParse also accepts numeric strings. If nothing
            // parses, null is sent instead of an empty set.
            HashSet<JobStatus> statusFilter = new();
            foreach (var statusString in statusFilterStrings)
            {
                if (Enum.TryParse<JobStatus>(statusString, true, out var status))
                {
                    statusFilter.Add(status);
                }
            }

            // Only one page is requested, with the page index left at its default. A null limit
            // asks for int.MaxValue entries. Attributes are requested because MapJob copies them
            // into the result.
            var jobPage = _baseClient.Jobs_GetJobsAsync(dateFrom: fromDate, dateTo: toDate, results, assignedToIds?.ToArray(), types: jobTypes,
                    orderings: default, status: statusFilter.Any() ? statusFilter : null, pageSize: limit ?? int.MaxValue, pageIndex: default,
                    text: description, templateName: profileName, includeAttributes: true, runnerId:runnerId)
                .GetAwaiter().GetResult();

            var result = new Dictionary<string, Dictionary<string, string>>();
            // Results are keyed by job id, so a repeated id keeps the mapping of its later
            // occurrence.
            foreach (var jobDetails in jobPage.Jobs)
            {
                result[jobDetails.Id] = MapJob(jobDetails);
            }

            return result;
        }

        /// <summary>
        /// Fixed keys are filled first. Created, started and completed times use the sortable "s"
        /// pattern (yyyy-MM-ddTHH:mm:ss), and a missing start or completion time becomes a null
        /// value. Missing template and runner names become empty strings.
        /// </summary>
        private static Dictionary<string, string> MapJob(JobDto job)
        {
            var jsonDto = new Dictionary<string, string>
            {
                {"_jobid", job.Id},
                {"_created_by_user_id", job.CreatorId.ToString(CultureInfo.InvariantCulture)},
                {"_created_by_user", job.StartedBy},
                {"_user_id", job.AssignedToId?.ToString(CultureInfo.InvariantCulture)},
                {"_user", job.AssignedTo},
                {"_type", job.JobTypeId},
                {"_created", job.Created.ToString("s")},
                {"_started", job.Started?.ToString("s")},
                {"_completed", job.Completed?.ToString("s")},
                {"_status", job.Status.ToString()},
                {"_parent_job_id", job.ParentId},
                {"_comment", job.Comment},
                {"application", job.Description},
                {"_results", ConvertToLegacyResultsString(job.ResultsString)},
                {"_progress_info", ExtractLegacyProgressString(job)},
                {"_profile_desc", job.TemplateName ?? String.Empty},
                {"_service_instance", job.RunnerId ?? String.Empty}
            };
            // Each count is the number of entries stored under the "Error" or "Warning" severity
            // key. A missing key, or missing results or severities, gives "0", so both keys are
            // always present.
            if (job.Results?.Severities != null)
            {
                jsonDto["_error_count"] = job.Results.Severities.ContainsKey("Error") ? job.Results.Severities["Error"].Count.ToString() : "0";
                jsonDto["_warnings_count"] = job.Results.Severities.ContainsKey("Warning") ? job.Results.Severities["Warning"].Count.ToString() : "0";
            }
            else
            {
                jsonDto["_error_count"] = "0";
                jsonDto["_warnings_count"] = "0";
            }

            // The "_report_pool" values are also exposed under "report", joined with ", ". Because
            // this runs before the loop below, an attribute literally named "report" cannot
            // replace it.
            if (job.Attributes.TryGetValue("_report_pool", out var pools))
            {
                jsonDto["report"] = String.Join(", ", pools);
            }
            // Attributes are added only under keys that are not already set, so fixed keys and
            // "report" always win. Multi-valued attributes are joined with ", ", for example
            // ["a","b"] gives "a, b".
            foreach (var kvp in job.Attributes)
            {
                if (!jsonDto.ContainsKey(kvp.Key))
                {
                    jsonDto[kvp.Key] = String.Join(", ", kvp.Value);
                }
            }
            return jsonDto;
        }

        /// <summary>
        /// An explicit userId takes precedence and userName is then ignored. Otherwise the name
        /// must be non-empty and must resolve through the user indexer, or an ArgumentException is
        /// thrown before anything is sent.
        /// </summary>
        public void SetUser(string jobId, int? userId, string userName)
        {
            if (userId == null)
            {
                if (string.IsNullOrEmpty(userName))
                    throw new ArgumentException("Either a user id or user name has to be specified.");
                userId = _userInformation.Users[userName]?.Id;
                if (userId == null)
                {
                    throw new ArgumentException($"Unable to find user with name '{userName}'.");
                }
            }

            _baseClient.Jobs_PatchJobAsync(jobId, new JobUpdateDto {AssignedToId = userId}).GetAwaiter().GetResult();
        }

        public void AbortJob(string jobId)
        {
            _baseClient.Jobs_AbortJobAsync(jobId).GetAwaiter().GetResult();
        }

        public void RemoveJob(string jobId)
        {
            _baseClient.Jobs_DeleteJobAsync(jobId).GetAwaiter().GetResult();
        }

        public void RemoveScheduledJob(string jobId)
        {
            // This uses the scheduled-jobs endpoint, so jobId here is a scheduled job id as
            // returned by AddScheduledJob or listed by GetScheduledJobs.
            _baseClient.ScheduledJobs_DeleteScheduledJobAsync(jobId).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Maps keys from MapJob's dictionary back to service fields. "application" patches
        /// Description, the field MapJob reads it from. "_user" is resolved by name through
        /// SetUser, and "_comment" goes through SetComment. Every other key is written as a
        /// single-valued attribute. For a fixed key such as "_status", the attribute never shows up
        /// in MapJob, because the fixed entry wins there.
        /// </summary>
        public void UpdateJobSetting(string jobId, string key, string value)
        {
            switch (key)
            {
                case "application":
                    _baseClient.Jobs_PatchJobAsync(jobId, new JobUpdateDto {Description = value}).GetAwaiter()
                        .GetResult();
                    break;
                case "_user":
                    SetUser(jobId, null, value);
                    break;
                case "_comment":
                    SetComment(jobId, value);
                    break;
                default:
                    _baseClient.Jobs_PatchJobAttributesAsync(jobId, new Dictionary<string, IEnumerable<string>> {{key,new []{value}}})
                        .GetAwaiter().GetResult();
                    break;
            }
        }

        public void ResumeJob(string jobId, string data)
        {
            // A null or blank input sends an empty object. Otherwise the JSON is parsed into a
            // Json.NET token, and invalid JSON throws before the service is called.
            var jData = string.IsNullOrWhiteSpace(data) ? new object() : JsonConvert.DeserializeObject(data);
            _baseClient.Jobs_ResumeJobAsync(jobId, jData).GetAwaiter().GetResult();
        }

        public void ArchiveJob(string jobId)
        {
            _baseClient.Jobs_ArchiveJobAsync(jobId).GetAwaiter().GetResult();
        }

        public string GetAuditTrailRecords(string eventCode, string eventText, string jobId, int? userId, string user, DateTimeOffset from, DateTimeOffset to)
        {
            // The user name is resolved only when no id is given, so an explicit userId overrides
            // the name.
            if (!userId.HasValue && !string.IsNullOrEmpty(user))
            {
                var userInfo = _userInformation.Users[user];
                if (userInfo == null)
                    throw new ArgumentException($"Unable to find user with name '{user}'.", nameof(user));
                userId = userInfo.Id;
            }

            // Each record becomes an <audit><record> element with code, text, jobid, user, userId
            // and an ISO 8601 round-trip ("O") time.
            var records = _baseClient.AuditTrail_GetAuditTrailAsync(dateFrom: from, dateTo: to, jobId, eventText, eventCode, userId: userId).GetAwaiter().GetResult();
            var resultXmlDoc = new XDocument();
            var recordsElement = new XElement("audit");
            foreach (var record in records)
            {
                var recordElement = new XElement("record", 
                    new XElement("code", record.EventCode),
                    new XElement("text", record.Action),
                    new XElement("jobid", record.JobId),
                    new XElement("user", record.User),
                    new XElement("userId", record.UserId),
                    new XElement("time", record.DateTime.ToString("O")));

                // Details must be XML. The children of its root element are placed under <data>
                // and the root itself is left out, so "<d><a>1</a></d>" becomes
                // <data><a>1</a></data>. Malformed details throw XmlException and abort the whole
                // result.
                if (!string.IsNullOrEmpty(record.Details))
                {
                    var dataElement = new XElement("data");
                    foreach (var child in XElement.Parse(record.Details).Elements())
                    {
                        dataElement.Add(child);
                    }
                    recordElement.Add(dataElement);
                }

                recordsElement.Add(recordElement);
            }
            resultXmlDoc.Add(recordsElement);
            return resultXmlDoc.ToString();
        }

        public IEnumerable<Models.ScheduledJobDto> GetScheduledJobs(bool includeDetails)
        {
            // The search runs as soon as this method is called, because the result is awaited
            // before Select. The mapping itself is deferred and runs again on each enumeration of
            // the returned sequence.
            var result = _baseClient.ScheduledJobs_SearchScheduledJobsAsync(
                    default, default, default, string.Empty, includeDetails).GetAwaiter()
                .GetResult().Select(originalJob =>
                {
                    var originalDetails = new Dictionary<string, object>();
                    // Configuration data is read only when it is a Json.NET token; any other shape
                    // leaves Details empty.
                    if (originalJob.ConfigurationData is JToken configurationDataToken)
                    {
                        originalDetails = configurationDataToken.ToObject<Dictionary<string, object>>();
                    }
                    var details = new Dictionary<string, string>();
                    foreach (var kvp in originalDetails)
                        details[kvp.Key] = kvp.Value?.ToString() ?? String.Empty;
                    return new Models.ScheduledJobDto
                    {
                        Id = originalJob.Id,
                        CronString = originalJob.Schedule,
                        Details = details,
                        IsLastExecution = originalJob.IsLastExecution,
                        LastExecutionTime = originalJob.LastExecutionTime,
                        NextExecutionTime = originalJob.TriggerTime,
                        StartTime = originalJob.StartTime
                    };
                });
            return result;
        }

        public string AddJob(Dictionary<string, string> settings)
        {
            // Template lookup runs first, so an unknown profile throws before the settings are
            // changed or a job is created. The settings must contain both "profile" and
            // "application", or the indexer throws KeyNotFoundException.
            var template = FindTemplate(settings);
            // This may overwrite "application" in the caller's own dictionary, and the whole
            // dictionary, "profile" included, is then sent as configuration data.
            ReplaceApplicationIfInsideStorageLocation(settings);
            try
            {
                var result = _baseClient.JobTemplates_CreateJobFromTemplateAsync(template.Id, settings).GetAwaiter()
                    .GetResult();
                return result.Id;
            }
            catch (ApiException<ProblemDetails> e) when (e.StatusCode == 422)
            {
                // The server rejects the job creation with status code 422 wenn the given parameter set is not valid, which will be thrown as an ApiException with the same status code.
                // The client can therefor pass the ApiException to their callers. The callers would have to evaluate the status code. We will wrap the exception at this point in 
                // order to have a clearer exception type which makes it clearer how to handle this crucial exception.
                throw new ApiException<ProblemDetails>($"The given configuration data was not valid. {e.Result.Title}", e.StatusCode, e.Response, e.Headers, e.Result, e);
            }
        }

        public string AddScheduledJob(string schedule, Dictionary<string, string> settings, DateTimeOffset? startAt = default)
        {
            // Prepares settings the same way AddJob does. Unlike AddJob, errors from the creation
            // call are not wrapped here and surface as the service client throws them.
            var template = FindTemplate(settings);
            ReplaceApplicationIfInsideStorageLocation(settings);

            var result = _baseClient.ScheduledJobs_CreateScheduledJobAsync(new ScheduledJobCreationDto
            {
                TemplateId = template.Id,
                Schedule = schedule,
                ConfigurationData = settings,
                StartAt = startAt,
                IsScheduleEditable = true
            }).GetAwaiter().GetResult();
            return result;
        }

        /// <summary>
        /// Both names are normalized, and the first template whose technical name ends with the
        /// normalized profile wins. "Reports/Daily" becomes "reports\daily" and matches
        /// "root\reports\daily". Because this is a plain suffix test, it also matches
        /// "root\myreports\daily".
        /// </summary>
        private JobTemplateDto FindTemplate(Dictionary<string, string> settings)
        {
            var profileName = settings["profile"];
            var normalizedProfilePath = NormalizeProfilePath(profileName);
            var template = _baseClient.JobTemplates_GetTemplatesAsync(null, true).GetAwaiter().GetResult()
                .FirstOrDefault(temp => NormalizeProfilePath(temp.TechnicalName).EndsWith(normalizedProfilePath));
            if (template == null)
                throw new ArgumentException($"Unable to find profile with name '{profileName}'.");
            return template;
        }

        private void ReplaceApplicationIfInsideStorageLocation(Dictionary<string, string> settings)
        {
            var app = settings["application"];
            // When the storage service reports failure, the original value is kept.
            var (success, path) = _storageServices.GetStorageLocationPathAsync(app).GetAwaiter().GetResult();
            if (success)
                settings["application"] = path;
        }

        public string GetResultFromDatabase(string jobId, string application, string sequence,
            string activityName, string activityPath)
        {
            // Builds a NewDataSet document with one Table element per finding, using the column
            // names sJobId, nSeverity, nCount, sSeverity, sActivity and sActivityPath.
            var resultXmlDoc = new XElement("NewDataSet");
            var findings = _baseClient.Findings_GetFindingsAsync(jobId, application, sequence, activityName, activityPath).GetAwaiter().GetResult();
            foreach (var item in findings)
            {
                resultXmlDoc.Add(new XElement("Table",
                    new XElement("sJobId", item.JobId),
                    new XElement("nSeverity", item.SeverityLevel),
                    new XElement("nCount", item.Count),
                    new XElement("sSeverity", item.SeverityName),
                    new XElement("sActivity", item.StructurePath?.Split('/').Last()),
                    new XElement("sActivityPath", item.StructurePath)
                ));
            }
            return resultXmlDoc.ToString();
        }

        public IEnumerable<Models.JobTemplateDto> GetAllowedTemplates()
        {
            // Templates that are not user-selectable are excluded. The Select below is deferred,
            // so the mapping runs on each enumeration while the service call does not repeat.
            var templates = _baseClient.JobTemplates_GetTemplatesAsync(includeNonUserSelectable: false).GetAwaiter().GetResult();
            return templates.Select(template =>
                new Models.JobTemplateDto
                {
                    Id = template.Id,
                    Name = template.Name,
                    TechnicalName = template.TechnicalName,
                    Description = template.Description,
                    Categories = template.Categories.ToArray(),
                    PreviewImage = template.PreviewImage,
                    Configurable = template.Configurable,
                    IsUserSelectable = template.IsUserSelectable
                });
        }

        public IEnumerable<Models.ReportContextDto> GetReportContextsFromDatabase(string application, string sequence, string jobDescription, string contextIdentifier)
        {
            // Contexts are fetched once here, but the mapping, including the severity list and the
            // attribute arrays, is deferred and rebuilt on each enumeration.
            var contexts = _baseClient.ReportContexts_GetContextsAsync(application, sequence, jobDescription, contextIdentifier).GetAwaiter().GetResult();
            return contexts.Select(context => new Models.ReportContextDto
            {
                JobId = context.JobId,
                TranslationContext = context.TranslationContext,
                TranslationRevision = context.TranslationRevision,
                Application = context.Application,
                Sequence = context.Sequence,
                JobDescription = context.JobDescription,
                ReportDescription = context.ReportDescription,
                BasePath = context.BasePath,
                ReportPath = context.ReportPath,
                Created = context.Created,
                Runtime = context.Runtime,
                Profile = context.Profile,
                UserId = context.UserId,
                ResultOkColor = context.ResultOkColor,
                Severities = context.Severities.Select(severity => new Models.ReportSeverityDto
                {
                    Level = severity.Level,
                    Name = severity.Name,
                    Color = severity.Color,
                    Count = severity.Count,
                }).ToList(),
                Attributes = context.Attributes.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.ToArray())
            });
        }

        public void DeleteReportContextFromDatabase(string jobId)
        {
            _baseClient.ReportContexts_DeleteReportContextAsync(jobId).GetAwaiter().GetResult();
        }

        public IEnumerable<Models.JobLogEntry> GetJobLog(string jobId, string language, int skip, int take)
        {
            // The service's activity log takes no language: the entries come with the texts it
            // stored.
            return _baseClient.Jobs_GetActivityLogAsync(jobId, skip, take).GetAwaiter().GetResult().Select(entry => entry.FromDto()).ToList();
        }

        /// <summary>
        /// Makes profile comparisons independent of slash direction and letter case, so "A/B" and
        /// "a\b" compare equal.
        /// </summary>
        private static string NormalizeProfilePath(string profilePath)
        {
            return profilePath.Replace('/', '\\').ToLower();
        }
    }

}
