/*
 * Lock details for an item: who holds it, the numeric id of the user who locked it, the lock type,
 * and whether the lock is implicit.
 */
namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    public class LockDTO
    {
        /// <summary>
        /// Parameterless constructor for deserializers; the other constructor sets all four
        /// properties at once.
        /// </summary>
        public LockDTO() { }

        public LockDTO(
            string lockHolder,
            int lockedBy,
            LockType type,
            bool isImplicit
        )
        {
            LockHolder = lockHolder;
            LockedBy = lockedBy;
            Type = type;
            IsImplicit = isImplicit;
        }

        public string LockHolder { get; set; }

        public int LockedBy { get; set; }

        public LockType Type { get; set; }

        public bool IsImplicit { get; set; }
    }
}
