namespace Zalvavia.SubmissionRepository.API.Client.v7
{
    /// <summary>
    /// Filters of a sequence listing of an application.
    /// </summary>
    public class SequencesRequestDto
    {
    }
}
