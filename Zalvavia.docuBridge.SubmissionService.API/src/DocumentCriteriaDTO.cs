namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    /// <summary>
    /// Criteria of a document search through the submission service.
    /// </summary>
    public class DocumentCriteriaDTO
    {
    }
}
