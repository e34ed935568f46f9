// Stands in for the WellKnownFolderName enum of the EWS Managed API (Microsoft.Exchange.WebServices, not served by the NuGet feed):
// the folder ReadCalendarAction opens.
namespace Microsoft.Exchange.WebServices.Data;

public enum WellKnownFolderName
{
    Calendar
}
