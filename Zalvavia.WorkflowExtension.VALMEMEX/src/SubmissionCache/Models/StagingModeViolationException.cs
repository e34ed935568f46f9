/*
 * Declares an exception type with no members of its own; its three constructors only pass an
 * optional message and inner exception to Exception.
 */
using System;

namespace Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache.Models;

public class StagingModeViolationException : Exception
{
    public StagingModeViolationException()
    {
    }

    public StagingModeViolationException(string message)
        : base(message)
    {
    }

    public StagingModeViolationException(string message, Exception inner)
        : base(message, inner)
    {
    }
}
