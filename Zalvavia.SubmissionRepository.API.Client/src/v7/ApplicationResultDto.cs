using System.Collections.Generic;

namespace Zalvavia.SubmissionRepository.API.Client.v7
{
    /// <summary>
    /// Applications found by a search.
    /// </summary>
    public class ApplicationResultDto
    {
        public ICollection<ApplicationDto> Applications { get; set; }
    }
}
