/*
 * Exception type that adds no data of its own; its three constructors pass a message and an
 * optional inner exception to Exception.
 */
using System;

namespace ZALVAVIA.eValidator.SubmissionCache.Models
{
    public class StagingModeViolationException : Exception
    {
        public StagingModeViolationException()
        {
        }

        public StagingModeViolationException(string message) : base(message)
        {
        }

        public StagingModeViolationException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
