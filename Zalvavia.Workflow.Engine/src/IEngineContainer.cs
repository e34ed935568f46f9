/*
 * Central engine contract joining configuration, licensing, localization, reporting, profile,
 * listener and threads. It offers variable operations, profile loading and running, condition
 * evaluation, error and progress reporting, persistence, logging, and abort and reset.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using System.Xml.XPath;
using Zalvavia.Workflow.Common.Configuration;
using Zalvavia.Workflow.Engine.Extensions;
using Zalvavia.Workflow.Engine.Licensing;
using Zalvavia.Workflow.Engine.Profiles;
using Zalvavia.Workflow.Engine.Profiles.Readers;
using Zalvavia.Workflow.Engine.Reporting;

namespace Zalvavia.Workflow.Engine;

public interface IEngineContainer : IDisposable
{
    IConfiguration Configuration { get; }

    ILicense License { get; }

    IWorkflowEngineLocalization Localization { get; }

    IReporting Reporting { get; }

    /// <summary>
    /// LoadedProfile and ProfileReader are nullable, so callers must handle the case where no
    /// profile or reader is available.
    /// </summary>
    IProfile? LoadedProfile { get; }

    IProfileReader? ProfileReader { get; }

    IWorkflowEngineListener Listener { get; }

    IThreadManager ThreadManager { get; }

    WorkflowBackgroundWorker? WorkflowBackgroundWorker { get; set; }

    /// <summary>
    /// The setter is internal, so any caller may read IsSuspended but only code in this assembly
    /// can assign it; IsAborted has no setter at all.
    /// </summary>
    bool IsSuspended { get; internal set; }

    bool IsAborted { get; }

    IPdfRenderer PdfRenderer { get; }

    void Initialize(string? listenerId = null, string? serialNumber = null, bool disableListener = false);

    bool VariableExists(string name);

    /// <summary>
    /// NotNullIfNotNull lets the nullable analyzer treat the result as non-null when defaultValue
    /// is non-null, so GetVariable("n", "x") gives a non-null string without a check.
    /// </summary>
    [return: NotNullIfNotNull(nameof(defaultValue))]
    T GetVariable<T>(string name, T defaultValue);

    T GetVariable<T>(string name);

    object GetVariable(string key);

    IReadOnlyDictionary<string, object> GetVariables();

    string ResolveVariables(string text, bool isRegexContext, IParameters? modParams = null);

    void SetVariable<T>(string name, T value);

    void ReplaceVariable<T>(string key, Func<T, T> replacementFunction, T defaultOldValue);

    void SetVariableWithIndirection<T>(string name, T value);

    void RemoveVariable(string name);

    void LoadProfile(string path, string culture);

    void SetVariablesForProfile(IProfile profile, bool setProfileVariables = true, bool setRuntimeVariables = true);

    void SetupApplication(string applicationPath, string sequence, string reportPath);

    IWorkflowExtensionAction? GetActionImplementation(string id);

    void RunProfile();

    void RunSubset(bool runSelectedOnly, string itemGuid, IParameters? genericModParams = null, string? implementationInternalId = null);

    bool EvaluateCondition(string condition, string? conditionHelp = null, IParameters? modParams = null, bool isDebugLogOnly = false);

    void HandleError(IWorkflowAction action, string? saveSuccessTo, string? saveErrorTo, bool reportError, string subject, string wrappedErrorText, Exception? exc = null);

    void ReportProgressMain(IWorkflowCompositeItem item, string additionalNote = "");

    /// <summary>
    /// progressValue and progressMax are passed as two separate doubles, for example 3 and 10 for
    /// the third of ten steps.
    /// </summary>
    void ReportProgressStep(IWorkflowItem item, double progressValue, double progressMax, string additionalNote = "");

    TimeZoneInfo GetUserTimeZoneInfo();

    string GetDefaultDateTimeFormat();

    void PersistVariables(string persistenceDirectory);

    void RestoreVariables(string restoreFromPath, bool isResume);

    void Abort(bool keepReports);

    /// <summary>
    /// All four flags are required here, whereas the listener's Reset gives isInitEngine a default
    /// of false.
    /// </summary>
    void Reset(bool isResetExtensions, bool isResetProfileVariables, bool isResetRuntimeVariables, bool isInitEngine);

    IWorkflowEngineListener GetEngineListener(string listenerId);

    void SaveProfile(string file, bool resolveLinkedTo, bool updateResX, bool switchToSavedProfile = true);

    /// <summary>
    /// On normal return C# requires both out values to be assigned; xmlObjectToGet defaults to
    /// XmlObjectType.XmlDocument, and namespaces is an optional list of prefix and uri pairs.
    /// </summary>
    XmlDocument GetXmlDocument(string file, bool parseDtd, out XmlNamespaceManager namespaceManager, out XPathNavigator xPathNavigator, IEnumerable<(string prefix, string uri)>? namespaces = null, XmlObjectType xmlObjectToGet = XmlObjectType.XmlDocument);

    string MakeUrl(string path);

    /// <summary>
    /// userId defaults to 0, not null, and the result may be null; IJobManagementClientFactory
    /// declares the same signature.
    /// </summary>
    ExtensionContracts.v1.IJobManagementServicesClient? GetJobManagementServicesClient(int? userId = 0, string? userName = null, string? userToken = null);

    bool IsPdfRenderingAllowed(string profilePath, string profileBlacklist = null);

    void ManageLog(bool? isEnabled, bool deleteLogFile, string newLogFilePath, bool? isDebug = null, string? logLevel = null);

    string? GetActualLogFilePath();

    /// <summary>
    /// The two progress delegates order their arguments differently: ProgressMain starts with a
    /// string then a double, while ProgressStep starts with a double then a string.
    /// </summary>
    Action<string, double, string, string> ProgressMain { get; set; }

    Action<double, string, string, double> ProgressStep { get; set; }

    void CheckAuthorization(string serialNumber = null);

    string GetVersion();

    void InitializeThread(IEnumerable<IWorkflowExtension>? extensions = null, object? param = null);

    void FinalizeThread(IEnumerable<IWorkflowExtension>? extensions = null, object? param = null);

    string Decrypt(string encrypted);

    void ChangeWorkflowItemStatus(string itemId, bool? isEnabled, bool? isVisible, int? severity);
}
