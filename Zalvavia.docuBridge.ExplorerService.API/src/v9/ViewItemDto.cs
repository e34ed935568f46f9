/*
 * Defines the items that make up a view: an abstract ViewItemDto with subclasses for a titled area
 * of nested items, a single attribute, a file upload slot and an authentication item holding a
 * user name. KnownType lists those four subclasses for DataContract serialization, and the
 * JsonConverter attribute routes Newtonsoft handling of the abstract base through
 * CustomJsonInheritanceConverter. ViewAreaDto.Items holds further ViewItemDto entries, so areas
 * can nest to any depth.
 */
using System;
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
using System.Runtime.Serialization;
using Newtonsoft.Json;
namespace Zalvavia.docuBridge.ExplorerService.API.v9
{
    [JsonConverter(typeof(CustomJsonInheritanceConverter))]
    [KnownType(typeof(ViewAreaDto))]
    [KnownType(typeof(ViewAttributeDto))]
    [KnownType(typeof(ViewFileUploadDto))]
    [KnownType(typeof(ViewAuthenticationDto))]
    public abstract partial class ViewItemDto 
    {
    }

    public partial class ViewAreaDto : ViewItemDto
    {
        public System.String Title{ get; set;}

        public System.Boolean Expanded{ get; set;}

        /// <summary>
        /// Typed as the abstract base, so entries can be any subclass, including further areas.
        /// </summary>
        public ViewItemDto[] Items{ get; set;}

        public System.String ObjectId{ get; set;}

        public System.String VersionId{ get; set;}

        public System.String DocumentId{ get; set;}

        public System.String InvokerLinkPrefix{ get; set;}
    }

    public partial class ViewAttributeDto : ViewItemDto
    {
        public AttributeDto Content{ get; set;}
    }

    public partial class ViewFileUploadDto : ViewItemDto
    {
        /// <summary>
        /// MinUploads and MaxUploads are plain integers, and nothing here checks how they relate to
        /// each other.
        /// </summary>
        public System.Int32 MinUploads{ get; set;}

        public System.Int32 MaxUploads{ get; set;}

        public System.Boolean RequiresServerSideUpdate{ get; set;}

        public System.Boolean RequiresChecksum{ get; set;}

        public System.Boolean AllowRenditionIdentifier{ get; set;}

        /// <summary>
        /// Each entry carries a file name, upload URL, checksum, rendition identifier, errors, and
        /// existing renditions in the form of a SearchResultDto.
        /// </summary>
        public ViewFileUploadFileInfoDto[] FileInfo{ get; set;}
    }

    public partial class ViewFileUploadFileInfoDto : ViewItemDto
    {
        public System.String Filename{ get; set;}

        public System.String TusUrl{ get; set;}

        public System.String Checksum{ get; set;}

        public System.String RenditionIdentifier{ get; set;}

        public AttributeValidationErrorDto[] Errors{ get; set;}

        public SearchResultDto ExistingRenditions{ get; set;}
    }

    public partial class ViewAuthenticationDto : ViewItemDto
    {
        public System.String Username{ get; set;}
    }
}
