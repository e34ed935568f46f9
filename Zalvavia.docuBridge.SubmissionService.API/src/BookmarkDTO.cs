namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    /// <summary>
    /// Bookmark of the submission tree. It is sent with discriminator key BookmarkDTO.
    /// </summary>
    public class BookmarkDTO : NodeAndBookmarkBaseDTO
    {
    }
}
