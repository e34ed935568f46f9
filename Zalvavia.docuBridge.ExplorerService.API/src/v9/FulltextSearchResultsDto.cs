/*
 * Holds full-text search hits: a total, the list of returned results, and for each hit a score,
 * id, path, MIME type, preview snippets and docuBridge object details.
 */
using System;
using System.Collections.Generic;
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9
{
    public partial class FulltextSearchResultsDto 
    {
        public long TotalResults{ get; set;}

        /// <summary>
        /// Computed from Results.Count on every read, so it follows the list, while TotalResults is
        /// set on its own.
        /// </summary>
        public long NumberResults => Results.Count;

        /// <summary>
        /// Starts as an empty list, so NumberResults reads 0 on a new instance.
        /// </summary>
        public System.Collections.Generic.List<FulltextSearchResultDto> Results{ get; set;} = new System.Collections.Generic.List<FulltextSearchResultDto>();
    }

    public partial class FulltextSearchResultDto 
    {
        public decimal Score{ get; set;}

        public System.String Id{ get; set;}

        public System.String FilePath{ get; set;}

        public System.String MimeType{ get; set;}

        public FulltextSearchResultDocuBridgeDto docuBridge{ get; set;} = new FulltextSearchResultDocuBridgeDto();

        public System.Collections.Generic.List<string> Preview{ get; set;} = new List<string>();
    }

    public partial class FulltextSearchResultDocuBridgeDto 
    {
        public System.String ObjectID{ get; set;}

        public System.String Descriptor{ get; set;}

        public System.String Version{ get; set;}

        /// <summary>
        /// Text after the last dot of RefFile: "a.b.pdf" gives "pdf"; with no dot, LastIndexOf
        /// returns -1 and the whole name comes back; null or empty gives an empty string.
        /// </summary>
        public System.String Extension => (!string.IsNullOrEmpty(RefFile)) ? RefFile.Substring(RefFile.LastIndexOf('.') + 1) : string.Empty;

        public System.String RefFile{ get; set;}
    }
}
