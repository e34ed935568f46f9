// Stands in for Mailbox of the EWS Managed API (Microsoft.Exchange.WebServices, not served by the NuGet feed):
// a mailbox by its SMTP address.
namespace Microsoft.Exchange.WebServices.Data;

public class Mailbox
{
    public Mailbox(string address)
    {
    }
}
