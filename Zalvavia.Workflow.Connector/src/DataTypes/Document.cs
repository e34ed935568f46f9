namespace Zalvavia.Workflow.Connector.DataTypes
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

	/// <summary>
	/// Class containing the properties of a single DVO document.
	/// </summary>
	[Serializable]
    public class Document : DVOBase
    {
        #region <<--| Declaration |->>
        /// <summary>
        /// Kept as an array so the public sequence is copied once when set.
        /// </summary>
        private Version[] _versions;
        #endregion <<--| Declaration |->>

        #region <<--| Properties |->>
        /// <summary>
		/// Id of the owner of the document
		/// </summary>
		public Int32 Owner { get; set; }
		/// <summary>
		/// Description / comments
		/// </summary>
		public String Description { get; set; }
		/// <summary>
		/// The key of the logical document type
		/// </summary>
		public String TypeKey { get; set; }
		/// <summary>
        /// The id of the current version of the document
		/// </summary>
        public String CurrentVersionId { get; set; }

        public IEnumerable<Version> Versions
        {
            // Never null: an unset or null-assigned list reads as empty.
            get => _versions ?? Enumerable.Empty<Version>();
            // Assigning null clears the list; any other sequence is copied right away.
            set => _versions = value?.ToArray();
        }
        #endregion <<--| Properties |->>
    }
}
