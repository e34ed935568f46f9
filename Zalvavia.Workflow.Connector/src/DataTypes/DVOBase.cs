namespace Zalvavia.Workflow.Connector.DataTypes
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Attribute = Zalvavia.Workflow.Connector.Attribute;

    /// <summary>
    /// Base DVO class containing standard properties.
    /// </summary>
    [Serializable]
    public abstract class DVOBase
    {
        #region <<--| Declaration |->>
        /// <summary>
        /// All three collections are stored as arrays copied from whatever sequence was assigned.
        /// </summary>
        private String[] _accessControlListIds;
        private Attribute[] _attributes;
        private Permission[] _permissions;
        #endregion <<--| Declaration |->>

        #region <<--| Properties |->>
        /// <summary>
		/// Id of the NetDocuments object.
		/// </summary>
		public String Id { get; set; }
		/// <summary>
		/// The User-id of the person who created the DVO
		/// </summary>
		public Int32 CreatedBy { get; set; }
		/// <summary>
		/// The last User-id updated the DVO
		/// </summary>
		public int? UpdatedBy { get; set; }
		/// <summary>
		/// The User-id of the person who locked the DVO
		/// </summary>
		public Int32? LockedBy { get; set; }
		/// <summary>
		/// The Datetime when the DVO was created
		/// </summary>
		public DateTime CreateDate { get; set; }
		/// <summary>
		/// The Datetime when the DVO was last updated
		/// </summary>
		public DateTime? UpdateDate { get; set; }
		/// <summary>
		/// The Datetime when the DVO was last locked
		/// </summary>
		public DateTime? LockDate { get; set; }
		/// <summary>
		/// True if the DVO is visible through the ND ObjectManager
		/// </summary>
		public Boolean IsVisible { get; set; }
		/// <summary>
		/// True if the DVO is locked
		/// </summary>
		public Boolean IsLocked { get; set; }

        /// <summary>
        /// Attribute collection
        /// </summary>
        public IEnumerable<Attribute> Attributes
        {
            // Reading never gives null; a null or unset value reads as an empty sequence.
            get => _attributes ?? Enumerable.Empty<Attribute>();
            // The copy means later changes to the source sequence do not show through here.
            set => _attributes = value?.ToArray();
        }
        /// <summary>
        /// A collection of permissions
        /// </summary>
        public IEnumerable<Permission> Permissions
        {
            get => _permissions ?? Enumerable.Empty<Permission>();
            // Setting null stores null, which the getter then turns back into empty.
            set => _permissions = value?.ToArray();
        }

        /// <summary>
        /// the names of the access control list.
        /// </summary>
        public IEnumerable<String> AccessControlListIds
        {
            get => _accessControlListIds ?? Enumerable.Empty<String>();
            // Same copy on set and empty on null as the other collections.
            set => _accessControlListIds = value?.ToArray();
        }
        #endregion <<--| Properties |->>
	}
}
