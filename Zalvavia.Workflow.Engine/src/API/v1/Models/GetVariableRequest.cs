/*
 * Body for the POST variables lookup: a key plus a fallback value, both handed to the engine's
 * Get.
 */
namespace Zalvavia.Workflow.Engine.API.v1.Models
{
    public class GetVariableRequest
    {
        public string Key { get; set; }
        public string DefaultValue { get; set; }
    }
}
