using System.Collections.Generic;

namespace ZALVAVIA.eValidator.SubmissionCache.Models
{
    /// <summary>
    /// Class to store information about a Leaf keyword.
    /// </summary>
    public class LeafKeyword
    {
        /// <summary>
        /// LeafID that belongs to this keyword.
        /// </summary>
        public long LeafId
        {
            get;
            set;
        }

        /// <summary>
        /// Keyword ID.
        /// </summary>
        public long Id
        {
            get;
            set;
        }

        public string KeywordType
        {
            get;
            set;
        }

        public string Type
        {
            get;
            set;
        }

        public string Value
        {
            get;
            set;
        }

        /// <summary>
        /// A keyword counts as sender-defined only when Value is set; a null Value means it is
        /// taken as pre-defined, and an empty string still counts as sender-defined.
        /// </summary>
        public bool IsSenderDefined()
        {
            return this.Value != null;
        }
    }

    /// <summary>
    /// Class to store information about a Leaf document.
    /// </summary>
    public class Leaf
    {
        /// <summary>
        /// SubmissionUnitID that belongs to this leaf.
        /// </summary>
        public long SubmissionUnitIdFk
        {
            get;
            set;
        }

        /// <summary>
        /// Leaf ID.
        /// </summary>
        public long Id
        {
            get;
            set;
        }

        /// <summary>
        /// Leaf ID (file name).
        /// </summary>
        public string LeafId
        {
            get;
            set;
        }

        /// <summary>
        /// Section of the eCTD this leaf belongs to.
        /// </summary>
        public string Section
        {
            get;
            set;
        }

        /// <summary>
        /// Operation, such as 'new', 'append', 'replace'.
        /// </summary>
        public string Operation
        {
            get;
            set;
        }

        /// <summary>
        /// Document path. This can be null.
        /// </summary>
        public string DocumentPath
        {
            // May be null, so callers must check it before using it as a path.
            get;
            set;
        }

        public string ModifiedFile
        {
            get;
            set;
        }

        /// <summary>
        /// Leaf title.
        /// </summary>
        public string LeafTitle
        {
            get;
            set;
        }

        /// <summary>
        /// List of keywords for this leaf.
        /// </summary>
        public IList<LeafKeyword> Keywords { get; set; } = new List<LeafKeyword>();
    }
}
