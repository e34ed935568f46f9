namespace Zalvavia.docuBridge.InfoBroker.API.Legacy.v4
{
    /// <summary>
    /// Which rendition of an external CMS document is taken.
    /// </summary>
    public enum RenditionSelectionDTO
    {
        SoftCopy,
        PDFRendition
    }
}
