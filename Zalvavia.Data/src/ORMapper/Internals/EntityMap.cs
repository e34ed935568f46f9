namespace Zalvavia.Data.ORMapper.Internals
{
    /// <summary>
    /// The mapping of one class to one table: its fields, its key and its child relations. An
    /// entity with a base entity shares the base's table, key and fields, and its rows are told
    /// apart by the value <see cref="TypeValue"/> in the column <see cref="TypeField"/>.
    /// </summary>
    internal class EntityMap
    {
        private readonly List<FieldMap> _fields;
        private readonly string[] _keyMembers;

        internal EntityMap(Type entityType, string table, KeyType keyType, string[] keyMembers, List<FieldMap> fields,
                           List<RelationMap> relations, string? typeField, string? typeValue)
        {
            EntityType = entityType;
            Table = table;
            KeyType = keyType;
            _keyMembers = keyMembers;
            _fields = fields;
            Relations = relations;
            TypeField = typeField;
            TypeValue = typeValue;
        }

        internal EntityMap(Type entityType, EntityMap baseEntity, List<FieldMap> fields, List<RelationMap> relations, string? typeField, string? typeValue)
            : this(entityType, baseEntity.Table, baseEntity.KeyType, baseEntity._keyMembers, baseEntity._fields.Concat(fields).ToList(),
                   baseEntity.Relations.Concat(relations).ToList(), typeField ?? baseEntity.TypeField, typeValue)
        {
            BaseEntity = baseEntity;
        }

        internal Type EntityType { get; }

        /// <summary>
        /// "SCHEMA.TABLE" or "TABLE".
        /// </summary>
        internal string Table { get; }

        internal KeyType KeyType { get; }

        internal EntityMap? BaseEntity { get; }

        internal string? TypeField { get; }

        internal string? TypeValue { get; }

        internal IReadOnlyList<FieldMap> Fields => _fields;

        internal IEnumerable<FieldMap> KeyFields => _keyMembers.Select(FieldOf);

        internal List<RelationMap> Relations { get; }

        internal int FieldCount => _fields.Count;

        internal FieldMap this[int index] => _fields[index];

        internal FieldMap FieldOf(string member)
        {
            return _fields.FirstOrDefault(f => f.Member == member)
                   ?? throw new ArgumentException($"'{member}' is not a mapped member of {EntityType}.");
        }

        /// <summary>
        /// The key field whose value the database assigns on insert.
        /// </summary>
        internal FieldMap AutoKeyMember()
        {
            return KeyType == KeyType.Auto ? FieldOf(_keyMembers[0]) : throw new InvalidOperationException($"{EntityType} has no auto key.");
        }

        /// <summary>
        /// The key value of an object: the single key member's value, or an array of values for a
        /// composite key.
        /// </summary>
        internal object? GetKey(object entityObject)
        {
            var values = _keyMembers.Select(m => Instance.GetField(this, entityObject, m)).ToArray();
            return values.Length == 1 ? values[0] : values;
        }
    }
}
