namespace Zalvavia.Data.ORMapper.Internals
{
    /// <summary>
    /// One &lt;relation relationship="Child" member="..." type="..." field="..."/&gt; of an entity:
    /// the collection member holding the child objects whose column <see cref="Field"/> carries
    /// this entity's key.
    /// </summary>
    internal class RelationMap
    {
        internal RelationMap(Relationship relationship, string member, Type type, string field)
        {
            Relationship = relationship;
            Member = member;
            Type = type;
            Field = field;
        }

        internal Relationship Relationship { get; }

        internal string Member { get; }

        internal Type Type { get; }

        internal string Field { get; }
    }
}
