/*
 * Request fields identifying resources by culture, resource name and scope.
 */
namespace Zalvavia.Workflow.Engine.API.v1.Models
{
    public class PurgeResourcesRequest
    {
        public string Culture { get; set; }

        public string ResName { get; set; }

        public string Scope { get; set; }
    }
}
