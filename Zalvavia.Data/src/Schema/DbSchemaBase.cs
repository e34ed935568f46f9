/*
 * Base class for schema objects. Its constructor builds an ObjectProperties and an ObjectChildren
 * from the attributes on the concrete type, and the object links to its Schema and Parent.
 * CreateObject is the factory behind ObjectChildren.Add: it picks a class tagged for the requested
 * object type and prefers one whose namespace names the provider. Equals means GetDiff returned
 * null. The static helpers compare two name-keyed dictionaries to find orphaned and altered
 * objects.
 */
namespace Zalvavia.Data.Schema
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Reflection;

  public abstract partial class DbSchemaBase
  {
    public const string UserRevisionComment = "-- !!! REVISION NECESSARY: ";

    // static dictionary of DbSchemaObjectTypes per DbSchemaObject type for reflection browsing
    private static Dictionary<Type, List<DbSchemaObjectType>> _ProviderObjectTypes;

    public DbSchemaObjectType ObjectType { get; private set; }
    public DbProvider Provider { get; private set; }
    public ObjectProperties Properties { get; private set; }
    public ObjectChildren Children { get; private set; }

    public DbSchema Schema { get; protected set; }
    public DbSchemaBase Parent { get; protected set; }

    [ObjectProperty]
    public string Name { get; internal set; }

    /// <summary>
    /// Needs Schema to be set, because quoting comes from its SQL dialect.
    /// </summary>
    public string QuotedName
    {
      get
      {
        return Schema.SqlDialect.ToQuotedEntity(Name);
      }
    }

    protected string QualifiedName
    {
      get
      {
        // Builds a dotted path from the root, so child "Orders" under parent "sales" yields
        // "sales.Orders".
        if (Parent == null)
        {
          return Name;
        }
        return Parent.QualifiedName + "." + Name;
      }
    }

    // Methods for reflection browsing: ProviderObjectTypes & CreateObject
    public static Dictionary<Type, List<DbSchemaObjectType>> ProviderObjectTypes
    {
      get
      {
        // Built on first access by scanning this assembly for classes tagged with
        // ObjectTypeAttribute. One class can map to several object types.
        if (_ProviderObjectTypes == null)
        {
          _ProviderObjectTypes = typeof(DbSchemaBase).Assembly.GetTypes()
            .Where(t => t.IsDefined(typeof(ObjectTypeAttribute), true))
            .ToDictionary(t => t, t => ((ObjectTypeAttribute[])t.GetCustomAttributes(typeof(ObjectTypeAttribute), true)).Select(o => o.ObjectType).ToList());
        }
        return _ProviderObjectTypes;
      }
    }

    protected static DbSchemaBase CreateObject(DbProvider provider, DbSchemaObjectType objectType)
    {
      var types = ProviderObjectTypes.Where(kv => kv.Value.Contains(objectType)).Select(kv => kv.Key).ToArray();
      // A provider-specific class matches when its namespace contains ".<provider>.", and the
      // first such match wins.
      var type = types.Where(t => t.Namespace.Contains("." + provider.ToString() + ".")).FirstOrDefault();
      // Choose current DbSchema object implementation if none matching the provider was found
      if (type == null)
      {
        // When no provider-specific class exists, the class in the base namespace is used. If
        // neither step finds one, type stays null and CreateInstance throws.
        type = types.Where(t => t.Namespace == typeof(DbSchemaBase).Namespace).FirstOrDefault();
      }
      // The binding flags include NonPublic so that protected parameterless constructors such as
      // DbSchemaCodeObject's can be called.
      var obj = (DbSchemaBase)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, null, null);

      obj.ObjectType = objectType;
      obj.Provider = provider;
      return obj;
    }

    protected DbSchemaBase()
    {
      // Both helpers reflect over GetType(), so they see the derived class's tagged properties.
      Properties = new ObjectProperties(this);
      Children = new ObjectChildren(this);
    }

    public static IEnumerable<T> GetOrphanOrAlteredObjects<T>(IDictionary<string, T> first, IDictionary<string, T> second) where T : DbSchemaBase
    {
      return GetOrphanObjects(first, second).Concat(GetAlterdObjects(first, second));
    }

    public static IEnumerable<T> GetOrphanObjects<T>(IDictionary<string, T> first, IDictionary<string, T> second) where T : DbSchemaBase
    {
      // The lookup uses second's own key comparer, whereas GetObjectPairs matches on upper-cased
      // Name.
      return first.Values.Where(o => !second.ContainsKey(o.Name));
    }

    public static IEnumerable<Tuple<T, T>> GetObjectPairs<T>(IDictionary<string, T> first, IDictionary<string, T> second) where T : DbSchemaBase
    {
      return first.Values.Join(second.Values, n => n.Name.ToUpper(), n => n.Name.ToUpper(), (f, s) => new Tuple<T, T>(f, s));
    }

    public static IEnumerable<Tuple<T, T>> GetAlteredObjectPairs<T>(IDictionary<string, T> first, IDictionary<string, T> second) where T : DbSchemaBase
    {
      // A pair counts as altered when Equals is false, which means GetDiff returned a diff.
      return GetObjectPairs(first, second).Where(p => !p.Item1.Equals(p.Item2));
    }

    public static IEnumerable<T> GetAlterdObjects<T>(IDictionary<string, T> first, IDictionary<string, T> second) where T : DbSchemaBase
    {
      return GetAlteredObjectPairs(first, second).Select(p => p.Item1);
    }

    protected virtual void AfterInitialize()
    {
      foreach (var childType in this.Children.ObjectTypes)
      {
        foreach (var child in this.Children[childType])
        {
          // Recurses depth-first through every child collection, so overrides should call the base
          // method to reach nested objects.
          child.AfterInitialize();
        }
      }
    }

    public override bool Equals(object other)
    {
      if (!(other is DbSchemaBase)) return false;
      return GetDiff((DbSchemaBase)other) == null;
    }

    public override int GetHashCode()
    {
      return base.GetHashCode();
    }

    public DbSchemaDiff GetDiff(DbSchemaBase other)
    {
      if (ObjectType != other.ObjectType || this.Schema.Provider != other.Schema.Provider)
      {
        return null;
      }
      var diff = new DbSchemaDiff(DbOperation.Alter, ObjectType, Name);
      try
      {
        diff.Properties = Properties.GetDiffs(other.Properties).ToList();
        diff.Children = Children.GetDiffs(other.Children);
      }
      catch (Exception)
      {
      }
      return (diff.Properties.Count > 0 || diff.Children.Count > 0) ? diff : null;
    }

    protected string ToQE(string entityName)
    {
      // Quotes any name with the schema's dialect, as QuotedName does for this object's own name.
      return Schema.SqlDialect.ToQuotedEntity(entityName);
    }
  }
}
