namespace Zalvavia.SubmissionRepository.API.Client.v7
{
    /// <summary>
    /// A saved search.
    /// </summary>
    public class SearchDto
    {
    }
}
