namespace Zalvavia.SubmissionRepository.API.Client.v7
{
    /// <summary>
    /// Quick or dynamic functions of items.
    /// </summary>
    public class FunctionResultDto
    {
    }
}
