namespace Zalvavia.SubmissionRepository.API.Client.v7
{
    /// <summary>
    /// A child sequence of a sequence.
    /// </summary>
    public class ChildSequenceDto
    {
    }
}
