namespace Zalvavia.SubmissionRepository.API.Client.v7
{
    /// <summary>
    /// Content items to delete.
    /// </summary>
    public class ContentDeleteRequestDto
    {
    }
}
