namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    /// <summary>
    /// Change of one eCTD 4 keyword definition.
    /// </summary>
    public class Ectd4KeywordUpdateDto
    {
    }
}
