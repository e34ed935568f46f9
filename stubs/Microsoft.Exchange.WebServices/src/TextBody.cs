// Stands in for TextBody of the EWS Managed API (Microsoft.Exchange.WebServices, not served by the NuGet feed):
// an item's body as plain text.
namespace Microsoft.Exchange.WebServices.Data;

public class TextBody
{
    public string Text { get; set; }
}
