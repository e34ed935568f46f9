namespace Zalvavia.SubmissionRepository.API.Client.v7
{
    /// <summary>
    /// A pool the repository scans.
    /// </summary>
    public class PoolDto
    {
    }
}
