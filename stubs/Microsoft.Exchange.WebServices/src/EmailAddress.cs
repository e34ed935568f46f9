// Stands in for EmailAddress of the EWS Managed API (Microsoft.Exchange.WebServices, not served by the NuGet feed):
// a named address, written as "Name <address>".
namespace Microsoft.Exchange.WebServices.Data;

public class EmailAddress
{
    public string Name { get; set; }

    public string Address { get; set; }

    public override string ToString() => string.IsNullOrEmpty(Name) ? Address : $"{Name} <{Address}>";
}
