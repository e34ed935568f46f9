using System;
using System.Text;

namespace Zalvavia.Data.Entity
{
    /// <summary>
    /// Represents a unique key for an entity.
    /// </summary>
    internal class EntityKey
    {
        /// <summary>
        /// Value is either a single key or an object array for composite keys.
        /// </summary>
        private Type type;
        private object value;

        /// <summary>
        /// Gets the type of an entity. 
        /// </summary>
        public Type Type
        {
            get { return type; }
        }

        /// <summary>
        /// Gets the primary key value or array of key values for an entity.
        /// </summary>
        public object Value
        {
            get { return value; }
        }

        /// <summary>
        /// Construct.
        /// </summary>
        /// <param name="objectType">The type of the entity.</param>
        /// <param name="objectKey">The primary key value of the entity.</param>
        internal EntityKey(Type objectType, object objectKey)
        {
            type = objectType;
            value = objectKey;
        }

        /// <summary>
        /// Returns a string that represents this entity key.
        /// </summary>
        /// <returns>A string representing this entity key.</returns>
        public override string ToString()
        {
            // Formats as type:value or type:v1,v2 for composite keys.
            StringBuilder builder = new StringBuilder(type.ToString()).Append(':');
            // handle the case that contains a set of keys
            if (value is object[] values)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    builder.Append(values[i].ToString()).Append(',');
                }

                // Removes the trailing comma, with nothing to remove for an empty array.
                if (values.Length != 0) builder.Length--;
            }
            else
            {
                builder.Append(value.ToString());
            }
            return builder.ToString();
        }

        /// <summary>
        /// Determines whether this instance of EntityKey and a specified object, which must also be an instance of EntityKey, have the same value.
        /// </summary>
        /// <param name="obj">The EntityKey to compare to this instance.</param>
        /// <returns>true if obj is an EntityKey and its value is the same as this instance; otherwise, false. </returns>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
                return true;
            return obj is not null && obj is EntityKey && Equals(obj as EntityKey);
        }

        /// <summary>
        /// Determines whether this instance of EntityKey and a specified EntityKey have the same value.
        /// </summary>
        /// <param name="other">The EntityKey to compare to this instance.</param>
        /// <returns>true if the value of other is the same as the value of this instance; otherwise, false.</returns>
        public bool Equals(EntityKey other)
        {
            // Keys of different entity types never match even with equal values.
            if (type != other.type)
                return false;

            // Composite keys compare element by element, and an array never equals a single value.
            if (value is object[] leftValues)
            {
                object[] rightValues = other.value as object[];
                if (rightValues == null || leftValues.Length != rightValues.Length)
                    return false;

                for (int i = 0; i < leftValues.Length; ++i)
                {
                    if (!EqualOneValue(leftValues[i], rightValues[i]))
                        return false;
                }

                return true;
            }

            return EqualOneValue(value, other.value);
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>A 32-bit signed integer hash code.</returns>
        public override int GetHashCode()
        {
            // A fixed seed stands in for the type hash when the type is null.
            int hash = type == null ? 0x61e04917 : type.GetHashCode();

            if (value is object[] values)
            {
                for (int i = 0; i < values.Length; ++i)
                {
                    // Shift and xor make the hash depend on element order, matching the ordered
                    // comparison in Equals.
                    hash = (hash << 5) ^ values[i].GetHashCode();
                }
            }
            else if (value != null)
            {
                hash = (hash << 5) ^ value.GetHashCode();
            }

            return hash;
        }

        private static bool EqualOneValue(object left, object right)
        {
            if (left == null || right == null)
            {
                // Two nulls are equal, and one null against a value is not.
                return left == null && right == null;
            }

            return left.Equals(right);
        }
    }
}
