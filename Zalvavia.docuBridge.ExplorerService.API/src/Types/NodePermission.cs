namespace Zalvavia.docuBridge
{
    /// <summary>
    /// Permission on a directory node. No caller names a member, so the value travels as its number.
    /// </summary>
    public enum NodePermission
    {
    }
}
