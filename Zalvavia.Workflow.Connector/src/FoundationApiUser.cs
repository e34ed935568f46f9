/*
 * Captures a principal's claims, id, name, group ids and role ids once at construction and answers
 * group and role membership from those snapshots.
 */
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using Zalvavia.Api.Security;

namespace Zalvavia.Workflow.Connector
{
    public class FoundationApiUser : IAutomatorApiUser
    {
        private const int SystemUserId = 0;

        public bool SystemSession { get; }

        public bool IsTheSystemUser { get; }

        public int Id { get; }

        public string UserName { get; }

        public Claim[] Claims { get; }

        private int[] GroupsIds { get; }

        private int[] RoleIds { get; }

        public FoundationApiUser(IPrincipal principal)
        {
            // Claims stays null when the identity is not a ClaimsIdentity.
            Claims = (principal.Identity as ClaimsIdentity)?.Claims.ToArray();
            SystemSession = principal.IsSystem();
            Id = principal.Id();
            UserName = principal.Name();
            GroupsIds = principal.GroupIds().ToArray();
            RoleIds = principal.RoleIds().ToArray();
            // Only user id 0 counts as the system user; this is separate from SystemSession, which
            // is read from the principal.
            IsTheSystemUser = Id == SystemUserId;
        }

        public bool IsInGroup(int groupId) => GroupsIds.Any(groupId.Equals);

        public bool HasRole(int roleId) => RoleIds.Any(roleId.Equals);
    }
}
