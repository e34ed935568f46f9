namespace Zalvavia.SubmissionRepository.API.Client.v7
{
    /// <summary>
    /// An application of the repository.
    /// </summary>
    public class ApplicationDto
    {
        public string Id { get; set; }
    }
}
