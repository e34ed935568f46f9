using System.Collections.Generic;
using Zalvavia.docuBridge.InfoBroker.API.Legacy.v4;

namespace Zalvavia.docuBridge.InfoBroker.API.Client.Legacy.v4
{
    /// <summary>
    /// Content and attribute upkeep of docuBridge objects, and registration of documents of an
    /// external CMS as docuBridge documents.
    /// </summary>
    public interface IAccess
    {
        /// <summary>
        /// Reads the object's attributes anew from its content; true when they were updated.
        /// </summary>
        bool UpdateAttributes(string objectId);

        /// <summary>
        /// Refreshes the content properties (size, checksum, type) of an object after its file was
        /// uploaded.
        /// </summary>
        void UpdateContentProperties(string objectId);

        /// <summary>
        /// Returns the referenced file of the object's content, to be downloaded through
        /// <see cref="IFileTransfer.DownloadFile"/>.
        /// </summary>
        string GetDocumentContent(string objectId, bool mainStorage, bool asPdf, bool withAnnotations);

        CMSDocumentDTO GetCMSDocumentByKeys(string cmsId, Dictionary<GetCMSDocumentKeyEnumDTO, string> keys, bool getPdf);

        /// <summary>
        /// Registers the external document and returns the ids of the document, version and object
        /// that stand for it.
        /// </summary>
        Dictionary<ObjectLevelsEnumDTO, string> RegisterCMSDocument(CMSDocumentDTO document, bool asNewVersion);

        IEnumerable<CMSDocumentDTO> GetChildDocuments(CMSDragDropInfoDTO dragDropInfo, CMSDocumentDTO document, RenditionSelectionDTO rendition);
    }
}
