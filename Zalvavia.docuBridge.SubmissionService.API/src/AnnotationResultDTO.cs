namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    /// <summary>
    /// Annotations found in a view.
    /// </summary>
    public class AnnotationResultDTO
    {
    }
}
