namespace Zalvavia.SubmissionRepository.API.Client.v7
{
    /// <summary>
    /// Filter templates of the audit trail.
    /// </summary>
    public class AuditTrailFilterResponseDto
    {
    }
}
