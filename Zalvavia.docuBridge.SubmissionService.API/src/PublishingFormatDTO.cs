/*
 * Output format given by name, with free-form string parameters; Parameters is null until
 * assigned.
 */
using System.Collections.Generic;

namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    public class PublishingFormatDTO
    {
        public string FormatName { get; set; }

        public Dictionary<string, string> Parameters { get; set; }
    }
}
