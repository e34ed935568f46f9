using System.Collections.Generic;
using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;

namespace Zalvavia.docuBridge.ExplorerService.API.Client.Legacy.v1
{
    /// <summary>
    /// Browsing and editing of documents, versions and info objects on the docuBridge explorer
    /// service.
    /// </summary>
    public interface IExplore
    {
        SearchResultDTO Search(string criteriaString, Dictionary<string, object> parameters = null, int? documentLimit = null, int? objectLimit = null);

        SearchResultDTO ContinueSearch(string resultId);

        IEnumerable<DVOBaseDTO> Get(params string[] ids);

        Dictionary<CreateResultEnum, string> Create(CreateOptions options, DocumentDTO document, VersionDTO version, InfoObjectDTO infoObject);

        string Copy(string sourceObjectId, CreateMethod method, CreateOptions options, DocumentDTO document, VersionDTO version, InfoObjectDTO infoObject);

        FunctionResultDTO[] Delete(string[] ids, bool blind);

        void Update(DVOBaseDTO[] dtos);

        void Update(PropertyUpdateDTO[] updates);

        bool ExecuteProcedure(string[] objectIDs, string procedureName, Dictionary<string, object> executionParameters, string password = null, string reason = null);

        SuggestedVersionDTO SuggestVersion(string[] documentIds);
    }
}
