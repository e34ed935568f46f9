namespace Zalvavia.SubmissionRepository.API.Client.v7
{
    /// <summary>
    /// Changes to an action, such as its message count.
    /// </summary>
    public class ActionUpdateRequestDto
    {
    }
}
