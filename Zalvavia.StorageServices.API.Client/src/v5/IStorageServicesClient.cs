namespace Zalvavia.StorageServices.API.Client.v5;

#pragma warning disable

#nullable enable

#nullable disable

/// <summary>Service for providing file handling functionality.</summary>
[System.CodeDom.Compiler.GeneratedCode("NSwag", "14.3.0.0 (NJsonSchema v11.2.0.0 (Newtonsoft.Json v13.0.0.0))")]
public interface IStorageServicesClient
{
    /// <returns>ACL info retrieved successfully.</returns>
    /// <exception cref="ApiException">A server side error occurred.</exception>
    System.Threading.Tasks.Task<System.Collections.Generic.ICollection<AclInfoDto>> AccessControlLists_GetAllAsync(System.Threading.CancellationToken cancellationToken = default);

    /// <param name="acl">The ACL to create.</param>
    /// <returns>If the ACL with specified id is accessible; the ACL is returned.</returns>
    /// <exception cref="ApiException">A server side error occurred.</exception>
    System.Threading.Tasks.Task<AclDto> AccessControlLists_PostAsync(AclUpdateDto acl, System.Threading.CancellationToken cancellationToken = default);

    /// <param name="id">The ACL to retrieve.</param>
    /// <returns>If the ACL with specified id is accessible; the ACL is returned.</returns>
    /// <exception cref="ApiException">A server side error occurred.</exception>
    System.Threading.Tasks.Task<AclDto> AccessControlLists_GetAsync(string id, System.Threading.CancellationToken cancellationToken = default);

    /// <param name="id">The ACL to update.</param>
    /// <param name="acl">The ACL with updated information.</param>
    /// <returns>If the ACL with specified id exists; the updated ACL is returned.</returns>
    /// <exception cref="ApiException">A server side error occurred.</exception>
    System.Threading.Tasks.Task<AclDto> AccessControlLists_PutAsync(AclUpdateDto acl, string id, System.Threading.CancellationToken cancellationToken = default);

    /// <summary>{id} param is the ID of the ACL to delete.
    /// If force is false: Attempts to remove ACL then writes an audit record; 204 return if removed, 404 return if not found.
    /// If force is true: Checks for permissions and 204 return otherwise.</summary>
    /// <exception cref="ApiException">A server side error occurred.</exception>
    System.Threading.Tasks.Task AccessControlLists_DeleteAsync(string id, bool? force = null, System.Threading.CancellationToken cancellationToken = default);

    /// <summary>Downloads content from a location and path.</summary>
    /// <param name="locationId">The location to download from.</param>
    /// <param name="path">The virtual path to the file / folder to download.</param>
    /// <param name="pattern">Optional pattern to limit result (folder only).</param>
    /// <param name="recursive">Flag to enable recursive iterations (folder only).</param>
    /// <returns>File with content.</returns>
    /// <exception cref="ApiException">A server side error occurred.</exception>
    System.Threading.Tasks.Task<FileResponse> Content_DownloadAsync(string locationId, string path = null, string pattern = null, bool? recursive = null, System.Threading.CancellationToken cancellationToken = default);

    /// <summary>This method will directly write content to the specified file in the location.
    /// Note! Locations will write by copy-on-write, which means that the file will only be changed when this method returns a successfully operation.</summary>
    /// <param name="locationId">The location to upload to.</param>
    /// <param name="path">The virtual path to write to.</param>
    /// <param name="asFolder">Specifies if the content should be uploaded as a folder.
    /// In this case the uploaded content will be decompressed automatically if the content type is zip.</param>
    /// <param name="uploadUrl">Optional query parameter that represents a url to an URL-provider via a GET request. If specified, the content stream of this url will be used as content in the upload.</param>
    /// <param name="overwrite">Specifies if overwriting file content is allowed.</param>
    /// <exception cref="ApiException">A server side error occurred.</exception>
    System.Threading.Tasks.Task Content_UploadAsync(string locationId, string path = null, bool? asFolder = null, string uploadUrl = null, bool? overwrite = null, System.Threading.CancellationToken cancellationToken = default);

    /// <summary>This method will directly move or copy content to the desired target location.
    /// Note that if locationId != targetLocationId the content will always be copied.
    /// Also note! Locations will write by copy-on-write, which means that the file will only be changed when this method returns a successfully operation.</summary>
    /// <param name="locationId">The location to move or copy from.</param>
    /// <param name="sourcePath">The source path used in the move/copy.</param>
    /// <param name="targetPath">The target path used in the move/copy.</param>
    /// <param name="pattern">Optional pattern to limit sourcePath files.</param>
    /// <param name="recursive">Flag to enable recursive iterations (folder only).</param>
    /// <param name="copy">Specifies if the content should be copied or moved.</param>
    /// <param name="targetLocationId">Optional target location id. This is used if other location than locationId should contain the target path.</param>
    /// <param name="overwrite">Specifies if overwriting file content is allowed.</param>
    /// <exception cref="ApiException">A server side error occurred.</exception>
    System.Threading.Tasks.Task Content_MoveOrCopyAsync(string locationId, string sourcePath = null, string targetPath = null, string pattern = null, bool? recursive = null, bool? copy = null, string targetLocationId = null, bool? overwrite = null, System.Threading.CancellationToken cancellationToken = default);

    /// <summary>This method will delete items on the specified location.</summary>
    /// <param name="locationId">The location.</param>
    /// <param name="path">The virtual path to delete.</param>
    /// <param name="pattern">Optional pattern to limit search operations.</param>
    /// <param name="recursive">Flag to enable recursive iterations (folder only).</param>
    /// <param name="hardDelete">If true the content will not be saved into recycle bin.</param>
    /// <exception cref="ApiException">A server side error occurred.</exception>
    System.Threading.Tasks.Task Content_DeleteAsync(string locationId, string path = null, string pattern = null, bool? recursive = null, bool? hardDelete = null, System.Threading.CancellationToken cancellationToken = default);

    /// <summary>Downloads selected content from a location and path.
    /// Note that files and folders which does not exist in the virtual file system will be filtered out silently.</summary>
    /// <param name="locationId">The location to download from.</param>
    /// <param name="path">The base path used in the selection.</param>
    /// <returns>File with ZIP content.</returns>
    /// <exception cref="ApiException">A server side error occurred.</exception>
    System.Threading.Tasks.Task<FileResponse> Content_DownloadSelectedAsync(string locationId, string path = null, System.Collections.Generic.IEnumerable<string> select = null, System.Threading.CancellationToken cancellationToken = default);

    /// <summary>This method will directly copy selected paths to the desired target location.
    /// Note that all paths in the select parameter MUST be the complete path (both in sourcePath and targetLocation).
    /// Also note that the folder structure specified in select parameter will be part of the resulting file structure in the target location.
    /// Note that if locationId != targetLocationId the content will always be copied.
    /// Also note! Locations will write by copy-on-write, which means that the file will only be changed when this method returns a successfully operation.</summary>
    /// <param name="locationId">The location to copy from.</param>
    /// <param name="sourcePath">The source path used in the copy.</param>
    /// <param name="targetPath">The target path used in the copy.</param>
    /// <param name="targetLocationId">Optional target location id. This is used if other location than locationId should contain the target path.</param>
    /// <param name="overwrite">Specifies if overwriting file content is allowed.</param>
    /// <exception cref="ApiException">A server side error occurred.</exception>
    System.Threading.Tasks.Task Content_CopySelectedAsync(string locationId, string sourcePath = null, string targetPath = null, System.Collections.Generic.IEnumerable<string> select = null, string targetLocationId = null, bool? overwrite = null, System.Threading.CancellationToken cancellationToken = default);

    /// <summary>This method will directly move selected paths to the desired target location.
    /// Note that all paths in the select parameter MUST be the complete path (both in sourcePath and targetLocation).
    /// Also note that the folder structure specified in select parameter will be part of the resulting file structure in the target location.
    /// Note that if locationId != targetLocationId the content will always be copied.
    /// Also note! Locations will write by copy-on-write, which means that the file will only be changed when this method returns a successfully operation.</summary>
    /// <param name="locationId">The location to move from.</param>
    /// <param name="sourcePath">The source path used in the move.</param>
    /// <param name="targetPath">The target path used in the move.</param>
    /// <param name="targetLocationId">Optional target location id. This is used if other location than locationId should contain the target path.</param>
    /// <param name="overwrite">Specifies if overwriting file content is allowed.</param>
    /// <exception cref="ApiException">A server side error occurred.</exception>
    System.Threading.Tasks.Task Content_MoveSelectedAsync(string locationId, string sourcePath = null, string targetPath = null, System.Collections.Generic.IEnumerable<string> select = null, string targetLocationId = null, bool? overwrite = null, System.Threading.CancellationToken cancellationToken = default);

    /// <summary>This method will delete selected paths on the specified location.
    /// Note that all paths in the select parameter MUST be the complete path (both in path and locationId).
    /// Also note that the folder structure specified in select parameter will be part of the resulting file structure in the target location.</summary>
    /// <param name="locationId">The location.</param>
    /// <param name="path">The path used in the selection.</param>
    /// <param name="hardDelete">If true the content will not be saved into recycle bin.</param>
    /// <exception cref="ApiException">A server side error occurred.</exception>
    System.Threading.Tasks.Task Content_DeleteSelectedAsync(string locationId, string path = null, System.Collections.Generic.IEnumerable<string> select = null, bool? hardDelete = null, System.Threading.CancellationToken cancellationToken = default);

    /// <summary>This method will directly extract content of a archive and place it at the desired target location.
    /// Currently it is NOT supported to have a locationId different from the targetLocationId which actually means it is impossible.
    /// Also note! Locations will write by copy-on-write, which means that the whole file structure will only be changed when this method returns a successfully operation.</summary>
    /// <param name="locationId">The location of the archive.</param>
    /// <param name="archivePath">The path of the archive.</param>
    /// <param name="targetPath">The target path where the content should be extracted.</param>
    /// <param name="targetLocationId">Optional if the extracted data should be located at a different location than the currently archived resides.</param>
    /// <param name="overwrite">Specifies if overwriting file contents should be allowed.
    /// Note that it is only allowed to overwrite content if the extracted and target content are of the same type(s).</param>
    /// <exception cref="ApiException">A server side error occurred.</exception>
    System.Threading.Tasks.Task Extract_ExtractAsync(string locationId, string archivePath = null, string targetPath = null, string targetLocationId = null, bool? overwrite = null, System.Threading.CancellationToken cancellationToken = default);

    /// <summary>Gets a single level folder item info for all items in folder on location and path.
    /// Returns list with <see cref="Zalvavia.StorageServices.API.Client.v5.FileItemInfoDto" />.</summary>
    /// <param name="locationId">The location to download from.</param>
    /// <param name="path">The virtual path to the file / folder to download.</param>
    /// <param name="pattern">Optional pattern to search for.</param>
    /// <param name="recursive">Flag to enable recursive iterations (folder only).</param>
    /// <param name="itemType">Optional item type (file or folder) to search for.</param>
    /// <exception cref="ApiException">A server side error occurred.</exception>
    System.Threading.Tasks.Task<System.Collections.Generic.ICollection<FileItemInfoDto>> List_GetInfosAsync(string locationId, string path = null, string pattern = null, bool? recursive = null, FileItemTypeDto? itemType = null, System.Threading.CancellationToken cancellationToken = default);

    /// <summary>Gets a single level folder item info for provided items on location and path.
    /// Note that files and folders which does not exist in the virtual file system will be filtered out silently.
    /// Returns list with <see cref="Zalvavia.StorageServices.API.Client.v5.FileItemInfoDto" />.</summary>
    /// <param name="locationId">The location to download from.</param>
    /// <param name="path">The virtual path to the file / folder to download.</param>
    /// <param name="select">Used to specify what to include in query.</param>
    /// <param name="itemType">Optional item type (file or folder) to search for.</param>
    /// <exception cref="ApiException">A server side error occurred.</exception>
    System.Threading.Tasks.Task<System.Collections.Generic.ICollection<FileItemInfoDto>> List_GetSelectedInfosAsync(string locationId, System.Collections.Generic.IEnumerable<string> select, string path = null, FileItemTypeDto? itemType = null, System.Threading.CancellationToken cancellationToken = default);

    /// <summary>Gets a folder summary on a location and path.</summary>
    /// <param name="locationId">The location.</param>
    /// <param name="path">The virtual path of the folder to summarize.</param>
    /// <param name="pattern">Optional pattern to search for.</param>
    /// <param name="itemType">Optional item type (file or folder) to search for.</param>
    /// <returns><see cref="Zalvavia.StorageServices.API.Client.v5.FileItemsSummaryDto" /> The resulting summary.</returns>
    /// <exception cref="ApiException">A server side error occurred.</exception>
    System.Threading.Tasks.Task<FileItemsSummaryDto> List_GetSummaryAsync(string locationId, string path = null, string pattern = null, FileItemTypeDto? itemType = null, System.Threading.CancellationToken cancellationToken = default);

    /// <summary>Gets a folder summary of provided items on a location and path.
    /// Note that paths in the select parameter MUST be the complete path.
    /// Note that files and folders which does not exist in the virtual file system will be filtered out silently.
    /// Returns list with <see cref="Zalvavia.StorageServices.API.Client.v5.FileItemsSummaryDto" />.</summary>
    /// <param name="locationId">The location.</param>
    /// <param name="path">The virtual path of the folder to summarize.</param>
    /// <param name="select">Used to specify what to include when summarizing.</param>
    /// <param name="itemType">Optional item type (file or folder) to search for.</param>
    /// <returns><see cref="Zalvavia.StorageServices.API.Client.v5.FileItemsSummaryDto" /> The resulting summary.</returns>
    /// <exception cref="ApiException">A server side error occurred.</exception>
    System.Threading.Tasks.Task<FileItemsSummaryDto> List_GetSelectedSummaryAsync(string locationId, string path = null, System.Collections.Generic.IEnumerable<string> select = null, FileItemTypeDto? itemType = null, System.Threading.CancellationToken cancellationToken = default);

    /// <summary>Gets all file system locations.</summary>
    /// <returns>The resulting locations (might be empty).</returns>
    /// <exception cref="ApiException">A server side error occurred.</exception>
    System.Threading.Tasks.Task<System.Collections.Generic.ICollection<LocationDto>> Locations_GetAllAsync(bool? includeMisconfigured = null, bool? includeNonPermitted = null, System.Collections.Generic.IEnumerable<string> types = null, bool? verifyAccess = null, System.Threading.CancellationToken cancellationToken = default);

    /// <param name="locationToCreate">Specifies the name, type and data of the location to create.</param>
    /// <param name="verifyAccess">Used to verify that the specified location can be created.</param>
    /// <param name="createLocationPath">If specified, the local location path will be dynamically created; if needed.</param>
    /// <returns>The created location.</returns>
    /// <exception cref="ApiException">A server side error occurred.</exception>
    System.Threading.Tasks.Task<LocationDto> Locations_PostAsync(LocationCreateDto locationToCreate, bool? verifyAccess = null, bool? createLocationPath = null, System.Threading.CancellationToken cancellationToken = default);

    /// <param name="id">The location.</param>
    /// <param name="verifyAccess">Used to verify that the specified location can be created.</param>
    /// <returns>The resulting location (if it exists).</returns>
    /// <exception cref="ApiException">A server side error occurred.</exception>
    System.Threading.Tasks.Task<LocationDto> Locations_GetAsync(string id, bool? verifyAccess = null, System.Threading.CancellationToken cancellationToken = default);

    /// <summary>Updates a file system location (if possible).
    /// Updates are only performed if there are actual data to update.</summary>
    /// <param name="id">The location.</param>
    /// <param name="locationToUpdate">Specifies what should be updated on the location.</param>
    /// <param name="verifyAccess">Used to verify that the specified location can be created.</param>
    /// <param name="createLocationPath">If specified, the local location path will be dynamically created; if needed.</param>
    /// <returns>The updated location.</returns>
    /// <exception cref="ApiException">A server side error occurred.</exception>
    System.Threading.Tasks.Task<LocationDto> Locations_PutAsync(LocationUpdateDto locationToUpdate, string id, bool? verifyAccess = null, bool? createLocationPath = null, System.Threading.CancellationToken cancellationToken = default);

    /// <summary>Deletes a file system location and all of its containing virtual files and folders.</summary>
    /// <param name="id">The location to delete.</param>
    /// <exception cref="ApiException">A server side error occurred.</exception>
    System.Threading.Tasks.Task Locations_DeleteAsync(string id, System.Threading.CancellationToken cancellationToken = default);

    /// <summary>Gets all file system location types.</summary>
    /// <returns>List of location types.</returns>
    /// <exception cref="ApiException">A server side error occurred.</exception>
    System.Threading.Tasks.Task<System.Collections.Generic.ICollection<LocationTypeDto>> LocationTypes_GetTypesAsync(System.Threading.CancellationToken cancellationToken = default);

    /// <summary>Gets non expired removed items (if any).
    /// Note that recently removed items might not be visible in this function since it relies on audit entries to be completed.</summary>
    /// <param name="locationId">Filter used to get removed items on a specific location.</param>
    /// <param name="currentUser">Flag that specifies if the current user should be used as filter.</param>
    /// <param name="itemType">Specifies if removed files or folders should be returned.
    /// Specify both types to get all removed items on the selected locations.</param>
    /// <param name="notOlderThan">Specifies the expiration threshold.
    /// If specified; items which has a removed date (either by force or normal) older than this datetime will not be included in the result.</param>
    /// <returns>The resulting removed item collection (might be empty).</returns>
    /// <exception cref="ApiException">A server side error occurred.</exception>
    System.Threading.Tasks.Task<System.Collections.Generic.ICollection<RemovedItemDto>> RecycleBin_GetRemovedItemsAsync(string locationId = null, bool? currentUser = null, FileItemTypeDto? itemType = null, System.DateTimeOffset? notOlderThan = null, System.Threading.CancellationToken cancellationToken = default);

    /// <summary>Restores removed items given specified id and locationId.
    /// Note that if no id is specified -> all removed items are restored in the location.
    /// Also note that if no local id is specified -> all removed items in all locations are restored.</summary>
    /// <param name="id">The id of the item to remove.</param>
    /// <param name="locationId">Optional location of the item to remove.</param>
    /// <param name="overwrite">Specifies if restoration of the removed items is allowed to overwrite local content.</param>
    /// <exception cref="ApiException">A server side error occurred.</exception>
    System.Threading.Tasks.Task RecycleBin_RestoreAsync(string id = null, string locationId = null, bool? overwrite = null, System.Threading.CancellationToken cancellationToken = default);

    /// <summary>Deletes non expired (unless otherwise specified) removed items given specified id and locationId.
    /// Note that if no id is specified -> all removed items are deleted in the location.
    /// Also note that if no local id is specified -> all removed items, not yet expired, in all locations are deleted.</summary>
    /// <param name="id">The id of the item to delete.</param>
    /// <param name="locationId">Optional location of the item to delete.</param>
    /// <exception cref="ApiException">A server side error occurred.</exception>
    System.Threading.Tasks.Task RecycleBin_DeleteAsync(string id = null, string locationId = null, System.Threading.CancellationToken cancellationToken = default);

    /// <summary>Deletes several removed items.</summary>
    /// <param name="batch">The batch of items to delete.</param>
    /// <exception cref="ApiException">A server side error occurred.</exception>
    System.Threading.Tasks.Task RecycleBin_DeleteBatchAsync(System.Collections.Generic.IEnumerable<RemovedItemQueryDto> batch, System.Threading.CancellationToken cancellationToken = default);

    /// <summary>Gets physical disk usage information.
    /// Returns list with <see cref="Zalvavia.StorageServices.API.Client.v5.VolumeDto" />.</summary>
    /// <exception cref="ApiException">A server side error occurred.</exception>
    System.Threading.Tasks.Task<System.Collections.Generic.ICollection<VolumeDto>> Volumes_GetVolumesAsync(System.Threading.CancellationToken cancellationToken = default);
}

#pragma warning restore 

#nullable restore
