/*
 * Looks up a subject of any type by id through the matching collection of the user information.
 */
using System;

namespace Zalvavia.UserInformation;

public static class UserInformationExtensions
{
    public static Subject Get(this IUserInformation info, SubjectType type, int id)
    {
        return type switch
        {
            SubjectType.World => new World(),
            SubjectType.User => info.Users[id],
            SubjectType.Group => info.Groups[id],
            SubjectType.Role => info.Roles[id],
            _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
        };
    }
}
