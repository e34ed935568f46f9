/*
 * Request body for copying content from the node named by SourceNodeId, with one flag per kind of
 * extra to carry along: links, notes, color markers and bookmarks.
 */
namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    public class CopyContentRequestDTO
    {
        public string SourceNodeId { get; set; }

        public ViewDataDTO SourceViewData { get; set; }

        public bool CopyLinks { get; set; }

        public bool CopyNotes { get; set; }

        public bool CopyColormarker { get; set; }

        public bool CopyBookmarks { get; set; }
    }
}
