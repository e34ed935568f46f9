using System;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    /// <summary>
    /// Serializable Publisher mode
    /// </summary>
    [DataContract(Name = "PublisherModeDTO")]
    public enum PublisherModeDTO
    {
        /// <summary>
        /// Numeric values are fixed explicitly, so reordering the members keeps their wire values.
        /// </summary>
        [EnumMember]
        Publish = 0,
        [EnumMember]
        Test = 1,
        [EnumMember]
        Preflight = 2,
        [EnumMember]
        Print = 3
    };

    /// <summary>
    /// Serializable Publishing License status
    /// </summary>
    public enum PublishingLicenseStatusDTO
    {
        /// <summary>
        /// Explicit values keep the serialized numbers stable. EnumMember only affects DataContract
        /// serialization.
        /// </summary>
        [EnumMember]
        Valid = 0,
        [EnumMember]
        FormatNotLicensed = 1,
        [EnumMember]
        ModeNotAllowed = 2,
        [EnumMember]
        TokenRequired = 3,
        [EnumMember]
        Invalid = 4
    };

    /// <summary>
    /// Serializable pool Type
    /// </summary>
    public enum PoolTypeDto
    {
        /// <summary>
        /// Values are explicit. Adding a member must not reuse an existing number.
        /// </summary>
        Import = 0,
        Publishing = 1,
        TestPublishing = 2,
        Exchange = 3,
        File = 4,
        Temp = 5,
        Application = 6
    }


    /// <summary>
    /// Defines comparison resultsflags
    /// </summary>
    [Flags]
    public enum NodeComparisonResults
    {
        /// <summary>
        /// Unknown state
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Items are identical
        /// </summary>
        Identical = 1,
        /// <summary>
        /// Item is a new item
        /// </summary>
        NodeNew = 2,
        /// <summary>
        /// Node is different
        /// </summary>
        NodeModified = 4,
        /// <summary>
        /// Item was deleted
        /// </summary>
        NodeDeleted = 8,
        /// <summary>
        /// A new content object is created / attached
        /// </summary>
        ContentNew = 16,
        /// <summary>
        /// Content was modified
        /// </summary>
        ContentModified = 32,
        /// <summary>
        /// Content was removed
        /// </summary>
        ContentRemoved = 64,
        /// <summary>
        /// Something was merged or one node replaced another node
        /// </summary>
        MergeModified = 128,
        /// <summary>
        /// Value 256 is skipped. As a flag, ContentIdentical can be combined with the other flags.
        /// </summary>
        ContentIdentical = 512,
    }

    /// <summary>
    /// Type of link.
    /// </summary>
    [Flags]
    public enum LinkOrigin
    {
        /// <summary>
        /// No type specified
        /// </summary>
        None = 0,
        /// <summary>
        /// Link in the document (within PDF).
        /// </summary>
        Document = 1,
        /// <summary>
        /// Link in the transition view (transition link, moved text, etc.)
        /// </summary>
        Manual = 2,
        /// <summary>
        /// Any link
        /// </summary>
        All = Manual | Document
    }

    /// <summary>
    /// Target type of link.
    /// </summary>
    [Flags]
    public enum LinkTarget
    {
        /// <summary>
        /// No type specified
        /// </summary>
        None = 0,
        /// <summary>
        /// Linking to internal destination.
        /// </summary>
        Internal = 1,
        /// <summary>
        /// Linking to external destination.
        /// </summary>
        External = 2,
        /// <summary>
        /// Any type of destination.
        /// </summary>
        All = External | Internal
    }

    /// <summary>
    /// Defines supported lock types
    /// </summary>
    public enum LockType
    {
        /// <summary>
        /// Lock is valid for single node
        /// </summary>
        Single,
        /// <summary>
        /// Lock is valid for all subnodes and the original node as well
        /// </summary>
        Hierarchy
    }

    /// <summary>
    /// How pages are organised in print, i.e. page numbers and page inserts
    /// </summary>
    public enum PaginationMode
    {
        /// <summary>
        /// Display absolute page numbers
        /// </summary>
        Overall,
        /// <summary>
        /// Display module absolute page numbers (i.e. starting from 3.2.1.1 with 1)
        /// </summary>
        Module,
        /// <summary>
        /// Display volume absolute page numbers
        /// </summary>
        Volume,
        /// <summary>
        /// Display document absolute page numbers
        /// </summary>
        Document
    };

    /// <summary>
    /// Describes the type of node annotation (for changeed nodes)
    /// </summary>
    public enum NodeAnnotationState
    {
        /// <summary>
        /// Node is present, but not active
        /// </summary>
        Excluded,
        /// <summary>
        /// Node is present AND active
        /// </summary>
        Included,
        /// <summary>
        /// Node is present, BUT will be inactive, if changes persist
        /// </summary>
        ExclusionPending,
        /// <summary>
        /// Node is NOT present, but will be active, if changes persist
        /// </summary>
        InclusionPending,
        /// <summary>
        /// Node is present AND TRACKED, but a resolve/accept/reject state was selected
        /// </summary>
        MarkedForExclusion,
        /// <summary>
        /// Node is NOT present, but was NEW and TRACKED, but a resolve/accept/reject state was selected, so it would be resolved
        /// </summary>
        MarkedForInclusion
    }

    /// <summary>
    /// Describes the next state of a node
    /// </summary>
    public enum NodeNextAnnotationState
    {
        /// <summary>
        /// State doesn't change
        /// </summary>
        Unchanged,
        /// <summary>
        /// State is pending for 'Exclude'
        /// </summary>
        Exclude,
        /// <summary>
        /// State is pending for 'Include'
        /// </summary>
        Include
    }

    /// <summary>
    /// How nodes are numbered
    /// </summary>
    public enum OutlineNumberFormat
    {
        /// <summary>
        /// Use Numbers, i.e. 1, 2, 3
        /// </summary>
        Number,
        /// <summary>
        /// Use upper case roman numbers, i.e. I, II, III, IV
        /// </summary>
        RomanUpperCase,
        /// <summary>
        /// Use lower case roman numbers, i.e. i, ii, iii, iv
        /// </summary>
        RomanLowerCase,
        /// <summary>
        /// Use upper case alpha numbers, i.e. A, B, C, D
        /// </summary>
        AlphaUpperCase,
        /// <summary>
        /// Use lower case alpha numbers, i.e. a, b, c, d
        /// </summary>
        AlphaLowerCase,
        /// <summary>
        /// Stop here and return no seqelement
        /// </summary>
        Stop
    }

    /// <summary>
    /// What kind of sepearators 
    /// </summary>
    public enum OutlineNumberSeparator
    {
        /// <summary>
        /// Dot, that is for instance 3 for the first level and 2 for the following level (i.e. '3.2')
        /// </summary>
        Dot,
        /// <summary>
        /// Hyphen, that is for instance 3 for the first level and 2 for the following level (i.e. '3-2')
        /// </summary>
        Hyphen
    }

    /// <summary>
    /// Specifies the type of operation to store next file in current edition
    /// </summary>
    public enum NodeOperation
    {
        /// <summary>
        /// Do nothing
        /// </summary>
        None,
        /// <summary>
        /// New file
        /// </summary>
        New,
        /// <summary>
        /// Replace some parts of file
        /// </summary>
        Replace,
        /// <summary>
        /// Switch content reference file (and possibly object id)
        /// </summary>
        Append,
        /// <summary>
        /// Delete this file (mark as such)
        /// </summary>
        Delete
    }

    /// <summary>
    /// State of a note
    /// </summary>
    public enum NoteStateDto
    {
        /// <summary>
        /// Default value, also used when no state was sent.
        /// </summary>
        None,

        /// <summary>
        /// Note accepted.
        /// </summary>
        Accepted,

        /// <summary>
        /// Note rejected.
        /// </summary>
        Rejected,

        /// <summary>
        /// Note cancelled.
        /// </summary>
        Cancelled,

        /// <summary>
        /// Note completed.
        /// </summary>
        Completed
    }

    /// <summary>
    /// Sorting mode type
    /// </summary>
    [Flags]
    public enum SortMode
    {
        /// <summary>
        /// Do not arrange sort mode
        /// </summary>
        None = 0,
        /// <summary>
        /// Sort ascending by title
        /// </summary>
        DescriptionAscending = 1,
        /// <summary>
        /// Sort descending by title
        /// </summary>
        DescriptionDescending = 2,
    }

    /// <summary>
    /// Describes how the default printing of bookmarkes shall occur
    /// </summary>
    public enum PrintBookmarkModeDTO
    {
        /// <summary>
        /// Print no bookmarks at all
        /// </summary>
        None,
        /// <summary>
        /// Print all bookmark documents
        /// </summary>
        All,
        /// <summary>
        /// Print bookmark documents at first page of documents (BeginBookmarks islands)
        /// </summary>
        Breakup,
        /// <summary>
        /// Print bookmarks as existing page inserts
        /// </summary>
        PageInserts
    }

    /// <summary>
    /// How strings are compared 
    /// </summary>
    public enum StringCompareMode
    {
        /// <summary>
        /// String/Fragment is contained in source (ignore case)
        /// </summary>
        Contains,
        /// <summary>
        /// String or fragment starts with another string (ignore case)
        /// </summary>
        StartsWith,
        /// <summary>
        /// String or fragment equals another string (ignore case)
        /// </summary>
        Equals,
        /// <summary>
        /// String or fragment matches another string using regular expressions (ignore case)
        /// </summary>
        RegEx
    }

    /// <summary>
    /// Determines the operation code when updating annotation states
    /// </summary>
    public enum AnnotationOperationType
    {
        /// <summary>
        /// Implicit value 0, which is also the default when the field is absent.
        /// </summary>
        Add,
        /// <summary>
        /// Implicit value 1. Inserting a member before it shifts the numbers.
        /// </summary>
        Update,
        /// <summary>
        /// Implicit value 2.
        /// </summary>
        Delete
    }

    /// <summary>
    /// Describes the type of level a pageinsert might be created on
    /// </summary>
    public enum PageInsertLevel
    {
        /// <summary>
        /// Is figured out on each volume individually according to the element(s) therein
        /// </summary>
        Volume,
        /// <summary>
        /// Is created for each module containing at least one content file 
        /// </summary>
        Module,
        /// <summary>
        /// Is figured out for each individual content containing file
        /// </summary>
        Document,
        /// <summary>
        /// For each individual content containing file that is referenced by two filenames that pool in more than one segment
        /// </summary>
        Object,
        /// <summary>
        /// For each bookmark document. Per selected individual bookmark creates one PageInsert located at the bookmark's first page
        /// </summary>
        Bookmark,
        /// <summary>
        /// Simply placed at individual position. Per selected individual bookmark creates one PageInsert located at the bookmark's first page
        /// </summary>
        Individual
    }

    /// <summary>
    /// Describes the type of a pageinsert
    /// </summary>
    public enum PageInsertType
    {
        /// <summary>
        /// No output, just decorative skipping of hidden pages
        /// </summary>
        None,
        /// <summary>
        /// Tabsheet displaying the key value, for instance the node path or 'Document'
        /// </summary>
        Tabsheet,
        /// <summary>
        /// No text, just form feed page
        /// </summary>
        Slipsheet
    }

    /// <summary>
    /// Filter node tree: contains only subnodes at least partially matching filter
    /// </summary>
    public enum FindMethod
    {
        /// <summary>
        /// Return all matching subnodes
        /// </summary>
        All,
        /// <summary>
        /// Search 'First' matching subnode in depth-level-behaviour
        /// </summary>
        First,
        /// <summary>
        /// Search 'Last' matching subnode in depth-level-behaviour
        /// </summary>
        Last,
        /// <summary>
        /// Search next matching subnode after parent node
        /// </summary>
        Next,
        /// <summary>
        /// Search previous matching subnode before parent node
        /// </summary>
        Prev,
        /// <summary>
        /// Search next matching subnode after parent node, then upwards (direction of search follows from parent node)
        /// </summary>
        Forward,
        /// <summary>
        /// Search previous matching subnode before parent node, then upwards (direction of search follows from parent node)
        /// </summary>
        Backward,
        /// <summary>
        /// Search very near node 
        /// </summary>
        BreadthFirst
    }

    /// <summary>
    /// Order or hierarchy of annotations
    /// </summary>
    [Flags]
    public enum AnnotationState
    {
        /// <summary>
        /// Not known
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Yet unsaved, but valid
        /// </summary>
        Normal = 1,
        /// <summary>
        /// Yet unsaved, may be invalid later
        /// </summary>
        SourceProvisional = 2,
        /// <summary>
        /// Yet unsaved, may be invalid later
        /// </summary>
        TargetProvisional = 4,
        /// <summary>
        /// Not valid
        /// </summary>
        TargetInvalid = 8,
        /// <summary>
        /// Combination of all states, that means any value
        /// </summary>
        All = 15
    }

    /// <summary>
    /// Indicates response in non-transactional values
    /// </summary>
    public struct PagePointer
    {
        /// <summary>
        /// DMS Document Id
        /// </summary>
        public string NodeId;
        /// <summary>
        /// DMS Document No
        /// </summary>
        public int No;
    }

    /// <summary>
    /// Describes the operation to perform for next modification of submission
    /// </summary>
    public enum EctdOperation
    {
        /// <summary>
        /// No operation
        /// </summary>
        None,
        /// <summary>
        /// New submission (create new underlying file)
        /// </summary>
        New,
        /// <summary>
        /// Replace modifications (always create a copy of the underlying file)
        /// </summary>
        Replace,
        /// <summary>
        /// Append content or xml to existing file (modify underlying file, be careful with this one)
        /// </summary>
        Append,
        /// <summary>
        /// Delete this segment
        /// </summary>
        Delete,
        /// <summary>
        /// Refers back from existing segment
        /// </summary>
        Renew,
        /// <summary>
        /// Used for a renumbering of sequence of sibling nodes (exclusively for DMS)
        /// </summary>
        Reorder
    }

    /// <summary>
    /// Processing state of the DmsTree control
    /// </summary>
    public enum ProcessingState
    {
        /// <summary>
        /// Standard
        /// </summary>
        None,

        /// <summary>
        /// curl is processing, view doc, next, previous, more commands may follow
        /// </summary>
        View,

        /// <summary>
        /// curl is processing, manual editing
        /// </summary>
        Edit
    }

    /// <summary>
    /// Which content of a node is output. No caller names a member, so the value travels as its number.
    /// </summary>
    public enum NodeContentOption
    {
    }

    /// <summary>
    /// How hyperlinks of a node or part are handled on publishing. No caller names a member, so the value travels as its number.
    /// </summary>
    public enum HyperlinkHandlingMode
    {
    }

    /// <summary>
    /// How bookmarks of a node or part are handled on publishing. No caller names a member, so the value travels as its number.
    /// </summary>
    public enum BookmarkHandlingMode
    {
    }

    /// <summary>
    /// Rights of the current user on a part. No caller names a member, so the value travels as its number.
    /// </summary>
    public enum PartUserRights
    {
    }

    /// <summary>
    /// Whether publishing reuses files of earlier sequences. No caller names a member, so the value travels as its number.
    /// </summary>
    public enum PublishFileReuseMode
    {
    }

    /// <summary>
    /// Whether nodes follow new versions of their documents. No caller names a member, so the value travels as its number.
    /// </summary>
    public enum AutoUpdateVersionMode
    {
    }

    /// <summary>
    /// Position of a new or moved item relative to another. No caller names a member, so the
    /// value travels as its number.
    /// </summary>
    public enum NodeRelation
    {
    }

    /// <summary>
    /// Whether the service completes an update before it answers.
    /// </summary>
    public enum OperationMode
    {
        Synchronous
    }

    /// <summary>
    /// Which usages of an object are looked up. No caller names a member, so the value travels as
    /// its number.
    /// </summary>
    public enum ObjectUsageMode
    {
    }
}
