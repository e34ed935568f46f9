// Stands in for the ExchangeVersion enum of the EWS Managed API (Microsoft.Exchange.WebServices, not served by the NuGet feed):
// the versions that ReadCalendarAction selects.
namespace Microsoft.Exchange.WebServices.Data;

public enum ExchangeVersion
{
    Exchange2007_SP1,
    Exchange2010,
    Exchange2010_SP1,
    Exchange2010_SP2,
    Exchange2013,
    Exchange2013_SP1,
    Exchange2015,
    Exchange2016,
    V2015_10_05
}
