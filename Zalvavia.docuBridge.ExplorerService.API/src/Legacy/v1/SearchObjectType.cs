/*
 * Bit flags for the object types a search covers; composites OR the single bits, so All is 1|6|56
 * = 63 and Default is 1|2|16 = 19.
 */
using System;

namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    [Flags]
    public enum SearchObjectType
    {
        None = 0,
        SimpleObject = 1,
        Submission = 2,
        SubmissionTemplate = 4,
        AnySubmission = Submission | SubmissionTemplate,
        RootSearch = 8,
        Search = 16,
        ApplicationView = 32,
        AnySearch = RootSearch | Search | ApplicationView,
        All = SimpleObject | AnySubmission | AnySearch,
        Default = SimpleObject | Submission | Search
    }
}
