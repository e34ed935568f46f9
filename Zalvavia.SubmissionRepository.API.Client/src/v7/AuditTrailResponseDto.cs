namespace Zalvavia.SubmissionRepository.API.Client.v7
{
    /// <summary>
    /// Audit trail records.
    /// </summary>
    public class AuditTrailResponseDto
    {
    }
}
