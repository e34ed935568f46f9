/*
 * Carries one access control entry: a subject, by type and id, with its named permission.
 */
namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    public class AccessControlItemDTO
    {
        public SubjectType SubjectType { get; set; }
        public int SubjectId { get; set; }
        public NamedPermissionDTO Permission { get; set; }
    }
}
