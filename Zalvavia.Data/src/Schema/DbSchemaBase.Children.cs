/*
 * Holds one schema object's child objects, which live in dictionary properties tagged with
 * ObjectTypeAttribute and are grouped by object type. Initialize fills them from an
 * IDbSchemaSource and Deserialize fills them from a binary stream. Both go through Add, which
 * builds the child, links it to its parent and schema, and then recurses into the child's own
 * children. Serialize writes the nested layout that Deserialize reads back. GetDiffs matches the
 * two sides by upper-cased name to produce create, alter and drop entries.
 */
namespace Zalvavia.Data.Schema
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Reflection;

  public abstract partial class DbSchemaBase
  {
    public class ObjectChildren : IEnumerable<DbSchemaBase>
    {
      // static object children for reflection browsing
      private static Dictionary<Type, List<DbSchemaObjectType>> _ProviderObjectTypes = typeof(DbSchemaBase).Assembly.GetTypes()
        .Where(t => t.IsDefined(typeof(ObjectTypeAttribute), true))
        .ToDictionary(t => t, t => ((ObjectTypeAttribute[])t.GetCustomAttributes(typeof(ObjectTypeAttribute), true)).Select(o => o.ObjectType).ToList());

      private DbSchemaBase ThisObject;
      /// <summary>
      /// Maps each child object type to the property that holds its collection, which must be an
      /// IDictionary keyed by object name. If two properties carry the same object type,
      /// ToDictionary throws during construction.
      /// </summary>
      private Dictionary<DbSchemaObjectType, PropertyInfo> PropertyInfos;

      public IEnumerable<DbSchemaObjectType> ObjectTypes
      {
        get { return PropertyInfos.Keys; }
      }

      public IEnumerable<DbSchemaBase> this[DbSchemaObjectType objectType]
      {
        get {
          // A null collection property yields an empty sequence. An object type that has no tagged
          // property throws KeyNotFoundException.
          var val = (IDictionary)PropertyInfos[objectType].GetValue(ThisObject, null);
          return val?.Values.Cast<DbSchemaBase>() ?? Enumerable.Empty<DbSchemaBase>();
        }
      }

      public ObjectChildren(DbSchemaBase obj)
      {
        ThisObject = obj;
        var pInfos = obj.GetType().GetProperties().Where(p => p.IsDefined(typeof(ObjectTypeAttribute), true));
        if (pInfos.Count() > 0)
        {
          // Only the first ObjectTypeAttribute on each property is used.
          PropertyInfos = pInfos.ToDictionary(p => ((ObjectTypeAttribute)p.GetCustomAttributes(typeof(ObjectTypeAttribute), true).First()).ObjectType, p => p);
        }
        else
        {
          PropertyInfos = new Dictionary<DbSchemaObjectType, PropertyInfo>();
        }
      }

      public void Initialize(IDbSchemaSource source)
      {
        foreach (DbSchemaObjectType objectType in ObjectTypes)
        {
          foreach (var objDef in source.GetObjectDefinitions(objectType, ThisObject.QualifiedName))
          {
            // Recursion is depth-first, so each child is fully populated before its next sibling
            // is read from the source.
            Add(objectType, objDef).Children.Initialize(source);
          }
        }
      }

      public void Serialize(BinaryWriter writer)
      {
        // The layout is the type count, then for each type its integer code and object count, then
        // for each object its properties followed by its children.
        writer.Write(ObjectTypes.Count());
        foreach (DbSchemaObjectType objectType in ObjectTypes)
        {
          writer.Write((int)objectType);
          writer.Write(this[objectType].Count());
          foreach (DbSchemaBase dbSchemaObj in this[objectType])
          {
            dbSchemaObj.Properties.Serialize(writer);
            dbSchemaObj.Children.Serialize(writer);
          }
        }
      }

      public void Deserialize(BinaryReader reader)
      {
        int noTypes = reader.ReadInt32();
        for (int i = 0; i < noTypes; i++)
        {
          var objectType = (DbSchemaObjectType)reader.ReadInt32();
          int noObjects = reader.ReadInt32();
          for (int j = 0; j < noObjects; j++)
          {
            // The order must mirror Serialize: properties first, then that object's nested
            // children.
            Add(objectType, ObjectProperties.Deserialize(reader)).Children.Deserialize(reader);
          }
        }
      }

      public DbSchemaBase Add(DbSchemaObjectType objectType, Dictionary<string, object> props)
      {
        if (!ObjectTypes.Contains(objectType))
        {
          throw new ArgumentOutOfRangeException(nameof(objectType));
        }

        var obj = CreateObject(ThisObject.Provider, objectType);
        obj.Schema = ThisObject.Schema;
        obj.Parent = ThisObject;
        // props must contain "Name" with a string value, otherwise the cast or the lookup throws.
        obj.Name = (string)props["Name"];
        obj.Properties.Initialize(props);
        var collection = (IDictionary)PropertyInfos[objectType].GetValue(ThisObject, null);
        try
        {
          // The name is the key, so a duplicate name, or any other failure of Add, is rethrown
          // with the object, type and parent path.
          collection.Add(obj.Name, obj);
        }
        catch
        {
          throw new Exception($"Object '{obj.Name}' of type '{objectType}' already exists in '{ThisObject.QualifiedName}'");
        }
        return obj;
      }

      public List<DbSchemaDiff> GetDiffs(ObjectChildren other)
      {
        var diffs = new List<DbSchemaDiff>();
        foreach (DbSchemaObjectType objectType in ObjectTypes)
        {
          // Names are compared upper-cased, so "Orders" here and "ORDERS" in other count as one
          // object. Objects found only on this side become Create entries.
          diffs.AddRange(this[objectType].Where(c => !other[objectType].Select(t => t.Name.ToUpper()).Contains(c.Name.ToUpper()))
            .Select(c => new DbSchemaDiff(DbOperation.Create, objectType, c.Name)));
          // Objects present on both sides are joined by name. GetDiff returns null for identical
          // pairs, and those pairs are filtered out.
          diffs.AddRange(this[objectType].Join(other[objectType], t => t.Name.ToUpper(), o => o.Name.ToUpper(), (t, o) => t.GetDiff(o)).Where(d => d != null));
          // Objects found only in other become Drop entries.
          diffs.AddRange(other[objectType].Where(c => !this[objectType].Select(t => t.Name.ToUpper()).Contains(c.Name.ToUpper()))
            .Select(c => new DbSchemaDiff(DbOperation.Drop, objectType, c.Name)));
        }

        return diffs;
      }

      public IEnumerator<DbSchemaBase> GetEnumerator()
      {
        // Objects are yielded grouped by ObjectTypes, in each collection's own enumeration order.
        foreach (var objectType in ObjectTypes)
        {
          foreach (var obj in this[objectType])
          {
            yield return obj;
          }
        }
      }

      System.Collections.IEnumerator IEnumerable.GetEnumerator()
      {
        return GetEnumerator();
      }
    }
  }
}
