namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    /// <summary>
    /// Definition of the code list a node's or bookmark's code is taken from.
    /// </summary>
    public class ECodeDefinitionDTO
    {
    }
}
