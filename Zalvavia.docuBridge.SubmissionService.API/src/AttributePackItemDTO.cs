namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    /// <summary>
    /// Base of items that travel in an attribute pack (e.g. related group members).
    /// </summary>
    public class AttributePackItemDTO
    {
    }
}
