/*
 * Engine services offered to extensions: a variable store with typed reads, writes, replacement
 * and removal, access to localization, reporting, configuration, license and profile, progress
 * updates and condition evaluation. A set of helpers covers XML loading, PDF creation, error
 * handling, date formats, time zones, URLs, numeric and boolean parsing and logging.
 */
using Microsoft.Extensions.Logging;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Configuration;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;

namespace Zalvavia.Workflow.Engine.ExtensionContracts.v1
{
    public interface IWorkflowEngine
    {

        #region Engine variables manipulation

        bool VariableExists(string name);
        T GetVariable<T>(string name, T defaultValue);
        T GetVariable<T>(string name);
        IReadOnlyDictionary<string, object> GetVariables();

        IWorkflowEngineLocalization Localization { get; }

        IReporting Reporting { get; }

        /// <summary>
        /// Get Configuration
        /// </summary>
        IConfiguration Config { get; }

        ILicense License { get; }

        IProfile Profile { get; }

        /// <summary>
        /// isRegexContext mirrors the isRegexScope flag of IParameters.GetParameterResolved;
        /// modParams is optional here as in EvaluateCondition.
        /// </summary>
        string ResolveVariables(string text, bool isRegexContext = false, IParameters modParams = null);

        void SetVariable<T>(string name, T value);
        void SetVariableWithIndirection<T>(string name, T value);
        /// <summary>
        /// The change is given as a function from the old value to the new one rather than as a
        /// value.
        /// </summary>
        void ReplaceVariable<T>(string key, Func<T, T> replacementFunction, T defaultOldValue);
        void RemoveVariable(string name);

        IWorkflowEngineListener GetEngineListener(string listenerId = null);

        #endregion Engine variables manipulation

        #region Action progress notifications

        void SetProgressText(IWorkflowAction action, Progress progress, string jobId = null, bool isMainProgress = false);

        #endregion Action progress notifications

        bool CheckIfActionImplementationExists(string id);

        #region Action condition evaluation

        /// <summary>
        /// Only the expression is required; modParams takes the same kind of parameter set as
        /// ResolveVariables.
        /// </summary>
        bool EvaluateCondition(string conditionExpression, string conditionHelp = null, IParameters modParams = null, bool isDebugLogOnly = false);

        #endregion Action condition evaluation

        #region Toolkit: convenience
        //.. only when it really makes sense to avoid duplication ...
        
        /// <summary>
        /// Returns the WebPortal's standard 'General/DateFormatTimeZone'
        /// </summary>
        string GetDefaultDateTimeFormat(); 

        /// <summary>
        /// Returns an url for the provided path based on configs (media server)
        /// </summary>
        string MakeUrl(string path);

        /// <summary>
        /// we "obsfucate" urls etc for proper localization support - this resolves the original string
        /// </summary>
        string Decrypt(string encrypted);

        /// <summary>
        /// Every parameter after reportError is optional, so the shortest call passes the action,
        /// the two variable names and the report flag.
        /// </summary>
        void HandleError(
            IWorkflowAction action,
            string saveSuccessTo, // var name
            string saveErrorTo, // var name
            bool reportError,
            string subject = null,
            string wrappedErrorText = null,
            Exception exc = null);

		/// <summary>
		/// userId defaults to 0, not null, so a caller wanting no user id must pass null
		/// explicitly.
		/// </summary>
		IJobManagementServicesClient GetJobManagementServicesClient(int? userId = 0, string userName = null, string userToken = null);

        /// <summary>
        /// The XML helpers share a file, a parseDtd flag and optional namespace pairs as string
        /// tuples; only the first two make parseDtd optional.
        /// </summary>
        XmlDocument GetXmlDocument(string file, bool parseDtd = false, IEnumerable<(string, string)> namespaces = null);
        XmlNamespaceManager GetXmlNameSpaceManager(string file, bool parseDtd = false, IEnumerable<(string, string)> namespaces = null);
        XPathNavigator GetXPathNavigator(string file, bool parseDtd, IEnumerable<(string, string)> namespaces = null);

        /// <summary>
        /// Same as the overload above, but the namespace manager comes back through the out
        /// parameter.
        /// </summary>
        XPathNavigator GetXPathNavigator(string file, bool parseDtd, out XmlNamespaceManager namespaceManager, IEnumerable<(string, string)> namespaces = null);

        bool BoolFromString(string value);

        void CreatePdf(string config, string xslfo, string target);

        /// <summary>
        /// A null value leaves that property of the item unchanged.
        /// </summary>
        void ChangeWorkflowItemStatus(string itemId, bool? isEnabled = null, bool? isVisible = null, int? severity = null);

        /// <summary>
        /// Returns the user's preferred TimeZone, defaults to UTC
        /// </summary>
        TimeZoneInfo GetUserTimeZoneInfo();

        bool IsNumeric(string input);

        /// <summary>
        /// profileBlacklist is optional and null by default.
        /// </summary>
        bool IsPdfRenderingAllowed(string profilePath, string profileBlacklist = null);

        void ManageLog(bool enabled, bool deleteLogFile, string newLogFilePath);

        #endregion Toolkit: convenience
    }
}
