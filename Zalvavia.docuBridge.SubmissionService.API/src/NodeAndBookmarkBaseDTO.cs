/*
 * Common base for tree nodes and bookmarks, serialized to JSON with a "discriminator" property. On
 * reading, that property's value ("NodeDTO" or "BookmarkDTO") picks the subtype. It holds the
 * identity (Id plus Generation), the code, audit users and dates, and the position in the tree
 * through ContainerId, ParentId and OrderNo. Equality and hashing use only Id and Generation.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using NJsonSchema.NewtonsoftJson.Converters;

namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    [KnownType(typeof(NodeDTO))]
    [KnownType(typeof(BookmarkDTO))]
    [JsonConverter(typeof(JsonInheritanceConverter), "discriminator")]
    [JsonInheritance("NodeDTO", typeof(NodeDTO))]
    [JsonInheritance("BookmarkDTO", typeof(BookmarkDTO))]
    public class NodeAndBookmarkBaseDTO
    {
        /// <summary>
        /// Both constructors are protected, so instances can only be created through subtypes such
        /// as NodeDTO.
        /// </summary>
        protected NodeAndBookmarkBaseDTO()
        {
        }

        /// <summary>
        /// Copy constructor for subtypes. Id36, Definition and ValidCodes are not copied and stay
        /// null on the new object.
        /// </summary>
        protected NodeAndBookmarkBaseDTO(NodeAndBookmarkBaseDTO o)
        {
            Id = o.Id;
            Generation = o.Generation;
            Description = o.Description;
            StructureNo = o.StructureNo;
            // Code is passed through the ECodeDTO constructor, so the copy gets its own ECodeDTO
            // object instead of sharing the source's.
            Code = new ECodeDTO(o.Code);
            CreatedBy = o.CreatedBy;
            UpdatedBy = o.UpdatedBy;
            LockedBy = o.LockedBy;
            CreateDate = o.CreateDate;
            UpdateDate = o.UpdateDate;
            LockDate = o.LockDate;
            ContainerId = o.ContainerId;
            ParentId = o.ParentId;
            OrderNo = o.OrderNo;
        }
        public string Id { get; set; }

        public int Generation { get; set; }

        public string Id36 { get; set; }

        public ECodeDTO Code { get; set; }

        public string Description { get; set; }

        public string StructureNo { get; set; }

        public int OrderNo { get; set; }

        public int CreatedBy { get; set; }

        public int? UpdatedBy { get; set; }

        public int? LockedBy { get; set; }

        public DateTime CreateDate { get; set; }

        public DateTime? UpdateDate { get; set; }

        public DateTime? LockDate { get; set; }

        public string ContainerId { get; set; }

        public string ParentId { get; set; }

        public ECodeDefinitionDTO Definition { get; set; }

        public ECodeDTO[] ValidCodes { get; set; }

        public override bool Equals(object obj)
        {
            // The runtime types must match exactly, so a NodeDTO and a BookmarkDTO with the same
            // Id and Generation are not equal.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var other = (NodeAndBookmarkBaseDTO)obj;
            // All other fields are ignored: two NodeDTOs with Id "A" and Generation 2 are equal
            // even if their descriptions differ.
            return Id == other.Id && Generation == other.Generation;
        }

        public override int GetHashCode()
        {
            // The hash combines the same two fields that Equals compares, so equal objects produce
            // equal hashes.
            return Id.GetHashCode() ^ Generation.GetHashCode();
        }
    }
}
