// Stands in for Appointment of the EWS Managed API (Microsoft.Exchange.WebServices, not served by the NuGet feed):
// the calendar item fields that ReadCalendarAction reads; Load fetches them (GetItem).
namespace Microsoft.Exchange.WebServices.Data;

public class Appointment
{
    private readonly ExchangeService _service;

    internal Appointment(ExchangeService service)
    {
        _service = service;
    }

    public DateTime Start { get; private set; }

    public DateTime End { get; private set; }

    public TimeSpan Duration { get; private set; }

    public bool IsAllDayEvent { get; private set; }

    public bool IsCancelled { get; private set; }

    public EmailAddress Organizer { get; private set; }

    public string Subject { get; private set; }

    public TextBody TextBody { get; private set; }

    public Task Load(PropertySet propertySet)
    {
        return _service.Request<Appointment>("GetItem");
    }
}
