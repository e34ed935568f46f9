namespace Zalvavia.SubmissionRepository.API.Client.v7
{
    /// <summary>
    /// Template for relocating an application.
    /// </summary>
    public class RelocateTemplateDto
    {
    }
}
