namespace Zalvavia.docuBridge
{
    /// <summary>
    /// Kind of an explorer item; each DTO reports its own through DVOBaseDTO.ItemType.
    /// </summary>
    public enum ItemType
    {
        Document,
        Version,
        SimpleObject,
        Folder,
        Search,
        Lifecycle
    }
}
