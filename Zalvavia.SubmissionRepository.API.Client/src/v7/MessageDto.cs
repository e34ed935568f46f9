namespace Zalvavia.SubmissionRepository.API.Client.v7
{
    /// <summary>
    /// A message record of an action or item.
    /// </summary>
    public class MessageDto
    {
    }
}
