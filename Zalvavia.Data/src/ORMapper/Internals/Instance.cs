using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;

namespace Zalvavia.Data.ORMapper.Internals
{
    /// <summary>
    /// Reads and writes the mapped members (properties or fields, public or not) of entity objects.
    /// </summary>
    internal static class Instance
    {
        private const BindingFlags MemberFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private static readonly ConcurrentDictionary<(Type, string), MemberInfo> Members = new();

        internal static object? GetField(EntityMap entity, object instance, string member)
        {
            var memberInfo = FindMember(entity.EntityType, member);
            return memberInfo is PropertyInfo property ? property.GetValue(instance) : ((FieldInfo)memberInfo).GetValue(instance);
        }

        /// <summary>
        /// Sets a member, converting the value to the member's type (e.g. a database integer to a
        /// long member); null sets a value-type member to its default.
        /// </summary>
        internal static void SetField(EntityMap entity, object instance, string member, object value)
        {
            var memberInfo = FindMember(entity.EntityType, member);
            var converted = ChangeType(value, MemberType(entity.EntityType, member));
            if (memberInfo is PropertyInfo property)
                property.SetValue(instance, converted);
            else
                ((FieldInfo)memberInfo).SetValue(instance, converted);
        }

        internal static Type MemberType(Type type, string member)
        {
            var memberInfo = FindMember(type, member);
            return memberInfo is PropertyInfo property ? property.PropertyType : ((FieldInfo)memberInfo).FieldType;
        }

        internal static object? ChangeType(object? value, Type memberType)
        {
            var type = Nullable.GetUnderlyingType(memberType) ?? memberType;
            if (value == null || type.IsInstanceOfType(value)) return value;
            if (type.IsEnum) return value is string name ? Enum.Parse(type, name, true) : Enum.ToObject(type, value);
            if (type == typeof(Guid)) return Guid.Parse(value.ToString()!);
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        private static MemberInfo FindMember(Type type, string member)
        {
            return Members.GetOrAdd((type, member), key =>
            {
                // Private members of base classes are only visible on the class that declares them.
                for (var t = key.Item1; t != null; t = t.BaseType)
                {
                    var found = (MemberInfo?)t.GetProperty(key.Item2, MemberFlags | BindingFlags.DeclaredOnly) ?? t.GetField(key.Item2, MemberFlags | BindingFlags.DeclaredOnly);
                    if (found != null) return found;
                }

                throw new MissingMemberException(key.Item1.FullName, key.Item2);
            });
        }
    }
}
