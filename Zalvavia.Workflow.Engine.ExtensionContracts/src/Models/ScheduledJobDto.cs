/*
 * Schedule of one job: a cron string, a start time and the next execution time, with details as
 * string pairs.
 */
using System;
using System.Collections.Generic;

namespace Zalvavia.Workflow.Engine.ExtensionContracts.v1.Models
{
    public class ScheduledJobDto
    {
        public string Id { get; set; }
        public string CronString { get; set; }
        public DateTimeOffset StartTime { get; set; }
        public DateTimeOffset NextExecutionTime { get; set; }
        /// <summary>
        /// Null when there is no last execution time.
        /// </summary>
        public DateTimeOffset? LastExecutionTime { get; set; }
        public bool IsLastExecution { get; set; }
        public IDictionary<string, string> Details { get; set; }
    }
}
