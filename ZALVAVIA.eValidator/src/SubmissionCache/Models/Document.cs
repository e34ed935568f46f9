namespace ZALVAVIA.eValidator.SubmissionCache.Models
{
    /// <summary>
    /// Document class.
    /// </summary>
    public class Document
    {
        /// <summary>
        /// Id of the <see cref="Unit"/> this concerns.
        /// </summary>
        public long SubmissionUnitIdFk
        {
            get;
            set;
        }

        /// <summary>
        /// Id of the document.
        /// </summary>
        public long Id
        {
            get;
            set;
        }

        /// <summary>
        /// Id root of the document.
        /// </summary>
        public string IdRoot
        {
            get;
            set;
        }

        /// <summary>
        /// Set independently of IsTextUpdate; IsUpdate combines the two.
        /// </summary>
        public bool IsTitleUpdate
        {
            get;
            set;
        }

        public bool IsTextUpdate
        {
            get;
            set;
        }

        /// <summary>
        /// True means either textUpdate or titleUpdate is true;
        /// </summary>
        public bool IsUpdate
        {
            // Computed on every read and never stored; setting either flag is enough to make it
            // true.
            get
            {
                return IsTitleUpdate || IsTextUpdate;
            }
        }

        /// <summary>
        /// Optional; title of the document.
        /// </summary>
        public string DocumentTitle
        {
            get;
            set;
        }

        /// <summary>
        /// One instance of text per language. Language is always optional.
        /// </summary>
        public string DocumentTextLanguage
        {
            // Optional; can be null when the text gives no language.
            get;
            set;
        }

        /// <summary>
        /// Document text reference value. This is optional.
        /// </summary>
        public string DocumentTextReferenceValue
        {
            get;
            set;
        }

        /// <summary>
        /// Document text description value. This is optional.
        /// </summary>
        public string DocumentTextDescriptionValue
        {
            get;
            set;
        }
    }
}
