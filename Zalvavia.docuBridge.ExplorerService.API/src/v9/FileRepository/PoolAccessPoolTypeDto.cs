/*
 * Pool kinds with explicit values 0 to 5, without the Flags attribute.
 */
namespace Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository
{
    public enum PoolAccessPoolTypeDto
    {
        Import = 0,
        Publishing = 1,
        TestPublishing = 2,
        Exchange = 3,
        Validation = 4,
        RegDoc = 5
    }
}
