namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    /// <summary>
    /// Changes applied by a batch update to each listed annotation.
    /// </summary>
    public class AnnotationUpdateDataDTO
    {
    }
}
