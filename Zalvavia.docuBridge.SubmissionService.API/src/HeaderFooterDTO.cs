namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    /// <summary>
    /// Header or footer definition of the print settings.
    /// </summary>
    public class HeaderFooterDTO
    {
    }
}
