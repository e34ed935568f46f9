/*
 * Read-only view of an authenticated user: identity, session flags and claims, plus group and role
 * membership checks.
 */
using System.Security.Claims;

namespace Zalvavia.Workflow.Connector;

public interface IAutomatorApiUser
{
    bool SystemSession { get; }
    bool IsTheSystemUser { get; }
    int Id { get; }
    string UserName { get; }
    Claim[] Claims { get; }
    bool IsInGroup(int groupId);
    bool HasRole(int roleId);
}
