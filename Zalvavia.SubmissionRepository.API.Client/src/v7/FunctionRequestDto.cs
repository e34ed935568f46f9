namespace Zalvavia.SubmissionRepository.API.Client.v7
{
    /// <summary>
    /// Request for the quick or dynamic functions of items.
    /// </summary>
    public class FunctionRequestDto
    {
    }
}
