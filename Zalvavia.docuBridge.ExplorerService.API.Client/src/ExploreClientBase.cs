/*
 * A typed client for the Explorer object operations: search and its continuation, counting,
 * retrieval, creation, copying, deletion, locking, updates, procedure execution and version
 * suggestion. Each method forwards the operation name and an anonymous argument object to
 * ApiClientBase. The object's property names come from the C# parameter names. Every operation has
 * a synchronous method and an Async twin sending the same name and arguments, except
 * CreateFromTemplate, which is synchronous only.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;

namespace Zalvavia.docuBridge.ExplorerService.API.Client.Legacy.v1
{
    /// <summary>
    /// Explorer service operations. Routes: POST {BaseAddress}/Explore/{Operation} with the named
    /// arguments as a JSON object (see ApiClientBase), e.g. POST .../Explore/Delete with
    /// {"blind":false,"ids":["D1"]}.
    /// </summary>
    public class ExploreClientBase : ApiClientBase
    {
        /// <summary>
        /// "Explore" is the route segment placed before each operation name.
        /// </summary>
        public ExploreClientBase(HttpClient httpClient) : base(httpClient, "Explore")
        {
        }

        public SearchResultDTO Search(SearchRequestDTO request) => Call<SearchResultDTO>("Search", new { request });
        public Task<SearchResultDTO> SearchAsync(SearchRequestDTO request) => CallAsync<SearchResultDTO>("Search", new { request });
        /// <summary>
        /// Only the id string is sent; no search request goes with it.
        /// </summary>
        public SearchResultDTO ContinueSearch(string resultId) => Call<SearchResultDTO>("ContinueSearch", new { resultId });
        public Task<SearchResultDTO> ContinueSearchAsync(string resultId) => CallAsync<SearchResultDTO>("ContinueSearch", new { resultId });
        /// <summary>
        /// The count comes back as a sequence of count objects, not a single number.
        /// </summary>
        public IEnumerable<DVOCountDTO> SearchResultCount(SearchRequestDTO request) => Call<IEnumerable<DVOCountDTO>>("SearchResultCount", new { request });
        public Task<IEnumerable<DVOCountDTO>> SearchResultCountAsync(SearchRequestDTO request) => CallAsync<IEnumerable<DVOCountDTO>>("SearchResultCount", new { request });
        /// <summary>
        /// Results come back typed as object, so the client fixes no element type and callers must
        /// interpret each item.
        /// </summary>
        public IEnumerable<object> SearchSubLevels(string key, SearchRequestDTO request) => Call<IEnumerable<object>>("SearchSubLevels", new { key, request });
        public Task<IEnumerable<object>> SearchSubLevelsAsync(string key, SearchRequestDTO request) => CallAsync<IEnumerable<object>>("SearchSubLevels", new { key, request });
        public IEnumerable<DVOBaseDTO> Get(IEnumerable<string> ids) => Call<IEnumerable<DVOBaseDTO>>("Get", new { ids });
        public Task<IEnumerable<DVOBaseDTO>> GetAsync(IEnumerable<string> ids) => CallAsync<IEnumerable<DVOBaseDTO>>("Get", new { ids });
        /// <summary>
        /// The result maps CreateResultEnum values to strings. The dictionary type is fixed here,
        /// and only the service decides its entries.
        /// </summary>
        public Dictionary<CreateResultEnum, string> Create(CreateOptions options, DVOUnitDTO unit) => Call<Dictionary<CreateResultEnum, string>>("Create", new { options, unit });
        public Task<Dictionary<CreateResultEnum, string>> CreateAsync(CreateOptions options, DVOUnitDTO unit) => CallAsync<Dictionary<CreateResultEnum, string>>("Create", new { options, unit });
        /// <summary>
        /// Has no asynchronous counterpart in this class.
        /// </summary>
        public Dictionary<CreateResultEnum, string> CreateFromTemplate(string templateObjectId, CreateOptions options, DVOUnitDTO unit) => Call<Dictionary<CreateResultEnum, string>>("CreateFromTemplate", new { templateObjectId, options, unit });
        /// <summary>
        /// The new object's result comes back as a single string.
        /// </summary>
        public string Copy(string sourceObjectId, CreateMethod method, CreateOptions options, DVOUnitDTO unit) => Call<string>("Copy", new { sourceObjectId, method, options, unit });
        public Task<string> CopyAsync(string sourceObjectId, CreateMethod method, CreateOptions options, DVOUnitDTO unit) => CallAsync<string>("Copy", new { sourceObjectId, method, options, unit });
        /// <summary>
        /// The blind flag is forwarded unchanged with the id list; per-object outcomes come back as
        /// FunctionResultDTO items.
        /// </summary>
        public IEnumerable<FunctionResultDTO> Delete(bool blind, IEnumerable<string> ids) => Call<IEnumerable<FunctionResultDTO>>("Delete", new { blind, ids });
        public Task<IEnumerable<FunctionResultDTO>> DeleteAsync(bool blind, IEnumerable<string> ids) => CallAsync<IEnumerable<FunctionResultDTO>>("Delete", new { blind, ids });
        /// <summary>
        /// The @ prefix only lets the keyword serve as a name. The anonymous property is named
        /// "lock", next to blind and ids.
        /// </summary>
        public IEnumerable<FunctionResultDTO> Lock(bool @lock, bool blind, IEnumerable<string> ids) => Call<IEnumerable<FunctionResultDTO>>("Lock", new { @lock, blind, ids });
        public Task<IEnumerable<FunctionResultDTO>> LockAsync(bool @lock, bool blind, IEnumerable<string> ids) => CallAsync<IEnumerable<FunctionResultDTO>>("Lock", new { @lock, blind, ids });
        public void Update(IEnumerable<DVOBaseDTO> dtos) => Call("Update", new { dtos });
        /// <summary>
        /// Uses the non-generic CallAsync, so the Task carries no result.
        /// </summary>
        public Task UpdateAsync(IEnumerable<DVOBaseDTO> dtos) => CallAsync("Update", new { dtos });
        /// <summary>
        /// Sends a list of property updates, not whole objects as Update does.
        /// </summary>
        public void UpdateSelective(IEnumerable<PropertyUpdateDTO> updates) => Call("UpdateSelective", new { updates });
        public Task UpdateSelectiveAsync(IEnumerable<PropertyUpdateDTO> updates) => CallAsync("UpdateSelective", new { updates });
        /// <summary>
        /// The procedure outcome comes back only as a bool.
        /// </summary>
        public bool ExecuteProcedure(ExecuteProcedureDTO request) => Call<bool>("ExecuteProcedure", new { request });
        public Task<bool> ExecuteProcedureAsync(ExecuteProcedureDTO request) => CallAsync<bool>("ExecuteProcedure", new { request });
        /// <summary>
        /// Sends the version id and the document ids together and returns one suggestion object.
        /// </summary>
        public SuggestedVersionDTO SuggestVersion(string versionId, IEnumerable<string> documentIds) => Call<SuggestedVersionDTO>("SuggestVersion", new { versionId, documentIds });
        public Task<SuggestedVersionDTO> SuggestVersionAsync(string versionId, IEnumerable<string> documentIds) => CallAsync<SuggestedVersionDTO>("SuggestVersion", new { versionId, documentIds });
    }
}
