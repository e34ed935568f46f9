namespace Zalvavia.SubmissionRepository.API.Client.v7
{
    /// <summary>
    /// Request to record a send action.
    /// </summary>
    public class CreateSendActionRequestDto
    {
    }
}
