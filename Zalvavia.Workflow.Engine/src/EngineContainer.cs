/*
 * Acts as the engine's central hub. It owns the variable store, the loaded profile, the reporting
 * object, the thread manager, the extensions and the case-insensitive action table built from
 * them. A host normally calls Initialize, then LoadProfile, SetVariablesForProfile and
 * SetupApplication, and then RunProfile or RunSubset. RunProfile runs the profile, cleans up the
 * extensions, records resume data and may load and run a triggered profile in a chain. The
 * variable store is the shared state for every step: it holds settings, runtime values, progress
 * text and cached XML objects under bracketed keys. Reset and Dispose rebuild or release the
 * extensions and the listener host.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Frozen;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.XPath;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Common.Configuration;
using Zalvavia.Workflow.Engine.API;
using Zalvavia.Workflow.Engine.Extensions;
using Zalvavia.Workflow.Engine.Extensions.v1;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Configuration;
using Zalvavia.Workflow.Engine.Licensing;
using Zalvavia.Workflow.Engine.Logging;
using Zalvavia.Workflow.Engine.Profiles.Readers;
using Zalvavia.Workflow.Engine.Profiles.Writers;
using Zalvavia.Workflow.Engine.Reporting;
using Zalvavia.Workflow.Engine.Utils;
using Zalvavia.Workflow.License;
using Microsoft.Extensions.Logging;
using TimeZoneConverter;
using IConfiguration = Zalvavia.Workflow.Common.Configuration.IConfiguration;
using WorkflowActivity = Zalvavia.Workflow.Engine.Profiles.WorkflowActivity;
using WorkflowCompositeItem = Zalvavia.Workflow.Engine.Profiles.WorkflowCompositeItem;
using WorkflowCondition = Zalvavia.Workflow.Engine.Profiles.WorkflowCondition;

namespace Zalvavia.Workflow.Engine;

/// <summary>
/// Manages the engine instance and its extensions.
/// </summary>
public class EngineContainer : IEngineContainer, IDisposable
{
    private readonly ILogger<EngineContainer> _logger;
    private readonly ILoggerFactory _loggerFactory;
    private readonly IConditionEvaluator _conditionEvaluator;
    private readonly IJobManagementClientFactory _jobManagementClientFactory;
    private readonly ILogManager _logManager;
    private readonly IApiHostFactory _apiHostFactory;
    private readonly IZalvaviaServiceClientFactory _zalvaviaServiceClientFactory;
    private readonly IVariableStore _variables;
    private readonly IReportingFactory _reportingFactory;
    /// <summary>
    /// Taken only by ReportProgressStep, so that concurrent step reports do not interleave their
    /// callback and their step-text and percent variables.
    /// </summary>
    private readonly ReaderWriterLockSlim _lock = new();

    /// <summary>
    /// Maps action Id to implementation, ignoring case. CreateActions builds it in the constructor
    /// and rebuilds it in Reset when isInitEngine is true.
    /// </summary>
    private FrozenDictionary<string, IWorkflowExtensionAction> _actions;
    /// <summary>
    /// Replaced together with _actions when Reset re-creates the extensions. Cleanup, Dispose and
    /// the thread hooks iterate it.
    /// </summary>
    private IReadOnlyCollection<IWorkflowExtension> _extensions;
    /// <summary>
    /// Listener host created by Initialize unless the listener is disabled. It stays null until
    /// then, and Dispose releases it and sets it back to null.
    /// </summary>
    private IDisposable _webApi;
    private readonly ILockProvider _lockProvider;
    private readonly IWorkflowExtensionFactory _workflowExtensionFactory;
    /// <summary>
    /// These two constants are the settings application and key that GetUserTimeZoneInfo queries
    /// for a user's primary time zone.
    /// </summary>
    private const string UiSharedSettingsApplication = "UI_SHARED";
    private const string UiSharedSettingsPrimaryTimeZoneSetting = "PRIMARY_TIMEZONE";

    public EngineContainer(
        ILogger<EngineContainer> logger,
        IConfiguration configuration,
        ILoggerFactory loggerFactory,
        ILockProvider lockProvider,
        IWorkflowExtensionFactory workflowExtensionFactory,
        ILocalization globalLocalization,
        IConditionEvaluator conditionEvaluator,
        ILicense license,
        IJobManagementClientFactory jobManagementClientFactory,
        IPdfRenderer pdfRenderer,
        ILogManager logManager,
        IApiHostFactory apiHostFactory,
        IProfileReader profileReader,
        IReportingFactory reportingFactory,
        IZalvaviaServiceClientFactory zalvaviaServiceClientFactory)
    {
        // Every field and property is assigned before the extensions are created at the end,
        // because CreateActions passes this container to each extension's Initialize.
        _logger = logger;
        _loggerFactory = loggerFactory;
        _lockProvider = lockProvider;
        _workflowExtensionFactory = workflowExtensionFactory;
        _conditionEvaluator = conditionEvaluator;
        _jobManagementClientFactory = jobManagementClientFactory;
        _logManager = logManager;
        _apiHostFactory = apiHostFactory;
        _zalvaviaServiceClientFactory = zalvaviaServiceClientFactory;
        _reportingFactory = reportingFactory;
        Configuration = configuration;
        PdfRenderer = pdfRenderer;

        ProfileReader = profileReader;
        Localization = new WorkflowEngineLocalization(globalLocalization, loggerFactory.CreateLogger<WorkflowEngineLocalization>(), configuration);
        // Starts with the report-producing variant (flag true). InitializeReport later swaps it to
        // match p_create_report.
        Reporting = reportingFactory.Create(this, true);
        License = license;
        Listener = new LocalWorkflowEngineListener(loggerFactory.CreateLogger<LocalWorkflowEngineListener>(), this, loggerFactory);

        // Placeholder manager with a limit of 0. RunProfile replaces it with one sized from
        // r_max_threads and the extension limits.
        ThreadManager = new ThreadManager(loggerFactory.CreateLogger<ThreadManager>(), this, 0);

        // The store gets the persistence-excluded prefixes from configuration and uses Decrypt as
        // its decryption callback.
        _variables = new VariableStore(loggerFactory.CreateLogger<VariableStore>(), Configuration.VariablePersistenceExcludedPrefixes, Decrypt);

        // ToArray makes the factory run once, so every later loop sees the same extension
        // instances.
        _extensions = _workflowExtensionFactory.CreateExtensions().ToArray();
        // Must follow the extension creation, since the action table is built by initializing each
        // of those extensions.
        _actions = CreateActions();
    }

    #region EngineContainer implementation

    ///<summary>
    /// Gets the configuration.
    ///</summary>
    public IConfiguration Configuration { get; }

    /// <summary>
    /// Gets the license.
    /// </summary>
    public ILicense License { get; }

    /// <summary>
    /// Gets the localization.
    /// </summary>
    public IWorkflowEngineLocalization Localization { get; }

    /// <summary>
    /// Gets the reporting.
    /// </summary>
    public IReporting Reporting { get; private set; }

    /// <summary>
    /// Gets the profile that is currently being executed.
    /// </summary>
    public Profiles.IProfile LoadedProfile { get; private set; }

    /// <summary>
    /// Gets the profile reader.
    /// </summary>
    public IProfileReader ProfileReader { get; }

    /// <summary>
    /// Gets the listener that provides methods to remote profile.
    /// </summary>
    public IWorkflowEngineListener Listener { get; }

    /// <summary>
    /// Gets the thread manager.
    /// </summary>
    public IThreadManager ThreadManager { get; private set; }

    /// <summary>
    /// When null, RunProfile and RunSubset call InitializeThread and FinalizeThread themselves
    /// around execution. When set, they leave that to the worker.
    /// </summary>
    public WorkflowBackgroundWorker WorkflowBackgroundWorker { get; set; }

    /// <summary>
    /// Cleared at the start of RunProfile. While true, RunProfile returns right after cleanup with
    /// no resume handling or triggered profile, and progress reporting is skipped.
    /// </summary>
    public bool IsSuspended { get; set; }

    /// <summary>
    /// Set by Abort and cleared at the start of each RunProfile.
    /// </summary>
    public bool IsAborted { get; private set; }

    /// <summary>
    /// Gets the PDF renderer.
    /// </summary>
    public IPdfRenderer PdfRenderer { get; }

    /// <summary>
    /// Main progress callback, called with item Guid or label, overall percent, text and note. It
    /// is always invoked through SendProgressMain, which catches and logs its exceptions.
    /// </summary>
    public Action<string, double, string, string> ProgressMain { get; set; }

    /// <summary>
    /// Step progress callback, called with step value, timestamp text, step text and step maximum.
    /// It is invoked through SendProgressStep.
    /// </summary>
    public Action<double, string, string, double> ProgressStep { get; set; }

    public void Initialize(string listenerId = null, string serialNumber = null, bool disableListener = false)
    {
        // Authorization and license are checked first, so a failure throws before any listener
        // host or variable is set up.
        CheckAuthorization(serialNumber);

        if (!disableListener)
        {
            if (string.IsNullOrEmpty(listenerId))
            {
                // The "N" format gives 32 hex digits with no hyphens.
                listenerId = Guid.NewGuid().ToString("N");
            }

            _webApi = _apiHostFactory.Create(listenerId, Listener);

            // Stored so that GetEngineListener can tell the local listener id from a remote one.
            SetVariable("r_engine_listener_id", listenerId);
            // Any platform other than Windows is recorded as "linux".
            SetVariable("r_operating_system", OperatingSystem.IsWindows() ? "windows" : "linux");
        }

        // The r_log_* variables are set whether or not the listener was enabled.
        SetLoggingVariables();
    }

    /// <summary>
    /// An authorization exception supplied by configuration is rethrown as
    /// EngineAuthorizationException, keeping its reason and the original as inner exception. The
    /// license is checked only when there is no such exception.
    /// </summary>
    public void CheckAuthorization(string serialNumber = null)
    {
        var ex = Configuration.EngineAuthorizationException;

        if (ex != null)
        {
            throw new EngineAuthorizationException(ex.Reason, ex.Message, ex);
        }

        License.CheckLicense(serialNumber);
    }

    public bool VariableExists(string name)
    {
        return _variables.KeyExists(name);
    }

    public T GetVariable<T>(string name, T defaultValue)
    {
        return _variables.Get(name, defaultValue);
    }

    public T GetVariable<T>(string name)
    {
        return _variables.Get<T>(name);
    }

    public object GetVariable(string key)
    {
        return _variables.Get(key);
    }

    public IReadOnlyDictionary<string, object> GetVariables()
    {
        return _variables.GetVariables();
    }

    public string ResolveVariables(string text, bool isRegexContext, IParameters modParams = null)
    {
        return _variables.ResolveVariables(text, isRegexContext, modParams);
    }

    public void SetVariable<T>(string name, T value)
    {
        _variables.Set(name, value);
    }

    public void ReplaceVariable<T>(string key, Func<T, T> replacementFunction, T defaultOldValue)
    {
        _variables.Replace(key, replacementFunction, defaultOldValue);
    }

    /// <summary>
    /// Stores the value one step removed. For "p_x" with value V, "p_x" holds the name "p_x_" and
    /// "p_x_" holds V.
    /// </summary>
    public void SetVariableWithIndirection<T>(string name, T value)
    {
        var indirect = name + "_";
        SetVariable(name, indirect);
        SetVariable(indirect, value);
    }

    public void RemoveVariable(string name)
    {
        _variables.RemoveVariable(name);
    }

    public void LoadProfile(string path, string culture)
    {
        // The culture becomes the default language before loading. The store is then cleared with
        // (true, false), the same flags Reset passes as profile and runtime resets, so profile
        // variables go and runtime variables stay.
        Localization.DefaultLanguage = culture;
        _variables.Clear(true, false);

        Stream stream;

        // Relative paths resolve under ProfilesDirectory and open through the configuration file
        // system. Rooted paths open straight from disk.
        if (!Path.IsPathRooted(path))
        {
            path = Path.Combine(Configuration.ProfilesDirectory, path);
            stream = Configuration.ConfigFileSystem.OpenStream(path);
        }
        else
        {
            stream = File.OpenRead(path);
        }

        try
        {
            // LoadedProfile is replaced only after the license check passes. If loading or
            // licensing throws, the previous profile stays loaded, but the variables have already
            // been cleared. The stream is disposed in both cases.
            var profile = ProfileReader.LoadProfile(path, stream, this);
            License.CheckProfileLicensed(this, profile);
            LoadedProfile = profile;
        }
        finally
        {
            stream.Dispose();
        }
    }

    public void SetVariablesForProfile(Profiles.IProfile profile, bool setProfileVariables = true, bool setRuntimeVariables = true)
    {
        // Runtime values come from configuration. r_offline_validation is set to True only when
        // offline validation is configured and the variable is still empty, so an explicit value
        // is kept.
        if (setRuntimeVariables)
        {
            SetVariable("r_config_path", Configuration.ConfigPath);
            SetVariable("r_config_path_backslash", $"{Configuration.ConfigPath}{Path.DirectorySeparatorChar}");
            SetVariable("r_systemversion", Configuration.SystemVersion);

            if (Configuration.OfflineValidation && string.IsNullOrEmpty(GetVariable("r_offline_validation", string.Empty)))
            {
                SetVariable("r_offline_validation", bool.TrueString);
            }
        }

        // With setProfileVariables false, the method stops after the runtime block, so profile
        // settings and checksums are left as they are.
        if (!setProfileVariables)
        {
            return;
        }

        // Falls back to the configured tracking mode, or "folder", only when no value exists yet.
        if (string.IsNullOrEmpty(GetVariable("p_ectd_tracking_mode", string.Empty)))
        {
            SetVariable("p_ectd_tracking_mode", Configuration.Get("p_ectd_tracking_mode", "folder"));
        }

        foreach (var setting in profile.Settings)
        {
            // Each setting is stored twice. The "_[DEFAULT]_" copy keeps the profile's value, so
            // SaveProfileVariablesFromTriggeringProfile can later tell which report settings were
            // changed at run time.
            _variables.Set(setting.Name, setting.Value);
            _variables.Set($"{setting.Name}_[DEFAULT]_", setting.Value);
        }

        foreach (var backboneDefinition in profile.GetBackboneDefinitions().Values)
        {
            foreach (var definitionFile in backboneDefinition.DefinitionFiles.Values)
            {
                // Keys begin with "[", so LogVariable leaves these checksum entries out of the
                // variable dump.
                SetVariable($"[checksum][{backboneDefinition.Id}]{definitionFile.File}", definitionFile.Checksum);
            }
        }
    }

    /// <summary>
    /// Setups the application.
    /// </summary>
    /// <param name="applicationPath">The application path.</param>
    /// <param name="sequence">The sequence.</param>
    /// <param name="reportPath">The report path.</param>
    /// <exception cref="System.Exception">No profile was loaded.</exception>
    public void SetupApplication(string applicationPath, string sequence, string reportPath)
    {
        if (LoadedProfile == null)
        {
            throw new Exception("No profile was loaded.");
        }

        // Format "None" means the profile works without an application path, so both the
        // report-folder collision check and the path existence check are skipped.
        if (!LoadedProfile.Format.Equals("None"))
        {
            if (!Zalvavia.Workflow.Engine.Reporting.Reporting.IsReportFolderCollisionFree(Path.Combine(applicationPath, sequence), reportPath, LoadedProfile.Format))
            {
                throw new Exception(Localization.Get("i18n_report_folder_conflict"));
            }

            // The application path may name either a directory or a file.
            if (string.IsNullOrEmpty(applicationPath) || (!Directory.Exists(applicationPath) && !File.Exists(applicationPath)))
            {
                throw new Exception(Localization.Get("i18n_invalid_application_path"));
            }
        }

        // Restores persisted variables before the r_ path variables are written below, so the
        // values set here win over the restored ones. The restore counts as a resume when
        // p_profile_resume_at is non-empty.
        var restoreFrom = GetVariable("p_profile_restore_report_from", string.Empty);

        if (!string.IsNullOrEmpty(restoreFrom))
        {
            _variables.RestoreVariables(restoreFrom, !string.IsNullOrEmpty(GetVariable("p_profile_resume_at", string.Empty)));
        }

        var applicationPathParent = "";

        // Single-file case: the path has an extension, exists as a file, and the profile format is
        // "File". For "/data/app/x.xml", r_app_path is "/data/app", r_app_single_file is the full
        // path and r_app_name is "x.xml".
        if (Path.HasExtension(applicationPath) && File.Exists(applicationPath) && LoadedProfile.Format.Equals("File"))
        {
            var applicationPathDir = Path.GetDirectoryName(applicationPath);

            // Removes a trailing separator so the "_backslash" variant ends in exactly one
            // separator.
            if (applicationPathDir!.EndsWith(Path.DirectorySeparatorChar))
            {
                applicationPathDir = applicationPathDir[..^1];
            }

            var fileInfo = new FileInfo(applicationPath);
            var fileInfoDir = fileInfo.Directory!.FullName;

            SetVariable("r_app_single_file", applicationPath);

            SetVariable("r_app_path_backslash", $"{applicationPathDir}{Path.DirectorySeparatorChar}");
            SetVariable("r_app_path", applicationPathDir);
            SetVariable("r_app_path_original", applicationPathDir);

            SetVariable("r_sequence_path", fileInfoDir);
            SetVariable("r_sequence_path_backslash", $"{fileInfoDir}{Path.DirectorySeparatorChar}");
            SetVariable("r_sequence_path_original", fileInfoDir);

            SetVariable("r_app_name", fileInfo.Name);
            SetVariable("r_app_folder", fileInfo.Name);

            // In this branch r_app_path_parent is set only when the parent exists. The directory
            // branch below always sets it, to an empty string if there is no parent.
            if (fileInfo.Directory?.Parent != null)
            {
                applicationPathParent = fileInfo.Directory.Parent.FullName;
                SetVariable("r_app_path_parent", applicationPathParent);
            }
        }
        else if (!LoadedProfile.Format.Equals("None"))
        {
            // Directory case. With "/data/app" and sequence "0001", r_app_path is "/data/app",
            // r_sequence_path is "/data/app/0001" and r_app_name is "app".
            var applicationDir = new DirectoryInfo(applicationPath);
            var applicationPathDir = applicationDir.FullName.EndsWith(Path.DirectorySeparatorChar)
                ? applicationDir.FullName[..^1]
                : applicationDir.FullName;
            var applicationSequencePath = Path.Combine(applicationPathDir, sequence);

            SetVariable("r_app_path", applicationPathDir);
            SetVariable("r_app_path_backslash", $"{applicationPathDir}{Path.DirectorySeparatorChar}");
            SetVariable("r_app_path_original", applicationPathDir);

            SetVariable("r_sequence_path", applicationSequencePath);
            SetVariable("r_sequence_path_backslash", $"{applicationSequencePath}{Path.DirectorySeparatorChar}");
            SetVariable("r_sequence_path_original", Path.Combine(applicationPathDir, sequence));

            SetVariable("r_app_name", new DirectoryInfo(applicationPath).Name);
            SetVariable("r_app_folder", new DirectoryInfo(applicationPath).Name);

            if (applicationDir.Parent != null)
            {
                applicationPathParent = applicationDir.Parent.FullName;
            }

            SetVariable("r_app_path_parent", applicationPathParent);
        }

        // Without an application, every path variable is blanked. r_app_name is the given path, or
        // a fresh GUID when none was given, and r_app_folder is always that GUID.
        if (LoadedProfile.Format.Equals("None"))
        {
            var randomDirectoryName = Guid.NewGuid().ToString();
            SetVariable("r_app_path", string.Empty);
            SetVariable("r_app_path_backslash", string.Empty);
            SetVariable("r_sequence_path", string.Empty);
            SetVariable("r_sequence_path_backslash", string.Empty);
            SetVariable("r_app_path_original", string.Empty);
            SetVariable("r_sequence_path_original", string.Empty);
            SetVariable("r_app_name", string.IsNullOrEmpty(applicationPath) ? randomDirectoryName : applicationPath);
            SetVariable("r_app_folder", randomDirectoryName);
            SetVariable("r_app_path_parent", string.Empty);
        }

        SetVariable("r_app_sequence", sequence);

        // Parallel execution needs an activated license with the parallel feature flag, and
        // r_max_threads is forced to 0 otherwise. When it is allowed, -1 marks the value as unset
        // and the machine default is used.
        if (!License.IsActivated || !License.GetLicenseValue("lickey_feature_parallel_execution", bool.FalseString).ToBool())
        {
            SetVariable("r_max_threads", 0);
        }
        else if (GetVariable("r_max_threads", -1) == -1)
        {
            // default value for r_max_threads
            SetVariable("r_max_threads", GetOptimalNumberOfThreads());
        }

        // -1 is the "not set" sentinel, so any value already set is kept.
        if (-1 == GetVariable("r_int_max_cached_pdf", -1))
        {
            // default value for r_int_max_cached_pdf: 1 PDF
            SetVariable("r_int_max_cached_pdf", 1);
        }

        if (string.IsNullOrEmpty(GetVariable("r_app_sequence_initial", string.Empty)))
        {
            // Defaults to "0000" only when no initial sequence was given.
            SetVariable("r_app_sequence_initial", "0000");
        }

        // Trims a trailing separator so the "_backslash" form ends with exactly one.
        // r_report_path_org keeps this value so RunTriggeredProfile can restore it.
        if (reportPath.EndsWith(Path.DirectorySeparatorChar))
        {
            reportPath = reportPath[..^1];
        }

        SetVariable("r_report_path", reportPath);
        SetVariable("r_report_path_backslash", $"{reportPath}{Path.DirectorySeparatorChar}");
        SetVariable("r_report_path_org", reportPath);
        SetVariable("p_name", LoadedProfile.LocalizedName);

        // Runs after the report path variables exist, since the reporting object is initialized
        // from the current variables.
        InitializeReport();

        // For profiles without an application, a second restore is run after report initialization
        // when configuration asks for it. Restored values then replace those set during setup.
        if (LoadedProfile.Format.Equals("None") && Configuration.RepeatRestoreAfterInit)
        {
            restoreFrom = GetVariable("p_profile_restore_report_from", string.Empty);

            if (!string.IsNullOrEmpty(restoreFrom))
            {
                _variables.RestoreVariables(restoreFrom, !string.IsNullOrEmpty(GetVariable("p_profile_resume_at", string.Empty)));
                _logger.LogInformation("Second Restore of variables from {restoreFrom}", restoreFrom);
            }
        }
    }

    /// <summary>
    /// Gets the action implementation.
    /// </summary>
    public IWorkflowExtensionAction GetActionImplementation(string id)
    {
        // Lookup ignores case. A second attempt strips surrounding braces, so "{abc}" also finds
        // "abc". Returns null when neither form matches.
        if (_actions.TryGetValue(id, out var action))
        {
            return action;
        }

        if (_actions.TryGetValue(id.Trim('{', '}'), out action))
        {
            return action;
        }

        return null;
    }

    /// <summary>
    /// Runs the loaded profile.
    /// </summary>
    /// <exception cref="Exception">No profile was loaded.</exception>
    public void RunProfile()
    {
        // The license must be loaded before the profile check, so a missing license is reported
        // first.
        if (!License.IsLoaded)
        {
            throw new Exception(Localization.Get("i18n_license_not_loaded"));
        }

        if (LoadedProfile == null)
        {
            throw new ProfileNotLoadedException("No profile was loaded.");
        }

        IsAborted = false;
        IsSuspended = false;
        // Custom data is stored through indirection, so p_custom_data_embedded holds the name of
        // the variable that holds the data.
        SetVariableWithIndirection("p_custom_data_embedded", LoadedProfile.CustomData);
        // Anchor count and completed anchors feed the overall percent that ReportProgressMain
        // computes.
        SetVariable("p_progress_anchor_count", LoadedProfile.GetProgressAnchorCount());
        SetVariable("p_progress_anchors_completed", 0);

        SetVariable("r_execution_mode", "running");

        // r_enforce_altroot is forced false only when no alternative root paths are configured.
        if (string.IsNullOrEmpty(GetVariable("r_alternative_root_paths", string.Empty)))
        {
            SetVariable("r_enforce_altroot", false);
        }

        var appPath = GetVariable("r_app_path", string.Empty);
        var appSequence = GetVariable("r_app_sequence", string.Empty);

        _logger.LogInformation("Start execution (EngineContainer) {app}/{seq}", appPath, appSequence);

        // When secrets may be logged, the prefix list is empty and no value is masked.
        var secretVariablePrefixes = Configuration.IncludeSecretsInLog
            ? []
            : Configuration.SecretVariablePrefixes.ToArray();

        // Resuming reloads the earlier report from p_profile_restore_report_from, clears its note
        // context and switches the mode to "resuming".
        if (!string.IsNullOrEmpty(GetVariable("p_profile_resume_at", string.Empty)))
        {
            Reporting.RestoreReport(GetVariable("p_profile_restore_report_from", string.Empty));
            Reporting.AddContext("__I18N_RPT_NOTE", string.Empty);
            SetVariable("r_execution_mode", "resuming");
        }

        // Baseline optimization never runs for triggered profiles. Its prerequisite variables are
        // set before InitializeBaselineOptimization, which may turn
        // r_baseline_optimization_enabled off again.
        if (GetVariable("r_baseline_optimization_enabled", false) && !GetVariable("p_profile_is_trigger", false))
        {
            // activation of prerequisites for Baseline Optimization
            SetVariable("r_keep_raw_xml_reports", true);
            SetVariable("r_create_datetime_folder", true);
            SetVariable("r_baseline_optimization_do_not_write_cache", false);

            InitializeBaselineOptimization();
        }

        var altRootPaths = GetVariable("r_alternative_root_paths", string.Empty);

        if (!string.IsNullOrEmpty(altRootPaths))
        {
            // Variables inside the alternative root paths are resolved once here, and the resolved
            // text is stored back.
            SetVariable("r_alternative_root_paths", ResolveVariables(altRootPaths, false));
        }

        SetVariable("p_progress_custom", string.Empty);

        // The thread limit becomes the smallest of r_max_threads and each extension's non-negative
        // limit. For 8 with extension limits -1, 4 and 6, the result is 4. The scan stops once the
        // limit is 0.
        var maxThreads = GetVariable("r_max_threads", 0);

        foreach (var extension in _extensions)
        {
            if (maxThreads == 0)
            {
                break;
            }

            var extensionMaxThreads = extension.GetMaxThreads();

            if (extensionMaxThreads >= 0)
            {
                maxThreads = Math.Min(maxThreads, extensionMaxThreads);
            }
        }

        // Replaces the placeholder manager from the constructor with one using the computed limit.
        ThreadManager = new ThreadManager(_loggerFactory.CreateLogger<ThreadManager>(), this, maxThreads);

        // Variables are logged in case-insensitive key order, with secrets masked by LogVariable.
        foreach (var variable in _variables.GetVariables().OrderBy(variable => variable.Key.ToLowerInvariant()))
        {
            LogVariable(secretVariablePrefixes, variable.Key, variable.Value?.ToString());
        }

        var initFinalThread = WorkflowBackgroundWorker == null;

        if (initFinalThread)
        {
            InitializeThread();
        }

        // The finally block balances InitializeThread even when the run throws. An exception still
        // propagates and skips the cache write, cleanup and trigger handling that follow.
        try
        {
            LoadedProfile.Run();
        }
        finally
        {
            if (initFinalThread)
            {
                FinalizeThread();
            }
        }

        try
        {
            // A failure to write the optimization cache is logged and does not stop the rest of
            // the finish sequence.
            WriteOptimizationCache();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error writing optimization cache");
        }

        Cleanup();

        // A suspended run keeps its resume state as it is and does not chain to a triggered
        // profile.
        if (IsSuspended)
        {
            return;
        }

        // Resume data is settled before any triggered profile loads, because loading one clears
        // the profile variables.
        HandleResumeData();
        RunTriggeredProfile();
    }

    private void InitializeReport()
    {
        // p_create_report defaults to true. The reporting object is replaced only when its kind
        // does not match the flag, and it is initialized in every case.
        var createReport = GetVariable("p_create_report", true);

        if (!createReport && Reporting is not NoReporting)
        {
            Reporting = _reportingFactory.Create(this, false);
        }
        else if (createReport && Reporting is not Zalvavia.Workflow.Engine.Reporting.Reporting)
        {
            Reporting = _reportingFactory.Create(this, true);
        }

        Reporting.Initialize();
    }

    /// <summary>
    /// Runs specified items in the loaded profile.
    /// </summary>
    /// <param name="runSelectedOnly">TRUE runes specified items, False resumes from specified item.</param>
    /// <param name="itemGuid">The ID of the workflow item to execute.</param>
    /// <param name="genericModParams">If specified, the values are used to resolve variables.</param>
    /// <param name="implementationInternalId">If specified, the implementation identified by this ID is executed.</param>
    /// <exception cref="ArgumentException">Unable to find item with ID '{guid}'.</exception>
    /// <exception cref="System.ArgumentException">Unable to find item with ID '{guid}'.</exception>
    public void RunSubset(bool runSelectedOnly, string itemGuid, IParameters genericModParams = null, string implementationInternalId = null)
    {
        if (LoadedProfile == null)
        {
            throw new ProfileNotLoadedException("No profile was loaded.");
        }

        // Handles alternative root paths the same way RunProfile does, so a selected-item run sees
        // resolved paths too.
        var altRootPaths = GetVariable("r_alternative_root_paths", string.Empty);

        if (string.IsNullOrEmpty(altRootPaths))
        {
            SetVariable("r_enforce_altroot", false);
        }
        else
        {
            SetVariable("r_alternative_root_paths", _variables.ResolveVariables(altRootPaths, false));
        }

        // Selected-only mode runs just the chosen item in place. The other mode sets a resume
        // point and runs the whole profile.
        if (runSelectedOnly)
        {
            SetVariable("r_execution_mode", "running");

            var item = LoadedProfile.GetItem(itemGuid);

            // When the item is the first entry of a condition's yes branch, the whole condition is
            // run instead.
            if (item?.Parent is WorkflowCondition condition)
            {
                var first = condition.YesBranch.First();

                if (ReferenceEquals(first, item))
                {
                    item = condition;
                }
            }

            if (item == null)
            {
                throw new ArgumentException($"Unable to find item with ID '{itemGuid}'.", nameof(itemGuid));
            }

            // ModParams passed in are reused as they are. Other parameter objects are wrapped only
            // for items in a loop context. Otherwise fresh parameters bound to this container are
            // used.
            var modParams = genericModParams as ModParams;

            modParams ??= item.IsLoopContext && genericModParams != null
                ? new ModParams(this, genericModParams)
                : new ModParams(this);

            var initFinalThread = WorkflowBackgroundWorker == null;

            if (initFinalThread)
            {
                InitializeThread();
            }

            try
            {
                // Items that are neither an activity nor a composite item are found but not
                // executed.
                switch (item)
                {
                    case WorkflowActivity activity:
                        // Any earlier debug selection is cleared first, so an implementation is
                        // forced only when an id is passed on this call.
                        activity.SetDebugAction(string.Empty, false);

                        if (!string.IsNullOrEmpty(implementationInternalId))
                        {
                            activity.SetDebugAction(implementationInternalId, true);
                        }

                        activity.Execute(modParams);
                        break;
                    case Profiles.IWorkflowCompositeItem compositeItem:
                        compositeItem.Execute(modParams);
                        break;
                }
            }
            finally
            {
                if (initFinalThread)
                {
                    FinalizeThread();
                }
            }
        }
        else
        {
            // Resume mode stores the item as p_profile_resume_at. RunProfile then restores the
            // earlier report and runs in "resuming" mode.
            var item = LoadedProfile.GetItem(itemGuid);

            if (item == null)
            {
                throw new ArgumentException($"Unable to find item with ID '{itemGuid}'.", nameof(itemGuid));
            }

            if (item is WorkflowActivity activity)
            {
                activity.SetDebugAction(implementationInternalId ?? string.Empty, false);
            }

            SetVariable("p_profile_resume_at", itemGuid);

            RunProfile();
        }
    }

    /// <summary>
    /// Runs after a normal (not suspended) run finishes. It either deletes the persisted snapshot
    /// files or persists a final snapshot, and it always clears the restore path.
    /// </summary>
    private void HandleResumeData()
    {
        if (_variables.KeyExists("p_profile_resume_at"))
        {
            // An empty resume point, with no request to keep snapshots, means the run completed,
            // so persisted snapshot files in the report folder are deleted.
            if (string.IsNullOrEmpty(GetVariable<string>("p_profile_resume_at")) && !GetVariable("p_keep_snapshot_files_after_completion", false))
            {
                if (!string.IsNullOrEmpty(Reporting.ReportFolder))
                {
                    _variables.CleanupPersistenceFiles(Reporting.ReportFolder);
                }

                SetVariable("p_profile_restore_report_from", string.Empty);
            }
            else
            {
                // Otherwise "(NOTHING LEFT)" and the configured-resume-point flag are written
                // before persisting, so the saved snapshot carries these values.
                SetVariable("p_profile_resume_at", "(NOTHING LEFT)");
                SetVariable("r_is_configured_resumepoint", true);
                SetVariable("p_profile_restore_report_from", string.Empty);

                _variables.PersistVariables(Reporting.ReportFolder);
            }

            // The key is removed after persisting, so it is absent in memory but present in the
            // saved snapshot.
            _variables.RemoveVariable("p_profile_resume_at");
        }
        else
        {
            if (!string.IsNullOrEmpty(Reporting.ReportFolder))
            {
                _variables.CleanupPersistenceFiles(Reporting.ReportFolder);
            }

            _variables.Set("p_profile_restore_report_from", string.Empty);
        }
    }

    /// <summary>
    /// Chains to another profile named by r_triggered_profile, or by r_triggered_profile_fallback
    /// when that is empty. RunProfile calls this again after each run, so chaining goes on while
    /// loaded profiles keep setting a trigger.
    /// </summary>
    private void RunTriggeredProfile()
    {
        var triggeredProfile = GetVariable("r_triggered_profile", string.Empty);
        var triggeredProfileDesc = GetVariable("r_triggered_profile_desc", string.Empty);

        if (string.IsNullOrEmpty(triggeredProfile))
        {
            triggeredProfile = GetVariable("r_triggered_profile_fallback", string.Empty);
        }

        // With r_triggered_profile_wait_before_switch set, no switch happens here even when a
        // profile is named.
        if (string.IsNullOrEmpty(triggeredProfile) || GetVariable("r_triggered_profile_wait_before_switch", false))
        {
            return;
        }

        _logger.LogInformation("Triggered: {triggeredProfileDesc} / {triggeredProfile}", triggeredProfileDesc, triggeredProfile);

        SendProgressMain("Triggered", 0, triggeredProfile, triggeredProfileDesc);

        // The report of the triggering run is saved only when trigger reports are to be kept.
        if (GetVariable("r_bool_keep_trigger_reports", false))
        {
            Reporting.Save();
        }

        try
        {
            if (!string.IsNullOrEmpty(Reporting.ReportFolder))
            {
                // The report folder is deleted only when date-time folders are in use, and only
                // when it is empty or trigger reports are not kept. Failures are logged and
                // ignored.
                var files = Directory.GetFiles(Reporting.ReportFolder, "*.*", SearchOption.AllDirectories);

                if (files.Length == 0 || !GetVariable("r_bool_keep_trigger_reports", false))
                {
                    if (GetVariable("r_create_datetime_folder", false))
                    {
                        try
                        {
                            Directory.Delete(Reporting.ReportFolder, true);
                        }
                        catch (Exception ex)
                        {
                            _logger.LogTrace(ex, "Unable to clear report folder for triggered profile.");
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting trigger reports.");
        }

        var profileVariablesToRetain = new Dictionary<string, object>();

        // Changed report settings are captured now, because LoadProfile clears profile variables.
        SaveProfileVariablesFromTriggeringProfile(profileVariablesToRetain);

        try
        {
            LoadProfile(triggeredProfile, Localization.DefaultLanguage);
        }
        catch (Exception ex)
        {
            var profileNotLicensedException = ex as ProfileNotLicensedException;
            var wasLoadSuccessful = false;

            // When an "_Extended" profile is not licensed, the same path without that part (any
            // case) is tried. "/p/Check_Extended.xml" becomes "/p/Check.xml", used only if that
            // file exists.
            if (profileNotLicensedException != null && triggeredProfile.IndexOf("_Extended", StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                var replaceExtended = triggeredProfile.Replace("_Extended", string.Empty, StringComparison.InvariantCultureIgnoreCase);

                try
                {
                    if (File.Exists(replaceExtended))
                    {
                        _logger.LogDebug(
                            "Extended profile was not licensed (Reason: '{reason}'). Trying to load non-extended profile from '{newPath}'.",
                            profileNotLicensedException.Reason,
                            replaceExtended);

                        LoadProfile(replaceExtended, Localization.DefaultLanguage);
                        triggeredProfile = replaceExtended;
                        wasLoadSuccessful = true;
                        _logger.LogInformation("Triggered: {triggeredProfile}", triggeredProfile);
                        SendProgressMain("Triggered", 0, triggeredProfile, triggeredProfileDesc);
                    }
                }
                catch (Exception exNoExtended)
                {
                    _logger.LogError(
                        exNoExtended,
                        "Unable to load triggered profile '{triggeredProfile}' or the fallback profile from '{nonExtendedProfile}'.",
                        triggeredProfile,
                        replaceExtended);

                    // When the fallback also fails, the report is saved and the process exits.
                    TryToSaveTriggerReportAndExit();
                }
            }

            // Any other load failure, or a fallback file that does not exist, also ends the
            // process.
            if (!wasLoadSuccessful)
            {
                _logger.LogError(ex, "Unable to load triggered profile '{triggeredProfile}'.", triggeredProfile);

                TryToSaveTriggerReportAndExit();
            }
        }

        // The report path goes back to the value recorded in SetupApplication, and the new
        // profile's format is exposed as r_app_format.
        SetVariable("r_report_path", GetVariable("r_report_path_org", string.Empty));
        SetVariable("r_app_format", LoadedProfile.Format);
        RestoreProfileVariablesForTriggeredProfile(profileVariablesToRetain);

        // Without the distributed-sequences license, the triggered profile does not inherit
        // alternative root paths.
        if (!License.AllowDistributedSequences)
        {
            SetVariable("r_alternative_root_paths", string.Empty);
        }

        InitializeReport();
        // Both trigger variables are cleared before RunProfile, so the next run does not trigger
        // the same profile again unless it sets a trigger itself.
        SetVariable("r_triggered_profile", string.Empty);
        SetVariable("r_triggered_profile_fallback", string.Empty);
        RunProfile();
    }

    /// <summary>
    /// Saving is best effort. Environment.Exit ends the process with the dedicated exit code
    /// whether or not the save succeeded.
    /// </summary>
    private void TryToSaveTriggerReportAndExit()
    {
        try
        {
            Reporting.Save();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unable to save trigger report.");
        }

        Environment.Exit(Def.ExitCode.TriggeredProfileCannotBeLoaded);
    }

    /// <summary>
    /// A report setting is retained only when its current value differs from the "_[DEFAULT]_" copy
    /// written by SetVariablesForProfile. If the default split threshold is 3000 and the run set
    /// 5000, then 5000 is carried over. p_report_folder_mode is always carried over.
    /// </summary>
    private void SaveProfileVariablesFromTriggeringProfile(Dictionary<string, object> profileVariablesToRetain)
    {
        var intVariableOld = GetVariable("p_report_split_threshold_[DEFAULT]_", 3000);
        var intVariableNew = GetVariable("p_report_split_threshold", 3000);

        if (intVariableOld != intVariableNew)
        {
            profileVariablesToRetain.Add("p_report_split_threshold", intVariableNew);
        }

        var stringVariableOld = GetVariable("p_report_title_[DEFAULT]_", string.Empty);
        var stringVariableNew = GetVariable("p_report_title", string.Empty);

        if (!stringVariableOld.Equals(stringVariableNew))
        {
            profileVariablesToRetain.Add("p_report_title", stringVariableNew);
        }

        stringVariableOld = GetVariable("p_report_description_[DEFAULT]_", string.Empty);
        stringVariableNew = GetVariable("p_report_description", string.Empty);

        if (!stringVariableOld.Equals(stringVariableNew))
        {
            profileVariablesToRetain.Add("p_report_description", stringVariableNew);
        }

        stringVariableOld = GetVariable("p_report_branding_text_[DEFAULT]_", string.Empty);
        stringVariableNew = GetVariable("p_report_branding_text", string.Empty);

        if (!stringVariableOld.Equals(stringVariableNew))
        {
            profileVariablesToRetain.Add("p_report_branding_text", stringVariableNew);
        }

        stringVariableOld = GetVariable("p_report_stylesheet_main_[DEFAULT]_", string.Empty);
        stringVariableNew = GetVariable("p_report_stylesheet_main", string.Empty);

        if (!stringVariableOld.Equals(stringVariableNew))
        {
            profileVariablesToRetain.Add("p_report_stylesheet_main", stringVariableNew);
        }

        stringVariableOld = GetVariable("p_report_stylesheet_summary_[DEFAULT]_", string.Empty);
        stringVariableNew = GetVariable("p_report_stylesheet_summary", string.Empty);

        if (!stringVariableOld.Equals(stringVariableNew))
        {
            profileVariablesToRetain.Add("p_report_stylesheet_summary", stringVariableNew);
        }

        var boolVariableOld = GetVariable("p_report_show_user_[DEFAULT]_", true);
        var boolVariableNew = GetVariable("p_report_show_user", true);

        if (boolVariableOld != boolVariableNew)
        {
            profileVariablesToRetain.Add("p_report_show_user", boolVariableNew);
        }

        boolVariableOld = GetVariable("p_report_show_pdf_info_[DEFAULT]_", true);
        boolVariableNew = GetVariable("p_report_show_pdf_info", true);

        if (boolVariableOld != boolVariableNew)
        {
            profileVariablesToRetain.Add("p_report_show_pdf_info", boolVariableNew);
        }

        stringVariableNew = GetVariable("p_report_folder_mode", string.Empty);
        profileVariablesToRetain.Add("p_report_folder_mode", stringVariableNew);
    }

    /// <summary>
    /// Applied after the triggered profile is loaded, so these values are written last and replace
    /// the new profile's values for the same keys.
    /// </summary>
    private void RestoreProfileVariablesForTriggeredProfile(Dictionary<string, object> profileVariablesToRetain)
    {
        foreach (var variable in profileVariablesToRetain)
        {
            SetVariable(variable.Key, variable.Value);
        }
    }

    private void WriteOptimizationCache()
    {
        // The cache is written only when baseline optimization left a document in
        // r_baseline_optimization_cache and writing has not been switched off.
        if (GetVariable("r_baseline_optimization_do_not_write_cache", false))
        {
            return;
        }

        var optimizationCache = GetVariable<XmlDocument>("r_baseline_optimization_cache", null);

        // Saved as files/optimization.cache under the report path. FindBaselineCacheFile later
        // looks for exactly this file name.
        optimizationCache?.Save(Path.Combine(GetVariable<string>("r_report_path"), "files", "optimization.cache"));
    }

    private void LogVariable(IEnumerable<string> secretVariablePrefixes, string key, string value)
    {
        // Bracketed keys, such as checksums and cached XML objects, are left out of the log.
        if (key.StartsWith("["))
        {
            return;
        }

        // The uppercase first letter of the key labels the variable kind, so "p_name" is logged as
        // "[P]".
        var type = char.ToUpper(key[0]);

        if (!string.IsNullOrEmpty(value))
        {
            // Values are cut to 400 characters and have their newlines removed. A non-empty value
            // whose key starts with a secret prefix is replaced by a mask text.
            value = value[..Math.Min(400, value.Length)];
            value = value.Replace(Environment.NewLine, string.Empty).Trim();

            if (secretVariablePrefixes.Any(key.StartsWith))
            {
                value = "HIDDEN SECRET";
            }
        }
        else
        {
            value = string.Empty;
        }

        _logger.LogInformation("[{typePrefix}] {key}: {value}", type, key, value);
    }

    /// <summary>
    /// Evaluates the specified condition.
    /// </summary>
    /// <param name="condition">The condition.</param>
    /// <param name="conditionHelp">The optional condition help.</param>
    /// <param name="modParams">The modified params.</param>
    /// <param name="isDebugLogOnly">The value is true if only debug logging should be performed</param>
    /// <returns>The value is true if the condition could be resolved as true, otherwise false.</returns>
    public bool EvaluateCondition(string condition, string conditionHelp = null, IParameters modParams = null, bool isDebugLogOnly = false)
    {
        return _conditionEvaluator.EvaluateCondition(this, condition, conditionHelp, modParams, isDebugLogOnly);
    }

    public void HandleError(Profiles.IWorkflowAction action, string saveSuccessTo, string saveErrorTo, bool reportError, string subject, string wrappedErrorText, Exception exc = null)
    {
        // The localized message goes to saveErrorTo with the exception message appended after a
        // space. saveSuccessTo receives false. The error is always logged, even when reportError
        // is false.
        var errorMessage = Localization.GetFromWrapped(wrappedErrorText);

        if (!string.IsNullOrEmpty(saveErrorTo))
        {
            var saveErrorMessage = errorMessage;

            if (exc != null)
            {
                saveErrorMessage += " " + exc.Message;
            }

            SetVariable(saveErrorTo, saveErrorMessage);
        }

        if (!string.IsNullOrEmpty(saveSuccessTo))
        {
            SetVariable(saveSuccessTo, false);
        }

        if (reportError)
        {
            // Wrapped text is reported with " / " and the exception message appended. When there
            // is no wrapped text, the bare exception message becomes the finding. The subject
            // defaults to the localized "Error".
            if (!string.IsNullOrEmpty(wrappedErrorText))
            {
                if (exc != null)
                {
                    wrappedErrorText = wrappedErrorText + " / " + exc.Message;
                    errorMessage = errorMessage + " / " + exc.Message;
                }

                Reporting.AddFinding(
                    action,
                    null,
                    null,
                    string.IsNullOrEmpty(subject) ? Localization.AddWrapperWithDefault("i18n_txt_rpt_error", "Error") : subject,
                    false,
                    false,
                    false,
                    [wrappedErrorText]);
            }
            else if (exc != null)
            {
                Reporting.AddFinding(
                    action,
                    null,
                    null,
                    string.IsNullOrEmpty(subject) ? Localization.AddWrapperWithDefault("i18n_txt_rpt_error", "Error") : subject,
                    false,
                    false,
                    false,
                    [exc.Message]);
            }
        }

        _logger.LogError(exc, errorMessage);
    }

    public void ReportProgressMain(Profiles.IWorkflowCompositeItem item, string additionalNote = "")
    {
        // A note containing "[*]" reports 100 percent, and a "SnapshotInfo:" note reports -1. Both
        // are sent even while suspended.
        if (additionalNote.Contains("[*]"))
        {
            SendProgressMain(item.Guid, 100, additionalNote, "");
            _logger.LogInformation("{itemGuid} {additionalNode}", item.Guid, additionalNote);
        }
        else if (additionalNote.Contains("SnapshotInfo:"))
        {
            SendProgressMain(item.Guid, -1, additionalNote, "");
            _logger.LogInformation("{itemGuid} {additionalNote}", item.Guid, additionalNote);
        }
        else
        {
            if (IsSuspended)
            {
                return;
            }

            if (GetVariable("r_stop_progress_reporting", false))
            {
                return;
            }

            // The path is built from the item outward. Item A under group G under root R gives
            // "[G] [A] " and then "[R] [[G] [A] ] ".
            var parentNames = item.Name;

            for (var parent = item.Parent; parent != null; parent = parent.Parent)
            {
                parentNames = $"[{parent.Name}] [{parentNames}] ";
            }

            // The progress info text shows the note when there is one, and otherwise the item
            // path.
            SetVariable("r_progress_info_text", !string.IsNullOrEmpty(additionalNote) ? additionalNote : parentNames);
            parentNames += additionalNote;
            var progressAnchorsCompleted = GetVariable("p_progress_anchors_completed", 0);

            // Anchor 0 means the item has no fixed percent, so progress is completed anchors over
            // total anchors: 3 of 12 gives 25.0. A positive anchor is sent as the percent itself.
            // A negative anchor sends nothing.
            if (item.ProgressAnchor == 0)
            {
                var progressAnchorCount = GetVariable("p_progress_anchor_count", 0);

                if (progressAnchorCount > 0)
                {
                    SendProgressMain(item.Guid, 100.0 * progressAnchorsCompleted / progressAnchorCount, parentNames, string.Empty);
                    SetVariable("r_progress_info_percent", 100.0 * progressAnchorsCompleted / progressAnchorCount);
                }
            }
            else
            {
                if (item.ProgressAnchor > 0)
                {
                    SendProgressMain(item.Guid, item.ProgressAnchor, parentNames, string.Empty);
                    SetVariable<double>("r_progress_info_percent", item.ProgressAnchor);
                }
            }
        }
    }

    /// <summary>
    /// Callback exceptions are caught and logged at debug level, so a failing progress consumer
    /// cannot interrupt workflow execution.
    /// </summary>
    private void SendProgressMain(string itemGuid, double overallProgress, string text, string additionalNote)
    {
        try
        {
            ProgressMain?.Invoke(itemGuid, overallProgress, text, additionalNote);
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Unable to send main progress.");
        }
    }

    private void SendProgressStep(double stepProgress, string text, string additionalNote, double progressStepMax)
    {
        try
        {
            ProgressStep?.Invoke(stepProgress, text, additionalNote, progressStepMax);
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Unable to send step progress.");
        }
    }

    [SuppressMessage("Reliability", "CA2002:Do not lock on objects with weak identity")]
    public void ReportProgressStep(Profiles.IWorkflowItem item, double progressValue, double progressMax, string additionalNote = "")
    {
        // Suspension is checked before the lock is taken. The stop flag is checked inside it, and
        // the finally block releases the lock on that early return too.
        if (IsSuspended)
        {
            return;
        }

        _lock.EnterWriteLock();

        try
        {
            if (GetVariable("r_stop_progress_reporting", false))
            {
                return;
            }

            // With no note, activities add their short text to the step text. With a note, only
            // the item name and the note are used. The text is prefixed by the local time in the
            // current culture.
            if (string.IsNullOrEmpty(additionalNote))
            {
                SendProgressStep(
                    progressValue,
                    $"[{DateTime.Now.ToLocalTime().ToString(CultureInfo.CurrentCulture)}] ",
                    $" [{item.Name}]" + (item is WorkflowActivity activity ? $"[{activity.ShortText}] " : " ") + additionalNote,
                    progressMax);

                SetVariable(
                    "r_progress_info_step_text",
                    $" [{item.Name}]" + (item is WorkflowActivity activity2 ? $"[{activity2.ShortText}] " : " ") + additionalNote);
            }
            else
            {
                SendProgressStep(
                    progressValue,
                    $"[{DateTime.Now.ToLocalTime().ToString(CultureInfo.CurrentCulture)}] ",
                    $" [{item.Name}] {additionalNote}",
                    progressMax);

                SetVariable("r_progress_info_step_text", $" [{item.Name}] {additionalNote}");
            }

            // The step percent is value times 100 over max, so 3 of 12 gives 25.
            SetVariable("r_progress_info_step_percent", progressValue * 100 / progressMax);
        }
        finally
        {
            _lock.ExitWriteLock();
        }
    }

    public TimeZoneInfo GetUserTimeZoneInfo()
    {
        var userIdValue = GetVariable<string>("r_user_id", null);

        // Returns the machine's local zone unless r_user_id parses as an integer and the engine
        // runs in solution context.
        if (string.IsNullOrEmpty(userIdValue) || !int.TryParse(userIdValue, out var userId) || !Configuration.IsSolutionContext)
        {
            return TimeZoneInfo.Local;
        }

        // Results are cached per user id for the life of the container, including fallback results
        // after a failure, so the service is asked at most once per user.
        return _userTimezones.GetOrAdd(
            userId,
            id =>
            {
                var configuredTimeZone = Configuration.UserFallbackTimeZone;

                // User 0 always gets the configured fallback zone without a service call.
                if (userId == 0)
                {
                    return configuredTimeZone;
                }

                try
                {
                    var client = _zalvaviaServiceClientFactory.GetCoreServicesClient(id);
                    // The async service call is waited on synchronously inside the cache factory.
                    var result = client.UserSettings_GetAsync(UiSharedSettingsApplication, UiSharedSettingsPrimaryTimeZoneSetting).GetAwaiter().GetResult();

                    if (!result.TryGetValue(UiSharedSettingsPrimaryTimeZoneSetting, out var clientTimeZone) || string.IsNullOrEmpty(clientTimeZone))
                    {
                        return configuredTimeZone;
                    }

                    // TZConvert accepts both IANA and Windows time zone ids. A missing or empty
                    // setting gives the fallback zone.
                    return TZConvert.GetTimeZoneInfo(clientTimeZone);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Unable to get user time zone. Using fallback time zone '{fallbackTimeZone}'.", configuredTimeZone);
                    return configuredTimeZone;
                }
            });
    }

    private readonly ConcurrentDictionary<int, TimeZoneInfo> _userTimezones = new();

    public string GetDefaultDateTimeFormat()
    {
        // "G" is the general date and time pattern of the current culture.
        return GetVariable("p_profile_default_datetime_format", "G");
    }

    /// <summary>
    /// Persists the variables.
    /// </summary>
    /// <param name="persistenceDirectory">The directory where the variables are stored.</param>
    public void PersistVariables(string persistenceDirectory)
    {
        _variables.PersistVariables(persistenceDirectory);
    }

    /// <summary>
    /// Restores the variables.
    /// </summary>
    /// <param name="restoreFromPath">The directory where the variables are read from.</param>
    /// <param name="isResume">TRUE if profile is continued, false if triggered profile is restored.</param>
    public void RestoreVariables(string restoreFromPath, bool isResume)
    {
        _variables.RestoreVariables(restoreFromPath, isResume);
    }

    /// <summary>
    /// Aborts the execution.
    /// </summary>
    public void Abort(bool keepReports)
    {
        // Only sets the flag. When reports are kept, an "incomplete results" note is added and the
        // report is saved right away.
        IsAborted = true;

        if (keepReports)
        {
            Reporting.AddContext("__I18N_RPT_NOTE", Localization.Get("i18n_results_are_incomplete"));
            Reporting.Save();
        }
    }

    /// <summary>
    /// Resets the engine container.
    /// Clears variables and resets item completion status.
    /// </summary>
    /// <param name="isResetExtensions">If set to <c>true</c> finalizes and rebuilds extensions.</param>
    /// <param name="isResetProfileVariables">If set to <c>true</c> resets profile variables.</param>
    /// <param name="isResetRuntimeVariables">If set to <c>true</c> resets runtime variables.</param>
    /// <param name="isInitEngine">TRUE if engine must be initialized, otherwise FALSE.</param>
    public void Reset(bool isResetExtensions, bool isResetProfileVariables, bool isResetRuntimeVariables, bool isInitEngine)
    {
        // Clears completion state on every root group, so a later run executes the items again.
        if (LoadedProfile != null)
        {
            foreach (var rootGroup in LoadedProfile.GetRootGroups(false))
            {
                rootGroup.ResetCompletion();
            }
        }

        if (isResetExtensions)
        {
            Cleanup();
        }

        // Re-creating the engine disposes every extension, builds new ones and a new action table,
        // and then rebinds each profile action's Implementation by its ImplementationId. Old
        // bindings would point into disposed extensions.
        if (isInitEngine)
        {
            foreach (var extension in _extensions)
            {
                extension.Dispose();
            }

            _extensions = _workflowExtensionFactory.CreateExtensions();
            _actions = CreateActions();

            if (LoadedProfile != null)
            {
                foreach (var action in LoadedProfile.GetActions())
                {
                    action.Implementation = GetActionImplementation(action.ImplementationId);
                }
            }
        }

        Reporting.ClearCustomPanels();

        // Variables are cleared only after custom panels are removed, and then reseeded from the
        // loaded profile using the same reset flags.
        _variables.Clear(isResetProfileVariables, isResetRuntimeVariables);

        if (LoadedProfile != null)
        {
            SetVariablesForProfile(LoadedProfile, isResetProfileVariables, isResetRuntimeVariables);
        }

        // The r_log_* variables are rewritten after a runtime reset because Clear removed them.
        if (isResetRuntimeVariables)
        {
            SetLoggingVariables();
        }
    }

    /// <inheritdoc />
    public IWorkflowEngineListener GetEngineListener(string listenerId)
    {
        // An empty id or the local listener id gives the in-process listener. Any other id gives a
        // client adapter for that remote listener.
        if (string.IsNullOrEmpty(listenerId) || listenerId == GetVariable("r_engine_listener_id", string.Empty))
        {
            return Listener;
        }

        return new WorkflowEngineClientAdapter(listenerId);
    }

    public void SaveProfile(string file, bool resolveLinkedTo, bool updateResX, bool switchToSavedProfile = true)
    {
        // LoadedProfile must be the concrete Profile type, and the cast throws otherwise. With
        // switchToSavedProfile true, the loaded profile's Path then points at the new file.
        var profile = (Profiles.Profile)LoadedProfile;
        var writer = new LegacyProfileWriter(_loggerFactory.CreateLogger<LegacyProfileWriter>());

        writer.SaveProfile(this, profile, file, resolveLinkedTo, updateResX);

        if (switchToSavedProfile)
        {
            profile.Path = file;
        }
    }

    /// <summary>
    /// file is either a path or the name of a p_/r_ variable holding XML text. Text starting with
    /// "&lt;" returns null with null out values. Loaded objects are cached in the variable store
    /// unless p_disable_xml_cache is set.
    /// </summary>
    public XmlDocument GetXmlDocument(string file, bool parseDtd, out XmlNamespaceManager namespaceManager, out XPathNavigator xPathNavigator, IEnumerable<(string prefix, string uri)> namespacesEnumerable = null, XmlObjectType xmlObjectToGet = XmlObjectType.XmlDocument)
    {
        namespaceManager = null;
        xPathNavigator = null;

        if (string.IsNullOrEmpty(file))
        {
            return null;
        }

        if (file.StartsWith("<"))
        {
            // content within p_ variable
            return null;
        }

        var namespacesArray = namespacesEnumerable?.ToArray();
        // Cache keys include the DTD flag, so "/a.xml" parsed with DTDs is cached as
        // "[xdoc][ParseDTD=True]/a.xml" apart from the non-DTD copy. The leading bracket also
        // keeps these entries out of the variable log.
        var keyXmlDocument = $"[xdoc][ParseDTD={parseDtd}]{file}";
        var keyNamespaceManager = $"[nsmgr][ParseDTD={parseDtd}]{file}";
        var keyXPathNavigator = $"[xpathnavigator][ParseDTD={parseDtd}]{file}";
        var disableCache = GetVariable("p_disable_xml_cache", false);

        XmlDocument xmlDocument = null;

        // Only the object kinds requested through xmlObjectToGet are read from the cache. The
        // namespace manager is always looked up.
        if (!disableCache)
        {
            if (xmlObjectToGet.HasFlag(XmlObjectType.XmlDocument))
            {
                xmlDocument = GetVariable<XmlDocument>(keyXmlDocument, null);
            }

            namespaceManager = GetVariable<XmlNamespaceManager>(keyNamespaceManager, null);

            if (xmlObjectToGet.HasFlag(XmlObjectType.XpathNavigator))
            {
                xPathNavigator = GetVariable<XPathNavigator>(keyXPathNavigator, null);
            }
        }

        var xmlContent = string.Empty;

        if (file.StartsWith("p_")
            || file.StartsWith("r_"))
        {
            xmlContent = GetVariable(file, string.Empty);
        }

        // Reloads when any requested object is missing, when no namespace manager is cached, or
        // when extra namespaces are supplied. In that last case even cached objects are rebuilt.
        if ((xmlDocument == null && xmlObjectToGet.HasFlag(XmlObjectType.XmlDocument))
            || namespaceManager == null
            || (xPathNavigator == null && xmlObjectToGet.HasFlag(XmlObjectType.XpathNavigator))
            || namespacesArray is { Length: > 0 })
        {
            try
            {
                // File content goes through XmlHelper with parsing or ignoring of DTDs, the
                // offline flag and the configuration's URI mapping file. Variable content is
                // parsed directly with LoadXml.
                if (string.IsNullOrEmpty(xmlContent))
                {
                    // DTDs resolve through the configuration's URI mappings (offline: only those).
                    xmlDocument = XmlHelper.LoadXmlFile(file, parseDtd ? DtdProcessing.Parse : DtdProcessing.Ignore, GetVariable("r_offline_validation", false),
                        Path.Combine(Configuration.ConfigPath, "DTD", "UriMappings.xml"));
                }
                else
                {
                    xmlDocument = new XmlDocument();
                    xmlDocument.LoadXml(xmlContent);
                }

                if (xmlObjectToGet.HasFlag(XmlObjectType.XpathNavigator))
                {
                    xPathNavigator = xmlDocument.CreateNavigator();
                }

                // Only documents read from a file are cached, and not when the file name starts
                // with "stf-" or caching is off. For the rest, the cached namespace manager is
                // dropped so it is rebuilt for this document.
                if (string.IsNullOrEmpty(xmlContent)
                    && !string.IsNullOrEmpty(file)
                    && !new FileInfo(file).Name.StartsWith("stf-", StringComparison.InvariantCulture)
                    && !disableCache)
                {
                    if (xmlObjectToGet.HasFlag(XmlObjectType.XmlDocument))
                    {
                        SetVariable(keyXmlDocument, xmlDocument);
                    }

                    if (xmlObjectToGet.HasFlag(XmlObjectType.XpathNavigator))
                    {
                        SetVariable(keyXPathNavigator, xPathNavigator);
                    }
                }
                else
                {
                    namespaceManager = null;
                }

                // A rebuilt manager gets the document's own namespaces first and then the supplied
                // ones. A pair that cannot be added is logged at trace level and skipped.
                if (namespaceManager == null || namespacesArray is { Length: > 0 })
                {
                    namespaceManager = new XmlNamespaceManager(xmlDocument.NameTable);

                    XmlHelper.SetNamespaces(namespaceManager, xmlDocument);

                    if (namespacesArray is { Length: > 0 })
                    {
                        foreach (var (prefix, uri) in namespacesArray)
                        {
                            try
                            {
                                namespaceManager.AddNamespace(prefix, uri);
                            }
                            catch (Exception ex)
                            {
                                _logger.LogTrace(ex, "Unable to add namespace with prefix '{prefix}' and URI '{uri}'.", prefix, uri);
                            }
                        }
                    }

                    // The manager is stored whenever caching is enabled, including for documents
                    // that were not themselves cached.
                    if (!disableCache)
                    {
                        SetVariable(keyNamespaceManager, namespaceManager);
                    }
                }
            }
            catch (Exception ex)
            {
                // On any load failure, the document and navigator are returned as null and the
                // error is logged instead of thrown.
                xmlDocument = null;
                xPathNavigator = null;
                _logger.LogError(ex, "Could not load xml file: '{file}'.", file);
            }
        }

        // When only a navigator was requested and found in the cache, the return value is null and
        // the caller uses the out values.
        return xmlDocument;
    }

    /// <summary>
    /// Makes the URL.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns>The actual URL (if profile is executed within portal context).</returns>
    public string MakeUrl(string path)
    {
        var appPoolPath = GetVariable("r_app_pool_path", string.Empty);
        var appPoolUrl = GetVariable("r_app_pool_url", string.Empty);

        // The URL is derived from the path and the application pool path and URL variables, both
        // empty by default.
        return IO.MakeUrl(path, appPoolPath, appPoolUrl);
    }

    public ExtensionContracts.v1.IJobManagementServicesClient GetJobManagementServicesClient(int? userId, string userName = null, string userToken = null)
    {
        // With neither user id nor user name given, the id comes from r_user_id, defaulting to 0.
        if (!userId.HasValue && string.IsNullOrEmpty(userName))
        {
            userId = GetVariable("r_user_id", 0);
        }

        return _jobManagementClientFactory.GetJobManagementServicesClient(userId, userName, userToken);
    }

    public bool IsPdfRenderingAllowed(string profilePath, string profileBlacklist = null)
    {
        // With no blacklist passed, the configured r_profile_blacklist_pdf_rendition list is used.
        // Rendering is allowed when the profile path is not on it.
        profileBlacklist ??= Configuration.Get<string>("r_profile_blacklist_pdf_rendition", string.Empty);

        return !profilePath.IsOnBlacklist(profileBlacklist);
    }

    public void ManageLog(bool? isEnabled, bool deleteLogFile, string newLogFilePath, bool? isDebug = null, string logLevel = null)
    {
        _logManager.UpdateSettings(isEnabled, deleteLogFile, newLogFilePath, isDebug, logLevel);
        // The r_log_* variables are refreshed so that profiles see the new log settings.
        SetLoggingVariables();
    }

    private void SetLoggingVariables()
    {
        SetVariable("r_log_enabled", _logManager.IsEnabled);
        SetVariable("r_log_separation_enabled", _logManager.IsLogSeparationEnabled);
        SetVariable("r_log_file", _logManager.LogFilePath);
        SetVariable("r_log_file_actual", _logManager.ActualLogFilePath);
        SetVariable("r_log_debug_wfe", _logManager.IsInMemoryLogEnabled);
        SetVariable("r_log_level", _logManager.LogLevel);
    }

    public string GetActualLogFilePath()
    {
        return _logManager.ActualLogFilePath;
    }

    public string GetVersion()
    {
        // The executing assembly's version, or "unknown" when it has none.
        return Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "unknown";
    }

    public int GetOptimalNumberOfThreads()
    {
        var numberOfCores = 0;

        try
        {
            // A single core, or a failure to read the count, gives 0, the same value used when
            // parallel execution is not licensed. Eight cores give 8.
            numberOfCores = Environment.ProcessorCount;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting machine processor configuration.");
        }

        if (numberOfCores == 1)
        {
            numberOfCores = 0;
        }

        return Math.Max(0, numberOfCores);
    }

    private void InitializeBaselineOptimization()
    {
        _logger.LogInformation("Initializing Baseline Optimization ...");

        // Every way out of this method except a usable cache turns r_baseline_optimization_enabled
        // off: missing license, encrypted profile, mismatch, missing XML report or any exception.
        // When no cache is found for an unencrypted profile, the flag stays as it is.
        if (!License.AllowBaselineOptimization)
        {
            _logger.LogError("Baseline Optimization is not licensed!");
            SetVariable("r_baseline_optimization_enabled", false);

            return;
        }

        var theCacheFile = FindBaselineCacheFile();

        try
        {
            // Encrypted profiles are never compared with a cache and always disable the
            // optimization.
            if (!string.IsNullOrEmpty(theCacheFile) && !LoadedProfile.IsEncrypted)
            {
                SetVariable("r_baseline_optimization_previous_cache_path", Path.GetDirectoryName(theCacheFile));

                // The profile.xml saved beside the cache must have the same name plus version as
                // the loaded profile.
                var profileXmlPath = Path.Combine(Path.GetDirectoryName(theCacheFile)!, "profile.xml");
                var profile1Name = LoadedProfile.Name + LoadedProfile.VersionString;

                var theDoc = new XmlDocument();
                theDoc.Load(profileXmlPath);
                var profile2Name = theDoc.SelectSingleNode("profile/@name").Value;
                profile2Name += theDoc.SelectSingleNode("profile/@version").Value;

                if (!profile1Name.Equals(profile2Name))
                {
                    // The current profile differs from the profile from the cache.
                    SetVariable("r_baseline_optimization_enabled", false);

                    _logger.LogError("Baseline optimization has been disabled because the current profile differs from the baseline profile!");
                }
                else
                {
                    // The cache lies in a subfolder of a report folder, so the XML report is
                    // expected in the parent of the cache's folder.
                    var theXmlFile = Path.Combine(
                        Directory.GetParent(Path.GetDirectoryName(theCacheFile)!)!.FullName,
                        Reporting.XmlReportFileName);

                    if (!File.Exists(theXmlFile))
                    {
                        SetVariable("r_baseline_optimization_enabled", false);

                        _logger.LogError("Baseline optimization has been disabled because the previous validation did not create any xml reports!");
                    }
                    else
                    {
                        _logger.LogInformation("Baseline cache file that will be used: {cacheFile}", theCacheFile);
                    }
                }
            }
            else
            {
                if (LoadedProfile.IsEncrypted)
                {
                    SetVariable("r_baseline_optimization_enabled", false);

                    _logger.LogError("Baseline optimization has been disabled because the profile is encrypted!");
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Baseline optimization initialization error!");
            SetVariable("r_baseline_optimization_enabled", false);
        }
    }

    /// <summary>
    /// Searches for the most recent baseline cache file.
    /// </summary>
    /// <returns>The full path to the baseline cache file if found, otherwise null.</returns>
    private string FindBaselineCacheFile()
    {
        // Scans the parent of the current report folder for optimization.cache files. Files under
        // the current report folder are skipped, and so are report folders lacking either the XML
        // report or its ".html" counterpart. The latest remaining file by last write time wins, is
        // loaded into r_baseline_optimization_previous_cache and has its path returned.
        var currentReportFolder = GetVariable<string>("r_report_path");

        var reportRootFolder = Directory.GetParent(currentReportFolder)!.FullName;
        // The "s" sortable format orders dates chronologically as text, so the ordinal comparison
        // below picks the most recent write time. DateTime.MinValue is the starting point.
        var cacheReportDateString = DateTime.MinValue.ToString("s");
        var cacheReportFile = "";

        // search through ALL cache report folders in order to find the most recent one!
        foreach (var cacheFile in IO.EnumerateFiles(reportRootFolder, "optimization.cache", SearchOption.AllDirectories, string.Empty, _logger, false))
        {
            // enumerate the report folders!
            if (!cacheFile.StartsWith(currentReportFolder))
            {
                // prevent matches on the current report folder
                if (File.Exists(Path.Combine(Directory.GetParent(Path.GetDirectoryName(cacheFile)!)!.FullName, Reporting.XmlReportFileName))
                    && File.Exists(Path.Combine(Directory.GetParent(Path.GetDirectoryName(cacheFile)!)!.FullName, Reporting.XmlReportFileName.Replace(".xml", ".html"))))
                {
                    // prevent matches on incomplete report folders!
                    var cacheReportFileDateString = new FileInfo(cacheFile).LastWriteTime.ToString("s");

                    if (string.Compare(cacheReportFileDateString, cacheReportDateString, StringComparison.InvariantCulture) > 0)
                    {
                        cacheReportFile = cacheFile;
                        cacheReportDateString = cacheReportFileDateString;
                    }
                }
            }
        }

        if (string.IsNullOrEmpty(cacheReportFile))
        {
            // NO cache was found!
            return null;
        }

        int maxCacheAge;

        // A missing or unparsable maximum age becomes -1, which disables the age check. With 24, a
        // newest cache older than 24 hours is rejected.
        if (!int.TryParse(GetVariable("r_baseline_optimization_cache_max_age_in_hours", "-1"), out maxCacheAge))
        {
            maxCacheAge = -1;
        }

        if (maxCacheAge != -1)
        {
            var maxDateAllowed = DateTime.Now.AddHours(-maxCacheAge);
            var cacheDate = DateTime.Parse(cacheReportDateString);

            if (maxDateAllowed > cacheDate)
            {
                // NO cache was found!
                return null;
            }
        }

        var optimizationCache = new XmlDocument();
        optimizationCache.Load(cacheReportFile);
        SetVariable("r_baseline_optimization_previous_cache", optimizationCache);

        return cacheReportFile;
    }

    #endregion

    #region private helper methods

    /// <summary>
    /// Cleanups the extensions.
    /// </summary>
    private void Cleanup()
    {
        // Each extension is cleaned up in its own try, so one failure is logged and does not stop
        // the others.
        foreach (var extension in _extensions)
        {
            try
            {
                extension.Cleanup();
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Error while executing cleanup for extension '{extensionName}'.", extension.GetType().Name);
            }
        }
    }

    private FrozenDictionary<string, IWorkflowExtensionAction> CreateActions()
    {
        // Ids are compared ignoring case. An extension returning an id already present overwrites
        // the earlier action.
        var actions = new Dictionary<string, IWorkflowExtensionAction>(StringComparer.OrdinalIgnoreCase);

        foreach (var extension in _extensions)
        {
            try
            {
                var extensionActions = extension.Initialize(this, _lockProvider, _loggerFactory).ToArray();

                if (extensionActions.Length == 0)
                {
                    _logger.LogWarning("Extension '{extension}' contains no actions.", extension);
                }

                foreach (var action in extensionActions)
                {
                    actions[action.Id] = action;
                }
            }
            catch (Exception ex)
            {
                // An extension whose Initialize throws contributes no actions. Loading goes on
                // with the rest.
                _logger.LogError(ex, "Unable to initialize extension '{extension}'.", extension);
            }
        }

        _logger.LogDebug("Loaded '{actionCount}' actions from '{extensionCount}'.", actions.Count, _extensions.Count);

        return actions.ToFrozenDictionary(StringComparer.OrdinalIgnoreCase);
    }

    #endregion

    #region IDisposable implementation

    public void Dispose()
    {
        // The listener host is disposed on a thread-pool task and waited on, then cleared before
        // the extensions and reporting are disposed.
        Task.Run(() => _webApi?.Dispose()).GetAwaiter().GetResult();
        _webApi = null;

        foreach (var extension in _extensions)
        {
            extension.Dispose();
        }

        Reporting.Dispose();
    }

    public void InitializeThread(IEnumerable<IWorkflowExtension> extensions = null, object param = null)
    {
        // Defaults to all extensions of this container. param is passed through to each extension.
        extensions ??= _extensions;

        foreach (var extension in extensions)
        {
            try
            {
                extension.InitializeThread(param);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error thread-initializing extension {0}", extension.GetType().Assembly.GetName().Name);
            }
        }
    }

    public void FinalizeThread(IEnumerable<IWorkflowExtension> extensions = null, object param = null)
    {
        // Mirror of InitializeThread. Each extension's failure is logged and the loop goes on.
        extensions ??= _extensions;

        foreach (var extension in extensions)
        {
            try
            {
                extension.FinalizeThread(param);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error thread-finalizing extension {0}", extension.GetType().Assembly.GetName().Name);
            }
        }
    }

    [SuppressMessage("Redundancy", "RCS1163:Unused parameter.")]
    public string Decrypt(string encrypted)
    {
        // Returns the input unchanged when it is empty, when no certificate thumbprint is set in
        // p_password_certificate_thumb, when no matching certificate is found, or on any failure.
        var decrypted = encrypted;

        // Returns the original value if decryption fails
        try
        {
            if (string.IsNullOrEmpty(encrypted))
            {
                return decrypted;
            }

            var certificateThumbprint = GetVariable("p_password_certificate_thumb", string.Empty);

            if (string.IsNullOrEmpty(certificateThumbprint))
            {
                return decrypted;
            }

            // Uses the personal certificate store of the local machine on Windows and of the
            // current user elsewhere.
            var location = OperatingSystem.IsWindows() ? StoreLocation.LocalMachine : StoreLocation.CurrentUser;
            var store = new X509Store("My", location);
            store.Open(OpenFlags.OpenExistingOnly);
            var certificateCollection = store.Certificates.Find(X509FindType.FindByThumbprint, certificateThumbprint, false);

            if (certificateCollection.Count > 0)
            {
                // The input is read as base64 CMS enveloped data, decrypted with the found
                // certificates, and the content bytes are decoded as UTF-8.
                var cms = new System.Security.Cryptography.Pkcs.EnvelopedCms();
                cms.Decode(Convert.FromBase64String(encrypted));
                cms.Decrypt(certificateCollection);
                decrypted = Encoding.UTF8.GetString(cms.ContentInfo.Content);
            }
            else
            {
                _logger.LogError("Certificate not found:{0}", certificateThumbprint);
            }

            store.Close();
        }
        catch (Exception ex)
        {
            _logger.LogInformation("Password decryption failed. Possible reason: A clear text password has been provided?");
            _logger.LogInformation(ex.Message);
        }

        return decrypted;
    }

    /// <inheritdoc />
    public void ChangeWorkflowItemStatus(string itemId, bool? isEnabled, bool? isVisible, int? severity)
    {
        // Throws ArgumentException when no profile is loaded or the item id is unknown. Null
        // arguments leave the matching property unchanged.
        var item = LoadedProfile?.GetItem(itemId)
                   ?? throw new ArgumentException(Localization.GetWithDefault("i18n_txt_rpt_internal_item_not_found", "Specified workflow item not found"), nameof(itemId));

        if (isEnabled.HasValue)
        {
            item.IsEnabled = isEnabled.Value;
        }

        // Visibility applies only to composite items. For other items the value is ignored.
        if (isVisible.HasValue && item is WorkflowCompositeItem compositeItem)
        {
            compositeItem.IsVisible = isVisible.Value;
        }

        // Severity applies only to activities and must be defined in the profile. Reporting is
        // updated before the activity's own severity is changed.
        if (severity.HasValue && item is Profiles.IWorkflowActivity activity)
        {
            var severityItem = LoadedProfile?.GetSeverity(severity.Value);

            if (severityItem is null)
            {
                throw new Exception($"Value for severity not defined in the profile.");
            }

            Reporting.UpdateSeverity(activity, severityItem.ToSeverity());
            activity.Severity = severity.Value;
        }
    }

    #endregion
}
