namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    /// <summary>
    /// Changes to the envelope data of a sequence in a view.
    /// </summary>
    public class EnvelopeUpdateDTO
    {
    }
}
