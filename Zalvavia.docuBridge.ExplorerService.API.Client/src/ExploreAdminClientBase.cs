/*
 * A typed client for the Explorer administration operations: access control lists, named
 * permissions, document and attribute types, column layouts, configuration archives and
 * dictionaries. Every method forwards to the ApiClientBase helpers with an operation name and an
 * anonymous object. C# takes that object's property names from the parameter names, so renaming a
 * method parameter renames the argument sent. Void operations use Call, typed results use Call<T>,
 * the archive uses CallFile and the only asynchronous method uses CallAsync.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;

namespace Zalvavia.docuBridge.ExplorerService.API.Client.Legacy.v1
{
    /// <summary>
    /// Explorer service administration. Routes: POST {BaseAddress}/ExploreAdmin/{Operation} with
    /// the named arguments as a JSON object (see ApiClientBase), e.g. POST
    /// .../ExploreAdmin/GetDictionary with {"key":"XAF","forceDatabaseAsSource":false,"useCache":true}.
    /// </summary>
    public class ExploreAdminClientBase : ApiClientBase
    {
        /// <summary>
        /// "ExploreAdmin" is the route segment placed before each operation name.
        /// </summary>
        public ExploreAdminClientBase(HttpClient httpClient) : base(httpClient, "ExploreAdmin")
        {
        }

        /// <summary>
        /// The non-generic Call returns no value to the caller.
        /// </summary>
        public void AddAccessControlList(AccessControlListDTO dto) => Call("AddAccessControlList", new { dto });
        public void UpdateAccessControlList(AccessControlListDTO dto) => Call("UpdateAccessControlList", new { dto });
        public void DeleteAccessControlList(string id) => Call("DeleteAccessControlList", new { id });
        public AccessControlListDTO GetAccessControlList(string idOrName) => Call<AccessControlListDTO>("GetAccessControlList", new { idOrName });
        /// <summary>
        /// Operations without arguments still send an argument object, an empty one.
        /// </summary>
        public IEnumerable<AccessControlListDTO> GetAllAccessControlLists() => Call<IEnumerable<AccessControlListDTO>>("GetAllAccessControlLists", new { });
        public IEnumerable<NamedPermissionDTO> GetAllNamedPermissions() => Call<IEnumerable<NamedPermissionDTO>>("GetAllNamedPermissions", new { });
        public void AddNamedPermission(NamedPermissionDTO dto) => Call("AddNamedPermission", new { dto });
        public void UpdateNamedPermission(NamedPermissionDTO dto) => Call("UpdateNamedPermission", new { dto });
        public void DeleteNamedPermission(string id) => Call("DeleteNamedPermission", new { id });
        public NamedPermissionDTO GetNamedPermission(string idOrName) => Call<NamedPermissionDTO>("GetNamedPermission", new { idOrName });
        public IEnumerable<DocumentTypeDTO> GetAllDocumentTypes() => Call<IEnumerable<DocumentTypeDTO>>("GetAllDocumentTypes", new { });
        public IEnumerable<AttributeTypeDTO> GetAllAttributeTypes() => Call<IEnumerable<AttributeTypeDTO>>("GetAllAttributeTypes", new { });
        /// <summary>
        /// The pane enum is passed as the single argument property "pane".
        /// </summary>
        public ColumnLayoutCollectionDto GetColumnLayouts(ColumnsLayoutPane pane) => Call<ColumnLayoutCollectionDto>("GetColumnLayouts", new { pane });
        /// <summary>
        /// Two arguments become two properties, layoutId and sortByOnly.
        /// </summary>
        public ColumnLayoutDto ResetColumnLayout(string layoutId, bool sortByOnly) => Call<ColumnLayoutDto>("ResetColumnLayout", new { layoutId, sortByOnly });
        public ColumnLayoutDto UpdateColumnLayout(string layoutId, ColumnLayoutBaseDto dto) => Call<ColumnLayoutDto>("UpdateColumnLayout", new { layoutId, dto });
        public void DeleteColumnLayout(string layoutId) => Call("DeleteColumnLayout", new { layoutId });
        public ColumnLayoutDto CreateColumnLayout(ColumnsLayoutPane pane, ColumnLayoutBaseDto dto) => Call<ColumnLayoutDto>("CreateColumnLayout", new { pane, dto });
        public ColumnLayoutConfigurationDto GetColumnLayoutConfiguration(ColumnsLayoutPane pane, string lang) => Call<ColumnLayoutConfigurationDto>("GetColumnLayoutConfiguration", new { pane, lang });
        public void SetLastLayoutId(ColumnsLayoutPane pane, string layoutId, bool isPinned) => Call("SetLastLayoutId", new { pane, layoutId, isPinned });
        /// <summary>
        /// CallFile returns a FileResponse instead of a deserialized object, as used for the
        /// archive built from the given paths.
        /// </summary>
        public FileResponse GetConfigArchive(IEnumerable<string> paths) => CallFile("GetConfigArchive", new { paths });
        /// <summary>
        /// The synchronous and asynchronous variants below send the same operation name and
        /// arguments.
        /// </summary>
        public DictionaryResultDTO GetDictionary(string key, bool forceDatabaseAsSource, bool useCache) => Call<DictionaryResultDTO>("GetDictionary", new { key, forceDatabaseAsSource, useCache });
        /// <summary>
        /// GetDictionary is the only operation in this class with an asynchronous variant.
        /// </summary>
        public Task<DictionaryResultDTO> GetDictionaryAsync(string key, bool forceDatabaseAsSource, bool useCache) => CallAsync<DictionaryResultDTO>("GetDictionary", new { key, forceDatabaseAsSource, useCache });
    }
}
