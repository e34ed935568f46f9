/*
 * Folder extended with part settings: code, outline numbering, pagination, link and bookmark
 * modes, file reuse, volume splitting limits, print settings and publishing flags.
 */
using System.Collections.Generic;
using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;

namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    public class PartDTO : FolderDTO
    {
        /// <summary>
        /// Stays null until OutlineNumbering is first read.
        /// </summary>
        private IList<OutlineNumberingDefDTO> _outlineNumbering;

        public ECodeDTO Code { get; set; }

        public IList<OutlineNumberingDefDTO> OutlineNumbering
        {
            // The first read creates and stores an empty list, so the getter never returns null.
            // Assigning null resets it to that state.
            get { return _outlineNumbering ?? (_outlineNumbering = new List<OutlineNumberingDefDTO>()); }
            set { _outlineNumbering = value; }
        }

        public string Title { get; set; }

        public string DefinedPage { get; set; }

        public PaginationMode Pagination { get; set; }

        public int ModuleLevel { get; set; }

        public BookmarkHandlingMode BookmarkMode { get; set; }

        public HyperlinkHandlingMode LinkMode { get; set; }

        public PublishFileReuseMode FileReuseMode { get; set; }

        public bool AllowVersionUpdate { get; set; }

        /// <summary>
        /// The volume level, size and tolerance are plain ints with no range checks here, so 0 is
        /// their unset value.
        /// </summary>
        public int ForceVolumeOnLevel { get; set; }

        public int MaxVolumeSize { get; set; }

        public int VolumeSizeTolerance { get; set; }

        public bool VolumeNoByModule { get; set; }

        public string VolumeText { get; set; }

        public PrintSettingsDTO PrintSettings { get; set; }

        public string NodeTitleExpression { get; set; }

        public bool CopyOnPublish { get; set; }

        public bool UsePdfDestinations { get; set; }

        public bool CanFullTextSearch { get; set; }

        public bool UseDocumentPermissions { get; set; }

        public bool IsInitial { get; set; }

        /// <summary>
        /// Ids of related group members; null until assigned.
        /// </summary>
        public string[] RelatedGroupMemberIds { get; set; }

        public AutoUpdateVersionMode AutoUpdateVersion { get; set; }
    }
}
