namespace Zalvavia.SubmissionRepository.API.Client.v7
{
    /// <summary>
    /// A job definition that the repository can run.
    /// </summary>
    public class AutomatorJobDefinitionDto
    {
    }
}
