using Zalvavia.docuBridge.SubmissionService.API.Legacy.v1;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Zalvavia.docuBridge.SubmissionService.API.Client.Legacy.v1
{
    [GeneratedCode("NSwag", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public interface ISubmissionIOServiceClientBase
    {
        /// <exception cref="ApiException">A server side error occurred.</exception>
        Task<IEnumerable<PoolDTO>> GetPoolsAsync(PoolTypeDto type);

        IEnumerable<PoolDTO> GetPools(PoolTypeDto type);

        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>OK</returns>
        Task<IEnumerable<PoolDTO>> GetPoolsAsync(PoolTypeDto type, CancellationToken cancellationToken);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        Task<IEnumerable<string>> GetFoldersAsync(string poolName, string relativePath, string filterPattern);

        IEnumerable<string> GetFolders(string poolName, string relativePath, string filterPattern);

        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>OK</returns>
        Task<IEnumerable<string>> GetFoldersAsync(string poolName, string relativePath, string filterPattern, CancellationToken cancellationToken);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        Task<IEnumerable<string>> GetFilesAsync(string poolName, string relativePath, string filterPattern);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        IEnumerable<string> GetFiles(string poolName, string relativePath, string filterPattern);

        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        Task<IEnumerable<string>> GetFilesAsync(string poolName, string relativePath, string filterPattern, CancellationToken cancellationToken);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        Task<IEnumerable<LocationDTO>> GetImportLocationsAsync(GetImportLocationsRequestDTO request);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        IEnumerable<LocationDTO> GetImportLocations(GetImportLocationsRequestDTO request);

        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        Task<IEnumerable<LocationDTO>> GetImportLocationsAsync(GetImportLocationsRequestDTO request, CancellationToken cancellationToken);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        Task<IEnumerable<IndexFileDTO>> GetImportLocationInfoAsync(string poolName, string relativePath, bool? calculateMd5);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        IEnumerable<IndexFileDTO> GetImportLocationInfo(string poolName, string relativePath, bool? calculateMd5);

        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        Task<IEnumerable<IndexFileDTO>> GetImportLocationInfoAsync(string poolName, string relativePath, bool? calculateMd5, CancellationToken cancellationToken);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        Task<FileResponse> GetImportDebugPackageAsync(string poolName, string relativePath);

        FileResponse GetImportDebugPackage(string poolName, string relativePath);

        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        Task<FileResponse> GetImportDebugPackageAsync(string poolName, string relativePath, CancellationToken cancellationToken);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        Task<IEnumerable<SubmissionImportPreviewDTO>> GetSubmissionImportPreviewAsync(string poolName, IEnumerable<string> indexFiles);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        IEnumerable<SubmissionImportPreviewDTO> GetSubmissionImportPreview(string poolName, IEnumerable<string> indexFiles);

        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        Task<IEnumerable<SubmissionImportPreviewDTO>> GetSubmissionImportPreviewAsync(string poolName, IEnumerable<string> indexFiles, CancellationToken cancellationToken);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        Task<string> ImportSubmissionsAsync(string poolName, string containerId, IEnumerable<ImportSubmissionDTO> submissions);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        string ImportSubmissions(string poolName, string containerId, IEnumerable<ImportSubmissionDTO> submissions);

        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        Task<string> ImportSubmissionsAsync(string poolName, string containerId, IEnumerable<ImportSubmissionDTO> submissions, CancellationToken cancellationToken);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        Task<string> PublishAsync(PublishRequestDTO request);

        string Publish(PublishRequestDTO request);

        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        Task<string> PublishAsync(PublishRequestDTO request, CancellationToken cancellationToken);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        Task<PublishingLicenseResultDTO> IsPublishingLicensedAsync(string folderId, string format, PublisherModeDTO? mode, IEnumerable<string> regionals);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        PublishingLicenseResultDTO IsPublishingLicensed(string folderId, string format, PublisherModeDTO? mode, IEnumerable<string> regionals);

        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        Task<PublishingLicenseResultDTO> IsPublishingLicensedAsync(string folderId, string format, PublisherModeDTO? mode, IEnumerable<string> regionals, CancellationToken cancellationToken);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        Task<IEnumerable<string>> GetExchangePackageNamesAsync(string poolName, bool validOnly);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        IEnumerable<string> GetExchangePackageNames(string poolName, bool validOnly);

        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        Task<IEnumerable<string>> GetExchangePackageNamesAsync(string poolName, bool validOnly, CancellationToken cancellationToken);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        Task<IEnumerable<ExchangeApplicationInfoDTO>> GetExchangeExportPreviewAsync(IEnumerable<string> folderIds);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        IEnumerable<ExchangeApplicationInfoDTO> GetExchangeExportPreview(IEnumerable<string> folderIds);

        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        Task<IEnumerable<ExchangeApplicationInfoDTO>> GetExchangeExportPreviewAsync(IEnumerable<string> folderIds, CancellationToken cancellationToken);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        Task<IEnumerable<ExchangeApplicationInfoDTO>> GetExchangeImportPreviewAsync(string poolName, string packageName);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        IEnumerable<ExchangeApplicationInfoDTO> GetExchangeImportPreview(string poolName, string packageName);

        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        Task<IEnumerable<ExchangeApplicationInfoDTO>> GetExchangeImportPreviewAsync(string poolName, string packageName, CancellationToken cancellationToken);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        Task<string> ExchangeExportAsync(string poolName, string packageName, bool recursive, bool? forceExcludeContent, IEnumerable<string> folderIds);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        string ExchangeExport(string poolName, string packageName, bool recursive, bool? forceExcludeContent, IEnumerable<string> folderIds);

        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        Task<string> ExchangeExportAsync(string poolName, string packageName, bool recursive, bool? forceExcludeContent, IEnumerable<string> folderIds, CancellationToken cancellationToken);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        Task<string> ExchangeImportAsync(string poolName, string packageName);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        string ExchangeImport(string poolName, string packageName);

        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        Task<string> ExchangeImportAsync(string poolName, string packageName, CancellationToken cancellationToken);
    }
}
