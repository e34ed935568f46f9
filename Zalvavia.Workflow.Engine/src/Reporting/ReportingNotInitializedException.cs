using System;

namespace Zalvavia.Workflow.Engine.Reporting
{
    /// <summary>
    /// Raised when report data is asked for before the reporting was initialized.
    /// </summary>
    public class ReportingNotInitializedException : Exception
    {
        public ReportingNotInitializedException(string message) : base(message)
        {
        }
    }
}
