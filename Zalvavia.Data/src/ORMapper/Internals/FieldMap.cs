namespace Zalvavia.Data.ORMapper.Internals
{
    /// <summary>
    /// One &lt;attribute member="..." field="..." alias="..." nullValue="..."/&gt; of an entity: the
    /// member (property or field) of the class and the column that holds it.
    /// </summary>
    internal class FieldMap
    {
        internal FieldMap(string member, string field, string? alias, object? nullValue)
        {
            Member = member;
            Field = field;
            FieldAlias = alias ?? field;
            NullValue = nullValue;
        }

        internal string Member { get; }

        internal string Field { get; }

        /// <summary>
        /// The column's name in a result set; the field name unless the mapping gives an alias.
        /// </summary>
        internal string FieldAlias { get; }

        /// <summary>
        /// The member value that stands for a database NULL, in both directions.
        /// </summary>
        internal object? NullValue { get; }
    }
}
