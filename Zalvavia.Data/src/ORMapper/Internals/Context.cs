/*
 * Keeps the state of one object space: per-type command sets and object mappers, objects tracked
 * by reference with the state each will be persisted in, a set of objects marked for deletion, and
 * a session of read objects with their read times. When sessionMinutes is above zero, Read tracks
 * each read object as Unchanged and stamps it, so GetObject can return it again without a query.
 * Persist walks an object, and optionally its child collections, through Save. Save writes inserts
 * and updates parents first and collects deletions, which Persist then executes in reverse. The
 * three reference-keyed collections are all guarded by locking _tracked.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Configuration;
using System.Data.Common;
using Zalvavia.Data.Entity;

namespace Zalvavia.Data.ORMapper.Internals
{
    /// <summary>
    /// The state behind an object space: its mappings and connection, and the objects it tracks
    /// with the state each will be persisted in. Objects are tracked by reference, so two objects
    /// with the same key may both be tracked.
    /// </summary>
    internal class Context : IDisposable
    {
        /// <summary>
        /// Built once per type from its mapping and the dialect; under contention GetOrAdd may call
        /// the factory twice, but it keeps one result.
        /// </summary>
        private readonly ConcurrentDictionary<Type, Commands> _commands = new();
        private readonly ConcurrentDictionary<Type, ObjectMapper> _mappers = new();
        /// <summary>
        /// Reference equality gives each instance its own entry, even when an entity overrides
        /// Equals or GetHashCode.
        /// </summary>
        private readonly Dictionary<object, EntityInstance> _tracked = new(ReferenceEqualityComparer.Instance);
        /// <summary>
        /// MarkForDeletion only adds objects already in _tracked; Track removes an object from
        /// here, so tracking it again cancels its deletion.
        /// </summary>
        private readonly HashSet<object> _deleted = new(ReferenceEqualityComparer.Instance);
        // Objects read while the session keeps them, with the time they were read.
        private readonly Dictionary<object, DateTime> _session = new(ReferenceEqualityComparer.Instance);
        /// <summary>
        /// Zero or less turns the session off: Read then tracks nothing and GetObject always
        /// queries.
        /// </summary>
        private readonly int _sessionMinutes;
        private readonly int _cleanupMinutes;
        /// <summary>
        /// Starts at construction, so the first cleanup happens at least cleanupMinutes after the
        /// context is created.
        /// </summary>
        private DateTime _lastCleanup = DateTime.UtcNow;

        internal Context(Mappings mappings, ConnectionStringSettings connectionSettings, QueryHelper queryHelper, int sessionMinutes, int cleanupMinutes)
        {
            Mappings = mappings;
            ConnectionSettings = connectionSettings;
            QueryHelper = queryHelper;
            _sessionMinutes = sessionMinutes;
            _cleanupMinutes = cleanupMinutes;
            Connector = new DbConnector(connectionSettings);
        }

        internal Mappings Mappings { get; }

        internal ConnectionStringSettings ConnectionSettings { get; }

        internal QueryHelper QueryHelper { get; }

        /// <summary>
        /// The connector for reading outside transactions.
        /// </summary>
        internal DbConnector Connector { get; }

        /// <summary>
        /// A context on the same mappings and database that tracks objects of its own.
        /// </summary>
        internal Context Isolate()
        {
            // Shares the mappings, settings and query helper, but gets new caches, new tracking
            // collections and its own DbConnector.
            return new Context(Mappings, ConnectionSettings, QueryHelper, _sessionMinutes, _cleanupMinutes);
        }

        internal Commands GetCommands(Type type)
        {
            return _commands.GetOrAdd(type, t => Commands.Create(Mappings[t], Mappings.Dialect));
        }

        internal List<object> Read(Type type, string sql, IEnumerable<KeyValuePair<string, object>> parameters)
        {
            var mapper = _mappers.GetOrAdd(type, t => new ObjectMapper(t, Mappings));
            var objects = new List<object>();
            // CreateParameters adds the parameters QueryHelper takes from the SQL after the
            // caller's parameters.
            using (var reader = Connector.GetDataReader(sql, out var logId, CreateParameters(Connector, sql, parameters)))
            {
                while (reader.Read()) objects.Add(mapper.Map(reader));
                DbConnector.LogDataReaderFetched(logId, objects.Count);
            }

            // Without a session the objects come back untracked, so persisting them writes nothing
            // until StartTracking is called.
            if (_sessionMinutes > 0)
            {
                lock (_tracked)
                {
                    foreach (var entityObject in objects)
                    {
                        // As Unchanged, Save skips writing these objects unless they are tracked
                        // again with another state.
                        Track(entityObject, InitialState.Unchanged);
                        _session[entityObject] = DateTime.UtcNow;
                    }
                }
            }

            return objects;
        }

        internal List<object> GetCollection(ObjectQuery objectQuery)
        {
            var reader = new ObjectReader(this, objectQuery, true);
            var objects = new List<object>();
            while (reader.Read()) objects.Add(reader.Current());
            return objects;
        }

        /// <summary>
        /// The object with the key (an array of values for a composite key), or null.
        /// </summary>
        internal object? GetObject(Type type, object objectKey)
        {
            var entity = Mappings[type];
            if (_sessionMinutes > 0)
            {
                var entityKey = new EntityKey(type, objectKey);
                lock (_tracked)
                {
                    // Runs under the same lock as the search, so expired objects are released
                    // before a match is looked for.
                    CleanUpSession();
                    // A kept object must be younger than sessionMinutes, not marked for deletion,
                    // still tracked, and have a tracked key equal to the requested one. With no
                    // match, the default pair's Key is null.
                    var kept = _session.FirstOrDefault(s => DateTime.UtcNow - s.Value <= TimeSpan.FromMinutes(_sessionMinutes) && !_deleted.Contains(s.Key)
                                                            && _tracked.TryGetValue(s.Key, out var instance) && entityKey.Equals(instance.EntityKey)).Key;
                    if (kept != null) return kept;
                }
            }

            var keyFields = entity.KeyFields.ToList();
            // A composite key must be an object[] in KeyFields order, otherwise the cast throws.
            var keyValues = keyFields.Count == 1 ? new[] { objectKey } : (object[])objectKey;
            // For key fields nA and nB on table T this gives T.nA = @k0 AND T.nB = @k1 (delimited
            // by GetDelimited), with no order clause.
            var query = new ObjectQuery(type, string.Join(" AND ", keyFields.Select((f, i) => $"{Commands.GetDelimited(entity.Table)}.{Commands.GetDelimited(f.Field)} = @k{i}")), string.Empty);
            for (var i = 0; i < keyValues.Length; i++) query.AddParameter("@k" + i, keyValues[i]);
            return GetCollection(query).FirstOrDefault();
        }

        /// <summary>
        /// Fills the child collections of the objects, reading the children of all of them
        /// together per relation, in key order.
        /// </summary>
        internal void LoadRelations(Type type, List<object> objects)
        {
            // Returning here keeps objects[0] below from being read on an empty list.
            if (objects.Count == 0) return;
            var entity = Mappings[type];
            foreach (var relation in entity.Relations)
            {
                var childEntity = Mappings[relation.Type];
                var foreignKey = ForeignKey(childEntity, relation);
                var childTable = Commands.GetDelimited(childEntity.Table);
                var children = new List<object>();
                // The keys go in as parameters, at most 1000 to a query.
                foreach (var keys in objects.Select(entity.GetKey).Distinct().Chunk(1000))
                {
                    var query = new ObjectQuery(relation.Type,
                        $"{childTable}.{Commands.GetDelimited(relation.Field)} IN ({string.Join(", ", keys.Select((_, i) => "@r" + i))})",
                        string.Join(", ", childEntity.KeyFields.Select(f => childTable + "." + Commands.GetDelimited(f.Field))));
                    for (var i = 0; i < keys.Length; i++) query.AddParameter("@r" + i, keys[i]!);
                    children.AddRange(GetCollection(query));
                }

                // Each child's foreign key is converted to the type of the first parent's key so
                // the lookup matches. For example, a child foreign key read as a long matches an
                // int parent key after conversion.
                var keyType = entity.GetKey(objects[0])!.GetType();
                var childrenByKey = children.ToLookup(c => Instance.ChangeType(Instance.GetField(childEntity, c, foreignKey.Member), keyType));
                foreach (var parent in objects)
                {
                    // Every parent gets a new list, which is empty when it has no children and
                    // replaces whatever the member held.
                    var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(relation.Type))!;
                    foreach (var child in childrenByKey[entity.GetKey(parent)]) list.Add(child);
                    Instance.SetField(entity, parent, relation.Member, list);
                }
            }
        }

        internal void StartTracking(object entityObject, InitialState initialState)
        {
            lock (_tracked) Track(entityObject, initialState);
        }

        internal void MarkForDeletion(object entityObject)
        {
            lock (_tracked)
            {
                // Marking an object twice has no further effect, since _deleted is a set.
                if (!_tracked.ContainsKey(entityObject)) throw new InvalidOperationException($"{entityObject.GetType()} object is not tracked: start tracking it before marking it for deletion.");
                _deleted.Add(entityObject);
            }
        }

        /// <summary>
        /// Writes the tracked changes of the object, and with <see cref="PersistDepth.ObjectGraph"/>
        /// those of the objects in its child collections, at any depth. Inserts and updates go
        /// parents first (a new child takes its parent's key into its foreign key), deletions go
        /// children first. Untracked objects are not written.
        /// </summary>
        internal void Persist(DbConnector connector, object entityObject, PersistDepth persistDepth)
        {
            var deletions = new List<object>();
            // The visited set, compared by reference, stops cycles and the saving twice of objects
            // reachable along two paths.
            Save(connector, entityObject, persistDepth == PersistDepth.ObjectGraph, deletions, new HashSet<object>(ReferenceEqualityComparer.Instance));
            // Save adds a parent before recursing into its children, so walking the list backwards
            // deletes children before their parents.
            for (var i = deletions.Count - 1; i >= 0; i--)
            {
                var entity = Mappings[deletions[i].GetType()];
                var keyValues = entity.KeyFields.Select(f => Instance.GetField(entity, deletions[i], f.Member));
                // The key values go in as p0, p1 and so on, in key field order.
                connector.ExecuteCommand(GetCommands(entity.EntityType).Delete(), Parameters(connector, keyValues));
                // An object leaves tracking only after its DELETE ran; if a command throws, the
                // remaining deletions stay tracked and marked.
                lock (_tracked)
                {
                    _tracked.Remove(deletions[i]);
                    _deleted.Remove(deletions[i]);
                }
            }
        }

        internal int ExecuteDelete(DbConnector connector, Type type, string whereClause)
        {
            // Rows deleted this way leave any tracked objects for them untouched.
            return connector.ExecuteCommand(GetCommands(type).Delete(whereClause), CreateParameters(connector, whereClause, Enumerable.Empty<KeyValuePair<string, object>>()));
        }

        public void Dispose()
        {
            Connector.Dispose();
            lock (_tracked)
            {
                _tracked.Clear();
                _deleted.Clear();
                _session.Clear();
            }
        }

        private void Save(DbConnector connector, object entityObject, bool graph, List<object> deletions, HashSet<object> visited)
        {
            if (!visited.Add(entityObject)) return;
            var entity = Mappings[entityObject.GetType()];
            EntityInstance? tracked;
            bool deleted;
            // The lock covers only the lookups, not the database writes that follow.
            lock (_tracked)
            {
                _tracked.TryGetValue(entityObject, out tracked);
                deleted = _deleted.Contains(entityObject);
            }

            // A deleted object is only collected here; untracked and Unchanged objects are neither
            // written nor deleted.
            if (deleted)
                deletions.Add(entityObject);
            else if (tracked != null && tracked.InitialState != InitialState.Unchanged)
                Write(connector, entity, tracked);

            if (!graph) return;
            foreach (var relation in entity.Relations)
            {
                if (Instance.GetField(entity, entityObject, relation.Member) is not IEnumerable children) continue;
                var childEntity = Mappings[relation.Type];
                foreach (var child in children.Cast<object>().ToList())
                {
                    // Only new children of a parent that is not being deleted take its key. The
                    // parent was written above, so an Auto key is already set: if the parent's
                    // insert returned 42, each inserted child's foreign key member becomes 42
                    // before its own insert.
                    if (!deleted && IsTracked(child, InitialState.Inserted))
                        Instance.SetField(childEntity, child, ForeignKey(childEntity, relation).Member, entity.GetKey(entityObject)!);
                    // Children of a deleted parent are still visited, so those marked for deletion
                    // come after the parent in the list and are deleted before it.
                    Save(connector, child, true, deletions, visited);
                }
            }
        }

        private void Write(DbConnector connector, EntityMap entity, EntityInstance tracked)
        {
            var entityObject = tracked.Instance;
            var commands = GetCommands(entity.EntityType);
            if (tracked.InitialState == InitialState.Inserted)
            {
                // Assigning the Guid before the insert makes the key available to new children
                // when Save sets their foreign keys.
                if (entity.KeyType == KeyType.Guid && Equals(entity.GetKey(entityObject), Guid.Empty))
                    Instance.SetField(entity, entityObject, entity.KeyFields.Single().Member, Guid.NewGuid());
                var fields = commands.InsertFields.ToList();
                var values = fields.Select(f => Value(entity, entityObject, f));
                // When the commands write the type value, it goes in as the last parameter, after
                // the insert fields.
                var parameters = Parameters(connector, commands.WritesTypeValue ? values.Append(entity.TypeValue) : values);
                if (entity.KeyType == KeyType.Auto)
                    Instance.SetField(entity, entityObject, entity.AutoKeyMember().Member, connector.GetScalarValue(commands.Insert(fields), parameters));
                else
                    connector.ExecuteCommand(commands.Insert(fields), parameters);
            }
            else
            {
                var keyFields = entity.KeyFields.ToList();
                var fields = entity.Fields.Except(keyFields).ToList();
                // The non-key fields come first and the key fields last, so the key values take
                // the highest p numbers.
                connector.ExecuteCommand(commands.Update(fields), Parameters(connector, fields.Concat(keyFields).Select(f => Value(entity, entityObject, f))));
            }

            lock (_tracked)
            {
                // Setting Unchanged keeps a second Persist from writing the object again. The key
                // is refreshed because an insert may have assigned it, which lets GetObject find
                // the object in the session.
                tracked.InitialState = InitialState.Unchanged;
                tracked.EntityKey = new EntityKey(entity.EntityType, entity.GetKey(entityObject));
            }
        }

        /// <summary>
        /// A member value to write: null, and the mapping's null value, are written as NULL; an enum
        /// as its number (as <see cref="Instance.ChangeType"/> reads it back).
        /// </summary>
        private static object? Value(EntityMap entity, object entityObject, FieldMap field)
        {
            var value = Instance.GetField(entity, entityObject, field.Member);
            // With nullValue "" on a string member, an empty string is written as NULL; an enum
            // whose number is 2 is written as 2.
            return value == null || Equals(value, field.NullValue) ? null : value is Enum ? Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType())) : value;
        }

        private static DbParameter[] Parameters(DbConnector connector, IEnumerable<object?> values)
        {
            // Names follow position (p0, p1, ...), and null becomes DBNull.Value.
            return values.Select((value, i) => connector.CreateParameter("p" + i, value ?? DBNull.Value)).ToArray();
        }

        private DbParameter[] CreateParameters(DbConnector connector, string sql, IEnumerable<KeyValuePair<string, object>> parameters)
        {
            return parameters.Concat(QueryHelper.GetParameters(sql)).Select(p => connector.CreateParameter(p.Key, p.Value ?? DBNull.Value)).ToArray();
        }

        private static FieldMap ForeignKey(EntityMap childEntity, RelationMap relation)
        {
            // The relation is matched by column name (Field), not by alias.
            return childEntity.Fields.FirstOrDefault(f => f.Field == relation.Field)
                   ?? throw new InvalidOperationException($"{childEntity.EntityType} maps no member to '{relation.Field}', the foreign key of {relation.Member}.");
        }

        private bool IsTracked(object entityObject, InitialState state)
        {
            lock (_tracked) return _tracked.TryGetValue(entityObject, out var tracked) && tracked.InitialState == state && !_deleted.Contains(entityObject);
        }

        private void Track(object entityObject, InitialState initialState)
        {
            var entity = Mappings[entityObject.GetType()];
            // The key is taken now, so a later change to key members is not seen until Write
            // refreshes it.
            _tracked[entityObject] = new EntityInstance { Instance = entityObject, InitialState = initialState, EntityKey = new EntityKey(entity.EntityType, entity.GetKey(entityObject)) };
            _deleted.Remove(entityObject);
        }

        /// <summary>
        /// Every cleanupMinutes, lets go of the objects read more than sessionMinutes ago.
        /// </summary>
        private void CleanUpSession()
        {
            // Runs at most once per cleanupMinutes, however often GetObject is called.
            if (DateTime.UtcNow - _lastCleanup < TimeSpan.FromMinutes(_cleanupMinutes)) return;
            _lastCleanup = DateTime.UtcNow;
            foreach (var expired in _session.Where(s => DateTime.UtcNow - s.Value > TimeSpan.FromMinutes(_sessionMinutes)).Select(s => s.Key).ToList())
            {
                _session.Remove(expired);
                // Only Unchanged objects not marked for deletion are untracked; pending inserts,
                // updates and deletions stay tracked after leaving the session.
                if (!_deleted.Contains(expired) && _tracked.TryGetValue(expired, out var tracked) && tracked.InitialState == InitialState.Unchanged) _tracked.Remove(expired);
            }
        }
    }
}
