namespace Zalvavia.SubmissionRepository.API.Client.v7
{
    /// <summary>
    /// An action (scan, validation, import, send ...) run on a repository item.
    /// </summary>
    public class ActionDto
    {
    }
}
