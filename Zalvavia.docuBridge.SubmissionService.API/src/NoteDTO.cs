/*
 * Note annotation that extends AnnotationDTO with text, subject, open state, font styling, a note
 * state and replies. A reply records its owner's user id, its text, and its create and update
 * dates. The reply update body carries only new text.
 */
using System;

namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    [Serializable]
    public class NoteDTO : AnnotationDTO
    {
        /// <summary>
        /// Explicit backing fields sit behind plain get/set properties, which read and write them
        /// with no checks or side effects.
        /// </summary>
        private string _Text;
        private string _FontName;
        /// <summary>
        /// FontSize is an int with no range check, so an unset size reads as 0.
        /// </summary>
        private int _FontSize;
        private string _Subject;
        private bool _IsOpen;
        private bool _IsFontItalic;
        private bool _IsFontBold;
        private bool _IsFontUnderlined;
        private bool _IsFontStrikethrough;

        public string Text
        {
            get { return _Text; }
            set { _Text = value; }
        }

        public string FontName
        {
            get { return _FontName; }
            set { _FontName = value; }
        }

        public int FontSize
        {
            get { return _FontSize; }
            set { _FontSize = value; }
        }

        public string Subject
        {
            get { return _Subject; }
            set { _Subject = value; }
        }

        public bool IsOpen
        {
            get { return _IsOpen; }
            set { _IsOpen = value; }
        }

        public bool IsFontItalic
        {
            get { return _IsFontItalic; }
            set { _IsFontItalic = value; }
        }

        public bool IsFontBold
        {
            get { return _IsFontBold; }
            set { _IsFontBold = value; }
        }

        public bool IsFontUnderlined
        {
            get { return _IsFontUnderlined; }
            set { _IsFontUnderlined = value; }
        }

        public bool IsFontStrikethrough
        {
            get { return _IsFontStrikethrough; }
            set { _IsFontStrikethrough = value; }
        }

        public NoteStateDto NoteState { get; set; }

        /// <summary>
        /// Replies is null until assigned; it is never an empty array by default.
        /// </summary>
        public NoteReplyDTO[] Replies { get; set; }
    }

    public class NoteReplyDTO
    {
        public string Id { get; set; }

        public int Owner { get; set; }

        public DateTime CreateDate { get; set; }

        /// <summary>
        /// UpdateDate is nullable, unlike CreateDate.
        /// </summary>
        public DateTime? UpdateDate { get; set; }

        public string Text { get; set; }
    }

    public class NoteReplyUpdateDto
    {
        /// <summary>
        /// Text is a public field, not a property.
        /// </summary>
        public string Text;
    }
}
