
namespace Zalvavia.JobManagementServices.API.Client.v5
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.5.0.0 (NJsonSchema v11.4.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class FormatDto 
    {
        /// <summary>
        /// Definition of how the values are represented in technical sytems.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("parse", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Parse
        { get; set; }
    
        /// <summary>
        /// Definition of how the values are represented in user interfaces.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("display", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Display
        { get; set; }
    
        /// <summary>
        /// (Normalized Parse specific) Normalization of the value to the minimum length with which the parsing should be carried out.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("minimumIntegerDigits", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string MinimumIntegerDigits
        { get; set; }
    
        /// <summary>
        /// (Normalized Parse specific) Normalization of the value to be parsed, so that the value has a defined number of post-decimal points and is fully filled with 0.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("minimumFractionDigits", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string MinimumFractionDigits
        { get; set; }
    
        public string ToJson() 
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
    
        public static FormatDto FromJson(string data) 
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<FormatDto>(data);
        }
    }
}
namespace Zalvavia.JobManagementServices.API.Client.v5
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.5.0.0 (NJsonSchema v11.4.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class JobTemplateAclInfoDto : JobTemplateAclBaseDto 
    {
        /// <summary>
        /// ID of the job template acl.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("id", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Id
        { get; set; }
    
        public new string ToJson() 
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
    
        public static new JobTemplateAclInfoDto FromJson(string data) 
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<JobTemplateAclInfoDto>(data);
        }
    }
}
namespace Zalvavia.JobManagementServices.API.Client.v5
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.5.0.0 (NJsonSchema v11.4.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public abstract class JobTemplateAclBaseDto 
    {
        /// <summary>
        /// Name of the job template acl.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("name", Required = Newtonsoft.Json.Required.Always)]
        public string Name { get; set; }
    
        /// <summary>
        /// Description of the job template acl.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("description", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Description
        { get; set; }
    
        /// <summary>
        /// Pattern that the job template must match to be managed.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("pattern", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Pattern
        { get; set; }
    
        public string ToJson() 
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
    
        public static JobTemplateAclBaseDto FromJson(string data) 
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<JobTemplateAclBaseDto>(data);
        }
    }
}
namespace Zalvavia.JobManagementServices.API.Client.v5
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.5.0.0 (NJsonSchema v11.4.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class JobTemplateAclDto : JobTemplateAclInfoDto 
    {
        /// <summary>
        /// List of subjects which specify the roles and users for job template ACL .
        /// </summary>
        [Newtonsoft.Json.JsonProperty("subjects", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<SubjectDto> Subjects
        { get; set; }
    
        public new string ToJson() 
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
    
        public static new JobTemplateAclDto FromJson(string data) 
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<JobTemplateAclDto>(data);
        }
    }
}
namespace Zalvavia.JobManagementServices.API.Client.v5
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.5.0.0 (NJsonSchema v11.4.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class SubjectDto : SubjectUpdateDto 
    {
        /// <summary>
        /// Name of the subject.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("subjectName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string SubjectName
        { get; set; }
    
        /// <summary>
        /// Description of the subject.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("subjectDescription", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string SubjectDescription
        { get; set; }
    
        public new string ToJson() 
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
    
        public static new SubjectDto FromJson(string data) 
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<SubjectDto>(data);
        }
    }
}
namespace Zalvavia.JobManagementServices.API.Client.v5
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.5.0.0 (NJsonSchema v11.4.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class SubjectUpdateDto 
    {
        /// <summary>
        /// Type of the subject.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("subjectType", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public SubjectTypeDto SubjectType
        { get; set; }
    
        /// <summary>
        /// Subject id of the role/user.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("subjectId", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int SubjectId
        { get; set; }
    
        public string ToJson() 
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
    
        public static SubjectUpdateDto FromJson(string data) 
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<SubjectUpdateDto>(data);
        }
    }
}
namespace Zalvavia.JobManagementServices.API.Client.v5
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.5.0.0 (NJsonSchema v11.4.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class JobTemplateAclUpdateDto : JobTemplateAclBaseDto 
    {
        /// <summary>
        /// List of subjects which specify the roles and users for job template ACL .
        /// </summary>
        [Newtonsoft.Json.JsonProperty("subjects", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<SubjectUpdateDto> Subjects
        { get; set; }
    
        public new string ToJson() 
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
    
        public static new JobTemplateAclUpdateDto FromJson(string data) 
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<JobTemplateAclUpdateDto>(data);
        }
    }
}
namespace Zalvavia.JobManagementServices.API.Client.v5
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.5.0.0 (NJsonSchema v11.4.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class JobListPageDto 
    {
        /// <summary>
        /// Page number of the list.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("page", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Page
        { get; set; }
    
        /// <summary>
        /// Total amount of jobs belonging to the list.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("totalJobs", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int TotalJobs
        { get; set; }
    
        /// <summary>
        /// List of job list entries.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("jobs", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<JobDto> Jobs
        { get; set; }
    
        /// <summary>
        /// Boolean if the filter was set too broad. In this case empty jobs list will be returned. Filter should be used differently or split into several smaller queries.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("usersFilterToBroad", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool UsersFilterToBroad
        { get; set; }
    
        public string ToJson() 
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
    
        public static JobListPageDto FromJson(string data) 
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<JobListPageDto>(data);
        }
    }
}
namespace Zalvavia.JobManagementServices.API.Client.v5
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.5.0.0 (NJsonSchema v11.4.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class Ordering 
    {
        /// <summary>
        /// Column that should be used to sort the list.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("column", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public OrderingColumn Column
        { get; set; }
    
        /// <summary>
        /// Sort order (ascending/descending).
        /// </summary>
        [Newtonsoft.Json.JsonProperty("ascending", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool Ascending
        { get; set; }
    
        public string ToJson() 
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
    
        public static Ordering FromJson(string data) 
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<Ordering>(data);
        }
    }
}
namespace Zalvavia.JobManagementServices.API.Client.v5
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.5.0.0 (NJsonSchema v11.4.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class JobPermissionDto : SubjectDto 
    {
        /// <summary>
        /// Assigned permission.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("permission", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public JobPermissionsDto Permission
        { get; set; }
    
        public new string ToJson() 
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
    
        public static new JobPermissionDto FromJson(string data) 
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<JobPermissionDto>(data);
        }
    }
}
namespace Zalvavia.JobManagementServices.API.Client.v5
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.5.0.0 (NJsonSchema v11.4.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class JobPermissionUpdateDto : SubjectUpdateDto 
    {
        /// <summary>
        /// Assigned permission.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("permission", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public JobPermissionsDto Permission
        { get; set; }
    
        public new string ToJson() 
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
    
        public static new JobPermissionUpdateDto FromJson(string data) 
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<JobPermissionUpdateDto>(data);
        }
    }
}
namespace Zalvavia.JobManagementServices.API.Client.v5
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.5.0.0 (NJsonSchema v11.4.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class ActivityLogEntryDto 
    {
        /// <summary>
        /// Timestamp of log entry
        /// </summary>
        [Newtonsoft.Json.JsonProperty("timeStamp", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset TimeStamp
        { get; set; }
    
        /// <summary>
        /// Level of the log entry.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("level", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ActivityLogLevelDto Level
        { get; set; }
    
        /// <summary>
        /// Reference to the activity where the log-entry originated from.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("activityId", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ActivityId
        { get; set; }
    
        /// <summary>
        /// Catalog name containing the message describing the log entry.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("activityCatalog", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ActivityCatalog
        { get; set; }
    
        /// <summary>
        /// Type of the activity contained in the catalog describing the log entry.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("activityType", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ActivityType
        { get; set; }
    
        /// <summary>
        /// Message key of the message describing the log entry.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("messageId", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string MessageId
        { get; set; }
    
        /// <summary>
        /// Message describing the log entry
        /// </summary>
        [Newtonsoft.Json.JsonProperty("message", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Message
        { get; set; }
    
        /// <summary>
        /// List of message parameters to be used inside the message key.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("messageParams", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<string> MessageParams
        { get; set; }
    
        /// <summary>
        /// Link to the detailed log entry
        /// </summary>
        [Newtonsoft.Json.JsonProperty("link", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Link
        { get; set; }
    
        /// <summary>
        /// In case there is an error included within the log entry, the error is listed within this field. Normally this field is empty.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("error", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Error
        { get; set; }
    
        public string ToJson() 
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
    
        public static ActivityLogEntryDto FromJson(string data) 
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<ActivityLogEntryDto>(data);
        }
    }
}
namespace Zalvavia.JobManagementServices.API.Client.v5
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.5.0.0 (NJsonSchema v11.4.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class ScheduledJobDto 
    {
        /// <summary>
        /// JobId of the scheduled job.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("id", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Id
        { get; set; }
    
        /// <summary>
        /// Categories of the scheduled job.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("categories", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<string> Categories
        { get; set; }
    
        /// <summary>
        /// Title of the job template of the scheduled job.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("title", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Title
        { get; set; }
    
        /// <summary>
        /// The time when the job is triggered for the first time.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("triggerTime", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset TriggerTime
        { get; set; }
    
        /// <summary>
        /// The time zone in which the scheduling is calculated.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("timeZone", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string TimeZone
        { get; set; }
    
        /// <summary>
        /// The schedule as CRON expression.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("schedule", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Schedule
        { get; set; }
    
        /// <summary>
        /// Boolean if the job is repeated.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("isRecurring", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool IsRecurring
        { get; set; }
    
        /// <summary>
        /// Boolean if the scheduling of the job can be updated.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("isEditable", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool IsEditable
        { get; set; }
    
        /// <summary>
        /// Description of the schedule of the job.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("scheduleDescription", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ScheduleDescription
        { get; set; }
    
        /// <summary>
        /// Comment of the user on a modification of the job schedule.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("comment", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Comment
        { get; set; }
    
        /// <summary>
        /// ID of the user creating the job.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("userId", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int UserId
        { get; set; }
    
        /// <summary>
        /// ID of the user whom the job is assigned to.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("assignedUserId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? AssignedUserId
        { get; set; }
    
        /// <summary>
        /// Boolean if the job is active or inactive.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("isActive", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool IsActive
        { get; set; }
    
        public string ToJson() 
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
    
        public static ScheduledJobDto FromJson(string data) 
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<ScheduledJobDto>(data);
        }
    }
}
namespace Zalvavia.JobManagementServices.API.Client.v5
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.5.0.0 (NJsonSchema v11.4.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class JobDetailsDto 
    {
        /// <summary>
        /// List of 'Area'-object containing all configurable Fields/EntryFields of the job template.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("details", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<AreaDto> Details
        { get; set; }
    
        /// <summary>
        /// Possible job actions (Start or Schedule) for the job template.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("actions", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore, ItemConverterType = typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public System.Collections.Generic.ICollection<JobActionTypeDto> Actions
        { get; set; }
    
        public string ToJson() 
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
    
        public static JobDetailsDto FromJson(string data) 
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<JobDetailsDto>(data);
        }
    }
}
namespace Zalvavia.JobManagementServices.API.Client.v5
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.5.0.0 (NJsonSchema v11.4.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class ScheduledJobCreationDto 
    {
        /// <summary>
        /// Job ID
        /// </summary>
        [Newtonsoft.Json.JsonProperty("id", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Id
        { get; set; }
    
        /// <summary>
        /// ID of the job template used.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("templateId", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string TemplateId
        { get; set; }
    
        /// <summary>
        /// Free text description of this job as entered by user when scheduling.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("description", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Description
        { get; set; }
    
        /// <summary>
        /// Free text comment by user.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("comment", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Comment
        { get; set; }
    
        /// <summary>
        /// Configuration data as dictionary.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("configurationData", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public object ConfigurationData
        { get; set; }
    
        /// <summary>
        /// Timezone.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("timeZone", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string TimeZone
        { get; set; }
    
        /// <summary>
        /// Cron schedule string.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("schedule", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Schedule
        { get; set; }
    
        /// <summary>
        /// Flag whether it is possible to change the schedule of this job.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("isScheduleEditable", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool IsScheduleEditable
        { get; set; }
    
        /// <summary>
        /// Human-friendly description of this job's schedule.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("scheduleDescription", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ScheduleDescription
        { get; set; }
    
        /// <summary>
        /// Timestamp for the create of a new scheduled job.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("startAt", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Nullable<System.DateTimeOffset> StartAt
        { get; set; }
    
        public string ToJson() 
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
    
        public static ScheduledJobCreationDto FromJson(string data) 
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<ScheduledJobCreationDto>(data);
        }
    }
}
namespace Zalvavia.JobManagementServices.API.Client.v5
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.5.0.0 (NJsonSchema v11.4.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class JobDuplicationInformationDto 
    {
        /// <summary>
        /// The template ID of then job
        /// </summary>
        [Newtonsoft.Json.JsonProperty("templateId", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string TemplateId
        { get; set; }
    
        /// <summary>
        /// The configuartion data of the job
        /// </summary>
        [Newtonsoft.Json.JsonProperty("configurationData", Required = Newtonsoft.Json.Required.AllowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.IDictionary<string, object> ConfigurationData
        { get; set; }
    
        /// <summary>
        /// The Time zone of the job
        /// </summary>
        [Newtonsoft.Json.JsonProperty("timeZone", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string TimeZone
        { get; set; }
    
        /// <summary>
        /// The Schedule of the job
        /// </summary>
        [Newtonsoft.Json.JsonProperty("schedule", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Schedule
        { get; set; }
    
        /// <summary>
        /// The Schedule description of the job
        /// </summary>
        [Newtonsoft.Json.JsonProperty("scheduleDescription", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ScheduleDescription
        { get; set; }
    
        public string ToJson() 
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
    
        public static JobDuplicationInformationDto FromJson(string data) 
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<JobDuplicationInformationDto>(data);
        }
    }
}
namespace Zalvavia.JobManagementServices.API.Client.v5
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.5.0.0 (NJsonSchema v11.4.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class ScheduledJobUpdateDto 
    {
        /// <summary>
        /// New time zone of the job schedule.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("newTimeZone", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string NewTimeZone
        { get; set; }
    
        /// <summary>
        /// New schedule of the job in cron-syntax.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("newSchedule", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string NewSchedule
        { get; set; }
    
        /// <summary>
        /// Readable description of the schedule of the job.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("newScheduleDescription", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string NewScheduleDescription
        { get; set; }
    
        /// <summary>
        /// Comment of the user on a modification of the job schedule.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("comment", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Comment
        { get; set; }
    
        public string ToJson() 
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
    
        public static ScheduledJobUpdateDto FromJson(string data) 
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<ScheduledJobUpdateDto>(data);
        }
    }
}
