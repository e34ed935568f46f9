/*
 * Body for PUT variables: a key and string value handed to the engine's Set.
 */
namespace Zalvavia.Workflow.Engine.API.v1.Models
{
    public class SetVariableRequest
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
