/*
 * Data used when importing submissions: exchange summaries of an application and its submissions,
 * index file entries, a preview result and the import request itself. The preview holds detected
 * general and regional formats and versions, plus an error message. Both the preview and the
 * request keep attribute presets in a list that is created on demand, so callers can add presets
 * without assigning a list first.
 */
using System;
using System.Collections.Generic;
using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;

namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    /// <summary>
    /// One submission in an exchange listing; State is a raw int rather than an enum.
    /// </summary>
    public class ExchangeSubmissionInfoDTO
    {
        public string FolderId { get; set; }

        public int Generation { get; set; }

        public string Description { get; set; }

        public bool IsTemplate { get; set; }

        /// <summary>
        /// No mapping from these int values to named states is defined in this type.
        /// </summary>
        public int State { get; set; }
    }

    public class ExchangeApplicationInfoDTO
    {
        public string DocumentId { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Submissions is null until assigned.
        /// </summary>
        public List<ExchangeSubmissionInfoDTO> Submissions { get; set; }
    }

    public class IndexFileDTO
    {
        public string Path { get; set; }

        public string Format { get; set; }

        public string MD5 { get; set; }

        public bool Licensed { get; set; }
    }

    public class SubmissionImportPreviewDTO
    {
        /// <summary>
        /// The backing field stays null until AttributePresets is first read.
        /// </summary>
        private List<AttributeDTO> _attributePresets;

        public string Path { get; set; }

        public List<AttributeDTO> AttributePresets
        {
            // The first read creates and stores an empty list, so the getter never returns null.
            // Assigning null clears the field, and the next read creates a fresh empty list.
            get => _attributePresets ?? (_attributePresets = new List<AttributeDTO>());
            set => _attributePresets = value;
        }

        public string EnforceVersionNo { get; set; }

        public string GeneralFormat { get; set; }

        public string GeneralVersion { get; set; }

        public string RegionalFormat { get; set; }

        public string RegionalVersion { get; set; }

        public string ErrorMessage { get; set; }
    }

    public class ImportSubmissionDTO
    {
        private List<AttributeDTO> _attributePresets;
        /// <summary>
        /// With no explicit setting, hyperlinks are included and bookmarks are not, because the
        /// bookmarks field keeps its default of false.
        /// </summary>
        private bool _includeHyperlinks = true;
        private bool _includeBookmarks;

        public string Path { get; set; }

        public List<AttributeDTO> AttributePresets
        {
            // Same lazy pattern as the preview: the getter creates the list once and never returns
            // null.
            get => _attributePresets ?? (_attributePresets = new List<AttributeDTO>());
            set => _attributePresets = value;
        }

        [Obsolete("Set folder's XLK attribute instead.")]
        public bool IncludeHyperlinks
        {
            get => _includeHyperlinks;
            set => _includeHyperlinks = value;
        }
        [Obsolete("Set folder's XBK attribute instead.")]
        public bool IncludeBookmarks
        {
            get => _includeBookmarks;
            set => _includeBookmarks = value;
        }

        /// <summary>
        /// The remaining request flags and strings have no defaults here: false or null unless the
        /// caller sets them.
        /// </summary>
        public bool SetAsCurrentVersion { get; set; }

        public string AsChildApplication { get; set; }

        public string AsChildSequence { get; set; }

        public bool ArchiveToCMS { get; set; }
    }
}
