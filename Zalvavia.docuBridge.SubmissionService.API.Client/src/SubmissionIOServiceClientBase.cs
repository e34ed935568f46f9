using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Zalvavia.docuBridge.SubmissionService.API.Legacy.v1;

namespace Zalvavia.docuBridge.SubmissionService.API.Client.Legacy.v1
{
    /// <summary>
    /// Submission service import, publishing and exchange operations. Routes: POST {BaseAddress}/SubmissionIO/{Operation} with the named arguments as a JSON
    /// object (see ApiClientBase), e.g. POST .../SubmissionIO/GetPools with {"type":0}.
    /// </summary>
    public class SubmissionIOServiceClientBase : ApiClientBase, ISubmissionIOServiceClientBase
    {
        /// <summary>
        /// "SubmissionIO" becomes the route segment of every call below, e.g.
        /// .../SubmissionIO/GetFiles.
        /// </summary>
        public SubmissionIOServiceClientBase(HttpClient httpClient) : base(httpClient, "SubmissionIO")
        {
        }

        /// <summary>
        /// The anonymous object takes its property names from the parameter names, and these become
        /// the JSON keys. Renaming a parameter, say type to poolType, therefore changes the key
        /// sent to the service.
        /// </summary>
        public Task<IEnumerable<PoolDTO>> GetPoolsAsync(PoolTypeDto type) => CallAsync<IEnumerable<PoolDTO>>("GetPools", new { type });
        public IEnumerable<PoolDTO> GetPools(PoolTypeDto type) => Call<IEnumerable<PoolDTO>>("GetPools", new { type });
        public Task<IEnumerable<PoolDTO>> GetPoolsAsync(PoolTypeDto type, CancellationToken cancellationToken) => CallAsync<IEnumerable<PoolDTO>>("GetPools", new { type }, cancellationToken);
        /// <summary>
        /// filterPattern is forwarded as given, and this client does no matching of its own.
        /// </summary>
        public Task<IEnumerable<string>> GetFoldersAsync(string poolName, string relativePath, string filterPattern) => CallAsync<IEnumerable<string>>("GetFolders", new { poolName, relativePath, filterPattern });
        public IEnumerable<string> GetFolders(string poolName, string relativePath, string filterPattern) => Call<IEnumerable<string>>("GetFolders", new { poolName, relativePath, filterPattern });
        public Task<IEnumerable<string>> GetFoldersAsync(string poolName, string relativePath, string filterPattern, CancellationToken cancellationToken) => CallAsync<IEnumerable<string>>("GetFolders", new { poolName, relativePath, filterPattern }, cancellationToken);
        public Task<IEnumerable<string>> GetFilesAsync(string poolName, string relativePath, string filterPattern) => CallAsync<IEnumerable<string>>("GetFiles", new { poolName, relativePath, filterPattern });
        public IEnumerable<string> GetFiles(string poolName, string relativePath, string filterPattern) => Call<IEnumerable<string>>("GetFiles", new { poolName, relativePath, filterPattern });
        public Task<IEnumerable<string>> GetFilesAsync(string poolName, string relativePath, string filterPattern, CancellationToken cancellationToken) => CallAsync<IEnumerable<string>>("GetFiles", new { poolName, relativePath, filterPattern }, cancellationToken);
        /// <summary>
        /// The request object is not the body itself but is nested under a key named request, e.g.
        /// {"request":{...}}.
        /// </summary>
        public Task<IEnumerable<LocationDTO>> GetImportLocationsAsync(GetImportLocationsRequestDTO request) => CallAsync<IEnumerable<LocationDTO>>("GetImportLocations", new { request });
        public IEnumerable<LocationDTO> GetImportLocations(GetImportLocationsRequestDTO request) => Call<IEnumerable<LocationDTO>>("GetImportLocations", new { request });
        public Task<IEnumerable<LocationDTO>> GetImportLocationsAsync(GetImportLocationsRequestDTO request, CancellationToken cancellationToken) => CallAsync<IEnumerable<LocationDTO>>("GetImportLocations", new { request }, cancellationToken);
        /// <summary>
        /// calculateMd5 is nullable here, but SubmissionServiceClient always passes a plain bool,
        /// so calls made through it never send null.
        /// </summary>
        public Task<IEnumerable<IndexFileDTO>> GetImportLocationInfoAsync(string poolName, string relativePath, bool? calculateMd5) => CallAsync<IEnumerable<IndexFileDTO>>("GetImportLocationInfo", new { poolName, relativePath, calculateMd5 });
        public IEnumerable<IndexFileDTO> GetImportLocationInfo(string poolName, string relativePath, bool? calculateMd5) => Call<IEnumerable<IndexFileDTO>>("GetImportLocationInfo", new { poolName, relativePath, calculateMd5 });
        public Task<IEnumerable<IndexFileDTO>> GetImportLocationInfoAsync(string poolName, string relativePath, bool? calculateMd5, CancellationToken cancellationToken) => CallAsync<IEnumerable<IndexFileDTO>>("GetImportLocationInfo", new { poolName, relativePath, calculateMd5 }, cancellationToken);
        /// <summary>
        /// File operations use CallFile, which yields a FileResponse instead of parsed JSON.
        /// SubmissionServiceClient returns only its Stream.
        /// </summary>
        public Task<FileResponse> GetImportDebugPackageAsync(string poolName, string relativePath) => CallFileAsync("GetImportDebugPackage", new { poolName, relativePath });
        public FileResponse GetImportDebugPackage(string poolName, string relativePath) => CallFile("GetImportDebugPackage", new { poolName, relativePath });
        public Task<FileResponse> GetImportDebugPackageAsync(string poolName, string relativePath, CancellationToken cancellationToken) => CallFileAsync("GetImportDebugPackage", new { poolName, relativePath }, cancellationToken);
        /// <summary>
        /// indexFiles is serialized as given, so a lazy sequence is enumerated during the call.
        /// </summary>
        public Task<IEnumerable<SubmissionImportPreviewDTO>> GetSubmissionImportPreviewAsync(string poolName, IEnumerable<string> indexFiles) => CallAsync<IEnumerable<SubmissionImportPreviewDTO>>("GetSubmissionImportPreview", new { poolName, indexFiles });
        public IEnumerable<SubmissionImportPreviewDTO> GetSubmissionImportPreview(string poolName, IEnumerable<string> indexFiles) => Call<IEnumerable<SubmissionImportPreviewDTO>>("GetSubmissionImportPreview", new { poolName, indexFiles });
        public Task<IEnumerable<SubmissionImportPreviewDTO>> GetSubmissionImportPreviewAsync(string poolName, IEnumerable<string> indexFiles, CancellationToken cancellationToken) => CallAsync<IEnumerable<SubmissionImportPreviewDTO>>("GetSubmissionImportPreview", new { poolName, indexFiles }, cancellationToken);
        /// <summary>
        /// The three arguments travel as one JSON object with the keys poolName, containerId and
        /// submissions.
        /// </summary>
        public Task<string> ImportSubmissionsAsync(string poolName, string containerId, IEnumerable<ImportSubmissionDTO> submissions) => CallAsync<string>("ImportSubmissions", new { poolName, containerId, submissions });
        public string ImportSubmissions(string poolName, string containerId, IEnumerable<ImportSubmissionDTO> submissions) => Call<string>("ImportSubmissions", new { poolName, containerId, submissions });
        public Task<string> ImportSubmissionsAsync(string poolName, string containerId, IEnumerable<ImportSubmissionDTO> submissions, CancellationToken cancellationToken) => CallAsync<string>("ImportSubmissions", new { poolName, containerId, submissions }, cancellationToken);
        /// <summary>
        /// As with GetImportLocations, the body is {"request":{...}}, one level deeper than the
        /// request object.
        /// </summary>
        public Task<string> PublishAsync(PublishRequestDTO request) => CallAsync<string>("Publish", new { request });
        public string Publish(PublishRequestDTO request) => Call<string>("Publish", new { request });
        public Task<string> PublishAsync(PublishRequestDTO request, CancellationToken cancellationToken) => CallAsync<string>("Publish", new { request }, cancellationToken);
        /// <summary>
        /// mode is nullable here, but SubmissionServiceClient passes a non-null value.
        /// </summary>
        public Task<PublishingLicenseResultDTO> IsPublishingLicensedAsync(string folderId, string format, PublisherModeDTO? mode, IEnumerable<string> regionals) => CallAsync<PublishingLicenseResultDTO>("IsPublishingLicensed", new { folderId, format, mode, regionals });
        public PublishingLicenseResultDTO IsPublishingLicensed(string folderId, string format, PublisherModeDTO? mode, IEnumerable<string> regionals) => Call<PublishingLicenseResultDTO>("IsPublishingLicensed", new { folderId, format, mode, regionals });
        public Task<PublishingLicenseResultDTO> IsPublishingLicensedAsync(string folderId, string format, PublisherModeDTO? mode, IEnumerable<string> regionals, CancellationToken cancellationToken) => CallAsync<PublishingLicenseResultDTO>("IsPublishingLicensed", new { folderId, format, mode, regionals }, cancellationToken);
        /// <summary>
        /// validOnly is a plain bool, so it is always sent as true or false.
        /// </summary>
        public Task<IEnumerable<string>> GetExchangePackageNamesAsync(string poolName, bool validOnly) => CallAsync<IEnumerable<string>>("GetExchangePackageNames", new { poolName, validOnly });
        public IEnumerable<string> GetExchangePackageNames(string poolName, bool validOnly) => Call<IEnumerable<string>>("GetExchangePackageNames", new { poolName, validOnly });
        public Task<IEnumerable<string>> GetExchangePackageNamesAsync(string poolName, bool validOnly, CancellationToken cancellationToken) => CallAsync<IEnumerable<string>>("GetExchangePackageNames", new { poolName, validOnly }, cancellationToken);
        public Task<IEnumerable<ExchangeApplicationInfoDTO>> GetExchangeExportPreviewAsync(IEnumerable<string> folderIds) => CallAsync<IEnumerable<ExchangeApplicationInfoDTO>>("GetExchangeExportPreview", new { folderIds });
        public IEnumerable<ExchangeApplicationInfoDTO> GetExchangeExportPreview(IEnumerable<string> folderIds) => Call<IEnumerable<ExchangeApplicationInfoDTO>>("GetExchangeExportPreview", new { folderIds });
        public Task<IEnumerable<ExchangeApplicationInfoDTO>> GetExchangeExportPreviewAsync(IEnumerable<string> folderIds, CancellationToken cancellationToken) => CallAsync<IEnumerable<ExchangeApplicationInfoDTO>>("GetExchangeExportPreview", new { folderIds }, cancellationToken);
        public Task<IEnumerable<ExchangeApplicationInfoDTO>> GetExchangeImportPreviewAsync(string poolName, string packageName) => CallAsync<IEnumerable<ExchangeApplicationInfoDTO>>("GetExchangeImportPreview", new { poolName, packageName });
        public IEnumerable<ExchangeApplicationInfoDTO> GetExchangeImportPreview(string poolName, string packageName) => Call<IEnumerable<ExchangeApplicationInfoDTO>>("GetExchangeImportPreview", new { poolName, packageName });
        public Task<IEnumerable<ExchangeApplicationInfoDTO>> GetExchangeImportPreviewAsync(string poolName, string packageName, CancellationToken cancellationToken) => CallAsync<IEnumerable<ExchangeApplicationInfoDTO>>("GetExchangeImportPreview", new { poolName, packageName }, cancellationToken);
        /// <summary>
        /// The keys come from the parameter names, so placing folderIds after the two flags changes
        /// no key.
        /// </summary>
        public Task<string> ExchangeExportAsync(string poolName, string packageName, bool recursive, bool? forceExcludeContent, IEnumerable<string> folderIds) => CallAsync<string>("ExchangeExport", new { poolName, packageName, recursive, forceExcludeContent, folderIds });
        public string ExchangeExport(string poolName, string packageName, bool recursive, bool? forceExcludeContent, IEnumerable<string> folderIds) => Call<string>("ExchangeExport", new { poolName, packageName, recursive, forceExcludeContent, folderIds });
        public Task<string> ExchangeExportAsync(string poolName, string packageName, bool recursive, bool? forceExcludeContent, IEnumerable<string> folderIds, CancellationToken cancellationToken) => CallAsync<string>("ExchangeExport", new { poolName, packageName, recursive, forceExcludeContent, folderIds }, cancellationToken);
        public Task<string> ExchangeImportAsync(string poolName, string packageName) => CallAsync<string>("ExchangeImport", new { poolName, packageName });
        public string ExchangeImport(string poolName, string packageName) => Call<string>("ExchangeImport", new { poolName, packageName });
        public Task<string> ExchangeImportAsync(string poolName, string packageName, CancellationToken cancellationToken) => CallAsync<string>("ExchangeImport", new { poolName, packageName }, cancellationToken);
    }
}
