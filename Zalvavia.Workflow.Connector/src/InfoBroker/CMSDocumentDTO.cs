namespace Zalvavia.docuBridge.InfoBroker.API.Legacy.v4
{
    /// <summary>
    /// A document of an external CMS (e.g. Documentum) as the InfoBroker sees it.
    /// </summary>
    public class CMSDocumentDTO
    {
        public string CMSSpecificID { get; set; }
        public string ContentType { get; set; }
        public bool HasChildren { get; set; }
    }
}
