/*
 * Body for POST modules/run: a module file and the loop-context flag.
 */
namespace Zalvavia.Workflow.Engine.API.v1.Models
{
    public class RunModuleRequest
    {
        public string ModuleFile { get; set; }
        public bool IsLoopContext { get; set; }
    }
    
}
