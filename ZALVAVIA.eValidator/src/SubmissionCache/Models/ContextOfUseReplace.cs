namespace ZALVAVIA.eValidator.SubmissionCache.Models
{
    /// <summary>
    /// Class to store information about the Context of Use Replace element.
    /// </summary>
    public class ContextOfUseReplace
    {
        /// <summary>
        /// Context Of Use Id this element belongs to. This is to make sure ContextOfUse and this element are part of the same XML file.
        /// </summary>
        public long ContextOfUseId
        {
            // Must match the owning ContextOfUse's Id for this replacement to be attached to it.
            get;
            set;
        }

        /// <summary>
        /// Element ID.
        /// </summary>
        public long Id
        {
            get;
            set;
        }

        /// <summary>
        /// idRoot of the ContextOfUse this element is replacing.
        /// </summary>
        public string ReplaceIdRoot
        {
            // Together with ReplaceIdExtension this identifies the context of use being replaced.
            get;
            set;
        }

        /// <summary>
        /// idExtension of the ContextOfUse this element is replacing.
        /// </summary>
        public string ReplaceIdExtension
        {
            get;
            set;
        }
    }
}
