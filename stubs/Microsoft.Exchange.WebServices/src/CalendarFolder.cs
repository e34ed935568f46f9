// Stands in for CalendarFolder of the EWS Managed API (Microsoft.Exchange.WebServices, not served by the NuGet feed):
// binds a calendar and finds its appointments (GetFolder, FindItem).
namespace Microsoft.Exchange.WebServices.Data;

public class CalendarFolder
{
    private readonly ExchangeService _service;

    private CalendarFolder(ExchangeService service)
    {
        _service = service;
    }

    public static Task<CalendarFolder> Bind(ExchangeService service, FolderId id, PropertySet propertySet)
    {
        return service.Request<CalendarFolder>("GetFolder");
    }

    public Task<FindItemsResults<Appointment>> FindAppointments(CalendarView view)
    {
        return _service.Request<FindItemsResults<Appointment>>("FindItem");
    }
}
