/*
 * Abstract base for info objects such as folders, mapping the shared 3-prefixed attribute keys
 * onto DVOBaseDTO properties and VersionId. Its own discriminator converter lists only the three
 * info object subclasses, so a payload read as InfoObjectDTO can resolve only to those.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Zalvavia.docuBridge;
using Newtonsoft.Json;
using NJsonSchema.NewtonsoftJson.Converters;

namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    /// <summary>
    /// Base class for complex info objects like FOLDER
    /// </summary>
    [JsonConverter(typeof(JsonInheritanceConverter), "discriminator")]
    [JsonInheritance("SimpleObjectDTO", typeof(SimpleObjectDTO))]
    [JsonInheritance("FolderDTO", typeof(FolderDTO))]
    [JsonInheritance("SearchDTO", typeof(SearchDTO))]
    [KnownType(typeof(SimpleObjectDTO))]
    [KnownType(typeof(FolderDTO))]
    [KnownType(typeof(SearchDTO))]
    public abstract class InfoObjectDTO : DVOBaseDTO
    {
        public string VersionId { get; set; }

        /// <summary>
        /// FolderDTO reaches this switch after its own keys miss; keys not listed here fall through
        /// to the Attributes list.
        /// </summary>
        public override IEnumerable<object> GetAttribute(string key)
        {
            switch (key)
            {
                case "3ID":
                    return ToMany(Id);

                case "3CB":
                    return ToMany(CreatedBy);

                case "3UB":
                    return ToMany(UpdatedBy);

                case "3LB":
                    return ToMany(LockedBy);

                case "3CD":
                    return ToMany(CreateDate);

                case "3UD":
                    return ToMany(UpdateDate);

                case "3LD":
                    return ToMany(LockDate);

                case "3LC":
                    return ToMany(IsLocked);

                // Maps to VersionId, the one property this class adds.
                case "3PI":
                    return ToMany(VersionId);

                case "3VS":
                    return ToMany(IsVisible);

                // Each access control list id becomes its own element; empty ids are dropped and a
                // null list yields nothing.
                case "3AC":
                    return ToMany(AccessControlListIds);

                // Uses CreateDate when UpdateDate has no value, so there is always exactly one
                // element.
                case "3LM":
                    return ToMany(UpdateDate ?? CreateDate);
            }

            return base.GetAttribute(key);
        }
    }
}
