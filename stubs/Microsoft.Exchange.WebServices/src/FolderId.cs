// Stands in for FolderId of the EWS Managed API (Microsoft.Exchange.WebServices, not served by the NuGet feed):
// a well-known folder of the user's own mailbox or of another mailbox.
namespace Microsoft.Exchange.WebServices.Data;

public class FolderId
{
    public FolderId(WellKnownFolderName folderName)
    {
    }

    public FolderId(WellKnownFolderName folderName, Mailbox mailbox)
    {
    }
}
