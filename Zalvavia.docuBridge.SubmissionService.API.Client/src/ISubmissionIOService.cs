using Zalvavia.docuBridge.SubmissionService.API.Legacy.v1;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Zalvavia.docuBridge.SubmissionService.API.Client.Legacy.v1
{
    /// <summary>
    /// Hand-written contract over the submission I/O endpoints, with a blocking and an asynchronous
    /// form for each call. Its shapes differ from ISubmissionIOServiceClientBase, so any
    /// implementation has to adapt between them. GetImportLocations and Publish take loose
    /// arguments here but a single request DTO there. GetImportDebugPackage returns a Stream here
    /// but a FileResponse there. calculateMD5 and mode are plain values here but nullable there.
    /// IsPublishingLicensed takes regionals as a string array before mode here, but mode before an
    /// IEnumerable of regionals there. ExchangeExport puts folderIds third here but last there,
    /// after recursive and forceExcludeContent. No overload here accepts a CancellationToken.
    /// IsPublishingLicensed is the only call with no asynchronous form in this interface, although
    /// the client base offers one.
    /// </summary>
    public interface ISubmissionIOService
    {
        /// <exception cref="ApiException">A server side error occurred.</exception>
        IEnumerable<PoolDTO> GetPools(PoolTypeDto type);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        IEnumerable<string> GetFolders(string poolName, string relativePath, string filterPattern);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        IEnumerable<string> GetFiles(string poolName, string relativePath, string filterPattern);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        IEnumerable<LocationDTO> GetImportLocations(IEnumerable<string> relativePaths, IEnumerable<string> delimitToPools);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        IEnumerable<IndexFileDTO> GetImportLocationInfo(string poolName, string relativePath, bool calculateMD5);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        Stream GetImportDebugPackage(string poolName, string relativePath);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        IEnumerable<SubmissionImportPreviewDTO> GetSubmissionImportPreview(string poolName, IEnumerable<string> indexFiles);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        string ImportSubmissions(string poolName, string containerId, IEnumerable<ImportSubmissionDTO> submissions);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        string Publish(string poolName, string applicationName, string containerId, IEnumerable<int> sequence, IEnumerable<int> compareToSequence, PublishingFormatDTO format);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        PublishingLicenseResultDTO IsPublishingLicensed(string folderID, string format, string[] regionals, PublisherModeDTO mode);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        IEnumerable<string> GetExchangePackageNames(string poolName, bool validOnly);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        IEnumerable<ExchangeApplicationInfoDTO> GetExchangeExportPreview(IEnumerable<string> folderIds);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        IEnumerable<ExchangeApplicationInfoDTO> GetExchangeImportPreview(string poolName, string packageName);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        string ExchangeExport(string poolName, string packageName, IEnumerable<string> folderIds, bool recursive, bool forceExcludeContent);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        string ExchangeImport(string poolName, string packageName);

        #region AsynchronousMethods
        /// <exception cref="ApiException">A server side error occurred.</exception>
        Task<IEnumerable<PoolDTO>> GetPoolsAsync(PoolTypeDto type);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        Task<IEnumerable<string>> GetFoldersAsync(string poolName, string relativePath, string filterPattern);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        Task<IEnumerable<string>> GetFilesAsync(string poolName, string relativePath, string filterPattern);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        Task<IEnumerable<LocationDTO>> GetImportLocationsAsync(IEnumerable<string> relativePaths, IEnumerable<string> delimitToPools);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        Task<IEnumerable<IndexFileDTO>> GetImportLocationInfoAsync(string poolName, string relativePath, bool calculateMD5);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        Task<Stream> GetImportDebugPackageAsync(string poolName, string relativePath);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        Task<IEnumerable<SubmissionImportPreviewDTO>> GetSubmissionImportPreviewAsync(string poolName, IEnumerable<string> indexFiles);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        Task<string> ImportSubmissionsAsync(string poolName, string containerId, IEnumerable<ImportSubmissionDTO> submissions);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        Task<string> PublishAsync(string poolName, string applicationName, string containerId, IEnumerable<int> sequence, IEnumerable<int> compareToSequence, PublishingFormatDTO format);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        Task<IEnumerable<string>> GetExchangePackageNamesAsync(string poolName, bool validOnly);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        Task<IEnumerable<ExchangeApplicationInfoDTO>> GetExchangeExportPreviewAsync(IEnumerable<string> folderIds);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        Task<IEnumerable<ExchangeApplicationInfoDTO>> GetExchangeImportPreviewAsync(string poolName, string packageName);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        Task<string> ExchangeExportAsync(string poolName, string packageName, IEnumerable<string> folderIds, bool recursive, bool forceExcludeContent);

        /// <exception cref="ApiException">A server side error occurred.</exception>
        Task<string> ExchangeImportAsync(string poolName, string packageName);
        #endregion
    }
}
