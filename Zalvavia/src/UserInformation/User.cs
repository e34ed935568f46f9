/*
 * Represents a user subject with department, email, group and role memberships, and a set of
 * function codes. Null group, role or code sequences become empty collections, and HasFunction
 * checks codes case-insensitively, so "Admin" matches "ADMIN".
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalvavia.UserInformation;

public class User : Subject
{
    private readonly HashSet<string> _functionCodes;

    public User(int id, string name, string description, bool deleted = false, string department = null, string email = null, IEnumerable<Group> groups = null, IEnumerable<Role> roles = null, IEnumerable<string> functionCodes = null) : base(id, name, description, deleted)
    {
        Department = department;
        Email = email;
        Groups = new SubjectCollection<Group>(groups);
        Roles = new SubjectCollection<Role>(roles);
        // The set also drops duplicate codes that differ only by case.
        _functionCodes = new HashSet<string>(functionCodes ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);
    }

    public override SubjectType Type => SubjectType.User;

    public string Department
    {
        get;
    }

    public string Email
    {
        get;
    }

    public ISubjectCollection<Group> Groups
    {
        get;
    }

    public ISubjectCollection<Role> Roles
    {
        get;
    }

    public bool HasFunction(string code)
    {
        return _functionCodes.Contains(code);
    }
}
