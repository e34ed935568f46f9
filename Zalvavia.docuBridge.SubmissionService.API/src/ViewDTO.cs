using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    /// <summary>
    /// Flags to determine which types of dms items shall be included in expand and items lists
    /// </summary>
    [Flags]
    public enum ViewItemType
    {
        /// <summary>
        /// Include no item at all
        /// </summary>
        None,
        /// <summary>
        /// Include parts
        /// </summary>
        Part,
        /// <summary>
        /// Include nodes (incl. Module nodes, like MG etc.)
        /// </summary>
        Node = 2,
        /// <summary>
        /// Include bookmarks
        /// </summary>
        Bookmark = 4,
        /// <summary>
        /// Include parts, nodes and bookmarks
        /// </summary>
        Any = Part | Node | Bookmark
    }

    /// <summary>
    /// DTO that describes a view
    /// </summary>
    public class ViewDTO
    {
        #region Properties
        /// <summary>
        /// Gets or sets the container view id
        /// </summary>
        public int ViewId { get; set; }

        /// <summary>
        /// Gets or sets the id of the container or segment of the current node item list
        /// </summary>
        public string ContainerId { get; set; }

        /// <summary>
        /// Gets or sets the generation of the edition of the current node item list
        /// </summary>
        public int Generation { get; set; }
        /// <summary>
        /// Gets or sets id of root part
        /// </summary>
        public string PartId { get; set; }
        /// <summary>
        /// Gets or sets the sequence of the current node item list
        /// </summary>
        public int[] Sequence { get; set; }

        /// <summary>
        /// Gets user rights for the current View
        /// </summary>
        public PartUserRights UserRights { get; set; }
        /// <summary>
        /// Gets or sets the compare sequence to use for the current item list hold by the view
        /// </summary>
        public int[] CompareSequence { get; set; }

        /// <summary>
        /// Gets View title
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Default sequence to use when the view gets reverted
        /// </summary>
        public int[] DefaultSequence { get; set; }

        /// <summary>
        /// Default compare sequence to use when the view gets reverted
        /// </summary>
        public int[] DefaultCompareSequence { get; set; }
        /// <summary>
        /// If the current Chapter is restricted by the current origin
        /// </summary>
        public bool IsRestricted { get; set; }

        #endregion
    }

    /// <summary>
    /// Serializeable temporary view data object that is sent as arguments with UpdateView
    /// data
    /// </summary>
    [Serializable]
    public class ViewDataDTO
    {
        /// <summary>
        /// Gets or sets the view id to set
        /// </summary>
        public int ViewId { get; set; }

        /// <summary>
        /// Gets or sets the current structure sequence to set
        /// </summary>
        /// <remarks>If null, the current sequence does not change</remarks>
        public int[] Sequence { get; set; }

        /// <summary>
        /// Gets or sets the structure sequence to set for a comparison
        /// </summary>
        /// <remarks>If null, the compare sequence does not change</remarks>
        public int[] CompareToSequence { get; set; }

        /// <summary>
        /// Gets or sets the container or segment id to set
        /// </summary>
        /// <remarks>If null, the container does not change</remarks>
        public string ContainerId { get; set; }
       
        /// <summary>
        /// Gets or sets the stats type to set (e.g. to view statistical info)
        /// </summary>
        public int StatsType { get; set; }
        /// <summary>
        /// Gets or sets the filter to show filtered items only.
        /// </summary>
        public bool Delta { get; set; }
    }
    /// <summary>
    /// View options sent together with a view request. StatsType is a plain int, with no enum bound
    /// to it.
    /// </summary>
    public class ViewDescriptorDTO
    {
        /// <summary>
        /// Gets or sets the stats type to set (e.g. to view statistical info)
        /// </summary>
        public int StatsType { get; set; }

        /// <summary>
        /// Gets or sets the filter to show filtered items only.
        /// </summary>
        public bool Delta { get; set; }

        /// <summary>
        /// Gets or sets filter type to show filtered items only
        /// </summary>
        public string NodeFilterId { get; set; }
        /// <summary>
        /// If operation is created via special activity view, set it true. Standard Select() op will be region scoped, empty region will be hidden.
        /// </summary>
        public bool ScopeToActivity { get; set; }

        /// <summary>
        /// Gets or sets the id of the expanded application node (empty if level = container)
        /// </summary>
        public string ApplicationViewId { get; set; }
    }

    /// <summary>
    /// Parts of a container together with the versions of its sequence. Versions uses the
    /// VersionDTO type from the ExplorerService contracts, so a change there also changes this
    /// payload.
    /// </summary>
    public class ContainerPartsDTO
    {
        /// <summary>
        /// Gets or declares list of outline numbered parts of container
        /// </summary>
        public PartDTO[] Parts { get; set; }

        /// <summary>
        /// Gets or declares event item versions of the container sequence
        /// </summary>
        public Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.VersionDTO[] Versions { get; set; }
    }
}
