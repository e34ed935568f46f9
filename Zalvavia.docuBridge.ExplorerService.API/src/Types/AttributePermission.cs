namespace Zalvavia.docuBridge
{
    /// <summary>
    /// Permission on a single attribute of a document type. No caller names a member, so the value travels as its number.
    /// </summary>
    public enum AttributePermission
    {
    }
}
