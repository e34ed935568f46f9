namespace Zalvavia.docuBridge.InfoBroker.API.Legacy.v4
{
    /// <summary>
    /// The keys by which a document of an external CMS is looked up.
    /// </summary>
    public enum GetCMSDocumentKeyEnumDTO
    {
        CMSSpecificId
    }
}
