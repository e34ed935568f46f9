/*
 * Request for running a search: the columns to return, a grouping expression, a keys-only flag,
 * parameter values, and limits on documents and objects.
 */
using System;
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9
{
    public partial class SearchRequestDto 
    {
        public System.String[] ColumnKeys{ get; set;}

        public System.String GroupingExpression{ get; set;}

        public System.Boolean ReturnKeysOnly{ get; set;}

        public ParameterDictionaryDto Parameters{ get; set;}

        /// <summary>
        /// A plain Int32 with no initializer, so it is 0 when it is not sent.
        /// </summary>
        public System.Int32 MaxDocuments{ get; set;}

        public System.Int32 MaxObjects{ get; set;}
    }
}
