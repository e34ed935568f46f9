namespace Zalvavia.SubmissionRepository.API.Client.v7
{
    /// <summary>
    /// Request to relocate an application.
    /// </summary>
    public class RelocateRequestDto
    {
    }
}
