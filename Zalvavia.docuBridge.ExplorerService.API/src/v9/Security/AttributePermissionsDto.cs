/*
 * Attribute permissions as separate bits: View is 1 and Edit is 2.
 */
namespace Zalvavia.docuBridge.ExplorerService.API.v9.Security
{
    public enum AttributePermissionsDto
    {
        None = 0,

        View = 1 << 0,
        Edit = 1 << 1
    }
}
