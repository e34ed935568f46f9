/*
 * Defines the kinds of submission cache as combinable bit flags.
 */
using System;

namespace Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache
{
    /// <summary>
    /// Each value is a distinct power of two, so Local | Database gives 3 and each flag can still
    /// be tested separately.
    /// </summary>
    [Flags]
    public enum SubmissionCacheType
    {
        Local = 1,
        Database = 2,
        ResetApplication = 4
    }
}
