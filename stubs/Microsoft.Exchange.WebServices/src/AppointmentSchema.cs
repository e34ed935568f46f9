// Stands in for AppointmentSchema of the EWS Managed API (Microsoft.Exchange.WebServices, not served by the NuGet feed):
// the appointment properties that ReadCalendarAction asks for.
namespace Microsoft.Exchange.WebServices.Data;

public class AppointmentSchema : ItemSchema
{
    public static readonly PropertyDefinitionBase Start = new("calendar:Start");
    public static readonly PropertyDefinitionBase End = new("calendar:End");
}
