/*
 * Hyperlink annotation that extends AnnotationDTO with where it points, the text it shows, and
 * font and layout flags for that text.
 */
using System;

namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    [Serializable]
    public class HyperlinkDTO : AnnotationDTO
    {
        public string TargetNodeId { get; set; }

        /// <summary>
        /// The target is a node, object and page; Destination holds a separate string form of the
        /// target.
        /// </summary>
        public string TargetObjectId { get; set; }

        /// <summary>
        /// TargetPage is a plain int, so a page that was never set reads as 0.
        /// </summary>
        public int TargetPage { get; set; }

        public string Text { get; set; }

        public string FontName { get; set; }

        public int FontSize { get; set; }

        public bool IsFontBold { get; set; }

        public bool IsFontItalic { get; set; }

        public bool RightAlign { get; set; }

        public bool IsInternal { get; set; }

        public bool HasFrame { get; set; }

        public bool TintText { get; set; }

        public string Destination { get; set; }
    }
}
