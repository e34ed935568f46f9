/*
 * Represents the world subject, with id 0 and an empty name and description.
 */
namespace Zalvavia.UserInformation;

public class World : Subject
{
    public World() : base(0, string.Empty, string.Empty, false)
    {
    }

    public override SubjectType Type => SubjectType.World;
}
