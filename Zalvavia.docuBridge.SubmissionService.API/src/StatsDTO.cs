using Newtonsoft.Json;
using NJsonSchema.NewtonsoftJson.Converters;
using Newtonsoft.Json.Converters;
using System;

namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    /// <summary>
    /// Contains statistical info about a DMS item
    /// </summary>
    [JsonConverter(typeof(JsonInheritanceConverter), "discriminator")]
    [JsonInheritance(nameof(ItemStatsDTO), typeof(ItemStatsDTO))]
    [JsonInheritance(nameof(VolumeStatsDTO), typeof(VolumeStatsDTO))]
    [System.Runtime.Serialization.KnownType(typeof(ItemStatsDTO))]
    [System.Runtime.Serialization.KnownType(typeof(VolumeStatsDTO))]
    public abstract class StatsDTO
    {
    }

    /// <summary>
    /// Statistics for one tree item. Serialized through the "discriminator" property declared on
    /// StatsDTO, so the type name ItemStatsDTO is part of the wire format and renaming the class
    /// breaks existing payloads.
    /// </summary>
    public class ItemStatsDTO : StatsDTO
    {
        /// <summary>
        /// Comparison results of the individual item
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public NodeComparisonResults ComparisonResults { get; set; }

        /// <summary>
        /// "Absolute PDF page where item starts
        /// </summary>
        public int AbsolutePage { get; set; }

        /// <summary>
        /// Module page (i.e. page within 3.2.x.x) where item starts
        /// </summary>
        public int ModulePage { get; set; }

        /// <summary>
        /// Number of pages of segment branch
        /// </summary>
        public int BranchPageCount { get; set; }

        /// <summary>
        /// Number of nodes with content of the item branch
        /// </summary>
        public int BranchNodeCount { get; set; }

        /// <summary>
        /// Number of nodes of the item branch (by proposed file type)
        /// </summary>
        public int[] BranchNodesWithContent {
            // Accepts null, so a payload without this property leaves the field unset instead of
            // failing.
            set { _branchNodesWithContent = value; }
            // Lazily creates a four-slot array on first read, so callers can index 0..3 without a
            // null check. Reading the property therefore also fills the field, and the array is
            // serialized even when it was never set.
            get { return _branchNodesWithContent ?? (_branchNodesWithContent = new int[4]); }
        }
        /// <summary>
        /// Stays null until the getter runs or a value is assigned. The array length is not
        /// checked, so an assigned array may have fewer than four slots.
        /// </summary>
        private int[] _branchNodesWithContent = null;

        /// <summary>
        /// Number of nodes WITHOUT content of the item branch (by proposed file type)
        /// </summary>
        public int[] BranchNodesWithoutContent {
            // Null is accepted here as well and is replaced on the next read.
            set { _branchNodesWithoutContent = value; }
            // Same lazy four-slot default as BranchNodesWithContent, so both arrays are indexed by
            // the same proposed file type positions.
            get { return _branchNodesWithoutContent ?? (_branchNodesWithoutContent = new int[4]); }
        }
        /// <summary>
        /// Null until first read or assignment.
        /// </summary>
        private int[] _branchNodesWithoutContent = null;

        /// <summary>
        /// Comparison results of the node or, if node doesn't exist, of the first child node
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public NodeComparisonResults BranchComparisonResults { get; set; }

        /// <summary>
        /// Sub nodes that not yet exits, but which would be necessary for a full upload.
        /// </summary>
        public int BranchMissingSubNodes { get; set; }

        /// <summary>
        /// Operation type of items node in context of parent application/folder node
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public EctdOperation Operation { get; set; }

        /// <summary>
        /// AsGeneration of items node in context of parent application/folder node
        /// </summary>
        public int AsGeneration { get; set; }

        /// <summary>
        /// Contains the pages with pageinserts
        /// </summary>
        public PageInsertPageDTO[] PageInserts {
            // Null is allowed. The next read turns it into an empty array.
            set { _pageInserts = value; }
            // Returns an empty array instead of null, so callers can enumerate without a check.
            // The empty array is stored, so later reads return the same instance.
            get { return _pageInserts ?? (_pageInserts = new PageInsertPageDTO[0]); }
        }
        /// <summary>
        /// Null until first read or assignment.
        /// </summary>
        private PageInsertPageDTO[] _pageInserts = null;

        /// <summary>
        /// 0-Based index within other items
        /// </summary>
        public int Index { get; set; }
        /// <summary>
        /// If object has child items or content
        /// </summary>
        public bool HasItems { get; set; }
        /// <summary>
        /// If was expanded
        /// </summary>
        public bool IsVisible { get; set; }
        /// <summary>
        /// If a child item is expanded
        /// </summary>
        public bool IsBranchVisible { get; set; }
        /// <summary>
        /// If item matches current filter
        /// </summary>
        public bool MatchesFilter { get; set; }
        /// <summary>
        /// If item is in branch of a branch item that matches the filter
        /// </summary>
        public bool BranchMatchesFilter { get; set; }
    }

    /// <summary>
    /// One page that carries a page insert. Level and Type are written as enum names instead of
    /// numbers.
    /// </summary>
    public class PageInsertPageDTO
    {
        /// <summary>
        /// Absolute page number
        /// </summary>
        public int Page { get; set; }

        /// <summary>
        /// Page insert level
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public PageInsertLevel Level { get; set; }
        /// <summary>
        /// Page insert type
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public PageInsertType Type { get; set; }
        /// <summary>
        /// Associated BookmarkId (FileGuid) if level of pageinsert is "Bookmark"
        /// </summary>
        public string BookmarkId { get; set; }
    }

    /// <summary>
    /// Statistics for one print volume. The discriminator value is the type name VolumeStatsDTO.
    /// </summary>
    public class VolumeStatsDTO : StatsDTO
    {
        /// <summary>
        /// Amount of tabsheets in volume
        /// </summary>
        public int TabsheetCount { get; set; }
        /// <summary>
        /// Amount of slipsheets in volume
        /// </summary>
        public int SlipsheetCount { get; set; }
        /// <summary>
        /// Pages in volume
        /// </summary>
        public int PageCount { get; set; }
        /// <summary>
        /// Amount of nodes in volume
        /// </summary>
        public int NodeCount { get; set; }
        /// <summary>
        /// First absolute page of volume
        /// </summary>
        public int AbsolutePageFrom { get; set; }
        /// <summary>
        /// Index number
        /// </summary>
        public int Index { get; set; }
    }

    /// <summary>
    /// Page insert configuration. Unlike PageInsertPageDTO, Type and Level carry no
    /// StringEnumConverter, so they serialize as numbers by default, and renumbering PageInsertType
    /// or PageInsertLevel changes this payload.
    /// </summary>
    public class PageInsertDTO
    {
        /// <summary>
        /// Flags that describe the pageinsert behaviour
        /// </summary>
        public PageInsertType Type { get; set; }

        /// <summary>
        /// Level num
        /// </summary>
        public PageInsertLevel Level { get; set; }

        /// <summary>
        /// Max level depth in node tree
        /// </summary>
        public int MaxDepth { get; set; }

        /// <summary>
        /// Allows the pageinsert being placed multiply times per module
        /// </summary>
        public bool IsRepeating { get; set; }

        /// <summary>
        /// OS font name
        /// </summary>
        public string FontName { get; set; }

        /// <summary>
        /// Font size in pts
        /// </summary>
        public int FontSize { get; set; }
        /// <summary>
        /// Bold font
        /// </summary>
        public bool IsFontBold { get; set; }
        /// <summary>
        /// Italic font
        /// </summary>
        public bool IsFontItalic { get; set; }

        /// <summary>
        /// Title text that shall be printed onto page inserts
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// 6-digit HTML color code that shall be used to print the pageinsert text
        /// </summary>
        public string Color { get; set; }
    }
}
