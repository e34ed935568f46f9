namespace Zalvavia.SubmissionRepository.API.Client.v7
{
    /// <summary>
    /// A message template.
    /// </summary>
    public class TemplateDto
    {
    }
}
