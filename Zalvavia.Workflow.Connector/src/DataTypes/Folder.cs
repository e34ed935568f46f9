namespace Zalvavia.Workflow.Connector.DataTypes
{
    using System;

	/// <summary>
	/// A folder might be a physical folder or a DVO-container in the middle tier.
	/// Folders groups documents.
	/// </summary>
	[Serializable]
    public class Folder : InfoObject
    {
        /// <summary>
        /// Id of the DVO container or of the parent folder or subfolder
        /// </summary>
        public String ContainerId { get; set; }
		/// <summary>
		/// Cabinet-level
		/// </summary>
		public Int32 Generation { get; set; }
		/// <summary>
		/// Format name.
		/// </summary>
		public String Format { get; set; }
		/// <summary>
		/// Type of the folder
		/// </summary>
		public Int32 Type { get; set; }
		/// <summary>
		/// True if the folder is imported
		/// </summary>
		public Boolean IsImported { get; set; }
		/// <summary>
		/// True if the folder is excluded from implicit sequencing of sibling applications
		/// </summary>
		public Boolean ExcludeFromSequencing { get; set; }
		/// <summary>
		/// True if the you want to use node extensions when publishing
		/// </summary>
		public Boolean UseNodeExtensions { get; set; }
		/// <summary>
		/// True if the folder is a plan
		/// Only used for e-submissions
		/// </summary>
		public Boolean IsPlan { get; set; }
		/// <summary>
		/// True if the folder is an activity
		/// Only used for e-submissions
		/// </summary>
		public Boolean IsActivity { get; set; }
		/// <summary>
		/// The parent activity id for an activity
		/// Only used for e-submissions
		/// </summary>
		public String ActivityId { get; set; }
		/// <summary>
		/// The date the submission was made. Only valid for submission.
		/// </summary>
		public DateTime? SubmissionDate { get; set; }
	}
}
