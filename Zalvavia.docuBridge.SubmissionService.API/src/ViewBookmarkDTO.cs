namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    /// <summary>
    /// Serializeable combination class of ViewItem and Bookmark
    /// </summary>
    public class ViewBookmarkDTO : ViewItemDTO
    {
        /// <summary>
        /// Initializes ViewBookmarkDTO instance
        /// </summary>
        public ViewBookmarkDTO()
        {
        }

        /// <summary>
        /// Initializes ViewBookmarkDTO instance
        /// </summary>
        public ViewBookmarkDTO(BookmarkDTO bookmark)
        {
            // Stores the reference as given. No null check is made, so a null bookmark yields a
            // view item without a bookmark.
            this.Bookmark = bookmark;
        }


        /// <summary>
        /// Gets or sets the serialized bookmark
        /// </summary>
        public BookmarkDTO Bookmark { get; set; }
        /// <summary>
        /// Op-code of the bookmark item, mirroring ViewNodeDTO.Code.
        /// </summary>
        public ECodeDTO Code { get; set; }
    }
}
