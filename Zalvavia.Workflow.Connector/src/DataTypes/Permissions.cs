namespace Zalvavia.Workflow.Connector.DataTypes
{
    /// <summary>
    /// This enum holds all possible permissions.
    /// </summary>
    [global::System.Flags]
    public enum Permissions
    {
        /// <summary>
        /// No permission at all
        /// </summary>
        None                        = 0x00000000,

        /// <summary>
        /// Permission to view
        /// </summary>
        View                        = 0x00000001,

        /// <summary>
        /// Permission to edit attributes
        /// </summary>
        EditAttributes              = 0x00000002,

        /// <summary>
        /// Permission to set current version
        /// </summary>
        SetCurrentVersion           = 0x00000004,

        /// <summary>
        /// Permission to create a new version
        /// </summary>
        CreateNewVersion            = 0x00000008,

        /// <summary>
        /// Permission to change version no
        /// </summary>
        ChangeVersionNo             = 0x00000010,

        /// <summary>
        /// Permission to create new rendition
        /// </summary>
        CreateNewRendition          = 0x00000020,

        /// <summary>
        /// Permission to approve
        /// </summary>
        Approve                     = 0x00000040,

        /// <summary>
        /// Permission to release
        /// </summary>
        Release                     = 0x00000080,

        /// <summary>
        /// Permission to lock
        /// </summary>
        Lock                        = 0x00000100,

        /// <summary>
        /// Permission to change documenttype
        /// </summary>
        ChangeDocumentType          = 0x00000200,

        /// <summary>
        /// Permission to change owner
        /// </summary>
        ChangeOwner                 = 0x00000400,

        /// <summary>
        /// Permission to set permission
        /// </summary>
        SetPermission               = 0x00000800,

        /// <summary>
        /// Permission to delete
        /// </summary>
        Delete                      = 0x00001000,

        /// <summary>
        /// Permission to set annotation
        /// </summary>
        SetAnnotation                  = 0x00002000,

        /// <summary>
        /// Permission to set hyperlink
        /// </summary>
        SetHyperlink                = 0x00004000,

        /// <summary>
        /// Permission to edit content
        /// </summary>
        EditContent                 = 0x00008000,

        /// <summary>
        /// Permission to check out
        /// </summary>
        CheckOut                    = 0x00010000,

        /// <summary>
        /// Permission to process annotation
        /// </summary>
        ProcessAnnotation           = 0x00020000,

        /// <summary>
        /// Permission to process
        /// </summary>
        Process                     = 0x00040000,

        /// <summary>
        /// Permission to process hyperlink
        /// </summary>
        ProcessHyperlink            = 0x00080000,

        /// <summary>
        /// All permissions
        /// </summary>
        All                         = 0x7FFFFFFF
    }
}
