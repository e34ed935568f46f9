using System;

namespace Zalvavia.Workflow.Connector.DataTypes
{

    /// <summary>
    /// Describes the permission level for a single user or group.
    /// </summary>
    [Serializable]
    public class Permission
    {
        /// <summary>
        /// Id of the DVO the permisiion is set to.
        /// </summary>
        public required String Id { get; set; }
        /// <summary>
        /// Type of the subject. Whether it's a user or a group.
        /// </summary>
        public PermissionSubjectType SubjectType { get; set; }
        /// <summary>
        /// Id of the subject. Depends on the type.
        /// </summary>
        public Int32 SubjectId { get; set; }
        /// <summary>
        /// The permission level.
        /// </summary>
        public Permissions Value { get; set; }
    }
}
