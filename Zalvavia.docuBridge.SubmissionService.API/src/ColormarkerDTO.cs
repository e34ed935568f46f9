namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    /// <summary>
    /// Colour marker annotation on a page; it carries no fields of its own that callers read.
    /// </summary>
    public class ColormarkerDTO : AnnotationDTO
    {
    }
}
