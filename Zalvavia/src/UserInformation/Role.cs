/*
 * Represents a role subject whose only addition is the Role subject type.
 */
namespace Zalvavia.UserInformation;

public class Role : Subject
{
    public Role(int id, string name, string description, bool deleted = false) : base(id, name, description, deleted)
    {
    }

    public override SubjectType Type => SubjectType.Role;
}
