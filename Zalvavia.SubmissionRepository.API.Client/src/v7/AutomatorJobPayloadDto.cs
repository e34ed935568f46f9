namespace Zalvavia.SubmissionRepository.API.Client.v7
{
    /// <summary>
    /// Payload of a job run from the repository.
    /// </summary>
    public class AutomatorJobPayloadDto
    {
    }
}
