using System.Reflection;

using log4net;

using Zalvavia.CoreServices.API.Client;

using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.Reporting;
using Zalvavia.Workflow.License;

namespace Zalvavia.Workflow.Engine
{
    /// <summary>
    /// Defines a conditional modifier
    /// </summary>
    public interface IConditionEvaluator
    {
        /// <summary>
        /// Evaluates a conditional modifier
        /// </summary>
        /// <param name="engine">Workflow engine</param>
        /// <param name="condition">Conditional Modifier</param>
        /// <param name="conditionHelp">A more helpful condition</param>
        /// <param name="modParams">Module Parameters</param>
        /// <param name="isDebugLogOnly">Flag to indicate if the debug messages should be logged or not</param>
        /// <returns>
        /// True if the entire conditional Modifier is met.
        /// </returns>
        bool EvaluateCondition( IEngineContainer engine, string condition, string conditionHelp = null, Extensions.IParameters modParams = null, bool isDebugLogOnly = false );

    }
}
