/*
 * A dictionary entry whose equality and hash depend only on Key and Value, so CanSet is ignored
 * when entries are compared or stored in sets.
 */
using System;

namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    public class DictionaryItemDTO
    {
        public object Key { get; set; }

        public object Value { get; set; }

        public bool CanSet { get; set; }

        /// <summary>
        /// Empty means a null Key or a zero-length string Key; a non-string key such as 0 is never
        /// empty.
        /// </summary>
        public bool IsEmpty()
        {
            return Key == null || object.Equals(Key, string.Empty);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DictionaryItemDTO);
        }

        public bool Equals(DictionaryItemDTO other)
        {
            if (other == null) return false;
            return object.Equals(Key, other.Key) && object.Equals(Value, other.Value);
        }

        public override int GetHashCode()
        {
            // XOR of both hashes keeps equal entries hashing alike; Key "a" with Value "a" hashes
            // to 0.
            if (Key != null && Value != null) return Key.GetHashCode() ^ Value.GetHashCode();
            if (Key != null) return Key.GetHashCode();
            return Value == null ? 0 : Value.GetHashCode();
        }

        public override string ToString()
        {
            return $"{Key} - {Value}";
        }
    }
}
