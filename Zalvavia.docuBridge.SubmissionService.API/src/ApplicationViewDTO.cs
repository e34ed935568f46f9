namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    /// <summary>
    /// A saved view over the applications of a container.
    /// </summary>
    public class ApplicationViewDTO
    {
    }
}
