/*
 * Exposes docuBridge operations as workflow engine actions, each class being one action that the
 * engine identifies by a GUID from ActionIds. Each docuBridge action takes the engine, a
 * connection manager and a logger through its constructor. Execute follows a fixed sequence: read
 * the shared connection and error settings through
 * WorkflowExtensionDocuBridge.GetDefaultParameters, read its own parameters, clear the error
 * variables and mark success false, then inside a try validate input, set progress text, open a
 * connection, call a single operation and write its results back to engine variables. Failures are
 * routed to WorkflowExtensionDocuBridge.SetError. CloseConnectionsAction departs from this
 * pattern: it reads only its own three parameters and reports through the engine's HandleError.
 */
using System;
using System.Collections.Generic;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Connector;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.docuBridge;


/// <summary>
/// Fixed GUIDs that identify the actions; each action's Id property returns the string form of one
/// of these, so changing a value changes the identity the engine sees for that action.
/// </summary>
public static class ActionIds
{
    public static readonly Guid AssistedCompilation = new Guid("{16FAA674-009A-4CC9-9F09-ED79897D76C3}");
    public static readonly Guid CheckInFile = new Guid("{AB36DF8E-788F-48E3-BBCB-63061761A765}");
    public static readonly Guid Import = new Guid("{FEE6A2D3-3185-4F16-B33D-0E74DDB19890}");
    /// <summary>
    /// CheckInFile2 and CheckInFile3 are identities separate from CheckInFile, used by
    /// CheckInFile2Action and CheckInFile3Action respectively.
    /// </summary>
    public static readonly Guid CheckInFile2 = new Guid("{AE985E5D-7C62-4AB9-BD90-4D2B3CDE8DA2}");
    public static readonly Guid CheckInFile3 = new Guid("{8A3B6D8D-0A7B-4CB7-BFC5-A8CB2D0B37CA}");
    public static readonly Guid CloseConnections = new Guid("{851457AE-30AA-4B7D-8117-6EC0E8B10520}");
    public static readonly Guid Copy = new Guid("{44045709-287B-4A17-A835-D6AA14B731E4}");
    public static readonly Guid Delete = new Guid("{4772F90C-8107-4DE3-A561-1D0355BD827E}");
    public static readonly Guid ExchangeExport = new Guid("{A8142863-0BF4-40E4-B2B5-6B5DB03821D3}");
    public static readonly Guid ExchangeImport = new Guid("{8CDB3EB1-7DBB-4319-991E-A7C0A7B94011}");
    public static readonly Guid ExecuteCustomProcedure = new Guid("{CB271724-C459-4BB0-9486-5FECF87380A2}");
    public static readonly Guid GetApplicationSequencesFromRepository = new Guid("{429FCA29-98DD-47B3-B7B7-A445BA91AB9A}");
    public static readonly Guid GetAttribute = new Guid("{959F053F-EB62-4A8F-81AB-993F4CC3D05F}");
    public static readonly Guid GetAuthHeader = new Guid("{E8503B45-01A2-48E1-ABDD-30306E08DDAB}");
    public static readonly Guid GetBaseUrl = new Guid("{64009D64-2E8A-4395-8DA2-54B4D7F896A7}");
    public static readonly Guid GetContent = new Guid("{B42D4E33-041C-4E74-A361-79CA2E62A0CB}");
    public static readonly Guid GetCurrentView = new Guid("{5F9BA025-0272-446F-9FDF-34B52B9484C7}");
    public static readonly Guid GetDictionary = new Guid("{96DA2A8B-2518-41F0-8DFD-B9ED28A661F8}");
    public static readonly Guid GetDvoForApplication = new Guid("{7CFC72D3-4200-4953-A501-AE449F31517F}");
    public static readonly Guid GetDvoForSequence = new Guid("{C5665257-37CD-445F-9B60-9D0BF7CF6CEC}");
    public static readonly Guid GetGroupInfo = new Guid("{34D3A94A-C050-4B19-9598-ABC634249EA6}");
    public static readonly Guid GetPools = new Guid("{2FE896E5-CAB4-43A5-95A9-4705968AA1AD}");
    public static readonly Guid GetUserByEmail = new Guid("{910396E1-34B0-4DD9-ABDB-2C7BF2BEECCB}");
    public static readonly Guid GetUserDescription = new Guid("{96B07D60-F868-4346-8D98-7E9BB649A7BA}");
    public static readonly Guid GetUserEmail = new Guid("{394B503A-0FBC-408B-B9E5-CA6FB9627C2B}");
    public static readonly Guid GetUserInfo = new Guid("{7BFE327C-04BC-44EB-BE6C-B03A078A0061}");
    public static readonly Guid GetUserInfoMultiple = new Guid("{C8634ABE-6275-4B6C-A92A-C6655090918F}");
    public static readonly Guid GetUserName = new Guid("{0B9C77B3-E3BE-4BBB-B628-8BE32A3BD954}");
    public static readonly Guid GetUserUiSettings = new Guid("{6F09E1D8-B368-467B-8472-0AB563B45EFA}");
    public static readonly Guid GetVersion = new Guid("{606B0C2B-CE3E-44E8-B542-C32DE65F9D94}");
    public static readonly Guid Publish = new Guid("{DEA09E0E-D1DE-4718-BB49-4552D60200E7}");
    public static readonly Guid SetAttribute = new Guid("{741D5E0F-48B3-4437-BBDC-0C607E90986C}");
    public static readonly Guid SetPermission = new Guid("{50A29B7E-6C2D-4712-BAB8-26F009BA7167}");
    public static readonly Guid Search = new Guid("{4142AA54-CF17-4D86-B334-30D52832F2F8}");
    public static readonly Guid UpdateAttributes = new Guid("{C7ABB5CE-90D4-4687-9201-5CF4D61BC44A}");
    public static readonly Guid QueryJob = new Guid("{4F904232-C978-4624-89C4-875767FCAFF2}");
}


/// <summary>
/// Hands a CMS type, an operation, a folder id and two XML parameter documents to the connection's
/// AutoAssign, and can store the XML that call returns in a workflow variable.
/// </summary>
public class AssistedCompilationAction : IWorkflowExtensionAction
{
    /// <summary>
    /// Injected collaborators, kept only for use inside Execute.
    /// </summary>
    private readonly IWorkflowEngine _engine;
    private readonly IConnectionManager _connectionManager;
    private readonly ILogger<AssistedCompilationAction> _logger;

    /// <summary>
    /// The first ten names match the ten out values filled by GetDefaultParameters and are repeated
    /// across the docuBridge actions; the remaining names are the ones this action reads itself.
    /// </summary>
    public IEnumerable<string> Parameters { get; } = new HashSet<string>() { "docubridge_user", "docubridge_password", "report_error", "save_error_to", "save_errorcode_to", "save_success_to", "docubridge_user_mode_connection",
        "progress_text", "docubridge_use_new_connection", "foundation_url", 
        "cms_type", "cms_specific_params", "dvo_folder_id", "operation", "docubridge_specific_params", "save_result_to"};

    /// <summary>
    /// Stores the injected dependencies; no validation or other work happens here.
    /// </summary>
    public AssistedCompilationAction(IWorkflowEngine engine, IConnectionManager connectionManager, ILogger<AssistedCompilationAction> logger)
    {
        _engine = engine;
        _connectionManager = connectionManager;
        _logger = logger;
    }

    /// <summary>
    /// Returns the string form of the action's GUID from ActionIds.
    /// </summary>
    public string Id => ActionIds.AssistedCompilation.ToString();
    /// <summary>
    /// Category, Subject, Name and LicenseKey are constant metadata for this action, with no logic
    /// behind them.
    /// </summary>
    public string Category => "docuBridge";
    public string Subject => "Import";
    public string Name => "Auto Compilation";
    public string LicenseKey => "General";

    /// <summary>
    /// Runs one auto-assignment. No exception escapes this method: every failure in the try block,
    /// including the validation throws, is handed to SetError.
    /// </summary>
    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        // Fills credentials, connection flags, the error and success variable names and the
        // progress text from the standard parameters, so each action does not parse them
        // separately.
        WorkflowExtensionDocuBridge.GetDefaultParameters(_engine, parameters, out string user, out string password,
            out bool userModeConnection, out bool useNewConnection, out string foundationUrl, out bool reportError,
            out string saveErrorTo, out string saveErrorCodeTo, out string saveSuccessTo, out string progressTextFromContext);

        // Every value is resolved with escape false and an empty default, then trimmed, so a
        // parameter holding only whitespace is treated exactly like a missing one.
        string dvoFolderId = parameters.GetParameterResolved("dvo_folder_id", escape: false,
            defaultValue: string.Empty).Trim();
        string cmsType = parameters.GetParameterResolved("cms_type", escape: false,
            defaultValue: string.Empty).Trim();
        string cmsOperation = parameters.GetParameterResolved("operation", escape: false,
            defaultValue: string.Empty).Trim();
        string cmsSpecificParamsXml = parameters.GetParameterResolved("cms_specific_params",
            escape: false, defaultValue: string.Empty).Trim();
        string docuBridgeSpecificParamsXml = parameters.GetParameterResolved("docubridge_specific_params",
            escape: false, defaultValue: string.Empty).Trim();
        string saveResultTo = parameters.GetParameterResolved("save_result_to",
            escape: false, defaultValue: string.Empty).Trim();

        // Error variables are cleared and success is set to false before any work runs, so values
        // left by an earlier run cannot be read as this run's outcome; success only becomes true
        // once the operation returns.
        _engine.SetVariablesToEmptyString(saveErrorTo, saveErrorCodeTo);
        if (!string.IsNullOrEmpty(saveSuccessTo))
            _engine.SetVariable(saveSuccessTo, bool.FalseString);

        try
        {
            // The check sits inside the try, so a missing CMS type is reported through SetError
            // like any other failure. The message is a key string, not display text.
            if (string.IsNullOrEmpty(cmsType))
                throw new Exception("i18n_txt_rpt_docubridge_error_in_assistedcomp_no_cmstype");

            // Progress text is set before the connection is opened, so it is already in place
            // while the remote call runs.
            WorkflowExtensionDocuBridge.SetProgressText(_engine, action, progressTextFromContext);

            // If GetXmlDocument yields null, the CMS parameters are treated as required and the
            // action fails here.
            var cmsParams = _engine.GetXmlDocument(cmsSpecificParamsXml)
                ?? throw new Exception("i18n_txt_rpt_docubridge_error_in_assistedcomp_no_cmsparams");

            // Unlike the CMS parameters, this document is not checked, and it is passed to
            // AutoAssign even when null.
            var origBridgeParams = _engine.GetXmlDocument(docuBridgeSpecificParamsXml);

            // Gets a connection from the manager with the user's credentials and flags, then runs
            // AutoAssign on it; the result is used below as an XML node through its OuterXml.
            var impRes = _connectionManager.GetConnection(user, password, userModeConnection, useNewConnection, foundationUrl, true)
                .AutoAssign(dvoFolderId, cmsType, cmsOperation, cmsParams, origBridgeParams);

            // Reached only when AutoAssign returns without throwing.
            if (!string.IsNullOrEmpty(saveSuccessTo))
                _engine.SetVariable(saveSuccessTo, bool.TrueString);
            
            // Stored through SetVariableWithIndirection, whereas the other actions here use
            // SetVariable; the result is written as serialized XML text.
            if (!string.IsNullOrEmpty(saveResultTo))
                _engine.SetVariableWithIndirection(saveResultTo, impRes.OuterXml);
        }
        catch (Exception e)
        {
            // Passes the exception, the message key for this action and the error settings to the
            // shared handler, which decides whether to report and where to write the error.
            WorkflowExtensionDocuBridge.SetError(_engine, _logger, action, e, "i18n_txt_rpt_docubridge_error_in_assistedcomp", reportError, saveErrorTo, saveErrorCodeTo);
        }
    }
}


/// <summary>
/// Imports one file as a new document. The import returns an array whose positions 0, 1 and 2 hold
/// the document id, the version id and the object id, and each of these can be saved to its own
/// variable.
/// </summary>
public class CheckInFileAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly IConnectionManager _connectionManager;
    private readonly ILogger<CheckInFileAction> _logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>() { "docubridge_user", "docubridge_password", "report_error", "save_error_to", "save_errorcode_to", "save_success_to", "docubridge_user_mode_connection",
        "progress_text", "docubridge_use_new_connection", "foundation_url", 
        "file_path", "document_type", "description", "version", "set_current_version", "save_document_id_to", "save_version_id_to", "save_object_id_to"};

    public CheckInFileAction(IWorkflowEngine engine, IConnectionManager connectionManager, ILogger<CheckInFileAction> logger)
    {
        _engine = engine;
        _connectionManager = connectionManager;
        _logger = logger;
    }

    public string Id => ActionIds.CheckInFile.ToString();
    public string Category => "docuBridge";
    public string Subject => "Import";
    public string Name => "Check in single File";
    public string LicenseKey => "General";

    /// <summary>
    /// Same overall sequence as the other docuBridge actions; the only input checked here is the
    /// file path.
    /// </summary>
    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        WorkflowExtensionDocuBridge.GetDefaultParameters(_engine, parameters, out string user, out string password,
            out bool userModeConnection, out bool useNewConnection, out string foundationUrl, out bool reportError,
            out string saveErrorTo, out string saveErrorCodeTo, out string saveSuccessTo, out string progressTextFromContext);

        // The file path is the only value that is not trimmed, so leading or trailing spaces in it
        // reach the import unchanged.
        string checkInAsPath = parameters.GetParameterResolved("file_path", escape: false, defaultValue: string.Empty);
        string version = parameters.GetParameterResolved("version", escape: false, defaultValue: string.Empty).Trim();
        string description = parameters.GetParameterResolved("description", escape: false, defaultValue: string.Empty).Trim();
        string documentType = parameters.GetParameterResolved("document_type", escape: false, defaultValue: string.Empty).Trim(); 
        // Converted with the engine's BoolFromString; when the parameter is absent the default
        // "false" is converted, so the current version is not set unless it is asked for.
        bool setCurVersion = _engine.BoolFromString(parameters.GetParameterResolved("set_current_version", escape: false, defaultValue: "false"));
        string saveDocIdTo = parameters.GetParameterResolved("save_document_id_to", escape: false, defaultValue: string.Empty).Trim();
        string saveVersionIdTo = parameters.GetParameterResolved("save_version_id_to", escape: false, defaultValue: string.Empty).Trim();
        string saveObjectIdTo = parameters.GetParameterResolved("save_object_id_to", escape: false, defaultValue: string.Empty).Trim();

        _engine.SetVariablesToEmptyString(saveErrorTo, saveErrorCodeTo);
        if (!string.IsNullOrEmpty(saveSuccessTo))
            _engine.SetVariable(saveSuccessTo, bool.FalseString);

        try
        {
            // An empty path fails before progress text is set or a connection is opened.
            if (string.IsNullOrEmpty(checkInAsPath))
                throw new Exception("i18n_txt_rpt_docubridge_error_in_import_app_path_missing");

            WorkflowExtensionDocuBridge.SetProgressText(_engine, action, progressTextFromContext);

            // Document type, version and description go through as given, including empty strings,
            // because none of them is validated here.
            var impDocs = _connectionManager.GetConnection(user, password, userModeConnection, useNewConnection, foundationUrl, true).ImportSingleDocument(checkInAsPath, setCurVersion, documentType, version, description);

            // Position 0 is the document id; each result is written only when its target variable
            // name is given.
            if (!string.IsNullOrEmpty(saveDocIdTo))
                _engine.SetVariable(saveDocIdTo, impDocs[0]);

            // Position 1 is the version id.
            if (!string.IsNullOrEmpty(saveVersionIdTo))
                _engine.SetVariable(saveVersionIdTo, impDocs[1]);

            // Position 2 is the object id.
            if (!string.IsNullOrEmpty(saveObjectIdTo))
                _engine.SetVariable(saveObjectIdTo, impDocs[2]);

            // Success is written last, after all the ids are stored.
            if (!string.IsNullOrEmpty(saveSuccessTo))
                _engine.SetVariable(saveSuccessTo, bool.TrueString);
        }
        catch (Exception e)
        {
            // Uses the same message key as the other check-in actions.
            WorkflowExtensionDocuBridge.SetError(_engine, _logger, action, e, "i18n_txt_rpt_docubridge_error_in_import", reportError, saveErrorTo, saveErrorCodeTo);
        }
    }
}


/// <summary>
/// Checks a file in as a new version of an existing document, identified by dvo_document_id and
/// dvo_version_id, and returns the same three-position id array as CheckInFileAction.
/// </summary>
public class CheckInFile2Action : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly IConnectionManager _connectionManager;
    private readonly ILogger<CheckInFile2Action> _logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>() {"docubridge_user", "docubridge_password", "report_error", "save_error_to", "save_errorcode_to", "save_success_to", "docubridge_user_mode_connection",
        "progress_text", "docubridge_use_new_connection", "foundation_url",
        "file_path", "dvo_document_id", "dvo_version_id", "version", "set_current_version", "save_document_id_to", "save_version_id_to", "save_object_id_to"};

    public CheckInFile2Action(IWorkflowEngine engine, IConnectionManager connectionManager, ILogger<CheckInFile2Action> logger)
    {
        _engine = engine;
        _connectionManager = connectionManager;
        _logger = logger;
    }

    public string Id => ActionIds.CheckInFile2.ToString();
    public string Category => "docuBridge";
    public string Subject => "Import";
    public string Name => "Check in single file as new Version to existing Document";
    public string LicenseKey => "General";

    /// <summary>
    /// Differs from CheckInFileAction only in the target ids it passes and the connection method it
    /// calls.
    /// </summary>
    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        WorkflowExtensionDocuBridge.GetDefaultParameters(_engine, parameters, out string user, out string password,
            out bool userModeConnection, out bool useNewConnection, out string foundationUrl, out bool reportError,
            out string saveErrorTo, out string saveErrorCodeTo, out string saveSuccessTo, out string progressTextFromContext);

        string checkInAsPath = parameters.GetParameterResolved("file_path", escape: false, defaultValue: string.Empty);
        string version = parameters.GetParameterResolved("version", escape: false, defaultValue: string.Empty).Trim();
        // The document and version ids are trimmed but not checked here, so empty values are
        // handed to the connection unchanged.
        string dvoDocumentId = parameters.GetParameterResolved("dvo_document_id", escape: false, defaultValue: string.Empty).Trim();
        string dvoVersionId = parameters.GetParameterResolved("dvo_version_id", escape: false, defaultValue: string.Empty).Trim();
        bool setCurVersion = _engine.BoolFromString(parameters.GetParameterResolved("set_current_version", escape: false, defaultValue: "false"));
        string saveDocIdTo = parameters.GetParameterResolved("save_document_id_to", escape: false, defaultValue: string.Empty).Trim();
        string saveVersionIdTo = parameters.GetParameterResolved("save_version_id_to", escape: false, defaultValue: string.Empty).Trim();
        string saveObjectIdTo = parameters.GetParameterResolved("save_object_id_to", escape: false, defaultValue: string.Empty).Trim();

        _engine.SetVariablesToEmptyString(saveErrorTo, saveErrorCodeTo);
        if (!string.IsNullOrEmpty(saveSuccessTo))
            _engine.SetVariable(saveSuccessTo, bool.FalseString);

        try
        {
            if (string.IsNullOrEmpty(checkInAsPath))
                throw new Exception("i18n_txt_rpt_docubridge_error_in_import_app_path_missing");

            WorkflowExtensionDocuBridge.SetProgressText(_engine, action, progressTextFromContext);

            // Calls AddSingleDocumentAsNewVersion with the path, the two target ids, the
            // current-version flag and the version label.
            var impDocs = _connectionManager.GetConnection(user, password, userModeConnection, useNewConnection, foundationUrl, true).AddSingleDocumentAsNewVersion(checkInAsPath, dvoDocumentId, dvoVersionId, setCurVersion, version);

            // Same position layout as the single check-in: 0 is the document, 1 the version, 2 the
            // object.
            if (!string.IsNullOrEmpty(saveDocIdTo))
                _engine.SetVariable(saveDocIdTo, impDocs[0]);

            if (!string.IsNullOrEmpty(saveVersionIdTo))
                _engine.SetVariable(saveVersionIdTo, impDocs[1]);

            if (!string.IsNullOrEmpty(saveObjectIdTo))
                _engine.SetVariable(saveObjectIdTo, impDocs[2]);

            if (!string.IsNullOrEmpty(saveSuccessTo))
                _engine.SetVariable(saveSuccessTo, bool.TrueString);
        }
        catch (Exception e)
        {
            WorkflowExtensionDocuBridge.SetError(_engine, _logger, action, e, "i18n_txt_rpt_docubridge_error_in_import", reportError, saveErrorTo, saveErrorCodeTo);
        }
    }
}


/// <summary>
/// Checks a file in as a new object under an existing version; of the returned id array, only the
/// object id at position 2 can be saved.
/// </summary>
public class CheckInFile3Action : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly IConnectionManager _connectionManager;
    private readonly ILogger<CheckInFile3Action> _logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>() {
        "docubridge_user", "docubridge_password", "report_error", "save_error_to", "save_errorcode_to", "save_success_to", "docubridge_user_mode_connection",
        "progress_text", "docubridge_use_new_connection", "foundation_url",
        "file_path", "dvo_document_id", "dvo_version_id", "set_current_version", "save_object_id_to"};

    public CheckInFile3Action(IWorkflowEngine engine, IConnectionManager connectionManager, ILogger<CheckInFile3Action> logger)
    {
        _engine = engine;
        _connectionManager = connectionManager;
        _logger = logger;
    }

    public string Id => ActionIds.CheckInFile3.ToString();
    public string Category => "docuBridge";
    public string Subject => "Import";
    public string Name => "Check in single file as new Object to existing Version";
    public string LicenseKey => "General";

    /// <summary>
    /// Takes no version label or description, because the file joins a version that already exists.
    /// </summary>
    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        WorkflowExtensionDocuBridge.GetDefaultParameters(_engine, parameters, out string user, out string password,
            out bool userModeConnection, out bool useNewConnection, out string foundationUrl, out bool reportError,
            out string saveErrorTo, out string saveErrorCodeTo, out string saveSuccessTo, out string progressTextFromContext);

        string checkInAsPath = parameters.GetParameterResolved("file_path", escape: false, defaultValue: string.Empty);
        // These ids are trimmed but not checked; an empty id passes straight to the connection
        // call.
        string dvoDocumentId = parameters.GetParameterResolved("dvo_document_id", escape: false, defaultValue: string.Empty).Trim();
        string dvoVersionId = parameters.GetParameterResolved("dvo_version_id", escape: false, defaultValue: string.Empty).Trim();
        bool setCurVersion = _engine.BoolFromString(parameters.GetParameterResolved("set_current_version", escape: false, defaultValue: "false"));
        string saveObjectIdTo = parameters.GetParameterResolved("save_object_id_to", escape: false, defaultValue: string.Empty).Trim();

        _engine.SetVariablesToEmptyString(saveErrorTo, saveErrorCodeTo);
        if (!string.IsNullOrEmpty(saveSuccessTo))
            _engine.SetVariable(saveSuccessTo, bool.FalseString);

        try
        {
            if (string.IsNullOrEmpty(checkInAsPath))
                throw new Exception("i18n_txt_rpt_docubridge_error_in_import_app_path_missing");

            WorkflowExtensionDocuBridge.SetProgressText(_engine, action, progressTextFromContext);

            // Calls AddSingleDocumentAsNewObjectToExistingVersion; positions 0 and 1 of the result
            // are not used by this action.
            var impDocs = _connectionManager.GetConnection(user, password, userModeConnection, useNewConnection, foundationUrl, true).AddSingleDocumentAsNewObjectToExistingVersion(checkInAsPath, dvoDocumentId, dvoVersionId, setCurVersion);
            
            // Only position 2, the object id, is read from the result.
            if (!string.IsNullOrEmpty(saveObjectIdTo))
                _engine.SetVariable(saveObjectIdTo, impDocs[2]);

            if (!string.IsNullOrEmpty(saveSuccessTo))
                _engine.SetVariable(saveSuccessTo, bool.TrueString);
        }
        catch (Exception e)
        {
            WorkflowExtensionDocuBridge.SetError(_engine, _logger, action, e, "i18n_txt_rpt_docubridge_error_in_import", reportError, saveErrorTo, saveErrorCodeTo);
        }
    }
}


/// <summary>
/// Closes the connection manager's open connections. It needs no credentials and no logger, so it
/// is built with only the engine and the manager.
/// </summary>
public class CloseConnectionsAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly IConnectionManager _connectionManager;

    /// <summary>
    /// There is no save_errorcode_to here, so no error code variable is available for this action.
    /// </summary>
    public IEnumerable<string> Parameters { get; } = new HashSet<string> { "report_error", "save_error_to", "save_success_to" };

    public CloseConnectionsAction(IWorkflowEngine engine, IConnectionManager connectionManager)
    {
        _engine = engine;
        _connectionManager = connectionManager;
    }

    public string Id => ActionIds.CloseConnections.ToString();
    public string Category => "Foundation";
    public string Subject => "Other";
    public string Name => "Close Connections";
    public string LicenseKey => "General";

    /// <summary>
    /// Error and success variables are not cleared beforehand as they are in the docuBridge
    /// actions.
    /// </summary>
    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        // Reads its three parameters directly instead of through GetDefaultParameters, which
        // expects the credential and connection parameters this action does not declare.
        bool reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", escape: false, defaultValue: "false"));
        string saveErrorTo = parameters.GetParameterResolved("save_error_to", escape: false, defaultValue: string.Empty).Trim();
        string saveSuccessTo = parameters.GetParameterResolved("save_success_to", escape: false, defaultValue: string.Empty).Trim();

        try
        {
            // Success is written as true before any connection is closed; the failure paths below
            // pass the same variable name to HandleError.
            if (!string.IsNullOrEmpty(saveSuccessTo))
                _engine.SetVariable(saveSuccessTo, bool.TrueString);

            // CloseConnections reports the overall outcome as a bool; false means at least one
            // close failed, with no exception, so HandleError receives a fixed message and a null
            // exception.
            if (!_connectionManager.CloseConnections())
            {
                _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, "", "At least one open connection could not be closed. See log file.", null);
            }

        }
        catch (Exception e)
        {
            // Exceptions thrown by the closing go to the same handler, this time with the
            // exception object attached.
            _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, "", "?", e);
        }        
    }
}


/// <summary>
/// Copies an existing object into a new document, application or version, depending on the flags,
/// and can save the value the copy returns.
/// </summary>
public class CopyAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly IConnectionManager _connectionManager;
    private readonly ILogger<CopyAction> _logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>() { "docubridge_user", "docubridge_password", "report_error", "save_error_to", "save_errorcode_to", "save_success_to", "docubridge_user_mode_connection",
        "progress_text", "docubridge_use_new_connection", "foundation_url",
        "source_object_id", "create_as_template", "create_as_plan", "save_result_as", "description", "version", "document_type_key", "create_as_new_version"};

    public CopyAction(IWorkflowEngine engine, IConnectionManager connectionManager, ILogger<CopyAction> logger)
    {
        _engine = engine;
        _connectionManager = connectionManager;
        _logger = logger;
    }

    public string Id => ActionIds.Copy.ToString();
    public string Category => "docuBridge";
    public string Subject => "Other";
    public string Name => "Copy Object (to create new Document, Application or Version)";
    public string LicenseKey => "General";

    /// <summary>
    /// Validation of the inputs depends on whether a new version or a new document is being
    /// created.
    /// </summary>
    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        WorkflowExtensionDocuBridge.GetDefaultParameters(_engine, parameters, out string user, out string password,
            out bool userModeConnection, out bool useNewConnection, out string foundationUrl, out bool reportError,
            out string saveErrorTo, out string saveErrorCodeTo, out string saveSuccessTo, out string progressTextFromContext);

        // The source object id is required in every mode.
        string sourceObjectId = parameters.GetParameterResolved("source_object_id", escape: false, defaultValue: string.Empty).Trim();
        bool createAsTemplate = _engine.BoolFromString(parameters.GetParameterResolved("create_as_template", escape: false, defaultValue: "false"));
        bool createAsPlan = _engine.BoolFromString(parameters.GetParameterResolved("create_as_plan", escape: false, defaultValue: "false"));
        // This flag decides which inputs are mandatory; it is converted the same way as the
        // template and plan flags, with "false" as the default.
        bool createAsNewVersion = _engine.BoolFromString(parameters.GetParameterResolved("create_as_new_version", escape: false, defaultValue: "false"));
        string version = parameters.GetParameterResolved("version", escape: false, defaultValue: string.Empty).Trim();
        string description = parameters.GetParameterResolved("description", escape: false, defaultValue: string.Empty).Trim();
        // Read from the parameter named save_result_as, unlike the save_..._to names used for the
        // other variables.
        string resultSaveTo = parameters.GetParameterResolved("save_result_as", escape: false, defaultValue: string.Empty).Trim();
        string documentType = parameters.GetParameterResolved("document_type_key", escape: false, defaultValue: string.Empty).Trim();

        _engine.SetVariablesToEmptyString(saveErrorTo, saveErrorCodeTo);
        if (!string.IsNullOrEmpty(saveSuccessTo))
            _engine.SetVariable(saveSuccessTo, bool.FalseString);

        try
        {
            // Checked before the mode-specific rules, so a missing source always fails first.
            if (string.IsNullOrEmpty(sourceObjectId))
                throw new Exception("Missing source object id");
            // Description and document type are required only when the copy is not a new version.
            // For example, create_as_new_version "true" with an empty description passes, while
            // "false" with the same input throws.
            if (!createAsNewVersion)
            {
                if (string.IsNullOrEmpty(description))
                    throw new Exception("Missing description for the new object's document");
                if(string.IsNullOrEmpty(documentType))
                    throw new Exception("Missing document type key for the new object's document");
            }

            WorkflowExtensionDocuBridge.SetProgressText(_engine, action, progressTextFromContext);

            // All three flags and the text inputs are handed to Copy as read, with empty strings
            // left as they are.
            var copyRes = _connectionManager.GetConnection(user, password, userModeConnection, useNewConnection, foundationUrl, true).Copy(sourceObjectId, version, description, documentType, createAsTemplate, createAsPlan, createAsNewVersion);
            // Success is set before the result variable is written, so both are in place once the
            // action returns normally.
            if (!string.IsNullOrEmpty(saveSuccessTo))
                _engine.SetVariable(saveSuccessTo, bool.TrueString);

            // The copy result is written with plain SetVariable.
            if (!string.IsNullOrEmpty(resultSaveTo))
                _engine.SetVariable(resultSaveTo, copyRes);
        }
        catch (Exception e)
        {
            // The message here is plain text rather than the key form the other docuBridge actions
            // pass to SetError.
            WorkflowExtensionDocuBridge.SetError(_engine, _logger, action, e, "Error copying object", reportError, saveErrorTo, saveErrorCodeTo);
        }
    }
}
