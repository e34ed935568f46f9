/*
 * Maps each of the four Context members to the name of its configuration base folder. The
 * EValidator entry's string starts with a lowercase letter, so use this map rather than
 * Context.ToString() when the folder name is needed.
 */
using System.Collections.Generic;

namespace Zalvavia.Workflow.Common.Configuration
{
    public static class WorkflowEngineConfigurationConstants
    {
        public static readonly IReadOnlyDictionary<Context, string> ConfigBaseDirectoryNames =
            new Dictionary<Context, string>
            {
                { Context.Automator, "Automator" }, { Context.EValidator, "eValidator" },
                { Context.Solution, "Solution" }, { Context.LiveEngine, "LiveEngine" }
            };
    }
}
