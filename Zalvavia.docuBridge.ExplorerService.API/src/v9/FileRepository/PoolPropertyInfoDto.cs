/*
 * Summarises properties of one or more pool items: an info mode, a shared address, name and
 * extension, folder and file counts, total size, optional dates and attributes.
 */
using System;
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository
{
    public partial class PoolPropertyInfoDto 
    {
        public PropertiesInfoModeDto InfoMode{ get; set;}

        public PoolItemAddressDto CommonAddress{ get; set;}

        public System.String Name{ get; set;}

        public System.String Extension{ get; set;}

        public System.Int32 NumberFolders{ get; set;}

        public System.Int32 NumberFiles{ get; set;}

        /// <summary>
        /// Int64, so totals above 2,147,483,647 bytes fit, which an Int32 could not hold.
        /// </summary>
        public System.Int64 TotalSizeInBytes{ get; set;}

        /// <summary>
        /// Nullable, so a missing date stays null instead of becoming DateTime.MinValue.
        /// </summary>
        public System.Nullable<System.DateTime> Created{ get; set;}

        public System.Nullable<System.DateTime> Modified{ get; set;}

        public FileAttributesDto Attributes{ get; set;}
    }
}
