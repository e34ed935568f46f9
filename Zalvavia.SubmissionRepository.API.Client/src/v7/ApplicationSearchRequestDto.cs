namespace Zalvavia.SubmissionRepository.API.Client.v7
{
    /// <summary>
    /// Search of applications, by their folder.
    /// </summary>
    public class ApplicationSearchRequestDto
    {
        public string ApplicationFolder { get; set; }
    }
}
