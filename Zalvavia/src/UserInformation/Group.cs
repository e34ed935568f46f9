/*
 * Represents a group subject whose only addition is the Group subject type.
 */
namespace Zalvavia.UserInformation;

public class Group : Subject
{
    public Group(int id, string name, string description, bool deleted = false) : base(id, name, description, deleted)
    {
    }

    public override SubjectType Type => SubjectType.Group;
}
