/*
 * Defines an exception that carries an EngineAuthorizationExceptionReason, so a handler can branch
 * on Reason instead of parsing the message.
 */
using System;

namespace Zalvavia.Workflow.Common.Configuration
{
    public enum EngineAuthorizationExceptionReason
    {
        VersionFileInvalid,
        VersionNotAvailable,
        CallerNotRegistered,
        RequiresOtherLicense
    }

    public class EngineAuthorizationException : Exception
    {
        public EngineAuthorizationExceptionReason Reason { get; }

        /// <summary>
        /// Every constructor sets Reason. This one passes no message, so Message is the default
        /// text that Exception supplies.
        /// </summary>
        public EngineAuthorizationException(EngineAuthorizationExceptionReason reason)
        {
            Reason = reason;
        }

        public EngineAuthorizationException(EngineAuthorizationExceptionReason reason, string message)
            : base(message)
        {
            Reason = reason;
        }

        public EngineAuthorizationException(EngineAuthorizationExceptionReason reason, string message, Exception innerException)
            : base(message, innerException)
        {
            Reason = reason;
        }
    }
}
