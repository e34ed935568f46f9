/*
 * Date-time granularity for search values, from the coarsest, Year, down to Hour.
 */
namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    public enum SearchDateTimeResolution
    {
        Year,
        Month,
        Day,
        Hour
    }
}
