namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    /// <summary>
    /// A submission container with its parts, as opened through a snapshot.
    /// </summary>
    public class ContainerDTO
    {
    }
}
