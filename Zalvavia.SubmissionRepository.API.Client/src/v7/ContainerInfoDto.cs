namespace Zalvavia.SubmissionRepository.API.Client.v7
{
    /// <summary>
    /// Information on a document container that failed to load.
    /// </summary>
    public class ContainerInfoDto
    {
    }
}
