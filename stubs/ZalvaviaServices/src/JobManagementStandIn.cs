// Part of the stand-in for the suite's back-end services (see StandInServer): JobManagementServices
// v5 (jobs made from templates, their progress, settings, comments, archive state, audit trail,
// scheduled jobs, report contexts and findings: from the report database where the config root names
// one, see ReportDatabase).
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zalvavia.JobManagementServices.API.Client.v5;

namespace Zalvavia.StandIn.Services;

/// <summary>
/// Jobs in memory. A job is made from one of <see cref="Templates"/> with the configuration data as
/// its attributes; each change is written to the audit trail. Nothing runs the jobs: their status
/// changes only through abort and resume.
/// </summary>
public sealed class JobManagementStandIn(CoreServicesStandIn core)
{
    private readonly object _gate = new();
    private readonly Dictionary<string, JobDto> _jobs = [];
    private readonly HashSet<string> _archived = [];
    private readonly Dictionary<string, ScheduledJobSearchResultDto> _scheduledJobs = [];

    public List<JobTemplateDto> Templates { get; } = [];
    public List<JobHistoryEntryDto> AuditTrail { get; } = [];
    public Dictionary<string, List<ActivityLogEntryDto>> ActivityLogs { get; } = [];
    public Dictionary<string, IDictionary<string, ICollection<string>>> ActivityResults { get; } = [];
    public List<ReportContextDto> ReportContexts { get; } = [];
    public List<ReportStructureItemResultDto> Findings { get; } = [];

    public void Map(WebApplication app)
    {
        ServiceCall.Map(app, "api/v5/JobTemplates/GetTemplates", _gate, call => Templates.Where(t => t.IsUserSelectable || call.Bool("includeNonUserSelectable")).ToArray());
        ServiceCall.Map(app, "api/v5/JobTemplates/CreateJobFromTemplate", _gate, call =>
        {
            var template = Templates.FirstOrDefault(t => t.Id == call.Query("templateId")) ?? throw ServiceError.NotFound("Template", call.Query("templateId"));
            var configuration = call.Body<JObject>() ?? [];
            var job = new JobDto
            {
                Id = Guid.NewGuid().ToString(), CreatorId = call.UserId ?? 0, StartedBy = core.NameOf(call.UserId), JobTypeId = template.Id, TemplateName = template.Name, Created = DateTimeOffset.Now,
                Status = JobStatusDto.Pending, Description = configuration.Value<string>("application"),
                Attributes = configuration.Properties().ToDictionary(p => p.Name, p => (ICollection<string>)[p.Value.ToString()])
            };
            _jobs[job.Id] = job;
            Audit(call, job.Id, "JOB_CREATED", $"Job created from template '{template.Name}'");
            return job;
        });
        ServiceCall.Map(app, "api/v5/Jobs/GetJob", _gate, call => View(Job(call), call.Bool("includeAttributes")));
        ServiceCall.Map(app, "api/v5/Jobs/GetJobs", _gate, call =>
        {
            var status = call.Queries("status").Select(s => Enum.Parse<JobStatusDto>(s, true)).ToArray();
            var archived = call.Query("isArchived");
            var matches = _jobs.Values.Where(j =>
                    (call.Date("dateFrom") is not { } from || j.Created >= from) && (call.Date("dateTo") is not { } to || j.Created <= to)
                    && (status.Length == 0 || status.Contains(j.Status))
                    && Among(call.Queries("types"), j.JobTypeId) && Among(call.Queries("jobIds"), j.Id) && Among(call.Queries("owners"), j.AssignedToId?.ToString())
                    && (call.Query("text") is not { } text || (j.Description ?? "").Contains(text, StringComparison.OrdinalIgnoreCase))
                    && (call.Query("templateName") is not { } template || string.Equals(j.TemplateName, template, StringComparison.OrdinalIgnoreCase))
                    && (call.Query("runnerId") is not { } runner || j.RunnerId == runner)
                    && (archived == null || _archived.Contains(j.Id) == bool.Parse(archived)))
                .OrderByDescending(j => j.Created).ToArray();
            var pageSize = call.Int("pageSize") ?? int.MaxValue;
            var page = call.Int("pageIndex") ?? 0;
            return new JobListPageDto
            {
                Page = page, TotalJobs = matches.Length,
                Jobs = matches.Skip((int)Math.Min((long)page * pageSize, int.MaxValue)).Take(pageSize).Select(j => View(j, call.Bool("includeAttributes"))).ToArray()
            };
        });
        ServiceCall.Map(app, "api/v5/Jobs/PatchJob", _gate, call =>
        {
            var job = Job(call);
            var update = call.Body<JobUpdateDto>();
            job.Description = update.Description ?? job.Description;
            job.Comment = update.Comment ?? job.Comment;
            job.Progress = update.Progress ?? job.Progress;
            if (update.AssignedToId != null)
                (job.AssignedToId, job.AssignedTo) = (update.AssignedToId, core.NameOf(update.AssignedToId));
            Audit(call, job.Id, "JOB_UPDATED", "Job updated",
                new XElement("update", JObject.FromObject(update, JsonSerializer.Create(ServiceCall.Settings)).Properties().Select(p => new XElement(p.Name, p.Value.ToString()))).ToString());
            return job;
        });
        ServiceCall.Map(app, "api/v5/Jobs/GetJobAttributes", _gate, call => Job(call).Attributes);
        ServiceCall.Map(app, "api/v5/Jobs/PatchJobAttributes", _gate, call =>
        {
            var job = Job(call);
            foreach (var (key, values) in call.Body<Dictionary<string, string[]>>())
                job.Attributes[key] = values;
            Audit(call, job.Id, "JOB_ATTRIBUTES_UPDATED", "Job attributes updated");
            return job.Attributes;
        });
        ServiceCall.Map(app, "api/v5/Jobs/AbortJob", _gate, call =>
        {
            var job = Job(call);
            if (job.Status is JobStatusDto.Completed or JobStatusDto.Aborted or JobStatusDto.Faulted)
                throw new ServiceError(409, $"Job '{job.Id}' has already ended ({job.Status}).");
            job.Status = JobStatusDto.Aborted;
            job.Completed = DateTimeOffset.Now;
            Audit(call, job.Id, "JOB_ABORTED", "Job aborted");
            return null;
        });
        ServiceCall.Map(app, "api/v5/Jobs/ResumeJob", _gate, call =>
        {
            var job = Job(call);
            if (job.Status is JobStatusDto.Completed or JobStatusDto.Aborted or JobStatusDto.Faulted)
                throw new ServiceError(409, $"Job '{job.Id}' has already ended ({job.Status}).");
            foreach (var property in (call.Body<JToken>() as JObject ?? []).Properties())
                job.Attributes[property.Name] = [property.Value.ToString()];
            if (job.Status == JobStatusDto.Suspended)
                job.Status = JobStatusDto.Pending;
            Audit(call, job.Id, "JOB_RESUMED", "Job resumed");
            return null;
        });
        ServiceCall.Map(app, "api/v5/Jobs/ArchiveJob", _gate, call =>
        {
            _archived.Add(Job(call).Id);
            Audit(call, call.Query("jobId"), "JOB_ARCHIVED", "Job archived");
            return null;
        });
        ServiceCall.Map(app, "api/v5/Jobs/DeleteJob", _gate, call =>
        {
            _jobs.Remove(Job(call).Id);
            Audit(call, call.Query("jobId"), "JOB_DELETED", "Job deleted");
            return null;
        });
        ServiceCall.Map(app, "api/v5/Jobs/GetActivityLog", _gate, call =>
            (ActivityLogs.GetValueOrDefault(Job(call).Id) ?? []).Skip(call.Int("skip") ?? 0).Take(call.Int("take") ?? int.MaxValue).ToArray());
        ServiceCall.Map(app, "api/v5/Jobs/GetActivityResults", _gate, call => ActivityResults.GetValueOrDefault(Job(call).Id) ?? new Dictionary<string, ICollection<string>>());
        ServiceCall.Map(app, "api/v5/AuditTrail/GetAuditTrail", _gate, call => AuditTrail.Where(e =>
                (call.Date("dateFrom") is not { } from || e.DateTime >= from) && (call.Date("dateTo") is not { } to || e.DateTime <= to)
                && (call.Query("jobId") is not { } jobId || e.JobId == jobId) && (call.Query("eventCode") is not { } code || e.EventCode == code)
                && (call.Query("action") is not { } action || e.Action.Contains(action, StringComparison.OrdinalIgnoreCase))
                && (call.Query("text") is not { } text || (e.Action + e.Details).Contains(text, StringComparison.OrdinalIgnoreCase))
                && (call.Int("userId") is not { } userId || e.UserId == userId))
            .ToArray());
        ServiceCall.Map(app, "api/v5/ScheduledJobs/CreateScheduledJob", _gate, call =>
        {
            var request = call.Body<ScheduledJobCreationDto>();
            var template = Templates.FirstOrDefault(t => t.Id == request.TemplateId) ?? throw ServiceError.NotFound("Template", request.TemplateId);
            var id = string.IsNullOrEmpty(request.Id) ? Guid.NewGuid().ToString() : request.Id;
            _scheduledJobs[id] = new ScheduledJobSearchResultDto
            {
                Id = id, Title = template.Name, Categories = template.Categories, Schedule = request.Schedule, Comment = request.Comment,
                // Without a time zone in the request the schedule is reckoned in the service's own.
                TimeZone = request.TimeZone ?? TimeZoneInfo.Local.Id,
                IsEditable = request.IsScheduleEditable, IsActive = true, UserId = call.UserId ?? 0, StartTime = request.StartAt ?? DateTimeOffset.Now,
                TriggerTime = request.StartAt ?? DateTimeOffset.Now, ConfigurationData = JToken.FromObject(request.ConfigurationData ?? new object())
            };
            Audit(call, id, "SCHEDULED_JOB_CREATED", $"Scheduled job created from template '{template.Name}'");
            return id;
        });
        ServiceCall.Map(app, "api/v5/ScheduledJobs/SearchScheduledJobs", _gate, call => _scheduledJobs.Values
            .Where(j => call.Query("searchText") is not { Length: > 0 } text || $"{j.Title} {j.Comment}".Contains(text, StringComparison.OrdinalIgnoreCase)).ToArray());
        ServiceCall.Map(app, "api/v5/ScheduledJobs/DeleteScheduledJob", _gate, call =>
            _scheduledJobs.Remove(call.Query("jobId")) ? null : throw ServiceError.NotFound("Scheduled job", call.Query("jobId")));
        // Where the config root names a report database, the report routes answer from it (ReportDatabase).
        ServiceCall.Map(app, "api/v5/ReportContexts/GetContexts", _gate, call => ReportDatabase.Configured() is { } database
            ? database.GetContexts(call.Query("application"), call.Query("sequence"), call.Query("jobDescription"), call.Query("context"))
            : ReportContexts.Where(c =>
                Matches(call.Query("application"), c.Application) && Matches(call.Query("sequence"), c.Sequence)
                && Matches(call.Query("jobDescription"), c.JobDescription) && Matches(call.Query("context"), c.TranslationContext))
            .ToArray());
        ServiceCall.Map(app, "api/v5/ReportContexts/DeleteReportContext", _gate, call =>
        {
            if (ReportDatabase.Configured() is { } database)
                database.DeleteContext(call.Query("reportContextId"));
            else
                ReportContexts.RemoveAll(c => c.JobId == call.Query("reportContextId"));
            return null;
        });
        ServiceCall.Map(app, "api/v5/Findings/GetFindings", _gate, call => ReportDatabase.Configured() is { } database
            ? database.GetFindings(call.Query("jobId"), call.Query("application"), call.Query("sequence"), call.Query("structureName"), call.Query("structurePath"))
            : Findings.Where(f =>
                Matches(call.Query("jobId"), f.JobId) && Matches(call.Query("structurePath"), f.StructurePath))
            .ToArray());
    }

    /// <summary>A job that another service ran and finished (e.g. a docuBridge import); returns its id.</summary>
    public string AddEndedJob(string typeId, string description, int? userId, IDictionary<string, ICollection<string>> results)
    {
        lock (_gate)
        {
            var now = DateTimeOffset.Now;
            var job = new JobDto
            {
                Id = Guid.NewGuid().ToString(), CreatorId = userId ?? 0, StartedBy = core.NameOf(userId), JobTypeId = typeId, Description = description,
                Created = now, Started = now, Completed = now, Status = JobStatusDto.Completed, Attributes = new Dictionary<string, ICollection<string>>()
            };
            _jobs[job.Id] = job;
            ActivityResults[job.Id] = results;
            AuditTrail.Add(new JobHistoryEntryDto { JobId = job.Id, EventCode = "JOB_COMPLETED", Action = description, UserId = userId, User = job.StartedBy, DateTime = now });
            return job.Id;
        }
    }

    private JobDto Job(ServiceCall call) => _jobs.GetValueOrDefault(call.Query("jobId") ?? "") ?? throw ServiceError.NotFound("Job", call.Query("jobId"));

    /// <summary>A copy of the job as the service sends it: with attributes only when asked for.</summary>
    private static JobDto View(JobDto job, bool includeAttributes)
    {
        var view = JObject.FromObject(job).ToObject<JobDto>();
        view.Attributes = includeAttributes ? job.Attributes : null;
        return view;
    }

    private void Audit(ServiceCall call, string jobId, string eventCode, string action, string details = null)
    {
        AuditTrail.Add(new JobHistoryEntryDto { JobId = jobId, EventCode = eventCode, Action = action, UserId = call.UserId, User = core.NameOf(call.UserId), DateTime = DateTimeOffset.Now, Details = details });
    }

    private static bool Among(string[] filter, string value) => filter.Length == 0 || filter.Contains(value);

    internal static bool Matches(string filter, string value) => filter == null || string.Equals(filter, value, StringComparison.OrdinalIgnoreCase);
}
