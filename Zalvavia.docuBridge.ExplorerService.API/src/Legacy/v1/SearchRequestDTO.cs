/*
 * Search request carrying a criteria string, parameters, and optional document and object limits.
 */
namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    public class SearchRequestDTO
    {
        public string? CriteriaString { get; set; }

        public ParameterDictionaryDTO? Parameters { get; set; }

        public int? DocumentLimit { get; set; }

        public int? ObjectLimit { get; set; }
    }
}
