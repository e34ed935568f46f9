namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    /// <summary>
    /// Code of a node, bookmark or part. The copy constructor serves the copy constructors of the
    /// tree items; no caller reads a field of a code.
    /// </summary>
    public class ECodeDTO
    {
        public ECodeDTO()
        {
        }

        public ECodeDTO(ECodeDTO code)
        {
        }
    }
}
