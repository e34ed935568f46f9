/*
 * Ways to create content, with fixed numeric values zero through three.
 */
namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    public enum CreateMethod
    {
        AsNewVersion = 0,
        AsNewDocument = 1,
        AsNewObject = 2,
        UpdateObject = 3
    }
}
