/*
 * Snapshot id with an optional user id and a flag for whether the snapshot holds locks.
 */
namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    public class SnapshotInfoDTO
    {
        public string SnapshotId { get; set; }

        public int? UserId { get; set; }

        public bool HasLocks { get; set; }
    }
}
