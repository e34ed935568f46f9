namespace Zalvavia.Workflow.Connector.DataTypes
{
    /// <summary>
    /// This enum holds information about the possible subjects for a permission.
    /// </summary>
    public enum PermissionSubjectType
    {
        /// <summary>
        /// The world.
        /// </summary>
        World = 0,

        /// <summary>
        /// The user.
        /// </summary>
        User = 1,

        /// <summary>
        /// The group.
        /// </summary>
        Group = 2,

        /// <summary>
        /// The role.
        /// </summary>
        Role = 3,

        /// <summary>
        /// The function
        /// </summary>
        Function = 4,

        /// <summary>
        /// Permission subject type that was not supplied.
        /// </summary>
        Unknown = -1
    }
}
