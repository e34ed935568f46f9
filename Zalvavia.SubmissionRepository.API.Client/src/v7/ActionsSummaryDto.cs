using System.Collections.Generic;

namespace Zalvavia.SubmissionRepository.API.Client.v7
{
    /// <summary>
    /// State of the last action of each action type (see ActionTypes) run on a sequence.
    /// </summary>
    public class ActionsSummaryDto
    {
        public IDictionary<string, ActionStateDto> ActionStates { get; set; }
    }
}
