namespace Zalvavia.SubmissionRepository.API.Client.v7
{
    /// <summary>
    /// Target of a message template. No caller names a member, so the value travels as its
    /// number.
    /// </summary>
    public enum TemplateTargetTypeDto
    {
    }
}
