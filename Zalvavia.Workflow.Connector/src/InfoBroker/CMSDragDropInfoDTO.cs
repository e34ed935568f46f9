namespace Zalvavia.docuBridge.InfoBroker.API.Legacy.v4
{
    /// <summary>
    /// The drag and drop context in which child documents of an external CMS document are listed;
    /// callers outside a drag and drop pass null.
    /// </summary>
    public class CMSDragDropInfoDTO
    {
    }
}
