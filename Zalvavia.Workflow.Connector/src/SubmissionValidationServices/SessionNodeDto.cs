using System.Collections.Generic;

namespace Zalvavia.SubmissionValidationServices.API.Client.v6
{
    /// <summary>
    /// The settings of one node of a session: each control key of the node's form with its values.
    /// </summary>
    public class SessionNodeDto
    {
        public IDictionary<string, ICollection<string>> ControlDictionary { get; set; }
    }
}
