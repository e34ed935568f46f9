namespace Zalvavia.SubmissionRepository.API.Client.v7
{
    /// <summary>
    /// Preview of the message templates for an item.
    /// </summary>
    public class TemplatePreviewDto
    {
    }
}
