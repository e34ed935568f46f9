namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    /// <summary>
    /// Criteria of an annotation search in a view.
    /// </summary>
    public class AnnotationSearchCriteriaDTO
    {
    }
}
