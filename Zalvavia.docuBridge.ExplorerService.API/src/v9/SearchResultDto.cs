/*
 * Returns search results as column definitions plus rows, with counts, grouping depth, sort keys
 * and a link prefix. Each SearchResultRowDto holds ids, a type, groups and a Data array of cell
 * values, and its Details refers to an ObjectDetailsDto or one of its subclasses,
 * SimpleObjectDetailsDto and SubmissionDetailsDto.
 */
using System;
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9
{
    public partial class SearchResultDto 
    {
        public ColumnDefinitionDto[] Columns{ get; set;}

        public System.Boolean Delimited{ get; set;}

        public System.Int32 DocumentCount{ get; set;}

        public System.Int32 VersionCount{ get; set;}

        public System.Int32 ObjectCount{ get; set;}

        public System.Int32 GroupingDepth{ get; set;}

        public System.String[] SortBy{ get; set;}

        public System.String InvokerLinkPrefix{ get; set;}

        public SearchResultRowDto[] Rows{ get; set;}
    }

    public partial class ObjectDetailsDto 
    {
        public System.Boolean IsLocked{ get; set;}

        public System.Boolean IsCurrent{ get; set;}
    }

    public partial class SimpleObjectDetailsDto : ObjectDetailsDto
    {
        public System.String Extension{ get; set;}

        public SimpleObjectTypeDto SimpleObjectType{ get; set;}

        /// <summary>
        /// Nullable, unlike IsLocked and IsCurrent, so null is possible as well as true and false.
        /// </summary>
        public System.Nullable<System.Boolean> IsCheckedOutByMe{ get; set;}

        public System.String CheckedOutBy{ get; set;}

        public StorageLocationDto StorageLocation{ get; set;}
    }

    public partial class SubmissionDetailsDto : ObjectDetailsDto
    {
        public System.Boolean IsActivity{ get; set;}

        public System.Nullable<System.Boolean> IsGroupMaster{ get; set;}

        public System.Boolean InProgress{ get; set;}

        public SubmissionTypeDto SubmissionType{ get; set;}
    }

    public partial class SearchResultRowDto 
    {
        public System.String Id{ get; set;}

        public System.String VersionId{ get; set;}

        public System.String DocumentId{ get; set;}

        public System.String Description{ get; set;}

        public ObjectTypeDto Type{ get; set;}

        /// <summary>
        /// Typed as the base class, but the instance can be SimpleObjectDetailsDto or
        /// SubmissionDetailsDto, so check the runtime type before reading subclass fields.
        /// </summary>
        public ObjectDetailsDto Details{ get; set;}

        /// <summary>
        /// A jagged array with one inner string array per entry, so the inner arrays can differ in
        /// length.
        /// </summary>
        public System.String[][] Groups{ get; set;}

        /// <summary>
        /// Object-typed, so each cell keeps whatever runtime type it was given.
        /// </summary>
        public System.Object[] Data{ get; set;}
    }
}
