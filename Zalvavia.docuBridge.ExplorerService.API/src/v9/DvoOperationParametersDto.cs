/*
 * Parameters for an operation: the inherited ids plus attribute values in a
 * ParameterDictionaryDto, file uploads, a password and an optional preview flag; FileUploadDto
 * describes each upload by file name, upload URL, checksum and rendition identifier.
 */
using System;
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9
{
    public partial class DvoOperationParametersDto : DvoOperationParametersBaseDto
    {
        public ParameterDictionaryDto Attributes{ get; set;}

        public FileUploadDto[] Uploads{ get; set;}

        public System.String Password{ get; set;}

        /// <summary>
        /// Nullable, so leaving it unset is distinct from setting it to false.
        /// </summary>
        public System.Nullable<System.Boolean> InitialPreviewForMultiUpload{ get; set;}
    }

    public partial class FileUploadDto 
    {
        public System.String Filename{ get; set;}

        public System.String TusUrl{ get; set;}

        public System.String Checksum{ get; set;}

        public System.String RenditionIdentifier{ get; set;}
    }
}
