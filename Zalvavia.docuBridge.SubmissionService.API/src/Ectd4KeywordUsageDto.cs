namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    /// <summary>
    /// Where an eCTD 4 keyword is used in a view.
    /// </summary>
    public class Ectd4KeywordUsageDto
    {
    }
}
