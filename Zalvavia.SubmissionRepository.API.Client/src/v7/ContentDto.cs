namespace Zalvavia.SubmissionRepository.API.Client.v7
{
    /// <summary>
    /// Meta data of a content item of a repository item.
    /// </summary>
    public class ContentDto
    {
    }
}
