using System;
using System.Collections.Generic;
using System.Linq;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System.ComponentModel;
using System.IO;

namespace Zalvavia.Workflow.Extension.Internal
{
    using Trinet.Core.IO.Ntfs;

    /// <summary>
    ///     Implements access to the Internal Action 'ListADS'.
    /// </summary>
    public class ListADSAction : IWorkflowExtensionAction
    {
        #region Fields

        private readonly IWorkflowEngine _engine;
        private readonly ILogger<ListADSAction> _logger;

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ListADSAction"/> class.
        /// </summary>
        public ListADSAction(IWorkflowEngine engine, ILogger<ListADSAction> logger)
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
            "file",
            "save_to_var",
            "concat",
            "show_in_report",
            "save_success_to",
            "save_error_to",
            "report_error",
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
        public string Id => ActionIds.ListADS.ToString();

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
        /// 
        ///     The subject as a string.
        /// </returns>
        public string Subject => "Alternate NTFS Data Streams";

        /// <summary>
        ///     Gets the name for this extension action in the action tree.
        /// </summary>
        /// <returns>
        ///     The name as a string.
        /// </returns>
        public string Name => "List Alternate Data Streams";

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
            // All parameters here default to an empty string and are not trimmed, unlike most
            // other actions, so spaces in variable names are kept.
            var inputFile = parameters.GetParameterResolved("file", false, string.Empty);
            var outputVar = parameters.GetParameterResolved("save_to_var", false, string.Empty);
            // The separator is used as given; if it is empty, the stream names are joined with
            // nothing between them.
            var concat = parameters.GetParameterResolved("concat", false, string.Empty);

            var successVar = parameters.GetParameterResolved("save_success_to", false, string.Empty);
            var errorVar = parameters.GetParameterResolved("save_error_to", false, string.Empty);
            var shouldReportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));

            var showInReport = _engine.BoolFromString(parameters.GetParameterResolved("show_in_report", false, "false"));

            // Success is set to "true" before the file is read, so a failure relies on HandleError
            // receiving the same variable name.
            if (!string.IsNullOrEmpty(successVar))
            {
                _engine.SetVariable(successVar, "true");
            }

            try
            {
                // An empty path makes FileInfo throw, and the catch below reports it along with
                // the path.
                var fileInfo = new FileInfo(inputFile);
                var streamInfos = fileInfo.ListAlternateDataStreams();
                // This projection is lazy and is enumerated twice below, once by Join and once by
                // ToArray; the stream list itself is fetched once.
                var adsNames = streamInfos.Select(ads => ads.Name);
                if (!string.IsNullOrEmpty(outputVar))
                {
                    // For streams "a" and "b" with the separator ";", the stored value is "a;b"; a
                    // file with no streams stores an empty string.
                    _engine.SetVariable(outputVar, string.Join(concat, adsNames));
                }
                if (showInReport)
                {
                    // Each stream name is passed to the report entry as its own argument.
                    _engine.Reporting.AddInfo(action, new FindingDto(), null, string.Empty, false, false, false, adsNames.ToArray());
                }
            }
            catch(Exception ex)
            {
                // This message is not localized, unlike those in the other actions.
                _engine.HandleError(action, successVar, errorVar, shouldReportError, string.Empty, "Error getting ADS from " + inputFile, ex);
            }
        }

        #endregion



    }
}
