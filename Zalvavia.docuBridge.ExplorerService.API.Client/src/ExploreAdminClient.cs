/*
 * Exposes the explorer service's admin operations through IExploreAdmin: access control lists,
 * named permissions, document and attribute types, column layouts, configuration archives and
 * dictionaries. Each call is forwarded to the one ExploreAdminClientBase instance built in the
 * constructor. Methods pass their arguments straight through and return the base result as is,
 * with two exceptions. SetLastColumnLayout maps to a differently named base method, and
 * GetConfigArchive unwraps a Stream from the base result. The class keeps no state of its own
 * besides that base instance.
 */
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;

namespace Zalvavia.docuBridge.ExplorerService.API.Client.Legacy.v1
{
    /// <summary>
    /// Implements IExploreAdmin by delegating every call to ExploreAdminClientBase, which owns the
    /// HTTP transport; this class only adapts signatures and adds no validation or retries.
    /// Routes: POST {BaseAddress}/ExploreAdmin/{Operation} with the named arguments as a JSON
    /// object (see ApiClientBase).
    /// </summary>
    public class ExploreAdminClient : IExploreAdmin
    {
        /// <summary>
        /// Created once per instance and never replaced, so every call on this object shares the
        /// same base client and the HttpClient handed to the constructor.
        /// </summary>
        private readonly ExploreAdminClientBase _client;
        public static string ServiceName => "ExplorerService";

        public ExploreAdminClient(HttpClient httpClient)
        {
            _client = new ExploreAdminClientBase(httpClient);
        }

        public void AddAccessControlList(AccessControlListDTO dto)
        {
            _client.AddAccessControlList(dto);
        }

        public void UpdateAccessControlList(AccessControlListDTO dto)
        {
            _client.UpdateAccessControlList(dto);
        }

        public void DeleteAccessControlList(string id)
        {
            _client.DeleteAccessControlList(id);
        }

        public AccessControlListDTO GetAccessControlList(string idOrName)
        {
            return _client.GetAccessControlList(idOrName);
        }

        public IEnumerable<AccessControlListDTO> GetAllAccessControlLists()
        {
            return _client.GetAllAccessControlLists();
        }

        public IEnumerable<NamedPermissionDTO> GetAllNamedPermissions()
        {
            return _client.GetAllNamedPermissions();
        }

        public void AddNamedPermission(NamedPermissionDTO dto)
        {
            _client.AddNamedPermission(dto);
        }

        public void UpdateNamedPermission(NamedPermissionDTO dto)
        {
            _client.UpdateNamedPermission(dto);
        }

        public void DeleteNamedPermission(string id)
        {
            _client.DeleteNamedPermission(id);
        }

        public NamedPermissionDTO GetNamedPermission(string idOrName)
        {
            return _client.GetNamedPermission(idOrName);
        }

        public IEnumerable<DocumentTypeDTO> GetAllDocumentTypes()
        {
            return _client.GetAllDocumentTypes();
        }
        public IEnumerable<AttributeTypeDTO> GetAllAttributeTypes()
        {
            return _client.GetAllAttributeTypes();
        }

        public ColumnLayoutCollectionDto GetColumnLayouts(ColumnsLayoutPane pane)
        {
            return _client.GetColumnLayouts(pane);
        }

        /// <summary>
        /// Defaults declared here apply only when the method is called through the class type;
        /// calls made through IExploreAdmin take that interface's default values instead, which is
        /// standard C# behaviour.
        /// </summary>
        public ColumnLayoutDto ResetColumnLayout(string layoutId, bool sortByOnly = false)
        {
            return _client.ResetColumnLayout(layoutId, sortByOnly);
        }

        public ColumnLayoutDto UpdateColumnLayout(string layoutId, ColumnLayoutBaseDto dto)
        {
            return _client.UpdateColumnLayout(layoutId, dto);
        }

        public void DeleteColumnLayout(string layoutId)
        {
            _client.DeleteColumnLayout(layoutId);
        }

        public ColumnLayoutDto CreateColumnLayout(ColumnsLayoutPane pane, ColumnLayoutBaseDto dto)
        {
            return _client.CreateColumnLayout(pane, dto);
        }

        public ColumnLayoutConfigurationDto GetColumnLayoutConfiguration(ColumnsLayoutPane pane, string lang)
        {
            return _client.GetColumnLayoutConfiguration(pane, lang);
        }

        public void SetLastColumnLayout(ColumnsLayoutPane pane, string layoutId, bool isPinned = false)
        {
            // The interface name SetLastColumnLayout maps to the base method SetLastLayoutId, with
            // the arguments kept in the same order.
            _client.SetLastLayoutId(pane, layoutId, isPinned);
        }

        public Stream GetConfigArchive(IEnumerable<string> paths)
        {
            // Only the Stream property of the base result is returned; this class neither reads
            // nor disposes that stream, and a null base result would throw NullReferenceException
            // here.
            return _client.GetConfigArchive(paths).Stream;
        }

        public DictionaryResultDTO GetDictionary(string key, bool forceDatabaseAsSource = false, bool useCache = true)
        {
            return _client.GetDictionary(key, forceDatabaseAsSource, useCache);
        }

        public Task<DictionaryResultDTO> GetDictionaryAsync(string key, bool forceDatabaseAsSource = false, bool useCache = true)
        {
            // The base task is returned as is, with no await or continuation, so its completion
            // reaches the caller directly.
            return _client.GetDictionaryAsync(key, forceDatabaseAsSource, useCache);
        }
    }
}
