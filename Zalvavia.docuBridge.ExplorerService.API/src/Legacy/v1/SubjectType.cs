/*
 * Subject kinds with fixed values: World is zero, then User, Group, and Role at three.
 */
namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    public enum SubjectType
    {
        World = 0,
        User = 1,
        Group = 2,
        Role = 3,
    }
}
