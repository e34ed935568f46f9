// Stands in for CalendarView of the EWS Managed API (Microsoft.Exchange.WebServices, not served by the NuGet feed):
// a date range whose recurring series are expanded into occurrences.
namespace Microsoft.Exchange.WebServices.Data;

public class CalendarView
{
    public CalendarView(DateTime startDate, DateTime endDate, int maxItemsReturned)
    {
    }

    public PropertySet PropertySet { get; set; }
}
