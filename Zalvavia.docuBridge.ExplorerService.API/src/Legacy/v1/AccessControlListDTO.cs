/*
 * Carries a named access control list with its entries and a usage count.
 */
namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    public class AccessControlListDTO
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public AccessControlItemDTO[] Items { get; set; }
        public int UsageCount { get; set; }

        /// <summary>
        /// Returns Description as it is, which may be null.
        /// </summary>
        public override string ToString() => Description;
    }
}
