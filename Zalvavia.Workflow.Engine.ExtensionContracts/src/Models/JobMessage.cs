/*
 * Abstract base giving each job message, such as JobLogEntry, a timestamp.
 */
using System;

namespace Zalvavia.Workflow.Engine.ExtensionContracts.v1.Models
{
    public abstract class JobMessage
    {
        public DateTimeOffset TimeStamp { get; set; }
    }
}
