/*
 * Holds a function name, as listed in DVOBaseDTO.Functions.
 */
namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    public class FunctionDTO
    {
        public string Name { get; set; }
    }
}
