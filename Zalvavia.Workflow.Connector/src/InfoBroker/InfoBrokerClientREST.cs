/*
 * Exposes docuBridge InfoBroker operations over HTTP as blocking calls. Most members pass their
 * arguments, under their parameter names, to ApiClientBase's Call helpers together with an
 * operation name. The upload instead builds its own POST on the shared HttpClient, so its route
 * must stay in step with the area the base class uses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Zalvavia.docuBridge.InfoBroker.API.Legacy.v4;

namespace Zalvavia.docuBridge.InfoBroker.API.Client.Legacy.v4
{
    /// <summary>
    /// REST client of the docuBridge InfoBroker. Routes: POST {BaseAddress}/InfoBroker/{Operation}
    /// with the named arguments as a JSON object (see ApiClientBase), e.g. POST
    /// .../InfoBroker/UpdateAttributes with {"objectId":"O1"}; DownloadFile answers the raw bytes.
    /// UploadFile sends the bytes as the body of POST .../InfoBroker/UploadFile, with fileLocation,
    /// referencedFile, unZip and userId in the query string.
    /// </summary>
    public class InfoBrokerClientREST : ApiClientBase, IAccess, IFileTransfer
    {
        /// <summary>
        /// Route segment handed to the base class and reused in the upload URI, so changing it
        /// moves both routes together.
        /// </summary>
        private const string Area = "InfoBroker";
        /// <summary>
        /// Kept because the upload bypasses the base class and needs the client's base address
        /// directly.
        /// </summary>
        private readonly HttpClient _httpClient;

        public static string ServiceName => "InfoBrokerService";

        public InfoBrokerClientREST(HttpClient httpClient) : base(httpClient, Area)
        {
            _httpClient = httpClient;
        }

        public bool UpdateAttributes(string objectId) => Call<bool>("UpdateAttributes", new { objectId });

        public void UpdateContentProperties(string objectId) => Call("UpdateContentProperties", new { objectId });

        public string GetDocumentContent(string objectId, bool mainStorage, bool asPdf, bool withAnnotations) => Call<string>("GetDocumentContent", new { objectId, mainStorage, asPdf, withAnnotations });

        public CMSDocumentDTO GetCMSDocumentByKeys(string cmsId, Dictionary<GetCMSDocumentKeyEnumDTO, string> keys, bool getPdf) => Call<CMSDocumentDTO>("GetCMSDocumentByKeys", new { cmsId, keys, getPdf });

        public Dictionary<ObjectLevelsEnumDTO, string> RegisterCMSDocument(CMSDocumentDTO document, bool asNewVersion) => Call<Dictionary<ObjectLevelsEnumDTO, string>>("RegisterCMSDocument", new { document, asNewVersion });

        public IEnumerable<CMSDocumentDTO> GetChildDocuments(CMSDragDropInfoDTO dragDropInfo, CMSDocumentDTO document, RenditionSelectionDTO rendition) => Call<IEnumerable<CMSDocumentDTO>>("GetChildDocuments", new { dragDropInfo, document, rendition });

        public Stream DownloadFile(string referencedFile) => CallFile("DownloadFile", new { referencedFile }).Stream;

        /// <summary>
        /// Blocks until the upload ends. Task.Run keeps the await off the caller's synchronization
        /// context, and GetResult rethrows the original exception rather than an
        /// AggregateException.
        /// </summary>
        public void UploadFile(FileTransferMessageDTO message) => Task.Run(() => UploadFileAsync(message)).GetAwaiter().GetResult();

        private async Task UploadFileAsync(FileTransferMessageDTO message)
        {
            var uri = new Uri($"{_httpClient.BaseAddress?.ToString().TrimEnd('/')}/{Area}/UploadFile?fileLocation={message.FileLocation}" +
                $"&referencedFile={Uri.EscapeDataString(message.ReferencedFile ?? "")}&unZip={message.unZip}&userId={Uri.EscapeDataString(message.UserId ?? "")}");
            // The body is read from FileByteStream's current position, not necessarily from its
            // start.
            using var response = await _httpClient.PostAsync(uri, new StreamContent(message.FileByteStream)).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                // The error body is read as text and kept in the exception so callers can inspect
                // the service's reason.
                var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                throw new ApiException($"The HTTP status code of the response was not expected ({(int)response.StatusCode}).", (int)response.StatusCode, body);
            }
        }
    }
}
