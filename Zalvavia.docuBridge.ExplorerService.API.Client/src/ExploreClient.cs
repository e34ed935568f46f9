/*
 * Adapts IExplore calls to ExploreClientBase for searching, reading, creating, copying, deleting,
 * locking and updating objects, mostly in synchronous and Task-returning pairs. Search-style
 * methods pack the criteria string and parameter dictionary into a SearchRequestDTO. Create and
 * copy methods bundle the document, version and info-object DTOs into one DVOUnitDTO. Array
 * arguments are handed on as IEnumerable, and for Delete and Lock the enumerable results are
 * turned back into arrays. Apart from the base client created in the constructor, the class holds
 * no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;

namespace Zalvavia.docuBridge.ExplorerService.API.Client.Legacy.v1
{
    /// <summary>
    /// Implements IExplore over ExploreClientBase, turning arrays into enumerables and loose
    /// arguments into request DTOs. Routes: POST {BaseAddress}/Explore/{Operation} with the named
    /// arguments as a JSON object (see ApiClientBase).
    /// </summary>
    public class ExploreClient : IExplore
    {
        /// <summary>
        /// Assigned only in the constructor; every method goes through this single instance.
        /// </summary>
        private readonly ExploreClientBase _client;
        public static string ServiceName => "ExplorerService";

        public ExploreClient(HttpClient httpClient)
        {
            _client = new ExploreClientBase(httpClient);
        }

        #region Browse

        /// <summary>
        /// Builds its request through ToRequestDTO, so a null parameters dictionary reaches the
        /// base as a null Parameters value rather than being wrapped.
        /// </summary>
        public SearchResultDTO Search(string criteriaString, Dictionary<string, object> parameters, int? documentLimit = null, int? objectLimit = null)
        {
            return _client.Search(ToRequestDTO(criteriaString, parameters, documentLimit, objectLimit));
        }

        public SearchResultDTO ContinueSearch(string resultId)
        {
            return _client.ContinueSearch(resultId);
        }

        /// <summary>
        /// Unlike Search, this wraps parameters in ParameterDictionaryDTO even when it is null, and
        /// sets no document or object limit.
        /// </summary>
        public IEnumerable<DVOCountDTO> SearchResultCount(string criteriaString, Dictionary<string, object> parameters)
        {
            return _client.SearchResultCount(new SearchRequestDTO
            {
                CriteriaString = criteriaString,
                Parameters = new ParameterDictionaryDTO(parameters)
            });
        }

        public IEnumerable<object> SearchSubLevels(string criteriaString, Dictionary<string, object> parameters, string key)
        {
            // The key goes to the base as a separate first argument next to the request, not
            // inside SearchRequestDTO.
            return _client.SearchSubLevels(key, new SearchRequestDTO
            {
                CriteriaString = criteriaString,
                Parameters = new ParameterDictionaryDTO(parameters)
            });
        }

        #endregion

        #region Get/Create/Delete/Copy

        public IEnumerable<DVOBaseDTO> Get(string[] ids)
        {
            // AsEnumerable returns the same array typed as IEnumerable without copying it, and the
            // null-conditional passes a null ids array on as null instead of throwing.
            return _client.Get(ids?.AsEnumerable());
        }

        /// <summary>
        /// The three DTOs travel together as one DVOUnitDTO; this method checks none of them, so
        /// any may be null when forwarded.
        /// </summary>
        public Dictionary<CreateResultEnum, string> Create(CreateOptions options, DocumentDTO document, VersionDTO version, InfoObjectDTO infoObject)
        {
            return _client.Create(options, new DVOUnitDTO
            {
                Document = document,
                Version = version,
                Object = infoObject
            });
        }

        public Dictionary<CreateResultEnum, string> CreateFromTemplate(
            string templateObjectId, 
            CreateOptions options, 
            DocumentDTO document, 
            VersionDTO version, 
            InfoObjectDTO infoObject)
        {
            return _client.CreateFromTemplate(
                templateObjectId, 
                options,
                new DVOUnitDTO
                {
                    Document = document,
                    Version = version,
                    Object = infoObject
                });
        }


        public string Copy(string sourceObjectId, CreateMethod method, CreateOptions options, DocumentDTO document, VersionDTO version, InfoObjectDTO infoObject)
        {
            return _client.Copy(sourceObjectId, method, options, new DVOUnitDTO
            {
                Document = document,
                Version = version,
                Object = infoObject
            });
        }

        public FunctionResultDTO[] Delete(string[] ids, bool blind)
        {
            // The base takes blind before ids. ToArray copies the returned sequence into a new
            // array, and a null base result stays null through the null-conditional.
            return _client.Delete(blind, ids?.AsEnumerable())?.ToArray();
        }

        #endregion

        public FunctionResultDTO[] Lock(string[] ids, bool @lock, bool blind)
        {
            return _client.Lock(@lock, blind, ids?.AsEnumerable())?.ToArray();
        }

        #region Update

        public void Update(DVOBaseDTO[] dtos)
        {
            _client.Update(dtos?.AsEnumerable());
        }

        public void Update(PropertyUpdateDTO[] updates)
        {
            // Property-level updates go to UpdateSelective, while whole DTOs in the other overload
            // go to Update; which overload runs depends only on the array's element type.
            _client.UpdateSelective(updates?.AsEnumerable());
        }

        #endregion

        public bool ExecuteProcedure(string[] objectIDs, string procedureName, Dictionary<string, object> executionParameters, string password = null, string reason = null)
        {
            // A null executionParameters is replaced by an empty dictionary, so the request always
            // carries one; password and reason are copied unchanged and are null when omitted.
            return _client.ExecuteProcedure(new ExecuteProcedureDTO
            {
                ProcedureName = procedureName,
                ObjectIDs = objectIDs,
                ExecutionParameters = executionParameters ?? new Dictionary<string, object>(),
                Password = password,
                Reason = reason
            });
        }

        public SuggestedVersionDTO SuggestVersion(string[] documentIds)
        {
            // The first base argument is always null here; only the document ids come from the
            // caller.
            return _client.SuggestVersion(null, documentIds?.AsEnumerable());
        }

        #region Async API

        public Task<SearchResultDTO> SearchAsync(
            string criteriaString,
            Dictionary<string, object> parameters,
            int? documentLimit = null,
            int? objectLimit = null)
        {
            // Shares ToRequestDTO with Search, so both build identical requests for the same
            // arguments.
            return _client.SearchAsync(ToRequestDTO(criteriaString, parameters, documentLimit, objectLimit));
        }


        public Task<SearchResultDTO> ContinueSearchAsync(
            string resultId)
        {
            return _client.ContinueSearchAsync(resultId);
        }

        public Task<IEnumerable<DVOCountDTO>> SearchResultCountAsync(
            string criteriaString,
            Dictionary<string, object> parameters)
        {
            return _client.SearchResultCountAsync(new SearchRequestDTO
            {
                CriteriaString = criteriaString,
                Parameters = new ParameterDictionaryDTO(parameters)
            });
        }

        public Task<IEnumerable<object>> SearchSubLevelsAsync(
            string criteriaString,
            Dictionary<string, object> parameters,
            string key)
        {
            return _client.SearchSubLevelsAsync(key, new SearchRequestDTO
            {
                CriteriaString = criteriaString,
                Parameters = new ParameterDictionaryDTO(parameters)
            });
        }

        public Task<IEnumerable<DVOBaseDTO>> GetAsync(string[] ids)
        {
            return _client.GetAsync(ids?.AsEnumerable());
        }

        public Task<Dictionary<CreateResultEnum, string>> CreateAsync(
            CreateOptions options,
            DocumentDTO document,
            VersionDTO version,
            InfoObjectDTO infoObject)
        {
            return _client.CreateAsync(options, new DVOUnitDTO
            {
                Document = document,
                Version = version,
                Object = infoObject
            });
        }

        public Task<string> CopyAsync(
            string sourceObjectId,
            CreateMethod method,
            CreateOptions options,
            DocumentDTO document,
            VersionDTO version,
            InfoObjectDTO infoObject)
        {
            return _client.CopyAsync(sourceObjectId, method, options, new DVOUnitDTO
            {
                Document = document,
                Version = version,
                Object = infoObject
            });
        }

        /// <summary>
        /// ContinueWith runs even when the base task faults or is cancelled; GetAwaiter().GetResult()
        /// then rethrows the original error, so callers see it unwrapped.
        /// </summary>
        public Task<FunctionResultDTO[]> DeleteAsync(string[] ids, bool blind)
        {
            // ToArray runs inside the continuation, so the sequence is enumerated only after the
            // base task finishes; ContinueWith without a scheduler argument runs on
            // TaskScheduler.Current.
            return _client.DeleteAsync(blind, ids?.AsEnumerable())
                .ContinueWith(t => t.GetAwaiter().GetResult().ToArray());
        }

        /// <summary>
        /// Same continuation behaviour as DeleteAsync: faults surface unwrapped and a null result
        /// throws.
        /// </summary>
        public Task<FunctionResultDTO[]> LockAsync(string[] ids, bool @lock, bool blind)
        {
            // Mirrors DeleteAsync, including the base argument order of the lock and blind flags
            // before the ids.
            return _client.LockAsync(@lock, blind, ids?.AsEnumerable())
                .ContinueWith(t => t.GetAwaiter().GetResult().ToArray());
        }

        public Task UpdateAsync(DVOBaseDTO[] dtos)
        {
            return _client.UpdateAsync(dtos?.AsEnumerable());
        }

        public Task UpdateAsync(PropertyUpdateDTO[] updates)
        {
            return _client.UpdateSelectiveAsync(updates?.AsEnumerable());
        }

        public Task<bool> ExecuteProcedureAsync(
            string[] objectIDs,
            string procedureName,
            Dictionary<string, object> executionParameters)
        {
            // Unlike the synchronous ExecuteProcedure, this overload accepts no password or reason
            // and leaves those DTO properties unset.
            return _client.ExecuteProcedureAsync(new ExecuteProcedureDTO
            {
                ProcedureName = procedureName,
                ObjectIDs = objectIDs,
                ExecutionParameters = executionParameters ?? new Dictionary<string, object>()
            });
        }

        public Task<SuggestedVersionDTO> SuggestVersionAsync(string[] documentIds)
        {
            // Passes null as the first base argument, the same as SuggestVersion.
            return _client.SuggestVersionAsync(null, documentIds?.AsEnumerable());
        }

        #endregion

        /// <summary>
        /// Example: ToRequestDTO("x", null, 50, null) yields CriteriaString "x", Parameters null,
        /// DocumentLimit 50 and ObjectLimit null; null limits are passed on rather than replaced by
        /// defaults.
        /// </summary>
        private static SearchRequestDTO ToRequestDTO(string criteriaString, Dictionary<string, object> parameters, int? documentLimit, int? objectLimit)
        {
            return new SearchRequestDTO
            {
                CriteriaString = criteriaString,
                Parameters = parameters == null ? null : new ParameterDictionaryDTO(parameters),
                DocumentLimit = documentLimit,
                ObjectLimit = objectLimit
            };
        }
    }
}
