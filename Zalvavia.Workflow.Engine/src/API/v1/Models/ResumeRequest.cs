/*
 * Body for POST resume: the item's GUID and values to set, which start as an empty dictionary
 * rather than null.
 */
using System.Collections.Generic;

namespace Zalvavia.Workflow.Engine.API.v1.Models
{
    public class ResumeRequest
    {
        public string ItemGuid { get; set; }

        public Dictionary<string, object> ValuesToSet { get; set; } = new Dictionary<string, object>();
    }
}
