/*
 * Abstract base for the item types that share audit, lock, visibility, permission and attribute
 * data. The Json inheritance converter reads and writes a "discriminator" property naming one of
 * the five listed subclasses, and KnownType lists the same five for data-contract serialization,
 * so a new subclass belongs in both lists. Subclasses give their kind through ItemType and
 * override GetAttribute to map keys onto properties before falling back to the Attributes list
 * here, using ToMany to normalise values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Zalvavia.docuBridge;
using Newtonsoft.Json;
using NJsonSchema.NewtonsoftJson.Converters;

namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    [JsonConverter(typeof(JsonInheritanceConverter), "discriminator")]
    [JsonInheritance("DocumentDTO", typeof(DocumentDTO))]
    [JsonInheritance("VersionDTO", typeof(VersionDTO))]
    [JsonInheritance("SimpleObjectDTO", typeof(SimpleObjectDTO))]
    [JsonInheritance("FolderDTO", typeof(FolderDTO))]
    [JsonInheritance("SearchDTO", typeof(SearchDTO))]
    [KnownType(typeof(DocumentDTO))]
    [KnownType(typeof(VersionDTO))]
    [KnownType(typeof(SimpleObjectDTO))]
    [KnownType(typeof(FolderDTO))]
    [KnownType(typeof(SearchDTO))]
    public abstract class DVOBaseDTO
    {
        public string Id { get; set; }

        public int CreatedBy { get; set; }

        public int? UpdatedBy { get; set; }

        public int? LockedBy { get; set; }

        public DateTime CreateDate { get; set; }

        public DateTime? UpdateDate { get; set; }

        public DateTime? LockDate { get; set; }

        public bool IsVisible { get; set; }

        public bool IsLocked { get; set; }

        public abstract ItemType ItemType { get; }

        public IList<AttributeDTO> Attributes { get; set; }

        public PermissionDTO[] Permissions { get; set; }

        public IList<string> AccessControlListIds { get; set; }

        public Dictionary<string, DictionaryItemDTO[]> Dictionaries { get; set; }

        /// <summary>
        /// Backing field for Functions; it stays null until the getter first runs or a value is
        /// assigned.
        /// </summary>
        private List<FunctionDTO> _functions;

        public List<FunctionDTO> Functions
        {
            // Creates an empty list on first read, so the getter never returns null, even after
            // Functions was set to null.
            get { return _functions ?? (_functions = new List<FunctionDTO>()); }
            set { _functions = value; }
        }



        /// <summary>
        /// Returns the Value of the first Attributes entry whose Key matches exactly and
        /// case-sensitively; a null list, no match or a null Value all give an empty sequence.
        /// </summary>
        public virtual IEnumerable<object> GetAttribute(string key)
        {
            return Attributes?.FirstOrDefault(a => a.Key == key)?.Value ?? Enumerable.Empty<object>();
        }

        /// <summary>
        /// Strings are excluded although they implement IEnumerable, so a string counts as one
        /// value and not as a run of characters.
        /// </summary>
        protected static bool IsIEnumerable(object value)
        {
            return value != null && !(value is string) && value is IEnumerable;
        }

        /// <summary>
        /// Flattens collections and drops nulls and empty strings: ["a", "", null] gives ["a"], ""
        /// gives an empty array, a null int? gives an empty array, and false gives [false].
        /// </summary>
        protected static object[] ToMany(object value)
        {
            if (value == null) return Array.Empty<object>();
            if (IsIEnumerable(value)) return ((IEnumerable)value).Cast<object>().Select(EmptyStringToNull).Where(v => v != null).ToArray();

            var single = EmptyStringToNull(value);
            if (single == null) return Array.Empty<object>();

            return new[] {single};
        }

        /// <summary>
        /// Only a zero-length string becomes null; whitespace strings and all other values pass
        /// through unchanged.
        /// </summary>
        public static object EmptyStringToNull(object value)
        {
            if (value is string str && str.Length == 0)
                return null;

            return value;
        }
    }
}
