using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using NJsonSchema.NewtonsoftJson.Converters;
using Newtonsoft.Json.Converters;
using System.Text;

namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    /// <summary>
    /// Serializeable variant of ViewItem, representing a node or bookmark item in the DMS tree view
    /// </summary>
    [JsonConverter(typeof(JsonInheritanceConverter), "discriminator")]
    [JsonInheritance(nameof(ViewNodeDTO), typeof(ViewNodeDTO))]
    [JsonInheritance(nameof(ViewPartDTO), typeof(ViewPartDTO))]
    [JsonInheritance(nameof(ViewBookmarkDTO), typeof(ViewBookmarkDTO))]
    [System.Runtime.Serialization.KnownType(typeof(ViewNodeDTO))] // just used in nswag-generated contracts (derived parts)
    [System.Runtime.Serialization.KnownType(typeof(ViewPartDTO))] // just used in nswag-generated contracts (derived parts)
    [System.Runtime.Serialization.KnownType(typeof(ViewBookmarkDTO))] // just used in nswag-generated contracts (derived parts)
    public class ViewItemDTO
    {
        /// <summary>
        /// Gets or sets id of this item (object or guid)
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// Gets or sets id of the parent item
        /// </summary>
        public string ParentId { get; set; }
        /// <summary>
        /// Gets or sets if this item has children
        /// </summary>
        public bool HasSubItems { get; set; }
        /// <summary>
        /// Gets or sets teh status of the item's lock.
        /// </summary>
        public LockDTO Lock { get; set; }
        /// <summary>
        /// Gets or sets if the associated node was updated, but not saved
        /// </summary>
        public bool IsUpdated { get; set; }
        /// <summary>
        /// Gets or sets if the associated node is tracked
        /// </summary>
        public bool IsTracked { get; set; }

        /// <summary>
        /// 0-Based Index within siblings
        /// </summary>
        public int Index { get; set; }
       
    }

    /// <summary>
    /// Serializeable combination class of ViewItem and Node
    /// </summary>
    public class ViewNodeDTO : ViewItemDTO
    {
        /// <summary>
        /// Initializes ViewNodeDTO instance
        /// </summary>
        public ViewNodeDTO()
        {
        }

        /// <summary>
        /// Initializes ViewNodeDTO instance
        /// </summary>
        public ViewNodeDTO(NodeDTO node)
        {
            // Keeps the given node. ToString dereferences Node, so an instance created with null
            // here throws there.
            this.Node = node;
        }

        /// <summary>
        /// Gets or sets the serialized node
        /// </summary>
        public NodeDTO Node { get; set; }

        /// <summary>
        /// Node's op-code
        /// </summary>
        public ECodeDTO Code { get; set; }

        /// <summary>
        /// Gets or sets the serialized collected statistics
        /// </summary>
        public ItemStatsDTO Stats { get; set; }

        /// <summary>
        /// AsNode will use same nodedocid in new generation
        /// </summary>
        public bool ForceReplace { get; set; }

        /// <summary>
        /// Level of nodes depth in tree
        /// </summary>
        public int Depth { get; set; }

        /// <summary>
        /// Node content display behaviour in current view
        /// </summary>
        public NodeContentOption ContentOptionOverride { get; set; }

        /// <summary>
        /// Contains ids (index=view ids) nodedocids of associated nodes that reference this DocId (IsExecutable references)
        /// </summary>
        public string[] ReferencedBy { get; set; }

        /// <summary>
        /// Contains ids (index=view ids) nodedocids of associated nodes this DocId (IsExecutable references)
        /// </summary>
        public string[] ReferableNodes { get; set; }

        /// <summary>
        /// Node level comparisons for deleted sub nodes
        /// </summary>
        public int? DeletedInGeneration { get; set; }

        /// <summary>
        /// CCG-defined Block Id that uniquely distinguishes cloned nodes
        /// </summary>
        public string ObjectId { get; set; }

        /// <summary>
        /// Pages in document, even if not present in submission
        /// </summary>
        public int Pages { get; set; }

        /// <summary>
        /// Primary, XML-adjacent document file reference in releative path format (i.e. ".\m1\us\somestudy\somedoc.pdf"), not urlEncoded
        /// </summary>
        public string ReferencedFile { get; set; }

        /// <summary>
        /// Reference file is moved from prior move operation
        /// </summary>
        public bool ObjectIsReused { get; set; }

        /// <summary>
        /// Window title
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// If node has a content object and a referenced file
        /// </summary>
        public bool HasContent {
            // Both ObjectId and ReferencedFile must be non-empty. Empty strings count the same as
            // null. This property is get-only and computed from those two values.
            get { return !string.IsNullOrEmpty(ObjectId) && !string.IsNullOrEmpty(ReferencedFile); }
        }

        /// <summary>
        /// Text of the node including sequence number and description if set
        /// </summary>
        /// <returns>"sequenceno description"</returns>
        public override string ToString()
        {
            // Builds "StructureNo Description". Example: "3.2.1" and "Intro" give "3.2.1 Intro".
            // With no description the result is "3.2.1 " with a trailing space, and with neither
            // value it is an empty string.
            StringBuilder sb = new StringBuilder();
            // Throws NullReferenceException when Node is null, for example after the parameterless
            // constructor.
            if (!String.IsNullOrEmpty(this.Node.StructureNo))
            {
                sb.Append(this.Node.StructureNo);
                // The separator is added only after a structure number, so a description alone has
                // no leading space.
                sb.Append(" ");
            }

            if (!String.IsNullOrEmpty(this.Node.Description))
            {
                sb.Append(this.Node.Description);
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// One node in the change history. Its enums carry no StringEnumConverter, so they serialize as
    /// numbers by default.
    /// </summary>
    public class HistoryNodeDTO
    {
        /// <summary>
        /// Node as it stood in this history entry.
        /// </summary>
        public NodeDTO Node { get; set; }
        /// <summary>
        /// Electronic and paper comparisons are kept separately, and each may combine several
        /// NodeComparisonResults flags.
        /// </summary>
        public NodeComparisonResults ElectronicComparisonResults { get; set; }
        public NodeComparisonResults PaperComparisonResults { get; set; }
        /// <summary>
        /// Operation applied to the node in this history entry.
        /// </summary>
        public EctdOperation Operation { get; set; }
        /// <summary>
        /// Other nodes tied to this entry, each with its version number.
        /// </summary>
        public HistoryRelatedNodeDTO[] RelatedNodes { get; set; }
     
        /// <summary>
        /// If this node is branched by another node
        /// </summary>
        public bool IsBranched { get; set; }
        /// <summary>
        /// If branches of this node and another are merged into current
        /// </summary>
        public bool IsMerged { get; set; }
    }

    /// <summary>
    /// Node tied to a history entry, paired with the version it was taken from.
    /// </summary>
    public class HistoryRelatedNodeDTO
    {
        /// <summary>
        /// Related node.
        /// </summary>
        public NodeDTO Node { get; set; }
        /// <summary>
        /// Kept as a string, so version numbers are not parsed or compared numerically here.
        /// </summary>
        public string VersionNo { get; set; }
    }

    /// <summary>
    /// Serializeable combination class of ViewItem and Part
    /// </summary>
    public class ViewPartDTO : ViewItemDTO
    {
        /// <summary>
        /// Backing field exposed through Part. Both the constructor and the setter write it
        /// directly, so they behave the same.
        /// </summary>
        private PartDTO _Part;

        /// <summary>
        /// Initializes ViewPartDTO instance
        /// </summary>
        public ViewPartDTO()
        {
        }

        /// <summary>
        /// Initializes ViewPartDTO instance
        /// </summary>
        public ViewPartDTO(PartDTO part)
        {
            // Stores the given part without a null check.
            _Part = part;
        }

        /// <summary>
        /// Gets or sets the serialized part
        /// </summary>
        public PartDTO Part
        {
            // Returns the stored part, which may be null after the parameterless constructor.
            get
            {
                // Returns the backing field unchanged.
                return _Part;
            }
            // Replaces the part. Null is accepted.
            set
            {
                // Direct assignment with no validation.
                _Part = value;
            }
        }

        /// <summary>
        /// Gets or sets the serialized collected statistics
        /// </summary>
        public ItemStatsDTO Stats { get; set; }

        /// <summary>
        /// Return true if lead items should use initial style. Has no function in the dms tree control
        /// </summary>
        public bool IsInitial { get; set; }
    }

    /// <summary>
    /// Class containing info about a volume
    /// </summary>
    public class VolumeDTO
    {
        /// <summary>
        /// Volume id
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// NodeId of volume
        /// </summary>
        public string NodeId { get; set; }

        /// <summary>
        /// Start page of the volume
        /// </summary>
        public int PageFrom { get; set; }

        /// <summary>
        /// Volume title
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// If volume locked for editing
        /// </summary>
        public bool IsLocked { get; set; }

        /// <summary>
        /// If volume is the den active in preview (usually during print)
        /// </summary>
        public bool IsAnchor { get; set; }

        /// <summary>
        /// Path of the node/selection to use in order to compute volume.
        /// </summary>
        public IEnumerable<string> NodeIdPath { get; set; }

        /// <summary>
        /// Index of the volume
        /// </summary>
        public int No { get; set; }

        /// <summary>
        /// Statistics
        /// </summary>
        public VolumeStatsDTO Stats { get; set; }
    }
}
