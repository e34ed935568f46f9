namespace Zalvavia.docuBridge
{
    /// <summary>
    /// The item level an attribute belongs to (see ExtensionMethods.OfLevel).
    /// </summary>
    public enum AttributeLevel
    {
        Document,
        Version,
        InfoObject,
        Folder
    }
}
