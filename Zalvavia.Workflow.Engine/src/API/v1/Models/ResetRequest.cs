/*
 * Body for POST reset; each flag goes in order to the engine's Reset, and any flag the caller
 * omits is false.
 */
namespace Zalvavia.Workflow.Engine.API.v1.Models
{
    public class ResetRequest
    {
        public bool IsResetExtensions { get; set; }
        public bool IsResetProfileVariables { get; set; }
        public bool IsResetRuntimeVariables { get; set; }
        public bool IsInitEngine { get; set; }
    }
}
