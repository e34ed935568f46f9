namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    /// <summary>
    /// Key of a node in one generation of a submission, as used by the content graph.
    /// </summary>
    public class GenKeyDTO
    {
    }
}
