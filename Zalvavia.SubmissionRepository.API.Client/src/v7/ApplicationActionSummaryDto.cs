namespace Zalvavia.SubmissionRepository.API.Client.v7
{
    /// <summary>
    /// Summary of the actions run on an application.
    /// </summary>
    public class ApplicationActionSummaryDto
    {
    }
}
