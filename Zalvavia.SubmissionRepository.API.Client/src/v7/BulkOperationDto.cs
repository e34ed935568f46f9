namespace Zalvavia.SubmissionRepository.API.Client.v7
{
    /// <summary>
    /// A bulk operation on repository actions.
    /// </summary>
    public class BulkOperationDto
    {
    }
}
