/*
 * Body for POST action; the controller passes its five fields positionally to the engine's
 * SetActionParam and turns any exception into a 400 response.
 */
namespace Zalvavia.Workflow.Engine.API.v1.Models
{
    public class SetActionParamRequest
    {
        public string ActivityGuid { get; set; }
        public int ActionIndex { get; set; }
        public string ParamName { get; set; }
        public string Value { get; set; }
        public bool IsAdvancedMode { get; set; }
    }
}
