using System;

namespace Zalvavia.Workflow.Engine.Reporting
{
    /// <summary>
    /// Raised when a report is asked for from the database while no report storage is available.
    /// </summary>
    public class ReportStorageNotAvailableException : Exception
    {
        public ReportStorageNotAvailableException(string message) : base(message)
        {
        }
    }
}
