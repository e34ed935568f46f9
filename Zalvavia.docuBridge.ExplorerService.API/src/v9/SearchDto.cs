/*
 * Defines one search: id, title, type, parameter attributes, execution rules, a child flag, an
 * optional count, and references to a column layout and a grouping by id.
 */
using System;
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9
{
    public partial class SearchDto 
    {
        public System.String Id{ get; set;}

        public System.String Title{ get; set;}

        public SearchTypeDto Type{ get; set;}

        public AttributeDto[] Parameters{ get; set;}

        public System.Boolean UseMandatoryParametersForSubSearches{ get; set;}

        public System.Int32 MinParamsToExecute{ get; set;}

        public System.Boolean CanExecute{ get; set;}

        public System.Boolean ExplicitExecution{ get; set;}

        public System.Boolean HasChildren{ get; set;}

        /// <summary>
        /// Nullable, so an unknown count stays null instead of reading as zero.
        /// </summary>
        public System.Nullable<System.Int32> Count{ get; set;}

        public System.String ColumnLayoutId{ get; set;}

        public System.String GroupingId{ get; set;}
    }
}
