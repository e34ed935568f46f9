namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    /// <summary>
    /// Keywords of one code system defined in an eCTD 4 view.
    /// </summary>
    public class Ectd4KeywordGroupDto
    {
    }
}
