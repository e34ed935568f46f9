namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    /// <summary>
    /// Annotations to be created in a view.
    /// </summary>
    public class CreateAnnotationsDataDTO
    {
    }
}
