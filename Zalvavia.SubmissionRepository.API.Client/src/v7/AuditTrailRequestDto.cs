namespace Zalvavia.SubmissionRepository.API.Client.v7
{
    /// <summary>
    /// Query of the audit trail.
    /// </summary>
    public class AuditTrailRequestDto
    {
    }
}
