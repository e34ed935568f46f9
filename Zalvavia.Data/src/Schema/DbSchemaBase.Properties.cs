/*
 * Declares two attributes. ObjectTypeAttribute tags classes with the object types they implement
 * and tags properties that hold child collections. ObjectPropertyAttribute tags scalar properties
 * that ObjectProperties exposes by name and can include in equality. ObjectProperties gives
 * name-based get and set with type conversion, initialization from a dictionary, a string-based
 * binary round trip and a per-property diff. Deserialize yields only strings or null, so
 * Initialize relies on the setter's conversions to restore enums, Version, nullable and other
 * convertible values.
 */
namespace Zalvavia.Data.Schema
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.IO;
  using System.Linq;
  using System.Reflection;

  /// <summary>
  /// AllowMultiple lets one class declare several object types, as DbSchemaCodeObject does.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, AllowMultiple = true, Inherited = false)]
  internal sealed class ObjectTypeAttribute : System.Attribute
  {
    public DbSchemaObjectType ObjectType;

    public ObjectTypeAttribute(DbSchemaObjectType objectType)
    {
      ObjectType = objectType;
    }
  }

  [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
  internal sealed class ObjectPropertyAttribute : System.Attribute
  {
    public bool UseForEquality;
    /// <summary>
    /// The type must implement IEqualityComparer and have a parameterless constructor. Otherwise
    /// the ObjectProperties constructor throws ArgumentException.
    /// </summary>
    public Type CustomComparerType;

    public ObjectPropertyAttribute()
    {
      UseForEquality = true;
    }

    public ObjectPropertyAttribute(bool useForEquality)
    {
      UseForEquality = useForEquality;
    }
  }

  public abstract partial class DbSchemaBase
  {
    public class ObjectProperties
    {
      private DbSchemaBase ThisObject;
      private Dictionary<string, PropertyInfo> PropertyInfos;
      private Dictionary<string, IEqualityComparer> EqualityProps;

      public object this[string propertyName]
      {
        get { return PropertyInfos[propertyName].GetValue(ThisObject, null); }
        set
        {
          try
          {
            var propertyType = PropertyInfos[propertyName].PropertyType;
            // Null and directly assignable values are stored as they are; only other values go
            // through the conversions below.
            if (value == null || propertyType.IsAssignableFrom(value.GetType()))
            {
              PropertyInfos[propertyName].SetValue(ThisObject, value, null);
              return;
            }

            // Enum names parse case-insensitively, so a serialized enum name in any letter case is
            // restored.
            if (value is string && PropertyInfos[propertyName].PropertyType.IsEnum)
            {
              PropertyInfos[propertyName].SetValue(ThisObject, Enum.Parse(propertyType, (string)value, true), null);
            }
            else if (value is string && PropertyInfos[propertyName].PropertyType == typeof(Version))
            {
              PropertyInfos[propertyName].SetValue(ThisObject, new Version((string)value), null);
            }
            else if (PropertyInfos[propertyName].PropertyType.IsGenericType
              && PropertyInfos[propertyName].PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
              // Nullable targets convert to their underlying type, so the string "5" stored into
              // an int? property becomes 5.
              var underlyingType = new NullableConverter(propertyType).UnderlyingType;
              PropertyInfos[propertyName].SetValue(ThisObject, Convert.ChangeType(value, underlyingType), null);
            }
            else
            {
              PropertyInfos[propertyName].SetValue(ThisObject, Convert.ChangeType(value, propertyType), null);
            }
          }
          catch (Exception ex)
          {
            // Any conversion or reflection failure is rethrown with the property name, and the
            // original exception is kept as the inner exception.
            throw new Exception("Unable to set property " + propertyName, ex);
          }
        }
      }

      public IEnumerable<string> Names
      {
        get { return PropertyInfos.Keys; }
      }

      public ObjectProperties(DbSchemaBase obj)
      {
        ThisObject = obj;
        PropertyInfos = new Dictionary<string, PropertyInfo>();
        EqualityProps = new Dictionary<string, IEqualityComparer>();

        // Every public property carrying ObjectPropertyAttribute is registered, including the base
        // Name property.
        foreach (var prop in ThisObject.GetType().GetProperties().Where(p => p.IsDefined(typeof(ObjectPropertyAttribute), true)))
        {
          PropertyInfos.Add(prop.Name, prop);
          var attr = (ObjectPropertyAttribute)prop.GetCustomAttributes(typeof(ObjectPropertyAttribute), true).First();
          if (attr.UseForEquality)
          {
            IEqualityComparer comparer = null;
            if (attr.CustomComparerType != null)
            {
              try
              {
                comparer = (IEqualityComparer)Activator.CreateInstance(attr.CustomComparerType);
              }
              catch (Exception ex)
              {
                throw new ArgumentException($"Could not create Custom EqualityComparer for property '{prop.Name}' of '{obj.GetType().Name}': " + ex.Message);
              }
            }
            else if (prop.PropertyType == typeof(string))
            {
              // Strings without a custom comparer compare case-insensitively. Other types keep a
              // null comparer and fall back to object.Equals in GetDiffs.
              comparer = StringComparer.InvariantCultureIgnoreCase;
            }
            EqualityProps.Add(prop.Name, comparer);
          }
        }
      }

      public Type GetPropertyType(string name)
      {
        return PropertyInfos[name].PropertyType;
      }

      public void Initialize(Dictionary<string, object> props)
      {
        // props must contain a "Name" key. Name is also a registered property, so the loop sets it
        // a second time through the indexer.
        ThisObject.Name = props[nameof(ThisObject.Name)].ToString();
        foreach (string name in Names)
        {
          if (props.ContainsKey(name))
          {
            this[name] = props[name];
          }
        }
      }

      public void Serialize(BinaryWriter writer)
      {
        writer.Write(Names.Count());
        foreach (string s in Names)
        {
          writer.Write(s);
          // Null is written as an empty string and Deserialize turns empty back into null, so an
          // empty string comes back as null after a round trip.
          writer.Write(this[s] != null ? this[s].ToString() : string.Empty);
        }
      }

      public static Dictionary<string, object> Deserialize(BinaryReader reader)
      {
        var props = new Dictionary<string, object>();
        int count = reader.ReadInt32();
        for (int i = 0; i < count; i++)
        {
          var key = reader.ReadString();
          var val = reader.ReadString();
          if (val == string.Empty)
          {
            val = null;
          }
          props.Add(key, val);
        }
        return props;
      }

      public IEnumerable<DbSchemaDiffProperty> GetDiffs(ObjectProperties other)
      {
        // Only properties marked for equality are checked. The query is lazy, and other's indexer
        // throws if other lacks one of these names.
        return EqualityProps.Keys.Where(k =>
        {
          if (EqualityProps[k] != null)
          {
            return !EqualityProps[k].Equals(this[k], other[k]);
          }
          return !object.Equals(this[k], other[k]);
        })
        .Select(k => new DbSchemaDiffProperty { Key = k, ThisValue = this[k], OtherValue = other[k] });
      }
    }
  }
}
