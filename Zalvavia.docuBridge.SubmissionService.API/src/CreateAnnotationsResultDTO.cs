namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    /// <summary>
    /// Result of creating annotations in a view.
    /// </summary>
    public class CreateAnnotationsResultDTO
    {
    }
}
