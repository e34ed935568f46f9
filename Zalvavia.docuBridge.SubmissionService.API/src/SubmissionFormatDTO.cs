namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    /// <summary>
    /// Submission format (e.g. an eCTD region and version) the service supports.
    /// </summary>
    public class SubmissionFormatDTO
    {
    }
}
