/*
 * Implements each IStorageServicesClient method as a single call to the private Send helper,
 * passing query values as an anonymous object and at most one body. Send takes the remote
 * operation name from the calling method's name and hands everything to ServiceRequest over the
 * one injected HttpClient. The client keeps no other state, so its calls need no set order.
 * Methods typed as plain Task still go through Send<object>, so any exception from sending or
 * reading shows up when their task is awaited.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Zalvavia.ServiceClients;

namespace Zalvavia.StorageServices.API.Client.v5
{
    /// <summary>
    /// HTTP client of StorageServices v5. Routes: each operation Tag_OperationAsync is sent to
    /// "api/v5/Tag/Operation" below the HttpClient's base address, e.g. Locations_GetAsync("a") to GET "api/v5/Locations/Get?id=a";
    /// the other arguments go in the query string (collections repeat the key, nulls are left out),
    /// the one body argument (a DTO, dictionary, object or required collection) as JSON with POST,
    /// and a call without a body is a GET. Answers are JSON (camelCase names, enums as strings);
    /// a file answer is handed over as a <see cref="FileResponse"/> stream and any status outside
    /// 2xx is thrown as an <see cref="ApiException"/>.
    /// </summary>
    public class StorageServicesClient : IStorageServicesClient
    {
        /// <summary>
        /// Owned by the caller: this class never disposes it, and every call shares it.
        /// </summary>
        private readonly HttpClient _httpClient;

        /// <summary>
        /// Only stores the client; no request is made until an operation is called.
        /// </summary>
        public StorageServicesClient(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        /// <summary>
        /// Through CallerMemberName, operation becomes the calling method's name, for example
        /// "Locations_GetAsync", so renaming a public method changes the route it calls; callers
        /// must never pass operation themselves. The token comes first so query and body can follow
        /// positionally.
        /// </summary>
        private async Task<T> Send<T>(CancellationToken cancellationToken, object query = null, object body = null, [CallerMemberName] string operation = "")
        {
            // ConfigureAwait(false) keeps the continuation off the caller's synchronization
            // context.
            var response = await ServiceRequest.SendAsync(_httpClient, null, "api/v5/", operation, query, body, ApiException.Create, cancellationToken).ConfigureAwait(false);
            // For FileResponse the answer is wrapped without being read, which leaves its stream
            // open for the caller. Any other T is deserialized, and the cast through object is
            // needed because T is generic.
            return typeof(T) == typeof(FileResponse) ? (T)(object)new FileResponse(response) : await ServiceRequest.ReadAsync<T>(response, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Passes neither query nor body, so the request carries no parameters.
        /// </summary>
        public Task<ICollection<AclInfoDto>> AccessControlLists_GetAllAsync(CancellationToken cancellationToken = default) => Send<ICollection<AclInfoDto>>(cancellationToken);

        /// <summary>
        /// The named body argument leaves the query null.
        /// </summary>
        public Task<AclDto> AccessControlLists_PostAsync(AclUpdateDto acl, CancellationToken cancellationToken = default) => Send<AclDto>(cancellationToken, body: acl);

        /// <summary>
        /// Property names of the anonymous object become the query keys, so renaming the parameter
        /// id renames the key.
        /// </summary>
        public Task<AclDto> AccessControlLists_GetAsync(string id, CancellationToken cancellationToken = default) => Send<AclDto>(cancellationToken, new { id });

        /// <summary>
        /// Carries acl as a body, so despite the Put name it goes out as a POST, like every call
        /// with a body.
        /// </summary>
        public Task<AclDto> AccessControlLists_PutAsync(AclUpdateDto acl, string id, CancellationToken cancellationToken = default) => Send<AclDto>(cancellationToken, new { id }, acl);

        /// <summary>
        /// A null force is dropped, which leaves only id in the query.
        /// </summary>
        public Task AccessControlLists_DeleteAsync(string id, bool? force = null, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, new { id, force });

        /// <summary>
        /// The returned FileResponse must be disposed by the caller to release the connection.
        /// </summary>
        public Task<FileResponse> Content_DownloadAsync(string locationId, string path = null, string pattern = null, bool? recursive = null, CancellationToken cancellationToken = default) => Send<FileResponse>(cancellationToken, new { locationId, path, pattern, recursive });

        /// <summary>
        /// Has no body, so uploadUrl and the flags all travel in the query of a GET.
        /// </summary>
        public Task Content_UploadAsync(string locationId, string path = null, bool? asFolder = null, string uploadUrl = null, bool? overwrite = null, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, new { locationId, path, asFolder, uploadUrl, overwrite });

        /// <summary>
        /// With every optional argument null, the query holds locationId alone.
        /// </summary>
        public Task Content_MoveOrCopyAsync(string locationId, string sourcePath = null, string targetPath = null, string pattern = null, bool? recursive = null, bool? copy = null, string targetLocationId = null, bool? overwrite = null, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, new { locationId, sourcePath, targetPath, pattern, recursive, copy, targetLocationId, overwrite });

        public Task Content_DeleteAsync(string locationId, string path = null, string pattern = null, bool? recursive = null, bool? hardDelete = null, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, new { locationId, path, pattern, recursive, hardDelete });

        /// <summary>
        /// A select of ["a", "b"] is sent as select=a&amp;select=b.
        /// </summary>
        public Task<FileResponse> Content_DownloadSelectedAsync(string locationId, string path = null, IEnumerable<string> select = null, CancellationToken cancellationToken = default) => Send<FileResponse>(cancellationToken, new { locationId, path, select });

        /// <summary>
        /// Sends the same query shape as Content_MoveSelectedAsync; only the operation name taken
        /// from the method differs.
        /// </summary>
        public Task Content_CopySelectedAsync(string locationId, string sourcePath = null, string targetPath = null, IEnumerable<string> select = null, string targetLocationId = null, bool? overwrite = null, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, new { locationId, sourcePath, targetPath, select, targetLocationId, overwrite });

        public Task Content_MoveSelectedAsync(string locationId, string sourcePath = null, string targetPath = null, IEnumerable<string> select = null, string targetLocationId = null, bool? overwrite = null, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, new { locationId, sourcePath, targetPath, select, targetLocationId, overwrite });

        /// <summary>
        /// Null select and hardDelete are left out of the query.
        /// </summary>
        public Task Content_DeleteSelectedAsync(string locationId, string path = null, IEnumerable<string> select = null, bool? hardDelete = null, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, new { locationId, path, select, hardDelete });

        public Task Extract_ExtractAsync(string locationId, string archivePath = null, string targetPath = null, string targetLocationId = null, bool? overwrite = null, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, new { locationId, archivePath, targetPath, targetLocationId, overwrite });

        /// <summary>
        /// Passing itemType as null leaves the filter out of the query.
        /// </summary>
        public Task<ICollection<FileItemInfoDto>> List_GetInfosAsync(string locationId, string path = null, string pattern = null, bool? recursive = null, FileItemTypeDto? itemType = null, CancellationToken cancellationToken = default) => Send<ICollection<FileItemInfoDto>>(cancellationToken, new { locationId, path, pattern, recursive, itemType });

        /// <summary>
        /// Unlike List_GetSelectedSummaryAsync, select is required here and goes as the JSON array
        /// body, so the request is a POST.
        /// </summary>
        public Task<ICollection<FileItemInfoDto>> List_GetSelectedInfosAsync(string locationId, IEnumerable<string> select, string path = null, FileItemTypeDto? itemType = null, CancellationToken cancellationToken = default) => Send<ICollection<FileItemInfoDto>>(cancellationToken, new { locationId, path, itemType }, select);

        public Task<FileItemsSummaryDto> List_GetSummaryAsync(string locationId, string path = null, string pattern = null, FileItemTypeDto? itemType = null, CancellationToken cancellationToken = default) => Send<FileItemsSummaryDto>(cancellationToken, new { locationId, path, pattern, itemType });

        /// <summary>
        /// Here select is an optional query collection rather than a body.
        /// </summary>
        public Task<FileItemsSummaryDto> List_GetSelectedSummaryAsync(string locationId, string path = null, IEnumerable<string> select = null, FileItemTypeDto? itemType = null, CancellationToken cancellationToken = default) => Send<FileItemsSummaryDto>(cancellationToken, new { locationId, path, select, itemType });

        /// <summary>
        /// Each entry of types repeats the types key in the query.
        /// </summary>
        public Task<ICollection<LocationDto>> Locations_GetAllAsync(bool? includeMisconfigured = null, bool? includeNonPermitted = null, IEnumerable<string> types = null, bool? verifyAccess = null, CancellationToken cancellationToken = default) => Send<ICollection<LocationDto>>(cancellationToken, new { includeMisconfigured, includeNonPermitted, types, verifyAccess });

        /// <summary>
        /// The flags go in the query and locationToCreate in the body.
        /// </summary>
        public Task<LocationDto> Locations_PostAsync(LocationCreateDto locationToCreate, bool? verifyAccess = null, bool? createLocationPath = null, CancellationToken cancellationToken = default) => Send<LocationDto>(cancellationToken, new { verifyAccess, createLocationPath }, locationToCreate);

        public Task<LocationDto> Locations_GetAsync(string id, bool? verifyAccess = null, CancellationToken cancellationToken = default) => Send<LocationDto>(cancellationToken, new { id, verifyAccess });

        /// <summary>
        /// id and both flags travel in the query, and locationToUpdate is the body.
        /// </summary>
        public Task<LocationDto> Locations_PutAsync(LocationUpdateDto locationToUpdate, string id, bool? verifyAccess = null, bool? createLocationPath = null, CancellationToken cancellationToken = default) => Send<LocationDto>(cancellationToken, new { id, verifyAccess, createLocationPath }, locationToUpdate);

        public Task Locations_DeleteAsync(string id, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, new { id });

        public Task<ICollection<LocationTypeDto>> LocationTypes_GetTypesAsync(CancellationToken cancellationToken = default) => Send<ICollection<LocationTypeDto>>(cancellationToken);

        /// <summary>
        /// All four filters are optional; when every one is null the query is empty.
        /// </summary>
        public Task<ICollection<RemovedItemDto>> RecycleBin_GetRemovedItemsAsync(string locationId = null, bool? currentUser = null, FileItemTypeDto? itemType = null, DateTimeOffset? notOlderThan = null, CancellationToken cancellationToken = default) => Send<ICollection<RemovedItemDto>>(cancellationToken, new { locationId, currentUser, itemType, notOlderThan });

        /// <summary>
        /// Both id and locationId may be null, in which case neither key is sent.
        /// </summary>
        public Task RecycleBin_RestoreAsync(string id = null, string locationId = null, bool? overwrite = null, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, new { id, locationId, overwrite });

        public Task RecycleBin_DeleteAsync(string id = null, string locationId = null, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, new { id, locationId });

        /// <summary>
        /// batch is the whole body, and there is no query.
        /// </summary>
        public Task RecycleBin_DeleteBatchAsync(IEnumerable<RemovedItemQueryDto> batch, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, body: batch);

        /// <summary>
        /// Takes no arguments and reads the answer as a collection of VolumeDto.
        /// </summary>
        public Task<ICollection<VolumeDto>> Volumes_GetVolumesAsync(CancellationToken cancellationToken = default) => Send<ICollection<VolumeDto>>(cancellationToken);
    }
}
