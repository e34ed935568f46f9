using System;

namespace Zalvavia.Workflow.Common.Exceptions
{
    /// <summary>
    /// Thrown by the stand-in clients used when no Foundation (back-end services) is installed,
    /// so a feature that needs the back end fails with a clear message.
    /// </summary>
    public class MissingFoundationException : Exception
    {
        public MissingFoundationException()
            : base("This function requires the Foundation back-end services, which are not available.")
        {
        }
    }
}
