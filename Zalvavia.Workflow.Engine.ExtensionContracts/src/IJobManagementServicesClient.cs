/*
 * Client for a job management service: it creates, schedules, queries, updates, resumes, aborts,
 * archives and removes jobs, and reads job logs, audit trail records, stored results and report
 * contexts. Most calls address a job by a string id, job settings travel as string-keyed string
 * dictionaries, and several queries return plain strings rather than typed objects.
 */
using System;
using System.Collections.Generic;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Models;

namespace Zalvavia.Workflow.Engine.ExtensionContracts.v1
{
    public interface IJobManagementServicesClient
    {
        string GetResultFromDatabase(string jobId, string application, string sequence, string activityName, string activityPath);
        void SetProgress(string jobId, string progress);
        string GetJobProgress(string jobId);
        string GetJobResults(string jobId);
        void SetComment(string jobId, string comment);
        Dictionary<string, string> GetJob(string jobId);
        /// <summary>
        /// Filters combine a date range with text filters, status filters, job types and a runner
        /// id; a null limit passes no cap. Each job in the outer dictionary has the same string
        /// dictionary shape that GetJob returns.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> GetJobs(DateTimeOffset fromDate, DateTimeOffset toDate, Dictionary<string, string> dicTextFilters, IEnumerable<string> statusFilters, int? limit, IEnumerable<string> jobTypes, string runnerId);
        void SetUser(string jobId, int? userId, string userName);
        void UpdateJobSetting(string jobId, string key, string value);
        string AddJob(Dictionary<string, string> settings);
        /// <summary>
        /// Unlike AddJob, this takes a schedule string; startAt is optional and null by default.
        /// </summary>
        string AddScheduledJob(string schedule, Dictionary<string, string> settings, DateTimeOffset? startAt = null);
        void ResumeJob(string jobId, string data);
        void AbortJob(string jobId);
        void ArchiveJob(string jobId);
        void RemoveScheduledJob(string jobId);
        void RemoveJob(string jobId);
        string GetAuditTrailRecords(string eventCode, string eventText, string jobId, int? userId, string user, DateTimeOffset from, DateTimeOffset to);
        IEnumerable<ScheduledJobDto> GetScheduledJobs(bool includeDetails);
        IEnumerable<JobTemplateDto> GetAllowedTemplates();
        IEnumerable<ReportContextDto> GetReportContextsFromDatabase(string application, string sequence, string jobDescription, string contextIdentifier);
        void DeleteReportContextFromDatabase(string jobId);
        /// <summary>
        /// Entries are paged: skip entries are passed over and at most take are requested, so skip
        /// 20 with take 10 asks for the third page of ten.
        /// </summary>
        IEnumerable<JobLogEntry> GetJobLog(string jobId, string language, int skip, int take);
    }
}
