/*
 * Fixed GUIDs that give each job handling action its identity. The actions' Id properties return
 * one of these fields converted to a string.
 */
using System;

namespace Zalvavia.Workflow.Extension.JobHandling
{
    /// <summary>
    /// Guid.ToString() with no format gives the hyphenated lowercase form without braces, so that
    /// is the text an Id property reports, whatever braces appear in the literals.
    /// </summary>
    public static class ActionIds
    {
        /// <summary>
        /// The fields are static readonly because a Guid cannot be a constant. Changing a value
        /// changes the Id of the action that uses it, and two fields with the same value would give
        /// two actions the same Id.
        /// </summary>
        public static readonly Guid AbortJob = new("{31BD87D4-2A04-4784-98A8-C8BF746CC690}");
        public static readonly Guid ArchiveJob = new("{EE1CAAF8-AE05-45EE-82E8-460BDC8BDE3D}");
        public static readonly Guid DeleteRemovedJob = new("{614D677D-DF76-42EE-ACDA-F25984618ED4}");
        public static readonly Guid GetAllowedJobTemplates = new("{60DE0FE1-B63D-448D-967C-460908FB4286}");
        public static readonly Guid GetAuditTrailRecords = new("{6B80341A-B244-4D3A-A965-32A6CAE49430}");
        public static readonly Guid GetJobProgress = new("{EF2B33D5-61AA-4448-A65E-61F506DF9D3C}");
        public static readonly Guid GetJobSetting = new("{2192E9BB-07BD-4277-AA94-77B1165AE5A7}");
        public static readonly Guid GetResultsOnTheFly = new("{C49B28E8-1382-478A-A22E-6BF579E5B28E}");
        public static readonly Guid GetScheduledJobs = new("{F9D1B273-2D03-4769-A4D4-6C6D991A5D5F}");
        public static readonly Guid GetVariableFromAnotherJob = new("{6810F3DE-E18E-42E1-90EB-104ED4CD0F45}");
        public static readonly Guid RemoveJob = new("{D826A926-63A1-4BA3-87CE-95299EC6E6D3}");
        public static readonly Guid ResumeJob = new("{A1808278-E1FC-4453-8A2E-3FC9812E0D61}");
        public static readonly Guid SearchJob = new("{2FEB1855-44A6-4A41-B98A-E00E8C1BF26E}");
        public static readonly Guid SetJobComment = new("{3C4C600C-2C95-4879-A404-D88CFAB129B5}");
        public static readonly Guid SetJobUser = new("{044141F3-1A8D-426E-8313-D7C658F42C8D}");
        public static readonly Guid StartJob = new("{420E82EF-382F-4CAB-A1ED-CCF10F18C033}");
        public static readonly Guid UpdateJobProgress = new("{46EEA4EC-81F9-4D46-961F-F1FD81436F17}");
        public static readonly Guid UpdateJobSetting = new("{7AB8727E-FDB2-427F-BA37-14B2DD5301A5}");
        public static readonly Guid UpdateVariableInAnotherJob = new("{24929783-9CE0-4784-AB80-7C3636FFCF0B}");
    }
}
