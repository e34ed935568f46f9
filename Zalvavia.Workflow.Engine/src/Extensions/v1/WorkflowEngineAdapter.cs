/*
 * The main object given to v1 extensions, forwarding nearly every call to the engine container.
 * Reporting, License and Localization adapters are built once in the constructor, while Profile
 * and GetEngineListener build a new wrapper on each use. Actions coming back from extensions are
 * unwrapped by casting to WorkflowActionAdapter. A few helpers, such as BoolFromString and
 * IsNumeric, work without the container.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Configuration;

namespace Zalvavia.Workflow.Engine.Extensions.v1
{
    public class WorkflowEngineAdapter : IWorkflowEngine
    {
        private readonly IEngineContainer _engineContainer;

        public ExtensionContracts.v1.IWorkflowEngineLocalization Localization { get; }
        public IReporting Reporting { get; }
        public IConfiguration Config { get; }
        public ILicense License { get; }

        /// <summary>
        /// A new adapter on each read; because ProfileAdapter reads LoadedProfile on every call,
        /// all of these adapters see the current profile.
        /// </summary>
        public IProfile Profile => new ProfileAdapter(_engineContainer);

        public WorkflowEngineAdapter(IEngineContainer engineContainer)
        {
            _engineContainer = engineContainer;
            // The container's configuration object is exposed as it is, with no adapter.
            Config = engineContainer.Configuration;
            License = new LicenseAdapter(_engineContainer.License);
            Localization = new WorkflowEngineLocalizationAdapter(_engineContainer);
            Reporting = new ReportingAdapter(_engineContainer);
        }

        public bool VariableExists(string name)
            => _engineContainer.VariableExists(name);

        public T GetVariable<T>(string name, T defaultValue)
            => _engineContainer.GetVariable<T>(name, defaultValue);

        public T GetVariable<T>(string name)
            => _engineContainer.GetVariable<T>(name);

        public IReadOnlyDictionary<string, object> GetVariables()
            => _engineContainer.GetVariables();

        public string ResolveVariables(string text, bool isRegexContext, ExtensionContracts.v1.IParameters modParams = null)
            => _engineContainer.ResolveVariables(text, isRegexContext, modParams as IParameters);

        public void SetVariable<T>(string name, T value)
            => _engineContainer.SetVariable(name, value);

        public void SetVariableWithIndirection<T>(string name, T value)
            => _engineContainer.SetVariableWithIndirection(name, value);

        public void ReplaceVariable<T>(string key, Func<T?, T> replacementFunction, T? defaultOldValue)
            => _engineContainer.ReplaceVariable(key, replacementFunction, defaultOldValue);

        public void RemoveVariable(string name)
            => _engineContainer.RemoveVariable(name);

        /// <summary>
        /// Each call wraps the listener the container returns in a new adapter; a null listenerId
        /// is forwarded as null.
        /// </summary>
        public ExtensionContracts.v1.IWorkflowEngineListener GetEngineListener(string listenerId = null)
            => new WorkflowEngineListenerAdapter(_engineContainer.GetEngineListener(listenerId));

        public void SetProgressText(IWorkflowAction? action, ExtensionContracts.v1.Progress progress, string? jobId = null, bool isMainProgress = false)
        {
            // If a job id is given and it differs from the r_job_id variable (empty when unset),
            // progress goes to the job management service for that job instead, and the method
            // returns. For example, jobId "42" with r_job_id "7" takes this path, while a null or
            // matching jobId reports locally.
            if (jobId is not null && _engineContainer.GetVariable("r_job_id", string.Empty) != jobId)
            {
                // The client is requested with user id 0, and only the progress message is
                // inserted into the fixed progress text; Current and Total are not used on this
                // path.
                var client = GetJobManagementServicesClient(0);
                client.SetProgress(jobId, $"-1.00 %;{progress.Message};100;111");
                return;
            }

            if (!isMainProgress)
            {
                // The action must be a WorkflowActionAdapter, because the as-cast followed by !
                // turns a null or foreign action into a NullReferenceException; a null message
                // becomes an empty string.
                _engineContainer.ReportProgressStep((action as WorkflowActionAdapter)!.BaseAction, progress.Current, progress.Total, progress.Message ?? string.Empty);
            }
            else
            {
                // Main progress is reported on the action's ParentExcludingConditions, and Current
                // and Total are ignored.
                _engineContainer.ReportProgressMain((action as WorkflowActionAdapter)!.BaseAction.ParentExcludingConditions, progress.Message ?? string.Empty);
            }
        }

        public bool CheckIfActionImplementationExists(string id)
            => _engineContainer.GetActionImplementation(id) is not null;

        /// <summary>
        /// A direct cast is used here instead of as, so modParams of another type throws
        /// InvalidCastException, while null passes through as null.
        /// </summary>
        public bool EvaluateCondition(string conditionExpression, string? conditionHelp = null, ExtensionContracts.v1.IParameters? modParams = null, bool isDebugLogOnly = false)
            => _engineContainer.EvaluateCondition(conditionExpression, conditionHelp, (IParameters)modParams, isDebugLogOnly);

        public string GetDefaultDateTimeFormat()
            => _engineContainer.GetDefaultDateTimeFormat();

        public string MakeUrl(string path)
            => _engineContainer.MakeUrl(path);

        public string? Decrypt(string encrypted)
            => _engineContainer.Decrypt(encrypted);

        public void HandleError(IWorkflowAction action, string? saveSuccessTo, string? saveErrorTo, bool reportError, string subject, string? wrappedErrorText, Exception? exc = null)
            => _engineContainer.HandleError(((WorkflowActionAdapter)action).BaseAction, saveSuccessTo, saveErrorTo, reportError, subject, wrappedErrorText, exc);

        public IJobManagementServicesClient GetJobManagementServicesClient(int? userId, string? userName = null, string? userToken = null)
            => _engineContainer.GetJobManagementServicesClient(userId, userName, userToken);

        public XmlDocument GetXmlDocument(string file, bool parseDtd, IEnumerable<(string, string)>? namespaces = null)
        {
            // Asks for the XmlDocument form and discards both out values, the namespace manager
            // and the navigator.
            return _engineContainer.GetXmlDocument(file, parseDtd, out _, out _, namespaces, XmlObjectType.XmlDocument);
        }

        public XmlNamespaceManager GetXmlNameSpaceManager(string file, bool parseDtd, IEnumerable<(string, string)>? namespaces = null)
        {
            // Makes the same container call as GetXmlDocument but keeps only the namespace
            // manager.
            _engineContainer.GetXmlDocument(file, parseDtd, out var manager, out _, namespaces, XmlObjectType.XmlDocument);
            return manager;
        }

        public XPathNavigator? GetXPathNavigator(string file, bool parseDtd, IEnumerable<(string, string)>? namespaces = null)
        {
            // Asks for the XPath navigator form; the navigator may be null, and the namespace
            // manager is discarded.
            _engineContainer.GetXmlDocument(file, parseDtd, out _, out var navigator, namespaces, XmlObjectType.XpathNavigator);
            return navigator;
        }

        public XPathNavigator? GetXPathNavigator(string file, bool parseDtd, out XmlNamespaceManager namespaceManager, IEnumerable<(string, string)>? namespaces = null)
        {
            // Same as the overload above, but also returns the namespace manager through the out
            // parameter.
            _engineContainer.GetXmlDocument(file, parseDtd, out namespaceManager, out var navigator, namespaces, XmlObjectType.XpathNavigator);
            return navigator;
        }

        /// <summary>
        /// Uses the ToBool extension without any engine state; IsNumeric below works the same way.
        /// </summary>
        public bool BoolFromString(string value)
            => value.ToBool();

        /// <summary>
        /// Rendering is delegated to the container's PdfRenderer.
        /// </summary>
        public void CreatePdf(string config, string xslfo, string target)
            => _engineContainer.PdfRenderer.CreatePdf(config, xslfo, target);

        public void ChangeWorkflowItemStatus(string itemId, bool? isEnabled, bool? isVisible, int? severity)
            => _engineContainer.ChangeWorkflowItemStatus(itemId, isEnabled, isVisible, severity);

        public TimeZoneInfo GetUserTimeZoneInfo()
            => _engineContainer.GetUserTimeZoneInfo();

        public bool IsNumeric(string input)
            => input.IsNumeric();

        public bool IsPdfRenderingAllowed(string profilePath, string? profileBlacklist = null)
            => _engineContainer.IsPdfRenderingAllowed(profilePath, profileBlacklist);

        public void ManageLog(bool enabled, bool deleteLogFile, string newLogFilePath)
            => _engineContainer.ManageLog(enabled, deleteLogFile, newLogFilePath);
    }
}
