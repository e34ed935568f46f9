/*
 * Request fields naming a resource set by name, culture, resx path and scope; LogErrors is true
 * unless the caller sets it.
 */
namespace Zalvavia.Workflow.Engine.API.v1.Models
{
    public class LoadCustomResourcesRequest
    {
        public string ResName { get; set; }
        public string Culture { get; set; }
        public string ResxPath { get; set; }
        public string Scope { get; set; }
        public bool LogErrors { get; set; } = true;
    }
}
