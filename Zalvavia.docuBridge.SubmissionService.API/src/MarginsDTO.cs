namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    /// <summary>
    /// Page margins of the print settings.
    /// </summary>
    public class MarginsDTO
    {
    }
}
