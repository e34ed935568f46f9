using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Modules
{
    /// <summary>
    /// Solves the problem of launching Automator modules as part of a workflow.
    /// </summary>
    public class InvokeModuleAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly ILogger<InvokeModuleAction> _logger;

        /// <summary>
        /// Declared parameters only; p_mi_ and p_mo_ names are read from parameters.Names at run
        /// time, not listed here.
        /// </summary>
        public IEnumerable<string> Parameters { get; } = new HashSet<string>()
        {
            ParameterNames.ModuleFile,
            ParameterNames.SaveSuccessTo,
            ParameterNames.SaveErrorTo,
            ParameterNames.ReportError,
        };

        public InvokeModuleAction(
            IWorkflowEngine engine,
            ILogger<InvokeModuleAction> logger)
        {
            _engine = engine;
            _logger = logger;
        }

        public string Id => ActionIds.InvokeModule.ToString();

        public string Category => MetaDataConstants.Category;

        public string Subject => MetaDataConstants.SubjectModules;

        public string Name => "Invoke Module";

        public string LicenseKey => "General";

        /// <summary>
        /// Executes the INVOKE MODULE action.
        /// </summary>
        /// <param name="action">The details from the work file.</param>
        /// <param name="parameters">The parameters passed into the action.</param>
        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            // this is the filename of the module to run
            // note the loop sets up some variables to denote whether we're running within a loop;
            // be sure to respect that parameter as well.

            var moduleFile = parameters.GetParameterResolved(ParameterNames.ModuleFile);
            var saveTo = parameters.GetParameterResolved(ParameterNames.SaveSuccessTo);
            var saveErrorTo = parameters.GetParameterResolved(ParameterNames.SaveErrorTo);
            // Missing report_error defaults to "false", so errors are not reported unless asked.
            var reportError = _engine.BoolFromString(parameters.GetParameterResolved(ParameterNames.ReportError, "false"));

            // The loop flag is passed to RunModule so the module knows it runs inside a loop.
            var isLoop = _engine.BoolFromString(parameters.GetParameterResolved(ParameterNames.IsLoopContext, "false"));

            try
            {

                // A bare name that does not exist as given is looked up under the profile's
                // AutomatorModules folder; rooted paths are never rewritten.
                if (!File.Exists(moduleFile) &&
                    !Path.IsPathRooted(moduleFile))
                {
                    moduleFile = Path.Combine(
                        _engine.GetVariable<string>("p_profile_path"),
                        "AutomatorModules",
                        moduleFile);
                }

                if (!File.Exists(moduleFile))
                {
                    // A missing file is thrown rather than returned so it reaches HandleError like
                    // any other failure.
                    throw new FileNotFoundException(null, moduleFile);
                }

                // copy in variables as #p_mi_ variables
                foreach (var paramName in parameters.Names)
                {
                    // Only p_mi_ parameters become engine variables, resolved before the module
                    // runs.
                    if (paramName.StartsWith("p_mi_"))
                    {
                        _engine.SetVariable(paramName, parameters.GetParameterResolved(paramName));
                    }
                }

                // prepare to copy out #p_mo_ variables
                var paramNames = parameters.Names
                    .Where(parameter => parameter.StartsWith("p_mo_"))
                    .ToDictionary(parameter => parameter, parameter => parameters.GetParameter(parameter));

                // Only the outermost invocation claims the context; a nested module finds it
                // already set and leaves it alone.
                var isModuleContext = string.IsNullOrEmpty(
                    _engine.GetVariable<string>("r_module_context_activity"));

                if (isModuleContext)
                    _engine.SetVariable("r_module_context_activity", action.Activity.Guid);

                // run the module via the engine listener.
                _engine.GetEngineListener().RunModule(moduleFile, isLoop);

                // Cleared only by the invocation that set it, and only on success; if RunModule
                // throws, the value stays set.
                if (isModuleContext)
                    _engine.SetVariable("r_module_context_activity", string.Empty);


                // copy out items from the #p_mo_ variables
                foreach (var (key, value) in paramNames)
                {
                    // A p_mo_ parameter with no target name is skipped; otherwise the module's
                    // output variable is copied into the named variable.
                    if (string.IsNullOrEmpty(value))
                        continue;
                    var moduleOutput = _engine.GetVariable<object>(key);
                    _engine.SetVariable<object>(value, moduleOutput);
                }

                if (!string.IsNullOrWhiteSpace(saveTo))
                {
                    // Success is recorded only after all outputs have been copied.
                    _engine.SetVariable(saveTo, true);
                }
            }
            catch (Exception ex)
            {
                // Every failure, including a missing file, goes to the engine together with the
                // success and error targets.
                _engine.HandleError(action, saveTo, saveErrorTo, reportError, string.Empty, string.Empty, ex);
            }
        }
    }
}
