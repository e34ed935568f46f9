using System.Reflection;
using System.Xml;

namespace Zalvavia.Data.ORMapper.Internals
{
    /// <summary>
    /// The entity mappings read from a mappings XML document:
    /// <code>
    /// &lt;mappings&gt;
    ///   &lt;entity type="Namespace.Class" table="SCHEMA.TABLE" keyMember="Id" keyType="Auto"&gt;
    ///     &lt;attribute member="Id" field="nId" /&gt;
    ///     &lt;attribute member="Name" field="sName" alias="sName" nullValue="" /&gt;
    ///     &lt;relation relationship="Child" member="Items" type="Namespace.Item" field="nParentIdFk" /&gt;
    ///   &lt;/entity&gt;
    ///   &lt;entity type="Namespace.Special" baseEntity="Namespace.Class" typeField="sKind" typeValue="S"&gt; ... &lt;/entity&gt;
    /// &lt;/mappings&gt;
    /// </code>
    /// keyType is Auto (the database assigns the key; the default), Guid, User, Composite (keyMember
    /// lists the members separated by commas) or None. Types are full class names, found in the
    /// assemblies loaded by <see cref="LoadAssemblies"/> or assembly-qualified.
    /// </summary>
    internal class Mappings
    {
        private static Assembly[] _assemblies = Array.Empty<Assembly>();
        private readonly Dictionary<Type, EntityMap> _entities = new();

        internal Mappings(XmlDocument document, DbSqlDialect dialect)
        {
            Dialect = dialect;
            var pending = document.GetElementsByTagName("entity").Cast<XmlElement>().ToList();
            // Base entities are mapped before the entities that extend them.
            while (pending.Count > 0)
            {
                var element = pending.FirstOrDefault(e => e.GetAttribute("baseEntity").Length == 0 || _entities.ContainsKey(FindType(e.GetAttribute("baseEntity"))))
                              ?? throw new XmlException($"Base entity '{pending[0].GetAttribute("baseEntity")}' is not mapped.");
                pending.Remove(element);
                Add(element);
            }
        }

        internal DbSqlDialect Dialect { get; }

        internal IEnumerable<EntityMap> Entities => _entities.Values;

        internal EntityMap this[Type type] => _entities.TryGetValue(type, out var entity) ? entity : throw new KeyNotFoundException($"{type} is not mapped.");

        /// <summary>
        /// Takes note of the assemblies loaded now, in which the mapped classes are looked up.
        /// </summary>
        internal static void LoadAssemblies()
        {
            _assemblies = AppDomain.CurrentDomain.GetAssemblies();
        }

        private static Type FindType(string name)
        {
            return Type.GetType(name) ?? _assemblies.Select(a => a.GetType(name)).FirstOrDefault(t => t != null)
                   ?? throw new TypeLoadException($"Mapped type '{name}' not found.");
        }

        private void Add(XmlElement element)
        {
            var type = FindType(element.GetAttribute("type"));
            var fields = element.GetElementsByTagName("attribute").Cast<XmlElement>().Select(a => new FieldMap(
                a.GetAttribute("member"), a.GetAttribute("field"), a.HasAttribute("alias") ? a.GetAttribute("alias") : null,
                a.HasAttribute("nullValue") ? Instance.ChangeType(a.GetAttribute("nullValue"), Instance.MemberType(type, a.GetAttribute("member"))) : null)).ToList();
            var relations = element.GetElementsByTagName("relation").Cast<XmlElement>().Select(r =>
            {
                var relationship = r.HasAttribute("relationship") ? Enum.Parse<Relationship>(r.GetAttribute("relationship"), true) : Relationship.Child;
                // Only child collections are loaded and persisted.
                if (relationship != Relationship.Child) throw new NotSupportedException($"Relationship {relationship} of {type}.{r.GetAttribute("member")} is not supported.");
                return new RelationMap(relationship, r.GetAttribute("member"), FindType(r.GetAttribute("type")), r.GetAttribute("field"));
            }).ToList();
            var typeField = element.HasAttribute("typeField") ? element.GetAttribute("typeField") : null;
            var typeValue = element.HasAttribute("typeValue") ? element.GetAttribute("typeValue") : null;

            var baseEntity = element.GetAttribute("baseEntity");
            _entities[type] = baseEntity.Length > 0
                ? new EntityMap(type, _entities[FindType(baseEntity)], fields, relations, typeField, typeValue)
                : new EntityMap(type, element.GetAttribute("table"),
                                element.HasAttribute("keyType") ? Enum.Parse<KeyType>(element.GetAttribute("keyType"), true) : KeyType.Auto,
                                element.GetAttribute("keyMember").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries),
                                fields, relations, typeField, typeValue);
        }
    }
}
