/*
 * Describes a dictionary; only its description text is carried.
 */
namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    public class DictionaryDTO
    {
        public string Description { get; set; }
    }
}
