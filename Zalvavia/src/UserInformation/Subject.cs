namespace Zalvavia.UserInformation;

/// <summary>
/// Base of the subjects (world, users, groups, roles): an id and a name that identify it in its
/// collection, a description and whether it was deleted.
/// </summary>
public abstract class Subject
{
    protected Subject(int id, string name, string description, bool deleted)
    {
        Id = id;
        Name = name;
        Description = description;
        Deleted = deleted;
    }

    public abstract SubjectType Type { get; }

    public int Id { get; }

    public string Name { get; }

    public string Description { get; }

    public bool Deleted { get; }
}
