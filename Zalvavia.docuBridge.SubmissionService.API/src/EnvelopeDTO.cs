namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    /// <summary>
    /// Envelope data of a sequence in a view.
    /// </summary>
    public class EnvelopeDTO
    {
    }
}
