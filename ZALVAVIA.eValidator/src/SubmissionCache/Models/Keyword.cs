namespace ZALVAVIA.eValidator.SubmissionCache.Models
{
    /// <summary>
    /// Keyword class.
    /// </summary>
    public class Keyword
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
        /// Id of the KeywordForLifeCycle document.
        /// </summary>
        public long Id
        {
            get;
            set;
        }

        /// <summary>
        /// Code of the Keyword.
        /// </summary>
        public string Code
        {
            get;
            set;
        }

        /// <summary>
        /// Code System of the Keyword.
        /// </summary>
        public string CodeSystem
        {
            get;
            set;
        }

        /// <summary>
        /// ValueCode of the Keyword.
        /// </summary>
        public string ValueCode
        {
            get;
            set;
        }

        /// <summary>
        /// ValueCodeSystem of the Keyword.
        /// </summary>
        public string ValueCodeSystem
        {
            get;
            set;
        }

        /// <summary>
        /// ValueDisplayNameValue of the Keyword.
        /// </summary>
        public string ValueDisplayNameValue
        {
            get;
            set;
        }

        /// <summary>
        /// StatusCode of the Keyword.
        /// </summary>
        public string StatusCode
        {
            get;
            set;
        }

        /// <summary>
        /// A bool to decide whether this keyword must be updated or is an update in itself. (for DocumentUpdate defined)
        /// </summary>
        public bool IsUpdate
        {
            // Stored as set by the caller and not derived from any other field.
            get;
            set;
        }

        /// <summary>
        /// Joins ValueCode and ValueCodeSystem with a pipe, for example "A" and "1.2" give "A|1.2";
        /// a null part becomes empty, so null and "" give the same identifier.
        /// </summary>
        public string Identifier
        {
            get
            {
                return ValueCode + "|" + ValueCodeSystem;
            }
        }

        /// <summary>
        /// Built the same way as Identifier from Code and CodeSystem; the code system keeps its
        /// version here, unlike the context of use keyword comparison.
        /// </summary>
        public string Type
        {
            get
            {
                return Code + "|" + CodeSystem;
            }
        }
    }
}
