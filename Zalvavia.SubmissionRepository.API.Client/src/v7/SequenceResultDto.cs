using System.Collections.Generic;

namespace Zalvavia.SubmissionRepository.API.Client.v7
{
    /// <summary>
    /// Sequences of an application, in the order the repository keeps them.
    /// </summary>
    public class SequenceResultDto
    {
        public ICollection<SequenceDto> Sequences { get; set; }
    }
}
