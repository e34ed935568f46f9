using System;
using System.Collections.Generic;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.Internal
{
    using Microsoft.Extensions.Logging;
    using System.ComponentModel;

    /// <summary>
    ///     Implements access to the Profiler Internal Action 'LogOutput'.
    /// </summary>
    public class LogOutputAction : IWorkflowExtensionAction
    {
        #region Enums

        #endregion

        #region Fields

        private readonly IWorkflowEngine _engine;
        private readonly ILogger<LogOutputAction> _logger;

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="LogOutputAction"/> class.
        /// </summary>
        public LogOutputAction(IWorkflowEngine engine, ILogger<LogOutputAction> logger)
        {
            _engine = engine;
            _logger = logger;
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Gets the parameters supported or authorized by the extension action.
        /// </summary>
        /// <returns>
        ///     An enumeration of parameter names.
        /// </returns>
        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            "text",
            "is_error",
        };

        #endregion

        #region IActionWithResult Members

        /// <summary>
        ///     Gets the identification of this extension action.
        /// </summary>
        /// <remarks>
        ///     This must be a unique identifier amongst all extension actions in the entire profiler installation.
        /// 
        ///     This is usually copied to the <see cref="AvailableExtensionAction.ActionId"/> field.
        /// </remarks>
        /// <returns>
        ///     The identification as a string.
        /// </returns>
        public string Id => ActionIds.LogOutput.ToString();

        /// <summary>
        ///     Gets the category for this extension action in the action tree.
        /// </summary>
        /// <returns>
        ///     The category as a string.
        /// </returns>
        public string Category => "Internal";

        /// <summary>
        ///     Gets the subject for this extension action in the action tree.
        /// </summary>
        /// <returns>
        ///     The subject as a string.
        /// </returns>
        public string Subject => "Log Output";

        /// <summary>
        ///     Gets the name for this extension action in the action tree.
        /// </summary>
        /// <returns>
        ///     The name as a string.
        /// </returns>
        public string Name => "Log output";

        public string LicenseKey => "General";

        /// <summary>
        ///     Executes the extension action.
        /// </summary>
        /// <param name="action">
        ///     The transient action to execute.
        /// </param>
        /// <param name="parameters">
        ///     The parameters configured for this execution of the action.
        /// </param>
        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            // This action has no success or error variables; it only writes to the local logger.
            var text = parameters.GetParameterResolved("text", false, string.Empty);
            // A missing is_error defaults to "false", so the entry is logged at Information level.
            var isError = _engine.BoolFromString(parameters.GetParameterResolved("is_error", false, "false"));

            // Error entries use LogError and all others use LogInformation; no other levels are
            // used.
            if (isError)
            {
                // The text is used as a message template, so braces in it are read as placeholders
                // rather than printed literally.
                _logger.LogError(text);
            }
            else
            {
                _logger.LogInformation(text);
            }
        }

        #endregion



    }
}
