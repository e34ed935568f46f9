/*
 * Runs one validation job from the console. Settings come first from the engine configuration and
 * then from command-line parameters, which override or add to them. StartProcessing then resolves
 * a profile and an application path, loads both into the engine, pushes the collected settings in
 * as engine variables, and starts the workflow on a background worker. The expected call order is
 * ApplyConfigSettings, then ApplyCommandLineParameters, then StartProcessing. StartProcessing
 * returns as soon as the worker starts; ProfileCompleted later finalizes the report, prints
 * results and sets IsCompleted. Progress reaches standard output either through worker events or
 * through a timer that polls engine variables, as prefixed lines ending with "***".
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Zalvavia;
using Zalvavia.Configuration;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Common.Configuration;
using Zalvavia.Workflow.Common.Extensions;
using Zalvavia.Workflow.Engine;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Configuration;
using Zalvavia.Workflow.Engine.Licensing;
using Zalvavia.Workflow.Engine.Profiles;
using Zalvavia.Workflow.Engine.Reporting;
using Zalvavia.Workflow.Engine.Utils;
using Microsoft.Extensions.Logging;
using IWorkflowActivity = Zalvavia.Workflow.Engine.Profiles.IWorkflowActivity;
using IWorkflowCompositeItem = Zalvavia.Workflow.Engine.Profiles.IWorkflowCompositeItem;

namespace JobWorkerConsole;

/// <summary>
/// Disposing this object also disposes the engine container passed to the constructor, not only the
/// worker and timer it creates itself.
/// </summary>
public class JobWorkerConsole : IJobWorkerConsole, IDisposable
{
    private readonly ILogger<JobWorkerConsole> _logger;
    private readonly IEngineContainer _engine;
    private readonly WorkflowBackgroundWorker _backgroundWorker;
    /// <summary>
    /// Created without a due time, so it stays idle until StartProcessing calls Change with a
    /// period; it then polls engine variables through PrintProgressFromVariables on a thread-pool
    /// thread.
    /// </summary>
    private readonly Timer _progressTimer;

    /// <summary>
    /// Holds keys starting with p_ or r_. Configuration entries are added only when the key is
    /// absent, while command-line entries overwrite. ApplyModifiedSettings pushes all of them into
    /// the engine, and StartProcessing pushes the r_ ones a second time after SetupApplication.
    /// </summary>
    private readonly Dictionary<string, string> _customVariables = new();
    /// <summary>
    /// Keyed by the part after "set_param_". ApplyModifiedSettings later reads each key as
    /// item[!attempt]_paramName.
    /// </summary>
    private readonly Dictionary<string, string> _customParameters = new();
    /// <summary>
    /// Maps an activity key to an integer severity taken from set_severity_ parameters; entries
    /// whose value does not parse as an integer never get here.
    /// </summary>
    private readonly Dictionary<string, int> _customSeverities = new();
    /// <summary>
    /// Each entry is a comma-separated list of item GUIDs. Enables are applied before disables, so
    /// a GUID present in both lists ends up disabled.
    /// </summary>
    private readonly List<string> _customEnables = [];
    private readonly List<string> _customDisables = [];

    private string _profile = string.Empty;
    private string _applicationPath = string.Empty;
    private string _applicationFormat = string.Empty;
    private string _reportFolder = string.Empty;
    private string _jobId = string.Empty;
    private string _culture = string.Empty;
    private string? _serialNumber = null;
    private string _initialSequenceNumber = string.Empty;

    private string _profileForAutoDetection = string.Empty;

    private string _alternativeRootFolders = string.Empty;
    private string _oemClientsFile = string.Empty;
    private string _oemClientId = string.Empty;

    /// <summary>
    /// These progress fields are written by ProfileProgressChanged and read by PrintProgress. Both
    /// run on the worker's event path, not on the timer path.
    /// </summary>
    private string _progressTextMain = string.Empty;
    private string _progressTextStep = string.Empty;
    private string _progressTextStepNote = string.Empty;
    /// <summary>
    /// Used only by the timer path, to skip printing a progress line identical to the previous one.
    /// </summary>
    private string _lastProgressOutput = string.Empty;
    private string _currentItemGuid = string.Empty;

    private double _progressMain = 0;
    private double _progressStepMax = 0;
    private double _progressStep = 0;
    /// <summary>
    /// Counts step events between printed lines so that step progress is only printed once every
    /// _stepProgressFrequency events.
    /// </summary>
    private int _stepProgressTracker = 0;

    private bool _isCompressReportsToZip = false;
    private bool _isKeepXmlReports = false;
    private bool _isAddPdfReport = false;
    private bool _isCopyZipToAppFolder = false;
    private bool _copyProfileToReport = false;
    private bool _isCreateDateTimeFolder = false;
    private bool _isBatchMode = false;
    /// <summary>
    /// True unless the p_create_report flag turns it off. When false, the report-folder creation,
    /// prompt and existence check that run before profile loading are skipped.
    /// </summary>
    private bool _isCreateReport = true;
    private bool _showStepProgressValue = false;
    private bool _showProgressInfo = false;
    private bool _useBaselineOptimization = false;
    private bool _preferExtendedProfiles = false;
    private bool _printLicenseValues = false;
    private bool _extendedResultsReporting = false;
    private bool _isPreflightMode = false;
    private bool _isResumeContext = false;

    /// <summary>
    /// A value of -1 for _maxThreads or _maxPdfCacheCount comes from the configuration defaults and
    /// is passed to the engine unchanged.
    /// </summary>
    private int _progressTimerMilliseconds;
    private int _stepProgressFrequency;
    private int _maxThreads;
    private int _maxPdfCacheCount;

    /// <summary>
    /// Reset to false at the start of StartProcessing and set to true only as the last step of
    /// ProfileCompleted. A caller polling it therefore sees all result lines already written.
    /// </summary>
    public bool IsCompleted { get; private set; } = false;
    /// <summary>
    /// Starts from the auto_close setting, can be changed by the auto_close or autoclose flags, and
    /// is forced true when batch mode is on.
    /// </summary>
    public bool IsAutoClose { get; private set; } = false;

    /// <summary>
    /// While an instance is alive, Console.Out and Console.Error write to TextWriter.Null, and the
    /// process's standard output and error handles are set to zero, so native writes are muted as
    /// well as managed ones. Dispose puts both back. It uses kernel32, so it is only created behind
    /// an OperatingSystem.IsWindows check.
    /// </summary>
    private class OutputSink : IDisposable
    {
        [DllImport("kernel32.dll")]
        static extern IntPtr GetStdHandle(int nStdHandle);

        [DllImport("kernel32.dll")]
        static extern int SetStdHandle(int nStdHandle, IntPtr hHandle);

        private readonly TextWriter _oldOut;
        private readonly TextWriter _oldError;

        private readonly IntPtr _oldOutHandle;
        private readonly IntPtr _oldErrorHandle;

        /// <summary>
        /// The original handles and writers are captured before anything is replaced; Dispose needs
        /// them to restore output.
        /// </summary>
        public OutputSink()
        {
            _oldOutHandle = GetStdHandle(-11); //std_output_handle
            _oldErrorHandle = GetStdHandle(-12); // std_error_handle

            _oldOut = Console.Out;
            _oldError = Console.Error;

            Console.SetOut(TextWriter.Null);
            Console.SetError(TextWriter.Null);

            SetStdHandle(-11, IntPtr.Zero);
            SetStdHandle(-12, IntPtr.Zero);
        }

        public void Dispose()
        {
            SetStdHandle(-11, _oldOutHandle);
            SetStdHandle(-12, _oldErrorHandle);

            Console.SetOut(_oldOut);
            Console.SetError(_oldError);
        }
    }

    public JobWorkerConsole(ILogger<JobWorkerConsole> logger, IEngineContainer engine, ILoggerFactory loggerFactory)
    {
        _logger = logger;
        _engine = engine;
        _backgroundWorker = new WorkflowBackgroundWorker(engine, loggerFactory.CreateLogger<WorkflowBackgroundWorker>());
        _progressTimer = new Timer((_) => { PrintProgressFromVariables(); } );
    }

    /// <summary>
    /// Reads every setting from the engine configuration, each with a default. It must run before
    /// ApplyCommandLineParameters, because the command line is meant to replace these values and
    /// would itself be overwritten if the order were reversed.
    /// </summary>
    public void ApplyConfigSettings()
    {
        var config = _engine.Configuration;

        _profile = config.Get<string>("profile", string.Empty);
        _reportFolder = config.Get<string>("report", string.Empty);
        _culture = config.Get<string>("culture", string.Empty);

        _applicationPath = config.Get<string>("application", string.Empty);
        _isCompressReportsToZip = config.Get<bool>("report_compress", false);
        _isKeepXmlReports = config.Get<bool>("report_keep_xml", false);
        _isAddPdfReport = config.Get<bool>("generate_pdf_report", false);
        _isCopyZipToAppFolder = config.Get<bool>("config_key_report_copyziptoapp", false);
        _isCreateDateTimeFolder = config.Get<bool>("report_create_date_time_folder", false);

        _serialNumber = config.SerialNumber;
        _initialSequenceNumber = config.Get<string>("initial_sequence_number", string.Empty);

        // A default of -1 is kept as is and later written to r_max_threads and
        // r_int_max_cached_pdf.
        _maxThreads = config.Get<int>("max_threads", -1);
        _maxPdfCacheCount = config.Get<int>("max_cache_count", -1);

        _showStepProgressValue = config.Get<bool>("show_step_progress_value", false);
        _showProgressInfo = config.Get<bool>("show_progress_info", false);
        // By default the polling timer ticks every 500 ms, and the step ratio of 1 prints every
        // step event after the first.
        _progressTimerMilliseconds = config.Get<int>("jobworkerconsole_progress_timer", 500);
        _stepProgressFrequency = config.Get<int>("step_progress_ratio", 1);

        IsAutoClose = config.Get<bool>("auto_close", false);

        _profileForAutoDetection = config.Get<string>("profile_for_auto_detection", string.Empty);

        _useBaselineOptimization = config.Get<bool>("use_baseline_optimization", false);

        _preferExtendedProfiles = config.Get<bool>("prefer_extended_profiles", false);

        _copyProfileToReport = config.Get<bool>("p_copy_profile_to_report", true);

        // Copies the free-form entries. p_ and r_ keys go to _customVariables with their full
        // name. set_param_ keys are stored without the prefix: for example "set_param_abc_timeout"
        // is stored as "abc_timeout".
        foreach (var entry in config.Settings)
        {
            if (entry.Key.StartsWith("p_") || entry.Key.StartsWith("r_"))
            {
                if (!_customVariables.ContainsKey(entry.Key))
                {
                    _customVariables[entry.Key] = entry.Value;
                }
            }

            if (entry.Key.StartsWith("set_param_"))
            {
                if (!_customParameters.ContainsKey(entry.Key))
                {
                    _customParameters[entry.Key["set_param_".Length..]] = entry.Value;
                }
            }
        }
    }

    /// <summary>
    /// Applies command-line values over the configuration values. Some fields are fed by more than
    /// one key, and where several calls target the same field, the later call's assignment is the
    /// one that remains. For example, report_no_date_time_folder and nodatetimefolder run after
    /// report_create_date_time_folder and store the inverted value.
    /// </summary>
    public void ApplyCommandLineParameters(IReadOnlyDictionary<string, string> parameters)
    {
        parameters.SetValueIfFlagIsInDictionary("print_license_values", value => _printLicenseValues = value);
        parameters.SetVariableIfValueIsInDictionary(ref _applicationPath, "application", "index");
        parameters.SetVariableIfValueIsInDictionary(ref _initialSequenceNumber, "initial_sequence_number");
        parameters.SetVariableIfValueIsInDictionary(ref _profile, "profile");
        parameters.SetVariableIfValueIsInDictionary(ref _reportFolder, "report");
        parameters.SetVariableIfValueIsInDictionary(ref _culture, "culture");
        // batch_mode and autohide both drive _isBatchMode. Batch mode disables every console
        // prompt in StartProcessing.
        parameters.SetValueIfFlagIsInDictionary("batch_mode", value => _isBatchMode = value);
        parameters.SetValueIfFlagIsInDictionary("autohide", value => _isBatchMode = value);
        parameters.SetVariableIfValueIsInDictionary(ref _serialNumber, "serial_number");
        parameters.SetValueIfFlagIsInDictionary("report_keep_xml", value => _isKeepXmlReports = value);
        parameters.SetValueIfFlagIsInDictionary("generate_pdf_report", value => _isAddPdfReport = value);
        parameters.SetValueIfFlagIsInDictionary("report_compress", value => _isCompressReportsToZip = value);
        parameters.SetValueIfFlagIsInDictionary("config_key_report_copyziptoapp", value => _isCopyZipToAppFolder = value);
        parameters.SetValueIfFlagIsInDictionary("report_create_date_time_folder", value => _isCreateDateTimeFolder = value);
        parameters.SetVariableIfValueIsInDictionary(ref _alternativeRootFolders, "alt_root_folder", "alternativeroot");

        // Integer parameters are wrapped individually, so a value that cannot be parsed is logged
        // at debug level and the remaining parameters are still read.
        try
        {
            parameters.SetVariableIfValueIsInDictionary(ref _maxThreads, "max_threads");
        }
        catch (Exception exception)
        {
            _logger.LogDebug(exception, "Unable to parse '{parameterName}'.", "max_threads");
        }

        try
        {
            parameters.SetVariableIfValueIsInDictionary(ref _maxPdfCacheCount, "max_cache_count");
        }
        catch (Exception exception)
        {
            _logger.LogDebug(exception, "Unable to parse '{parameterName}'.", "max_cache_count");
        }

        parameters.SetValueIfFlagIsInDictionary("auto_close", value => IsAutoClose = value);
        parameters.SetValueIfFlagIsInDictionary("autoclose", value => IsAutoClose = value);
        parameters.SetValueIfFlagIsInDictionary("report_no_date_time_folder", value => _isCreateDateTimeFolder = !value);
        parameters.SetValueIfFlagIsInDictionary("nodatetimefolder", value => _isCreateDateTimeFolder = !value);
        parameters.SetVariableIfValueIsInDictionary(ref _applicationFormat, "app_format", "format");
        parameters.SetValueIfFlagIsInDictionary("show_step_progress_value", value => _showStepProgressValue = value);
        parameters.SetValueIfFlagIsInDictionary("show_progress_info", value => _showProgressInfo = value);

        try
        {
            parameters.SetVariableIfValueIsInDictionary(ref _progressTimerMilliseconds, "jobworkerconsole_progress_timer");
        }
        catch (Exception exception)
        {
            _logger.LogDebug(exception, "Unable to parse '{parameterName}'.", "jobworkerconsole_progress_timer");
        }

        parameters.SetVariableIfValueIsInDictionary(ref _profileForAutoDetection, "profile_for_auto_detection");
        parameters.SetValueIfFlagIsInDictionary("use_baseline_optimization", value => _useBaselineOptimization = value);
        parameters.SetValueIfFlagIsInDictionary("p_create_report", value => _isCreateReport = value);
        parameters.SetValueIfFlagIsInDictionary("prefer_extended_profiles", value => _preferExtendedProfiles = value);
        parameters.SetValueIfFlagIsInDictionary("extended_results", value => _extendedResultsReporting = value);
        parameters.SetValueIfFlagIsInDictionary("p_copy_profile_to_report", value => _copyProfileToReport = value);

        try
        {
            parameters.SetVariableIfValueIsInDictionary(ref _stepProgressFrequency, "step_progress_ratio");
        }
        catch (Exception exception)
        {
            _logger.LogDebug(exception, "Unable to parse '{parameterName}'.", "step_progress_ratio");
        }

        // Only the presence of the key matters, not its value. A resume context makes
        // ProcessStartupParams skip the startup-parameter file.
        if (parameters.ContainsKey("p_profile_resume_at"))
        {
            _isResumeContext = true;
        }

        // Preflight mode makes SetProfile switch to a _Preflight profile and stops it from
        // preferring _Extended profiles.
        if (parameters.ContainsKey("r_preflight_validation"))
        {
            _isPreflightMode = true;
        }

        parameters.SetVariableIfValueIsInDictionary(ref _oemClientsFile, "clients_file");
        parameters.SetVariableIfValueIsInDictionary(ref _oemClientId, "client_id");

        // Evaluated after all flags are read, so batch mode always implies auto close, whatever
        // order the parameters arrive in.
        IsAutoClose = IsAutoClose || _isBatchMode;
        parameters.SetVariableIfValueIsInDictionary(ref _jobId, "r_job_id");

        // Unlike the configuration pass, p_, r_ and set_param_ entries overwrite existing keys
        // here. enable_item and disable_item match by prefix, so keys such as enable_item1 and
        // enable_item2 both add to the list. Keys already consumed above, such as p_create_report,
        // are also copied into _customVariables.
        foreach (var entry in parameters)
        {
            if (entry.Key.StartsWith("r_") || entry.Key.StartsWith("p_"))
            {
                _customVariables[entry.Key] = entry.Value;
            }
            else if (entry.Key.StartsWith("set_param_"))
            {
                _customParameters[entry.Key["set_param_".Length..]] = entry.Value;
            }
            else if (entry.Key.StartsWith("enable_item"))
            {
                _customEnables.Add(entry.Value);
            }
            else if (entry.Key.StartsWith("disable_item"))
            {
                _customDisables.Add(entry.Value);
            }
            else if (entry.Key.StartsWith("set_severity_") && int.TryParse(entry.Value, out var severity))
            {
                _customSeverities[entry.Key["set_severity_".Length..]] = severity;
            }
        }
    }

    /// <summary>
    /// Returns false after printing an "Error:" line if any setup step fails, and true once the
    /// background worker has started. Results arrive later through ProfileCompleted. When not in
    /// batch mode it may block on standard input to ask for a missing profile, report folder or
    /// application.
    /// </summary>
    public bool StartProcessing()
    {
        IsCompleted = false;
        try
        {
            // Initialize has to come before any License access below.
            _engine.Initialize(_jobId, null, _printLicenseValues);

            // License-printing mode writes every license key and value except keys starting with
            // lickey_secured_, then ends the process with exit code 0. The return after it is not
            // reached.
            if (_printLicenseValues)
            {
                foreach (var licenseValue in _engine.License.GetLicenseValues())
                {
                    if (!licenseValue.Key.StartsWith("lickey_secured_"))
                    {
                        Console.WriteLine($"{licenseValue.Key}:{licenseValue.Value}");
                    }
                }

                Environment.Exit(0);
                return false;
            }

            // Refuses to run for one specific license type and for any license that does not allow
            // console use.
            if (_engine.License.LicenseType == LicenseType.Siemens || !_engine.License.AllowConsole)
            {
                PrintError($"License does not allow using the JobWorkerConsole.");
                return false;
            }

            // With the invariant culture this prints "Progress:0.00 %;Loading License;" followed
            // by the current time.
            PrintProgress(0.ToString("P", CultureInfo.InvariantCulture) + ";Loading License;" + DateTime.Now);
            // SetProfile turns _profile into a full path, so the existence checks that follow test
            // the final file.
            SetProfile();
            // Creation failure is only logged here; the existence check further down decides
            // whether to stop.
            if (!Directory.Exists(_reportFolder) && _isCreateReport)
            {
                try
                {
                    Directory.CreateDirectory(_reportFolder);
                }
                catch (Exception exception)
                {
                    _logger.LogError(exception, "Could not create report base folder '{reportFolder}'.", _reportFolder);
                }
            }

            // A prompt that gets end of input yields an empty string, which then fails the
            // existence checks below.
            if (!_isBatchMode)
            {
                if (!File.Exists(_profile))
                {
                    Console.WriteLine("Profile:");
                    _profile = Console.ReadLine() ?? string.Empty;
                }

                if (!Directory.Exists(_reportFolder) && _isCreateReport)
                {
                    Console.WriteLine("Report Path:");
                    _reportFolder = Console.ReadLine() ?? string.Empty;
                }
            }

            if (!Directory.Exists(_reportFolder) && _isCreateReport)
            {
                PrintError("!Report base folder does not exist");
                return false;
            }

            if (!File.Exists(_profile))
            {
                PrintError("!Missing profile");
                _logger.LogError("Profile:" + _profile);
                return false;
            }

            // If the profile is not licensed and its path contains "_Extended" in any case, the
            // same path without that text is tried: for example "Foo_Extended.xml" becomes
            // "Foo.xml". In every other case the exception is rethrown and ends in the generic
            // "Could not setup validation profile" error.
            try
            {
                _engine.LoadProfile(_profile, _culture);
            }
            catch (ProfileNotLicensedException exception)
            {
                if (_profile.IndexOf("_Extended", StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    var nonExtendedProfilePath = _profile.Replace("_Extended", string.Empty, StringComparison.InvariantCultureIgnoreCase);
                    if (File.Exists(nonExtendedProfilePath))
                    {
                        _logger.LogDebug(
                            "Extended profile was not licensed (Reason: '{reason}'). Trying to load non-extended profile from '{nonExtendedProfilePath}'.",
                            exception.Reason, nonExtendedProfilePath);
                        _engine.LoadProfile(nonExtendedProfilePath, _culture);
                        _profile = nonExtendedProfilePath;
                    }
                    else
                    {
                        throw;
                    }
                }
                else
                {
                    throw;
                }
            }

            // When no initial sequence number was given, it is taken from the loaded profile's
            // r_app_sequence_initial variable.
            if (string.IsNullOrEmpty(_initialSequenceNumber))
            {
                _initialSequenceNumber = _engine.GetVariable<string>("r_app_sequence_initial", _initialSequenceNumber);
            }
        }
        catch (EngineAuthorizationException exception)
        {
            PrintError($"Error checking EngineContainer authorization or loading the license.", false);
            _logger.LogError(exception, "Error checking EngineContainer authorization or loading the license.");
            return false;
        }
        catch (Exception exception)
        {
            PrintError($"Could not setup validation profile {_profile}", false);
            _logger.LogError(exception, "Could not setup validation profile {profile}", _profile);
            return false;
        }

        // The loaded profile's format decides what the application path must be. "File" needs an
        // existing file, "None" needs nothing, and any other format needs a directory. In batch
        // mode none of this is checked here; the format switch below still runs CheckAppFolder for
        // the formats it lists.
        var format = _engine.LoadedProfile.Format;
        if (format.Equals("File", StringComparison.InvariantCultureIgnoreCase))
        {
            if (!_isBatchMode)
            {
                if (!File.Exists(_applicationPath))
                {
                    Console.WriteLine("Application:");
                    _applicationPath = Console.ReadLine() ?? string.Empty;
                }

                if (!File.Exists(_applicationPath))
                {
                    PrintError("!Missing application file to validate");
                    _logger.LogError("Application File: {applicationPath}", _applicationPath);
                    return false;
                }
            }
        }
        else
        {
            if (!_isBatchMode && !format.Equals("None", StringComparison.InvariantCultureIgnoreCase))
            {
                if (!Directory.Exists(_applicationPath))
                {
                    Console.WriteLine("Application:");
                    _applicationPath = Console.ReadLine() ?? string.Empty;
                }

                if (!Directory.Exists(_applicationPath))
                {
                    PrintError("!Missing application to validate");
                    _logger.LogError("Application Path: {applicationPath}", _applicationPath);
                    return false;
                }
            }
        }

        // For eCTD, a path to the index file is reduced to its folder: for example
        // ".../0001/index.xml" becomes ".../0001". The format comparison is case-sensitive.
        var effectiveLoadPath = _applicationPath;
        var applicationFolderName = string.Empty;
        var indexFilePathSuffix = $"{Path.DirectorySeparatorChar}index.xml";
        if (format.Equals("eCTD") && effectiveLoadPath.EndsWith(indexFilePathSuffix, StringComparison.InvariantCulture))
        {
            effectiveLoadPath = effectiveLoadPath[..^indexFilePathSuffix.Length];
        }
        var effectiveReportFolder = _reportFolder;

        try
        {
            // Sequence-style formats are split into a parent folder and a folder name. Trace:
            // "D:\apps\0001\" loses its trailing separator, giving folder name "0001" and load
            // path "D:\apps". Formats not listed in the switch skip CheckAppFolder entirely.
            switch (format)
            {
                case "eCTD":
                case "NeeS":
                case "SequenceBased":
                    if (!CheckAppFolder(effectiveLoadPath, format, effectiveReportFolder))
                    {
                        return false;
                    }
                    // remove trailing directory separator
                    if (effectiveLoadPath.EndsWith(Path.DirectorySeparatorChar))
                    {
                        effectiveLoadPath = effectiveLoadPath[..^1];
                    }
                    // Specific for windows logical drives like "C:"
                    if (effectiveLoadPath.EndsWith(':'))
                    {
                        // A bare drive such as "C:" becomes "C:\". DirectoryInfo then has no
                        // parent, so the load path stays at the root.
                        effectiveLoadPath = $"{effectiveLoadPath}{Path.DirectorySeparatorChar}";
                    }
                    var dirInfo = new DirectoryInfo(effectiveLoadPath);
                    applicationFolderName = dirInfo.Name;
                    effectiveLoadPath = dirInfo.Parent != null
                        ? dirInfo.Parent.FullName
                        : dirInfo.FullName;
                    // At a root, or when the name matches the load path, the folder name is
                    // cleared so the engine receives only the path.
                    if (applicationFolderName.Equals(effectiveLoadPath)
                        || dirInfo.FullName.Equals(dirInfo.Root.FullName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        applicationFolderName = string.Empty;
                    }
                    break;
                // These formats keep the unchanged path and an empty folder name.
                case "VNeeS":
                case "AppBased":
                case "File":
                    if (!CheckAppFolder(effectiveLoadPath, format, effectiveReportFolder))
                    {
                        return false;
                    }
                    break;
            }
        }
        catch (Exception exception)
        {
            PrintError("Error in application folder verification", false);
            _logger.LogError(exception, "Error in application folder verification");
            return false;
        }

        // Runs only after the profile is loaded, because it changes items and activities of
        // LoadedProfile. The explicit SetVariable calls that follow run afterwards, so they
        // overwrite any same-named r_ variable supplied by the user, such as r_compress_to_zip.
        ApplyModifiedSettings();
        _engine.SetVariable<string>("r_app_format", format);
        _engine.SetVariable<bool>("r_create_datetime_folder", _isCreateDateTimeFolder);
        if (!string.IsNullOrEmpty(_initialSequenceNumber))
        {
            _engine.SetVariable<string>("r_app_sequence_initial", _initialSequenceNumber);
        }
        _engine.SetVariable<int>("r_max_threads", _maxThreads);
        _engine.SetVariable<int>("r_int_max_cached_pdf", _maxPdfCacheCount);
        _engine.SetVariable<bool>("r_show_threads", false);
        _engine.SetVariable<string>("r_alternative_root_paths", _alternativeRootFolders);
        _engine.SetVariable<bool>("r_compress_to_zip", _isCompressReportsToZip);
        _engine.SetVariable<bool>("r_report_generate_pdf", _isAddPdfReport);
        _engine.SetVariable<bool>("r_baseline_optimization_enabled", _useBaselineOptimization);
        
        // The OEM client entry can replace _reportFolder, so the folder's existence is checked
        // again here. Any exception from the client lookup becomes an "Error:" line and stops
        // processing.
        try {
            if(!String.IsNullOrEmpty(_oemClientId)) {
                InitializeOemClient();    
            }
            if(!Directory.Exists(_reportFolder)){
                PrintError("!Report base folder does not exist:" +  _reportFolder);
                return false;
            }
        }  
        catch (Exception exception)
        {
            _logger.LogError(exception, "Error processing OEM clients information");
            PrintError("!Error processing OEM clients information:" + exception.Message);
            return false;
        }

        try
        {
            _engine.SetupApplication(effectiveLoadPath, applicationFolderName, _reportFolder);
        }
        catch (Exception exception)
        {
            PrintError($"Could not initialize application: {effectiveLoadPath}", false);
            _logger.LogError(exception, "Could not initialize application: {applicationPath}", effectiveLoadPath);
            return false;
        }
        
        // The r_ variables are applied again after SetupApplication, so user-supplied values take
        // precedence over anything the application setup wrote to the same names. The conversion
        // rules are the same as in ApplyModifiedSettings.
        foreach (var kvp in _customVariables.Where(kvp => kvp.Key.StartsWith("r_")))
        {
            if (kvp.Key.StartsWith("r_int_"))
            {
                _engine.SetVariable<int>(kvp.Key, Convert.ToInt32(kvp.Value));
            }
            else if (kvp.Key.StartsWith("r_bool_"))
            {
                _engine.SetVariable<bool>(kvp.Key, kvp.Value.ToBool());
            }
            else
            {
                _engine.SetVariable<string>(kvp.Key, kvp.Value);
            }
        }

        // Runs after the user variables, so values from the startup-parameter file overwrite
        // same-named variables.
        ProcessStartupParams(_jobId);

        Console.WriteLine("Application: " + _applicationPath);
        Console.WriteLine("Profile: " + _profile);
        Console.WriteLine("Culture: " + _engine.Localization.DefaultLanguage);
        Console.WriteLine("Report base: " + _reportFolder);

        // Detaches handlers, stops the timer and aborts any earlier run before attaching new ones,
        // so a repeated call does not register ProfileCompleted or the progress handler twice.
        // Failures here are only traced.
        try
        {
            if (_showProgressInfo)
            {
                try
                {
                    _backgroundWorker.ProgressChanged -= ProfileProgressChanged;
                }
                catch (Exception exception)
                {
                    _logger.LogTrace(exception, "Unable to unregister event.");
                }

                _progressTimer.Change(Timeout.Infinite, Timeout.Infinite);
            }
            _backgroundWorker.RunWorkerCompleted -= ProfileCompleted;
            _engine.Abort(false);
        }
        catch (Exception exception)
        {
            _logger.LogTrace(exception, "Unable to stop old execution.");
        }

        _backgroundWorker.WorkerReportsProgress = true;
        _backgroundWorker.WorkerSupportsCancellation = true;
        // Progress comes by one route only. When the profile's p_use_progress_variables is false,
        // worker events are used; when it is true, the timer polls engine variables, starting
        // immediately and repeating every _progressTimerMilliseconds.
        if (_showProgressInfo)
        {
            if (!_engine.GetVariable<bool>("p_use_progress_variables"))
            {
                _backgroundWorker.ProgressChanged += ProfileProgressChanged;
            }
            else
            {
                _progressTimer.Change(0, _progressTimerMilliseconds);
            }
        }

        _backgroundWorker.RunWorkerCompleted += ProfileCompleted;
        _backgroundWorker.RunWorkerAsync();

        return true;
    }

    /// <summary>
    /// Called only when a client ID was given. If the license allows no OEM clients, it returns
    /// without doing anything. It throws when the clients file is missing, when the file holds more
    /// client elements than the licensed maximum, or when no client has an ID attribute exactly
    /// equal to the given ID. For example, a maximum of 3 with 4 client elements throws even if the
    /// ID matches.
    /// </summary>
    private void InitializeOemClient()
    {
        var maxOemClients = _engine.License.MaxOemClients;
        if(maxOemClients <=0)
            return;

        if(string.IsNullOrEmpty(_oemClientsFile))
            _oemClientsFile = Path.Combine(_engine.Configuration.ConfigPath, "Repositories", "OEM", "clients.xml");

        if(!File.Exists(_oemClientsFile))
            throw new Exception("OEM clients file not found");    

        var oemClientsXml = XDocument.Load(_oemClientsFile);
        if(oemClientsXml.XPathSelectElements("//client").Count() > maxOemClients)
            throw new Exception("Number of clients exceeds licensed maximum.");

        var clientElement = oemClientsXml.XPathSelectElements("//client")
            .FirstOrDefault(client => (string?)client.Attribute("ID") == _oemClientId);
        if(clientElement == null)
            throw new Exception("Invalid Client ID");

        // Each child element is optional; an empty value leaves the matching engine variable or
        // the report folder unchanged.
        var reportFolder = clientElement.Element("report_folder").GetElementValueOrDefault("");
        var name = clientElement.Element("name").GetElementValueOrDefault("");
        var licenseText = clientElement.Element("license_text").GetElementValueOrDefault("");

        if(!String.IsNullOrEmpty(name))
            _engine.SetVariable<string>("r_user_name",name);

        if(!String.IsNullOrEmpty(licenseText))
            _engine.SetVariable<string>("r_clients_license_text_for_report", licenseText);

        // The client's report folder replaces _reportFolder even if creating it fails.
        // StartProcessing then reports the missing folder as an error.
        if(!String.IsNullOrEmpty(reportFolder))
        {
            if(!Directory.Exists(reportFolder))
            {
                
                try
                {
                    Directory.CreateDirectory(reportFolder);
                }
                catch (Exception exception)
                {
                    _logger.LogError("Report Folder:" + reportFolder);
                    _logger.LogError(exception, "Could not create report base folder");
                }
            }     
            _reportFolder = reportFolder;
        }
    }

    /// <summary>
    /// UserState is an object array whose first element picks the meaning. For "main": [1] is
    /// "Triggered" or an item GUID, [2] is the percentage, [3] is the text, and on a trigger [3]
    /// and [4] are the name and description. Otherwise: [1] is the step value, [2] the step text,
    /// [3] a note and [4] the step maximum.
    /// </summary>
    private void ProfileProgressChanged(object? sender, ProgressChangedEventArgs e)
    {
        if (e.UserState == null) return;

        var stateContainer = (object[])e.UserState;
        if (((string)stateContainer[0]).Equals("main"))
        {
            if (((string)stateContainer[1]).Equals("Triggered"))
            {
                PrintTrigger((string)stateContainer[3], false);
                PrintTrigger((string)stateContainer[4], true);
                return;
            }

            // When the reported item changes, the previous item's step text, note and value are
            // cleared so they are not printed alongside the new item.
            if (!string.IsNullOrEmpty(_currentItemGuid)
                && !_currentItemGuid.Equals((string)stateContainer[1]))
            {
                _progressTextStep = string.Empty;
                _progressTextStepNote = string.Empty;
                _progressStep = 0;
            }
            
            _currentItemGuid = (string)stateContainer[1];
            _progressMain = (double)stateContainer[2];
            _progressTextMain = (string)stateContainer[3];

            // A snapshot message prints the report path and resume GUID instead of a progress
            // line.
            if (_progressTextMain.Contains("SnapshotInfo:"))
            {
                PrintSnapshotInfo(_currentItemGuid);
                return;
            }
        }
        else
        {
            _progressTextStep = (string)stateContainer[2];
            _progressTextStepNote = (string)stateContainer[3];
            // A step value or maximum of -1, compared within a tolerance of 0.01, means
            // "unchanged" and keeps the stored value.
            if (Math.Abs((double)stateContainer[1] + 1) > 0.01)
            {
                _progressStep = (double)stateContainer[1];
            }
            if (Math.Abs((double)stateContainer[4] + 1) > 0.01)
            {
                _progressStepMax = (double)stateContainer[4];
            }

            // Throttle trace with a ratio of 3, starting from 0: events 1 to 3 only count up to 3,
            // event 4 prints and resets the counter to 1, events 5 and 6 count, event 7 prints.
            // With a ratio of 1, only the very first step event is skipped.
            if (_stepProgressTracker < _stepProgressFrequency)
            {
                _stepProgressTracker++;
                return;
            }

            _stepProgressTracker = 1;
        }

        PrintProgress();
    }

    /// <summary>
    /// Stops the polling timer first, so no progress line appears after the results. Each report
    /// option is on if either the console setting or the engine variable set during the run enables
    /// it.
    /// </summary>
    private void ProfileCompleted(object? sender, RunWorkerCompletedEventArgs e)
    {
        _progressTimer.Change(Timeout.Infinite, Timeout.Infinite);

        var isKeepXmlReports = _isKeepXmlReports || _engine.GetVariable<bool>("r_keep_raw_xml_reports");
        var isCompressReportsToZip = _isCompressReportsToZip || _engine.GetVariable<bool>("r_compress_to_zip");
        var isCopyZipToApplicationFolder = _isCopyZipToAppFolder || _engine.GetVariable<bool>("r_report_copy_to_zip_application");
        var isAddPdfReport = _isAddPdfReport || _engine.GetVariable<bool>("r_report_generate_pdf");

        if (isAddPdfReport)
        {
            PrintProgress(_engine.Localization.GetWithDefault("i18n_generating_pdf_report", "Generating PDF Report"));
        }

        _logger.LogInformation("%%%%%{0}", _engine.GetVariable<bool>("r_compress_to_zip"));
        // When suppress_finalization_log_messages is on (the default), all console output during
        // FinalizeReport is muted on Windows through OutputSink. On other systems it runs unmuted.
        if (_engine.Configuration.Get<bool>("suppress_finalization_log_messages", true))
        {
            if (OperatingSystem.IsWindows())
            {
                using var outputSink = new OutputSink();
                _engine.Reporting.FinalizeReport(isKeepXmlReports, isCompressReportsToZip, isCopyZipToApplicationFolder, isAddPdfReport);                
            }
            else
            {
                _engine.Reporting.FinalizeReport(isKeepXmlReports, isCompressReportsToZip, isCopyZipToApplicationFolder, isAddPdfReport);
            }
        }
        else
        {
            _engine.Reporting.FinalizeReport(isKeepXmlReports, isCompressReportsToZip, isCopyZipToApplicationFolder, isAddPdfReport);
        }
        
        if (_engine.IsAborted)
        {
            PrintError("Aborted");
        }

        // The result lines and report link are printed before IsCompleted becomes true.
        PrintResult();
        PrintReportLink();

        _logger.LogInformation("Completed");
        IsCompleted = true;
    }

    /// <summary>
    /// Variables are typed by prefix: r_int_ as int, r_bool_ as bool, and everything else,
    /// including p_ keys, as string.
    /// </summary>
    private void ApplyModifiedSettings()
    {
        foreach (var entry in _customVariables)
        {
            if (entry.Key.StartsWith("r_int_"))
            {
                _engine.SetVariable<int>(entry.Key, Convert.ToInt32(entry.Value));
            }
            else if (entry.Key.StartsWith("r_bool_"))
            {
                _engine.SetVariable<bool>(entry.Key, entry.Value.ToBool());
            }
            else
            {
                _engine.SetVariable<string>(entry.Key, entry.Value);
            }
        }

        foreach (var entry in _customParameters)
        {
            try
            {
                // Parses "item!2_timeout" by splitting at the first '_' into "item!2" and
                // "timeout", then at '!' into item "item" and attempt 2. Without '!' the attempt
                // is -1. A key with no '_', or with a non-numeric attempt, is logged as an error
                // and skipped.
                var split = entry.Key.Split('_', 2);
                var splitItem = split[0].Split('!', 2);
                var item = splitItem[0];
                var attemptNumber = -1;
                if (splitItem.Length > 1)
                {
                    attemptNumber = Convert.ToInt32(splitItem[1]);
                }
                var paramName = split[1];
                _engine.Listener.SetActionParam(item, attemptNumber, paramName, entry.Value);
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Error in set_param {customParameterKey}.", entry.Key);
            }
        }

        foreach (var entry in _customEnables)
        {
            foreach (var itemGuid in entry.Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                _engine.LoadedProfile.GetItem(itemGuid).IsEnabled = true;
            }
        }

        foreach (var entry in _customDisables)
        {
            foreach (var itemGuid in entry.Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                _engine.LoadedProfile.GetItem(itemGuid).IsEnabled = false;
            }
        }

        foreach (var entry in _customSeverities)
        {
            // Severities are applied last, to activities looked up by the key text after
            // "set_severity_".
            _engine.LoadedProfile.GetActivity(entry.Key).Severity = entry.Value;
        }
    }

    /// <summary>
    /// Reads &lt;StartupParamsDirectory&gt;/&lt;jobId&gt;.xml through the configuration file
    /// system; with an empty job ID the file name is ".xml". It is skipped when resuming, so a
    /// resumed run keeps the variable values it already has.
    /// </summary>
    private void ProcessStartupParams(string jobId)
    {
        var startupParamsPath = Path.Combine(_engine.Configuration.StartupParamsDirectory, jobId + ".xml");
        if (!_engine.Configuration.ConfigFileSystem.FileExists(startupParamsPath) || _isResumeContext)
        {
            return;
        }

        using (var fileStream = _engine.Configuration.ConfigFileSystem.OpenStream(startupParamsPath))
        {
            var startupParamsXDoc = XDocument.Load(fileStream);

            // Every item element with a non-empty saveto attribute sets that string variable to
            // the element's text, and the pair is logged.
            foreach (var itemElement in startupParamsXDoc.XPathSelectElements("//item"))
            {
                var variableName = itemElement.GetAttributeValueOrDefault("saveto", "");
                if (!string.IsNullOrEmpty(variableName))
                {
                    var variableValue = itemElement.Value;
                    _engine.SetVariable<string>(variableName, variableValue);
                    _logger.LogInformation("Startup parameter '{name}' = '{value}'", variableName, variableValue);
                }
            }
        }
    }

    /// <summary>
    /// For "File" only the file's existence is checked. For any other format, the directory must
    /// exist and the report path must not collide with it for that format. Errors use localized
    /// text prefixed with "!".
    /// </summary>
    private bool CheckAppFolder(string appPath, string format, string reportPath)
    {
        if (format.Equals("File"))
        {
            if (!File.Exists(appPath))
            {
                PrintError("!" + _engine.Localization.Get("i18n_application_file_does_not_exist"));
                _logger.LogError("Application File:{appPath}", appPath);
                return false;
            }
        }
        else
        {
            if (!Directory.Exists(appPath))
            {
                PrintError("!" + _engine.Localization.Get("i18n_application_does_not_exist"));
                _logger.LogError("Application Path:{appPath}", appPath);
                return false;
            }

            if (!Reporting.IsReportFolderCollisionFree(appPath, reportPath, format))
            {
                PrintError("!" + _engine.Localization.Get("i18n_report_folder_collision"));
                _logger.LogError("Application Path:{appPath}", appPath);
                _logger.LogError("Report Path:{reportPath}", reportPath);
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Only fills in a profile when none was given. It first looks up the application format in the
    /// auto-detect mappings, then tries "format_" plus the format, and falls back to
    /// "AutoDetect.xml". A leading "*" on a mapped value is dropped. In preflight mode
    /// "Foo_Extended.xml" becomes "Foo_Preflight.xml", and "Foo.xml" becomes "Foo_Preflight.xml".
    /// </summary>
    private void SetProfile()
    {
        if (string.IsNullOrEmpty(_profile))
        {
            if (!string.IsNullOrEmpty(_applicationFormat))
            {
                using (var stream = _engine.Configuration.ConfigFileSystem.OpenStream(_engine.Configuration.AutoDetectMappingsPath))
                {
                    var autoDetectMappings = XDocument.Load(stream);
                    SetProfileForFormat(autoDetectMappings, _applicationFormat);
                    if (string.IsNullOrEmpty(_profile))
                    {
                        SetProfileForFormat(autoDetectMappings, "format_" + _applicationFormat);
                    }

                    if (!string.IsNullOrEmpty(_profile) && _profile.StartsWith("*"))
                    {
                        _profile = _profile.Substring(1);
                    }

                    if (_isPreflightMode && !string.IsNullOrEmpty(_profile))
                    {
                        var preflightSuffix = "_Preflight.xml";

                        _profile = _profile.Replace("_Extended.xml", preflightSuffix);

                        if (!_profile.Contains("_Preflight"))
                        {
                            _profile = _profile.Replace(".xml", preflightSuffix);
                        }
                    }
                }
            }

            if (string.IsNullOrEmpty(_profile))
            {
                _profile = "AutoDetect.xml";
            }
        }

        // Relative profile names are resolved under the profiles directory inside the
        // configuration folder.
        var profilesDirectory = Path.Combine(ZalvaviaConfigFolder.Path, _engine.Configuration.ProfilesDirectory);

        if (!Path.IsPathRooted(_profile))
        {
            _profile = Path.Combine(profilesDirectory, _profile);
        }

        // A missing profile under the profiles directory is looked for in an Expired subfolder:
        // for example "<profiles>/Foo.xml" becomes "<profiles>/Expired/Foo.xml" if that file
        // exists.
        if (!File.Exists(_profile) && _profile.StartsWith(profilesDirectory, StringComparison.CurrentCultureIgnoreCase))
        {
            var newProfile = _profile.Replace(profilesDirectory, Path.Combine(profilesDirectory, "Expired"), StringComparison.InvariantCultureIgnoreCase);
            if (File.Exists(newProfile))
            {
                _profile = newProfile;
            }
        }

        // The _Extended variant, for example "Foo_Extended.xml", is preferred only if the format
        // was given, preflight is off, the preference flag is set, the license has no OEM mode,
        // and the file exists.
        if (!_isPreflightMode && !string.IsNullOrEmpty(_applicationFormat) && !string.IsNullOrEmpty(_profile) && _preferExtendedProfiles && !_engine.License.AllowOemMode)
        {
            var extendedProfile = _profile.Replace(".xml", "_Extended.xml");

            if (File.Exists(extendedProfile))
            {
                _profile = extendedProfile;
            }
        }
    }

    /// <summary>
    /// Takes the first appSettings/add element whose key equals the format; with no match, _profile
    /// is left untouched. A new_value replaces value only when new_value_valid_from is also set and
    /// that yyyy-MM-dd date is on or before now. A date in another format makes ParseExact throw,
    /// and StartProcessing reports this as a profile setup error.
    /// </summary>
    private void SetProfileForFormat(XDocument autoDetectMappings, string format)
    {
        var formatExpressionElem = autoDetectMappings.XPathSelectElements("//appSettings/add")
            .FirstOrDefault(element => (string?)element.Attribute("key") == format);
        if (formatExpressionElem == null)
        {
            return;
        }

        _profile = formatExpressionElem.GetAttributeValueOrDefault("value", "");

        var newValueStr = formatExpressionElem.GetAttributeValueOrDefault("new_value", "");
        var newValueValidFromStr = formatExpressionElem.GetAttributeValueOrDefault("new_value_valid_from", "");
        if (!string.IsNullOrEmpty(newValueStr) &&
            !string.IsNullOrEmpty(newValueValidFromStr) &&
            DateTime.ParseExact(newValueValidFromStr, "yyyy-MM-dd", new CultureInfo("en-US")) <= DateTime.Now)
        {
            _profile = newValueStr;
        }
    }

    /// <summary>
    /// Builds the progress line from engine variables on each timer tick. A "[*]" marker in the
    /// text prints only the text from the marker onward. The step text is appended from just after
    /// its first ']', or whole if there is none, because IndexOf returns -1.
    /// </summary>
    private void PrintProgressFromVariables()
    {
        var progressText = _engine.GetVariable<string>("r_progress_info_text", string.Empty);

        var snapshotIndex = progressText.IndexOf("[*]", StringComparison.Ordinal);
        if (snapshotIndex >= 0)
        {
            Console.WriteLine(progressText[snapshotIndex..]);
            return;
        }

        var stepText = _engine.GetVariable<string>("r_progress_info_step_text", string.Empty);
        if (!string.IsNullOrEmpty(stepText))
        {
            progressText += stepText[(stepText.IndexOf(']', StringComparison.Ordinal) + 1)..];
        }

        var progressForStepPercent = 0.0;
        if (_showStepProgressValue)
        {
            // Engine percentages use a 0 to 100 scale and are divided by 100 for the "P" format:
            // for example, 42 prints as "42.00 %".
            var stepPercent = _engine.GetVariable<double>("r_progress_info_step_percent", 0);
            if (stepPercent > 0)
            {
                progressForStepPercent = stepPercent;
            }

            progressText += ";" + (progressForStepPercent / 100d).ToString("P", CultureInfo.InvariantCulture);
        }

        var mainProgressPercentage = _engine.GetVariable<double>("r_progress_info_percent", 0);
        var progressMessage = "Progress:" + (mainProgressPercentage / 100d).ToString("P", CultureInfo.InvariantCulture) + ";" + progressText + ";" + DateTime.Now;
        // A negative main percentage replaces the whole line with a fixed-format message built
        // from the raw info text.
        if (mainProgressPercentage < 0)
        {
            progressMessage = "Progress:-1.00 %;" + _engine.GetVariable<string>("r_progress_info_text", "") + 
                ";" + 100 + ";" + 111 + ";" + DateTime.Now;
        }

        // The line ends with the current time, so a repeat is suppressed only when the timestamp
        // text is also unchanged.
        if (!progressMessage.Equals(_lastProgressOutput))
        {
            Console.WriteLine(progressMessage);
            _logger.LogInformation("Progress:{mainProgressPercentage};{progressInfo};{dateTime}",
                (mainProgressPercentage / 100d).ToString("P", CultureInfo.InvariantCulture), progressText, DateTime.Now);
        }
        _lastProgressOutput = progressMessage;
    }

    /// <summary>
    /// Prints a given text as is after "Progress:". Otherwise it composes the line from state
    /// stored by ProfileProgressChanged, treating the "[*]" marker and the ']' cut the same way as
    /// the timer path.
    /// </summary>
    private void PrintProgress(string? text = null)
    {
        if (!string.IsNullOrEmpty(text))
        {
            Console.WriteLine("Progress:" + text);
            return;
        }

        var progressText = _progressTextMain;

        var snapshotIndex = progressText.IndexOf("[*]", StringComparison.Ordinal);
        if (snapshotIndex >= 0)
        {
            Console.WriteLine(progressText[snapshotIndex..]);
            return;
        }

        if (!string.IsNullOrEmpty(_progressTextStep))
        {
            progressText += _progressTextStep[(_progressTextStep.IndexOf(']', StringComparison.Ordinal) + 1)..];
        }

        if (!string.IsNullOrEmpty(_progressTextStepNote))
        {
            progressText += _progressTextStepNote;
        }

        var progressForStepPercent = 0.0;
        if (_showStepProgressValue)
        {
            // The step share here is a fraction: for example, step 30 of a maximum of 120 gives
            // 0.25, printed as "25.00 %". A maximum of 0 prints "0.00 %".
            if (_progressStepMax > 0)
            {
                progressForStepPercent = _progressStep / _progressStepMax;
            }

            progressText += ";" + (progressForStepPercent).ToString("P", CultureInfo.InvariantCulture);
        }

        // For example, a main value of 100 with a step fraction of 0.25 is printed as "99.00 %".
        if (progressForStepPercent < 100 && _progressMain >= 100)
        {
            _progressMain = 99.0;
        }

        Console.WriteLine("Progress:" + (_progressMain / 100d).ToString("P", CultureInfo.InvariantCulture) + ";" + progressText + ";" + DateTime.Now);
        _logger.LogInformation("Progress:{mainProgressPercentage};{progressInfo};{dateTime}",
            (_progressMain / 100d).ToString("P", CultureInfo.InvariantCulture), progressText, DateTime.Now);
    }

    /// <summary>
    /// Callers pass isLog false when they log the exception themselves right after.
    /// </summary>
    private void PrintError(string text, bool isLog = true)
    {
        Console.WriteLine("Error:" + text);
        if (isLog)
        {
            _logger.LogError(text);
        }
    }

    private static void PrintTrigger(string text, bool isDesc = false)
    {
        if (isDesc)
        {
            Console.WriteLine("TriggeredProfileDesc:" + text);
        }
        else
        {
            Console.WriteLine("TriggeredProfile:" + text);
        }
    }

    /// <summary>
    /// A failure to build the report path is logged at debug level; the snapshot GUID is printed
    /// either way.
    /// </summary>
    private void PrintSnapshotInfo(string guid)
    {
        try
        {
            Console.WriteLine("Report:" + Path.Combine(_engine.Reporting.ReportFolder, _engine.Reporting.HtmlReportFileName));
        }
        catch (Exception exception)
        {
            _logger.LogDebug(exception, "Unable to print snapshot report path.");
        }
        
        Console.WriteLine("Snapshot:" + guid);
        _logger.LogInformation("Snapshot info processed. Resume GUID is '{guid}'.", guid);
    }

    /// <summary>
    /// Each profile severity level starts at 0, so every level appears in the output even without
    /// findings. Levels found in results but not defined by the profile are added as they come.
    /// Only enabled root groups are counted. A p_report_min_severity that is missing or not an
    /// integer becomes -1.
    /// </summary>
    private void PrintResult()
    {
        var severityCount = _engine.LoadedProfile.Severities.Levels.ToDictionary(
            severity => severity.Level,
            _ => 0
        );

        var severities = _engine.LoadedProfile.Severities.Levels.ToDictionary(
            severity => severity.Level,
            severity => severity
        );
        var minSeverity = int.TryParse(_engine.GetVariable<string>("p_report_min_severity", string.Empty), out var minSeverityParsed) ? minSeverityParsed : -1;
        
        foreach (var rootComposite in _engine.LoadedProfile.GetRootGroups(true))
        {
            if (!rootComposite.IsEnabled)
            {
                continue;
            }

            foreach (var severity in _engine.Reporting.GetGroupResults(rootComposite.Guid))
            {
                if (severity.Level < minSeverity)
                {
                    continue;
                }
                severityCount.TryAdd(severity.Level, 0);
                severityCount[severity.Level] += severity.Counter;
            }
        }

        // Example output: "Results:0:3;1:0;2:5;", a level-to-count list that always ends with ';'.
        var resultInformation = string.Join(';', 
            severityCount.Select(severity => severity.Key + ":" + severity.Value)) + ";";
        Console.WriteLine("Results:" + resultInformation);

        // Three parts separated by '|': name:count pairs (the level number when the profile
        // defines no name), the colours in the same order, then the success colour. The configured
        // override is used when set, otherwise the profile's default colour.
        var resultWithLocalizedInformation = string.Join(';', severityCount.Select(
            severity => (severities.TryGetValue(severity.Key, out var level) ? (object)level.Name : severity.Key) + ":" + severity.Value));
        resultWithLocalizedInformation += "|";
        resultWithLocalizedInformation += string.Join(';', 
            severityCount.Select(severity => severities.TryGetValue(severity.Key, out var level) ? (object)level.Color : string.Empty));
        resultWithLocalizedInformation += "|" + (string.IsNullOrEmpty(_engine.Configuration.OverrideSuccessColor) ? _engine.LoadedProfile.Severities.DefaultColor : _engine.Configuration.OverrideSuccessColor );
        Console.WriteLine("L10NResults:" + resultWithLocalizedInformation);
        
        // Extended mode prints one "Rule:" line per activity name with findings at or above the
        // minimum severity. It then prints the path of the first descriptions.xml file entry that
        // matches the application format or whose profile attribute occurs in the loaded profile
        // path.
        if (_extendedResultsReporting)
        {
            
            var ruleResults = new Dictionary<string, int[]>();
            
            GetDetails(ruleResults);
            
            foreach (var result in ruleResults) {
                if(result.Value[1] >= minSeverity)
                {
                    Console.WriteLine("Rule:"+ result.Key + "|Findings:" + result.Value[0]  + "|SeverityLevel:" + result.Value[1] + "|SeverityName:" + _engine.LoadedProfile.GetSeverity(result.Value[1]).Name);                
                }
            }         

            try
            {
                var resourcesFolder = Path.Combine(_engine.Configuration.ConfigPath, "Resources");

                var descriptionsXDoc = new XmlDocument();
                descriptionsXDoc.Load(Path.Combine(resourcesFolder, "descriptions.xml"));

                var loadedProfilePath = _engine.LoadedProfile.Path ?? string.Empty;
                var descriptionFileNode = descriptionsXDoc
                    .SelectNodes("//file")?
                    .OfType<XmlElement>()
                    .FirstOrDefault(fileNode =>
                        (fileNode.HasAttribute("format") && fileNode.GetAttribute("format") == _applicationFormat)
                        || loadedProfilePath.Contains(fileNode.GetAttribute("profile"), StringComparison.Ordinal));

                if (descriptionFileNode != null)
                {
                    Console.WriteLine("Descriptions:" +
                                      Path.Combine(resourcesFolder, descriptionFileNode.InnerText));
                }
            }
            catch (Exception exception)
            {
                // A missing or unreadable descriptions.xml becomes an "Error:" line instead of
                // ending result output.
                Console.WriteLine("Error: Could not load descriptions.xml - " + exception.Message);
            }
        }
    }


    /// <summary>
    /// Always ends output with the "***" line, even when the report path cannot be built. The
    /// ReportZip line depends only on the console compression setting, not on the r_compress_to_zip
    /// engine variable.
    /// </summary>
    private void PrintReportLink()
    {
        try
        {
            Console.WriteLine("Report:" + Path.Combine(_engine.Reporting.ReportFolder, _engine.Reporting.HtmlReportFileName));
        }
        catch (Exception exception)
        {
            _logger.LogDebug(exception, "Unable to output report path.");
        }

        if (_isCompressReportsToZip)
        {
            try
            {
                Console.WriteLine("ReportZip:" + _engine.GetVariable<string>("r_report_zip_file", string.Empty));
            }
            catch (Exception exception)
            {
                _logger.LogDebug(exception, "Unable to output report ZIP Path");
            }
        }

        // When copying the profile into the report is turned off, the profile.xml that
        // finalization placed in the report subfolder is removed afterwards.
        if (!_copyProfileToReport)
        {
            var copiedProfilePath = Path.Combine(_engine.Reporting.ReportSubFolder, "profile.xml");

            if (File.Exists(copiedProfilePath))
            {
                try
                {
                    File.Delete(copiedProfilePath);
                }
                catch { }
            }
        }

        Console.WriteLine("***");
    }
    
    /// <summary>
    /// Walks the root groups without unpacking condition trees and collects, per activity name, a
    /// two-element array: [0] the summed findings and [1] the severity.
    /// </summary>
    private void GetDetails(Dictionary<string, int[]> details)
    {

        foreach (var item in _engine.LoadedProfile.GetRootGroups(unpackConditionTrees: false))
        {
                GetDetails(item, details);
        }
    }

    /// <summary>
    /// Recurses through composite items down to activities. Invisible activities and those with no
    /// findings are skipped. Activities sharing a name add their findings together, and the
    /// severity of the last one visited is kept. Errors for one activity are logged at debug level
    /// and do not stop the walk.
    /// </summary>
    private void GetDetails(IWorkflowCompositeItem comp, Dictionary<string, int[]> details)
    {
        if (comp is IWorkflowActivity activity)
        {
            try
            {
                if (!activity.IsVisible)
                    return;

                var result = _engine.Reporting.GetActivityResult(activity.Guid);
                if (result.FindingsCounter <= 0)
                    return;

                if (!details.TryGetValue(activity.Name, out var findingsAndSeverity))
                {
                    findingsAndSeverity = new int[2];
                    details[activity.Name] = findingsAndSeverity;
                }

                findingsAndSeverity[0] += result.FindingsCounter;
                findingsAndSeverity[1] = activity.Severity;
            }
            catch(Exception exception)
            {
                _logger.LogDebug(exception, "Unable to get details for activity '{guid}'.", activity.Guid);
            }
        }
        else
        {
            foreach (var item in comp.Children)
            {
                if (item is IWorkflowCompositeItem combinedItemElement)
                {
                    GetDetails(combinedItemElement, details);
                }
            }
        }
    }

    /// <summary>
    /// The engine is disposed first, then the worker and the progress timer.
    /// </summary>
    public void Dispose()
    {
        _engine.Dispose();
        _backgroundWorker.Dispose();
        _progressTimer.Dispose();
    }
}
