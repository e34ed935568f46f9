/*
 * Node in a submission tree. It extends the shared node and bookmark base with its document and
 * object reference, page range, publish and merge switches, link and bookmark handling modes,
 * print settings and review entries. The companion types cover a node's title, TOC settings, a
 * regional code, a named filter, a single review entry, and a partial update whose members can all
 * be null.
 */
using System.Collections.Generic;
using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;

namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    public class NodeDTO : NodeAndBookmarkBaseDTO
    {
        public NodeDTO()
        {
        }

        /// <summary>
        /// Copy constructor that copies the base fields and only the settings listed below.
        /// CodePath, XId, RefXId, ObjectPages, ReferencedNodeId, Attributes, ContentOption, the
        /// output flags, Append, ReferencedFile, IsCopyOperationPending, PrintSettings,
        /// DeterminedFileProperties, CanPublish, ReviewItems, Md5, ScaleToHeaderAndFooter and
        /// NoContentReUse keep their defaults on the copy.
        /// </summary>
        public NodeDTO(NodeDTO node)
            : base(node)
        {
            Operation = node.Operation;
            DocumentId = node.DocumentId;
            VersionId = node.VersionId;
            // ObjectId is copied but ReferencedFile is not, so HasContent is false on a copy even
            // when the source had content.
            ObjectId = node.ObjectId;
            Pages = node.Pages;
            PageFrom = node.PageFrom;
            PageTo = node.PageTo;
            Types = node.Types;
            CopyOnPublish = node.CopyOnPublish;
            DocumentsCombined = node.DocumentsCombined;
            MergeWithChilds = node.MergeWithChilds;
            MergeNoNodesAsBookmarks = node.MergeNoNodesAsBookmarks;
            AllowSubNodes = node.AllowSubNodes;
            AllowVersionUpdate = node.AllowVersionUpdate;
            LinkMode = node.LinkMode;
            BookmarkMode = node.BookmarkMode;
            ForceReplace = node.ForceReplace;
            RootNodeId = node.RootNodeId;
            NodeTitleExpression = node.NodeTitleExpression;
            IsAnnotationJobPending = node.IsAnnotationJobPending;
            AreHyperlinksIncluded = node.AreHyperlinksIncluded;
            AreBookmarksIncluded = node.AreBookmarksIncluded;
            HasTocTemplate = node.HasTocTemplate;
            IsBranch = node.IsBranch;
            IsMerge = node.IsMerge;
        }

        public string CodePath { get; set; }

        public string XId { get; set; }

        public string RefXId { get; set; }

        public NodeOperation Operation { get; set; }

        public string DocumentId { get; set; }

        public string VersionId { get; set; }

        public string ObjectId { get; set; }

        /// <summary>
        /// ObjectPages sits beside Pages and is not carried over by the copy constructor.
        /// </summary>
        public int ObjectPages { get; set; }

        public int Pages { get; set; }

        /// <summary>
        /// PageFrom and PageTo are nullable, so an unset bound is distinct from page 0. Pages is a
        /// plain int.
        /// </summary>
        public int? PageFrom { get; set; }

        public int? PageTo { get; set; }

        public string Types { get; set; }

        public bool CopyOnPublish { get; set; }

        public bool DocumentsCombined { get; set; }

        public bool MergeWithChilds { get; set; }

        public bool MergeNoNodesAsBookmarks { get; set; }

        public bool AllowVersionUpdate { get; set; }

        public bool AllowSubNodes { get; set; }

        public bool ForceReplace { get; set; }

        public bool HasTocTemplate { get; set; }

        public string ReferencedNodeId { get; set; }

        /// <summary>
        /// Attributes is not initialized here and is null until assigned.
        /// </summary>
        public IList<AttributeDTO> Attributes { get; set; }

        public NodeContentOption ContentOption { get; set; }

        public bool OutputToPaper { get; set; }

        public bool OutputElectronic { get; set; }

        public bool Append { get; set; }

        public string ReferencedFile { get; set; }

        public bool IsCopyOperationPending { get; set; }

        public PrintSettingsDTO PrintSettings { get; set; }

        public string RootNodeId { get; set; }

        public string NodeTitleExpression { get; set; }

        public SimpleObjectFileProperties DeterminedFileProperties { get; set; }

        public bool CanPublish { get; set; }

        /// <summary>
        /// ReviewItems is null until assigned.
        /// </summary>
        public NodeReviewItemDTO[] ReviewItems { get; set; }

        public string Md5 { get; set; }

        public HyperlinkHandlingMode LinkMode { get; set; }

        public BookmarkHandlingMode BookmarkMode { get; set; }

        public bool IsAnnotationJobPending { get; set; }

        public bool AreHyperlinksIncluded { get; set; }

        public bool AreBookmarksIncluded { get; set; }

        public bool ScaleToHeaderAndFooter { get; set; }

        public bool NoContentReUse { get; set; }

        public bool HasContent
        {
            // This is computed rather than stored, and is true only when both ObjectId and
            // ReferencedFile are non-empty. For example, ObjectId "x" with ReferencedFile null
            // gives false.
            get { return !string.IsNullOrEmpty(ObjectId) && !string.IsNullOrEmpty(ReferencedFile); }
        }

        public bool IsBranch { get; set; }

        public bool IsMerge { get; set; }
    }

    public class NodeDescriptionDTO
    {
        public string Id { get; set; }

        public int Generation { get; set; }

        public string Title { get; set; }
    }

    public class NodeTocSettingsDTO
    {
        public string TemplateId { get; set; }

        public string EntryNodeId { get; set; }

        public int MaxDepth { get; set; }

        /// <summary>
        /// These two flags are nullable, so null is a third state next to true and false.
        /// </summary>
        public bool? IncludeBookmarks { get; set; }

        public bool? ExcludeEmptyNodes { get; set; }

        /// <summary>
        /// Exclusions and bookmark patterns are plain sequences and stay null unless set.
        /// </summary>
        public IEnumerable<string> ExcludeNodeIds { get; set; }

        public IEnumerable<string> BookmarkPatterns { get; set; }
    }

    public class RegionalInfoDTO
    {
        public ECodeDTO Code { get; set; }
    }

    public class NodeFilterDTO
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }
    }

    public class NodeReviewItemDTO
    {
        public int ReviewedBy { get; set; }

        public System.DateTime ReviewDate { get; set; }

        /// <summary>
        /// State is a free string, not an enum.
        /// </summary>
        public string State { get; set; }

        public string Comment { get; set; }
    }

    public class NodeUpdateDTO
    {
        /// <summary>
        /// Every member can be null and none has a default, so any field missing from a request
        /// stays null.
        /// </summary>
        public BookmarkHandlingMode? BookmarkMode { get; set; }

        public HyperlinkHandlingMode? LinkMode { get; set; }

        public ECodeDTO Code { get; set; }

        public AttributeDTO[] Attributes { get; set; }

        /// <summary>
        /// SortMode is nullable like the two handling modes above it.
        /// </summary>
        public SortMode? SortMode { get; set; }
    }
}
