using Newtonsoft.Json;
using NJsonSchema.NewtonsoftJson.Converters;
using Newtonsoft.Json.Converters;

namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    /// <summary>
    /// Serializeable combination class of Hyperlink, Colormarker and Note
    /// </summary>
    [JsonConverter(typeof(JsonInheritanceConverter), "discriminator")]
    [JsonInheritance(nameof(ViewHyperlinkDTO), typeof(ViewHyperlinkDTO))]
    [JsonInheritance(nameof(ViewNoteDTO), typeof(ViewNoteDTO))]
    [JsonInheritance(nameof(ViewColormarkerDTO), typeof(ViewColormarkerDTO))]
    [System.Runtime.Serialization.KnownType(typeof(ViewHyperlinkDTO))] // just used in nswag-generated contracts (derived parts)
    [System.Runtime.Serialization.KnownType(typeof(ViewNoteDTO))] // just used in nswag-generated contracts (derived parts)
    [System.Runtime.Serialization.KnownType(typeof(ViewColormarkerDTO))] // just used in nswag-generated contracts (derived parts)
    public abstract class ViewAnnotationDTO
    {
        /// <summary>
        /// Unique key of the item in the viewcache file "/Views/{ViewId}/Viewcache.db"
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Absolute PDF page number of first page of associated node
        /// </summary>
        public int AbsolutePage { get; set; }

        /// <summary>
        /// CurrentBranch's Generation of source node of this Hyperlink
        /// </summary>
        public int? CurrentNodeGen { get; set; }

        /// <summary>
        /// Distinguishes between nodes with different block numbers
        /// </summary>
        public string CurrentObjectId { get; set; }

        /// <summary>
        /// State of the annotation
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public AnnotationState State { get; set; }

        /// <summary>
        /// Text to show instea of the actual page number
        /// </summary>
        public int PageOffset { get; set; }

        /// <summary>
        /// Legacy: Source title that could be computed when API supplied sourcenode
        /// </summary>
        public string SourceTitle { get; set; }

        /// <summary>
        /// Concatenation of "def:page" in DMS: name and page of the internal "destination in the pdf document where the link is pointing to ("3.2.1.1.1:24", "Q_15243")
        /// </summary>
        public string DefPage { get; set; }

    }

    /// <summary>
    /// Serializeable alternative for PDFHyperlink
    /// </summary>
    public class ViewHyperlinkDTO : ViewAnnotationDTO
    {
        /// <summary>
        /// The serialized hyperlink
        /// </summary>
        public HyperlinkDTO Hyperlink { get; set; }

        /// <summary>
        /// Absolute PDF page number of first page of targetnode
        /// </summary>
        public int AbsoluteTargetPage { get; set; }

        /// <summary>
        /// Computed text
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// CurrentBranch's ObjectId of target node of this Hyperlink
        /// </summary>
        public string CurrentTargetObjectId { get; set; }

        /// <summary>
        /// CurrentBranch's Generation of target node of this Hyperlink
        /// </summary>
        public int? CurrentTargetNodeGen { get; set; }

        /// <summary>
        /// Legacy: Description of the target node, even if disconnected
        /// </summary>
        public string TargetTitle { get; set; }

        /// <summary>
        /// Text to show for target instead of absolutepage
        /// </summary>
        public int TargetPageOffset { get; set; }

        /// <summary>
        /// OBSOLETE: use TargetNodePath instead of the SuggestedTarget field
        /// </summary>
        public NodeDescriptionDTO SuggestedTarget { get; set; }
    }

    /// <summary>
    /// Serializeable alternative for PDFColormarker
    /// </summary>
    public class ViewColormarkerDTO : ViewAnnotationDTO
    {
        /// <summary>
        /// The serialized color marker
        /// </summary>
        public ColormarkerDTO Colormarker { get; set; }
    }

    /// <summary>
    /// Serializeable alternative for PDFNote
    /// </summary>
    public class ViewNoteDTO : ViewAnnotationDTO
    {
        /// <summary>
        /// Serialized note
        /// </summary>
        public NoteDTO Note { get; set; }


    }

    /// <summary>
    /// Annotation of a node's content: a hyperlink, note or colour marker, sent with the name of
    /// its concrete type as discriminator.
    /// </summary>
    [JsonConverter(typeof(JsonInheritanceConverter), "discriminator")]
    [JsonInheritance(nameof(HyperlinkDTO), typeof(HyperlinkDTO))]
    [JsonInheritance(nameof(NoteDTO), typeof(NoteDTO))]
    [JsonInheritance(nameof(ColormarkerDTO), typeof(ColormarkerDTO))]
    [System.Runtime.Serialization.KnownType(typeof(HyperlinkDTO))]
    [System.Runtime.Serialization.KnownType(typeof(NoteDTO))]
    [System.Runtime.Serialization.KnownType(typeof(ColormarkerDTO))]
    public abstract class AnnotationDTO
    {
    }
}
