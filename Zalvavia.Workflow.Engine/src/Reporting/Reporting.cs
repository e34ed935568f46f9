/*
 * Collects the results of one workflow run into a ReportContext and writes them out as report
 * files. Initialize reads the loaded profile and engine variables to build a flat list of report
 * structures, the context attributes and the output folder. The Add, Update and panel methods then
 * attach findings, infos, attributes and custom panels while holding the shared reader-writer
 * lock. Save computes finding counts, serializes the main report and its sub-reports to XML, may
 * persist them through the report storage, and renders HTML with XSLT. FinalizeReport then handles
 * PDF output, XML cleanup, a profile copy and zipping, and RestoreReport refills an initialized
 * context from a saved XML report.
 */
using System.Collections.Immutable;
using System.ComponentModel.DataAnnotations;
using System.Configuration;
using System.Globalization;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.Xsl;
using System.Xml.XPath;
using Zalvavia.JobManagementServices.Report.Contracts;
using Zalvavia.JobManagementServices.Report.Contracts.Utils;
using Zalvavia.JobManagementServices.Report.Contracts.XmlReport;
using Zalvavia.JobManagementServices.Report.Contracts.XmlSubReport;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Common.Configuration;
using static Zalvavia.Workflow.Common.IO;
using Zalvavia.Workflow.Engine.Extensions;
using Zalvavia.Workflow.Engine.Profiles;
using Microsoft.Extensions.Logging;
using Zalvavia.Workflow.Engine.Reporting.ReportStorage;
using IWorkflowItem = Zalvavia.Workflow.Engine.Profiles.IWorkflowItem;
using IWorkflowActivity = Zalvavia.Workflow.Engine.Profiles.IWorkflowActivity;
using IActivityResult = Zalvavia.Workflow.Engine.ExtensionContracts.v1.IActivityResult;

namespace Zalvavia.Workflow.Engine.Reporting;

/// <summary>
/// Provides all features to generate reports by adding rule findings, adding context variables, creating
/// export files and external reports.
/// </summary>
public class Reporting : ReportingBase
{
    /// <summary>
    /// Name of the subfolder under the report folder that holds sub-reports, the profile copy and
    /// other attached files; Initialize, Save and FinalizeReport all build paths with it.
    /// </summary>
    public const string FilesDirectory = "files";
    /// <summary>
    /// File name of the profile copy written into the files subfolder; FinalizeReport keeps XML
    /// files whose path ends with this name when it deletes raw XML reports.
    /// </summary>
    public const string ProfileInReportDirectoryName = "profile.xml";

    /// <summary>
    /// Shared by RestoreReport to turn a saved report XML back into a Report object.
    /// </summary>
    private static readonly XmlSerializer ReportSerializer = new(typeof(Report));
    /// <summary>
    /// Context attributes that RestoreReport does not copy back from a saved report, so the values
    /// the current run sets stay in place; of these, only the UTC creation time is read, to restore
    /// the start time.
    /// </summary>
    private static readonly ImmutableHashSet<string> AttributesToSkipOnReportRestore = ImmutableHashSet.Create(
        "__I18N_RPT_JOB_ID",
        "__I18N_RPT_DATETIME_UTC",
        "__I18N_RPT_DATETIME",
        "__I18N_RPT_PROFILESTATUS",
        "__I18N_RPT_PROFILE",
        "__I18N_RPT_USERNAME",
        "__I18N_RPT_SEQUENCE",
        "__I18N_RPT_APP_PATH",
        "__I18N_RPT_APPLICATION",
        "__I18N_RPT_RUNTIME",
        "__I18N_RPT_HEADER_DESCRIPTION",
        "__I18N_RPT_COPYRIGHT",
        "__I18N_RPT_LOGO_BASE64",
        "__I18N_RPT_FOLD_ALL",
        "__I18N_RPT_UNFOLD_ALL",
        "__I18N_RPT_TABLE_OF_CONTENT",
        "__I18N_RPT_ADMINISTRATIVE_INFORMATION",
        "__I18N_RPT_GROUPED_APPLICATION",
        "__I18N_RPT_GENERAL_INFORMATION",
        "__I18N_RPT_STRUCTURED_OVERVIEW",
        "__I18N_RPT_DETAILS",
        "__I18N_RPT_ADDITIONAL_INFORMATION",
        "__I18N_RPT_OVERVIEW_START",
        "__I18N_RPT_OVERVIEW_END",
        "__I18N_RPT_SKIPPED",
        "__I18N_RPT_APPENDIX");

    /// <summary>
    /// Stylesheet used when p_report_stylesheet_main is not set; the sub-report stylesheet name is
    /// derived from whichever main name is used by replacing ".xslt" with "_SubReport.xslt".
    /// </summary>
    private const string DefaultReportStyleSheet = "eValidator5Workflow_Modern.xslt";

    /// <summary>
    /// Report name that GetReportXml treats like an empty name, returning the main report.
    /// </summary>
    private const string MainReportIdentifier = "__I18N_REPORTNAME_MAIN";

    private readonly ZipUnzip _zipUnzip;
    private readonly TimeProvider _timeProvider;
    /// <summary>
    /// Check structures keyed by activity GUID, filled by GetReportStructures; AddFindingInternal
    /// looks up the target check here and appends findings to the stored structure object, which is
    /// the same instance held in the context's structure list after Initialize.
    /// </summary>
    private readonly Dictionary<string, ReportStructure> _checks = new();
    /// <summary>
    /// Custom panels keyed by panel id, child panels included; only panels without a parent id are
    /// written into the "panels" context attribute, so children reach the report through their
    /// parent.
    /// </summary>
    private readonly Dictionary<string, ReportPanel> _customPanels = new();

    /// <summary>
    /// Last non-empty key seen by StoreAsAttribute; a later admin row with an empty key appends its
    /// value under this key, so a value spread over several rows ends up in one attribute.
    /// </summary>
    private string? _tempLastAttributeKey;

    /// <summary>
    /// Text stripped from finding subjects and details by CutOffPathInfo, read from
    /// r_cut_off_text_from_findings on first use; the Lazy defers the engine lookup until a finding
    /// is actually processed.
    /// </summary>
    private Lazy<string?> _cutOff;

    private string AppName { get; set; } = string.Empty;
    private ReportContext? _context;
    /// <summary>
    /// UTC time of Initialize, or the restored creation time after RestoreReport; Save subtracts it
    /// from the current time to fill the runtime in milliseconds.
    /// </summary>
    private DateTimeOffset _startTime;
    /// <summary>
    /// True only when both the pool URL and the pool path are set; MakeUrl then rewrites local
    /// paths under the pool path into URLs, and otherwise it returns paths unchanged.
    /// </summary>
    private bool _useAppPoolUrl;
    private string _poolUrl = string.Empty;
    private string _poolPath = string.Empty;
    private string _reportPrefix = string.Empty;
    private string? _applicationPath = string.Empty;
    private string? _sequence = string.Empty;
    private string _reportTitle = string.Empty;
    private string _reportDescription = string.Empty;

    private string CutOff => _cutOff.Value!;

    /// <summary>
    /// Initializes a new instance of the <see cref="Reporting" /> class.
    /// </summary>
    public Reporting(ILogger<Reporting> logger,
        IEngineContainer engine,
        ZipUnzip zipUnzip,
        IReportStorageFactory? reportStorageFactory,
        TimeProvider timeProvider)
        : base(logger, engine, reportStorageFactory)
    {
        _zipUnzip = zipUnzip;
        _timeProvider = timeProvider;

        // Created here so CutOff has a value even before Initialize; Initialize creates a fresh
        // Lazy, so the variable is read again for each new report instead of reusing a cached
        // value.
        _cutOff = new Lazy<string?>(() => Engine.GetVariable("r_cut_off_text_from_findings", string.Empty));
    }


    /// <summary>
    /// Initializes a new report if the evaluation requires a report to be generated.
    /// </summary>
    public override void Initialize()
    {
        // Initialize rebuilds all per-report state, so it holds the write lock for the whole
        // setup; the report folder it picks is reused by Save, GetMainReportFilePath and
        // FinalizeReport.
        Lock.EnterWriteLock();

        try
        {
            _startTime = _timeProvider.GetUtcNow();
            IProfile? loadedProfile = Engine.LoadedProfile;
            if (loadedProfile is null)
            {
                // Everything below depends on the profile's groups, severities and path, so a
                // missing profile stops initialization.
                throw new("Unable to initialize report without a loaded profile");
            }

            // Flattens each root group into the structure list; index is passed by reference and
            // bumped after each root group, so root groups get consecutive indexes 0, 1, 2 while
            // their children are numbered inside GetReportStructures.
            var reportStructures = new List<ReportStructure>();
            int index = 0;
            foreach (IWorkflowCompositeItem group in loadedProfile.GetRootGroups(false))
            {
                GetReportStructures(ref reportStructures, _checks, group, null, ref index);
                index++;
            }

            // A missing or non-numeric r_user_id becomes null rather than failing.
            var userId = int.TryParse(Engine.GetVariable("r_user_id", string.Empty), out int uid) ? uid : (int?)null;
            var translationContext = Engine.Configuration.Context == Context.Automator ? "Automator" : "EValidator";
            var jobId = Engine.GetVariable("r_job_id", string.Empty);

            // A non-empty configured success color overrides the profile's default color for
            // ResultOkColor; an empty override falls back to the profile.
            string? overrideSuccessColor = Engine.Configuration.OverrideSuccessColor;
            _context = new ReportContext
            {
                JobId = jobId,
                TranslationContext = translationContext,
                TranslationRevision = GetLocalizationRevision(translationContext),
                UserId = userId,
                ResultOkColor = string.IsNullOrEmpty(overrideSuccessColor) ? loadedProfile.Severities.DefaultColor : overrideSuccessColor,
                Severities = loadedProfile.Severities.Levels.Select(severity =>
                    new Zalvavia.JobManagementServices.Report.Contracts.ReportSeverity
                    {
                        Color = severity.Color,
                        Level = severity.Level,
                        Name = severity.I18N
                    })
                    .ToList(),
                ReportStructures = reportStructures
            };

            // Application path and sequence come from engine variables. For profiles listed by
            // file name in ProfilesWhichUseOriginalAppPathInReport the path is swapped for
            // r_app_path_original, with names matched regardless of case. Any failure in that
            // check is logged at debug level and the path read first is kept.
            _applicationPath = Engine.GetVariable<string>("r_app_path");
            _sequence = Engine.GetVariable<string>("r_app_sequence");
            try
            {
                string profileFileNameLower = new FileInfo(Engine.LoadedProfile.Path).Name;
                foreach (string singleProfileName in Engine.Configuration.ProfilesWhichUseOriginalAppPathInReport)
                {
                    if (profileFileNameLower.Equals(singleProfileName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        _applicationPath = Engine.GetVariable<string>("r_app_path_original");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogDebug(ex, "Failed to check 'use_original_app_path_in_report' setting.");
            }

            _cutOff = new Lazy<string?>(() => Engine.GetVariable("r_cut_off_text_from_findings", string.Empty));
            _poolUrl = Engine.GetVariable("r_app_pool_url", string.Empty);
            _poolPath = Engine.GetVariable("r_app_pool_path", string.Empty);
            _useAppPoolUrl = !string.IsNullOrEmpty(_poolUrl) && !string.IsNullOrEmpty(_poolPath);

            _reportPrefix = Engine.Configuration.ReportPrefix;
            // A non-empty p_report_name from the profile overrides the configured prefix; the
            // prefix names the XML, HTML and ZIP files, e.g. prefix "result" gives result.xml and
            // result.html.
            string profileReportPrefix = Engine.GetVariable("p_report_name", string.Empty);
            if (!string.IsNullOrEmpty(profileReportPrefix))
            {
                _reportPrefix = profileReportPrefix;
            }

            _reportTitle = Engine.GetVariable("p_report_title", string.Empty);
            _reportDescription = Engine.GetVariable("p_report_description", string.Empty);

            XmlReportFileName = _reportPrefix + ".xml";
            HtmlReportFileName = _reportPrefix + ".html";

            // Local copy of the sequence, which the app-name step below may clear; the field
            // _sequence stays unchanged for GetOptimizedSequenceList.
            string appSequence = _sequence;

            _context.CreatedUtc = _timeProvider.GetUtcNow().DateTime;
            _context.JobId = jobId;
            // The per-client license text is only used when the license allows OEM clients;
            // otherwise, or when that text is empty, the license info text is shown.
            string strLicenseText = Engine.GetVariable("r_clients_license_text_for_report", string.Empty);
            if (Engine.License.MaxOemClients <= 0)
            {
                strLicenseText = string.Empty;
            }

            _context.Profile = Path.GetFileName(Engine.LoadedProfile.Path);
            _context.SetAttribute("__I18N_RPT_PROFILE_PATH", new[] { Engine.LoadedProfile.Path });
            _context.SetAttribute("system_version", new[] { Engine.Configuration.SystemVersion });
            _context.SetAttribute("config_package_version", new[] { Engine.Configuration.ConfigPackageVersion });
            _context.SetAttribute("__I18N_RPT_LICENSETEXT",
                new[] { string.IsNullOrEmpty(strLicenseText) ? Engine.License.LicenseInfoText : strLicenseText });

            // ReportFolder grows step by step: the configured report root, then the application
            // name, then the sequence, then an optional time or job folder.
            ReportFolder = Engine.GetVariable<string>("r_report_path");

            //Project Report
            if (Engine.LoadedProfile.Format.Equals("None"))
            {
                // For the project-report format "None" the folder is named after r_app_name, made
                // safe for URLs with underscores and trimmed.
                AppName = Engine.GetVariable<string>("r_app_name");
                ReportFolder = Path.Combine(ReportFolder, MakeValidFileOrFolderNameForUrl(AppName, "_").Trim());
            }
            else
            {
                // Otherwise the app name is the last segment of the application path, after one
                // trailing separator is dropped; for example apps\Demo\ gives Demo.
                AppName = _applicationPath;

                if (AppName.EndsWith(Path.DirectorySeparatorChar))
                    AppName = AppName[..^1];

                AppName = AppName[(AppName.LastIndexOf(Path.DirectorySeparatorChar) + 1)..];

                // A path that is only a drive root such as D:\ leaves an empty name or one ending
                // in ':'. The sequence then becomes the app name and appSequence is cleared, so no
                // second sequence folder is added below.
                if (string.IsNullOrEmpty(AppName) || AppName.EndsWith(':'))
                {
                    if (!string.IsNullOrEmpty(appSequence))
                    {
                        AppName = appSequence;
                        appSequence = string.Empty;
                    }
                }

                ReportFolder = Path.Combine(ReportFolder, MakeValidFileOrFolderNameForUrl(AppName, "_"));

                // File, folder and PDF counts plus total size end up as context attributes; they
                // stay zero when neither branch below applies or when enumeration fails.
                int fileCounter = 0, folderCounter = 0, pdfCounter = 0;
                double totalFileSize = 0;

                string singleFileResourceName = Engine.GetVariable("r_app_single_file", string.Empty);

                // count all files for sequence based applications
                if (Directory.Exists(_applicationPath)
                    && !Engine.LoadedProfile.Format.Equals("File"))
                {
                    // For folder-based formats everything under the application path joined with
                    // the original sequence is counted recursively. A file whose size cannot be
                    // read is logged and still counted, and a name ending in "pdf" in any letter
                    // case counts as a PDF.
                    try
                    {
                        var dirInfoApplication = new DirectoryInfo(Path.Combine(_applicationPath!, _sequence!));
                        folderCounter += IO.EnumerateDirectories(dirInfoApplication.FullName, "*", SearchOption.AllDirectories, null, Logger).Count();
                        IEnumerable<string> fileNameList = IO.EnumerateFiles(dirInfoApplication.FullName, "*", SearchOption.AllDirectories, null, Logger);
                        foreach (string file in fileNameList)
                        {
                            fileCounter++;
                            try
                            {
                                totalFileSize += new FileInfo(file).Length;
                            }
                            catch (Exception ex)
                            {
                                Logger.LogError(ex, Engine.Localization.Get("__I18N_REPORT_EXCEPTION"));
                            }

                            if (file.EndsWith("pdf", StringComparison.InvariantCultureIgnoreCase))
                                pdfCounter++;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError(ex, Engine.Localization.Get("__I18N_REPORT_EXCEPTION"));
                    }
                }
                else
                // analyze single file
                if (File.Exists(singleFileResourceName)
                    && Engine.LoadedProfile.Format.Equals("File"))
                {
                    // For the File format only the single resource named by r_app_single_file is
                    // counted, and only when it exists.
                    fileCounter = 1;
                    try
                    {
                        totalFileSize += new FileInfo(singleFileResourceName).Length;
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError(ex, Engine.Localization.Get("__I18N_REPORT_EXCEPTION"));
                    }

                    if (singleFileResourceName.EndsWith("pdf", StringComparison.InvariantCultureIgnoreCase))
                        pdfCounter++;
                }

                _context.SetAttribute("__I18N_RPT_TOTAL_FILES", new[] { fileCounter.ToString() });
                _context.SetAttribute("__I18N_RPT_TOTAL_FOLDERS", new[] { folderCounter.ToString() });
                // Bytes are shown in MiB with two decimals, e.g. 5,242,880 bytes gives 5.00, with
                // the decimal separator of the current culture.
                _context.SetAttribute("__I18N_RPT_TOTAL_SIZE", new[] { (totalFileSize / (1024 * 1024)).ToString("#0.00") });
                // The PDF count attribute is only set when PDF info is enabled and at least one
                // PDF was found.
                if (Engine.GetVariable("p_report_show_pdf_info", true))
                {
                    if (pdfCounter > 0)
                    {
                        _context.SetAttribute("__I18N_RPT_TOTAL_PDF_FILES", new[] { pdfCounter.ToString() });
                    }
                }
            }

            // reportFolderRoot is the folder before the sequence and time parts; it is later
            // swapped for the pool URL to build the web address of the HTML report.
            string reportFolderRoot = ReportFolder;
            // When appSequence is empty, either because there is no sequence or because it became
            // the app name, the context shows "n/a" and no sequence folder is added.
            if (!string.IsNullOrEmpty(appSequence))
            {
                _context.Sequence = appSequence;
                ReportFolder = Path.Combine(ReportFolder,
                    MakeValidFileOrFolderNameForUrl(appSequence, "_"));
            }
            else
            {
                _context.Sequence = "n/a";
            }

            // With r_create_datetime_folder set, p_report_folder_mode picks the last folder level:
            // "ticks" uses local time ticks, "jobid" the job id with ticks as fallback, "seconds"
            // a timestamp in the pattern yyyy-MM-dd--HH-mm-ss, and any other value that timestamp
            // plus "-" and a random number from 0 to 999.
            if (Engine.GetVariable("r_create_datetime_folder", false))
            {
                switch (Engine.GetVariable("p_report_folder_mode", string.Empty).ToLowerInvariant())
                {
                    case "ticks":
                        ReportFolder = Path.Combine(ReportFolder, _timeProvider.GetLocalNow().Ticks.ToString());
                        break;

                    case "jobid":
                        ReportFolder = Path.Combine(ReportFolder, Engine.GetVariable("r_job_id", _timeProvider.GetLocalNow().Ticks.ToString()));
                        break;

                    case "seconds":
                        ReportFolder = Path.Combine(ReportFolder, _timeProvider.GetLocalNow().ToString("yyyy-MM-dd--HH-mm-ss"));
                        break;

                    default:
                        ReportFolder = Path.Combine(ReportFolder, _timeProvider.GetLocalNow().ToString("yyyy-MM-dd--HH-mm-ss") + "-" + Random.Shared.Next(0, 1000));
                        break;
                }
            }

            // The final folder is written back to engine variables, once plain and once with a
            // trailing separator, for use by later activities.
            _context.ReportPath = ReportFolder;
            Engine.SetVariable("r_report_path", ReportFolder);
            Engine.SetVariable("r_report_path_backslash", ReportFolder + Path.DirectorySeparatorChar);

            // slash/backslash path
            string webPathFix = ReportFolder.Replace(reportFolderRoot, Engine.GetVariable("r_report_pool_url", string.Empty));
            // The root part of the folder is replaced with r_report_pool_url and backslashes
            // become slashes; e.g. root R\App, folder R\App\0001 and pool URL U give U/0001/
            // followed by the HTML file name, stored back into r_report_pool_url. An empty pool
            // URL leaves a path starting with a slash.
            webPathFix = webPathFix.Replace("\\", "/");
            Engine.SetVariable("r_report_pool_url", webPathFix + "/" + HtmlReportFileName);

            //Create directory structure with files folder
            ReportSubFolder = Path.Combine(ReportFolder, FilesDirectory);
            // Folder creation failures are only logged; if the folder still does not exist,
            // Initialize returns early with ReportSubFolder set but not created.
            if (!Directory.Exists(ReportFolder))
            {
                try
                {
                    Directory.CreateDirectory(ReportFolder);
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, Engine.Localization.Get("__I18N_REPORT_EXCEPTION"));
                }
            }

            if (!Directory.Exists(ReportFolder))
                return;

            if (!Directory.Exists(ReportSubFolder))
            {
                try
                {
                    Directory.CreateDirectory(ReportSubFolder);
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, Engine.Localization.Get("__I18N_REPORT_EXCEPTION"));
                }
            }
        }
        finally
        {
            Lock.ExitWriteLock();
        }
    }

    /// <summary>
    /// Asks the report storage for the current translation revision of the given context; without a
    /// storage the revision is 1.
    /// </summary>
    private int GetLocalizationRevision(string translationContext)
    {
        return ReportStorage?.GetCurrentRevision(translationContext) ?? 1;
    }

    /// <inheritdoc />
    public override void RestoreReport(string reportDirectory)
    {
        // RestoreReport adds to the context that Initialize built rather than creating one, so
        // Initialize must run first.
        if (_context is null)
        {
            throw new ReportingNotInitializedException(
                "Restoring a report is only possible, if reporting was already initialized.");
        }

        Lock.EnterWriteLock();

        try
        {
            // The XML report is read under the current XmlReportFileName, so the prefix computed
            // by Initialize must match the one used when the report was saved.
            var reportFile = Path.Combine(reportDirectory, XmlReportFileName);
            XDocument reportXml = XDocument.Load(reportFile);
            using XmlReader reader = reportXml.CreateReader();
            var serializedReport = (Report)ReportSerializer.Deserialize(reader)!;

            // Empty context values are skipped. Other values are split on commas into the
            // attribute's value list, so a stored "a,b" becomes two values, and a single value
            // that contains a comma is split as well.
            foreach (ReportContextItem contextItem in serializedReport.Context.Where(item => !string.IsNullOrEmpty(item.Value)))
            {
                if (AttributesToSkipOnReportRestore.Contains(contextItem.I18N))
                {
                    // The saved UTC creation time is parsed assuming UTC and used as both
                    // CreatedUtc and start time, so the runtime computed on the next Save spans
                    // from the original run.
                    if (contextItem.I18N is "__I18N_RPT_DATETIME_UTC" && DateTimeOffset.TryParse(contextItem.Value, null, DateTimeStyles.AssumeUniversal, out var createdUtc))
                    {
                        _context.CreatedUtc = createdUtc.DateTime;
                        _startTime = createdUtc;
                    }
                    continue;
                }

                _context.SetAttribute(contextItem.I18N, contextItem.Value.Split(','));
            }

            // Only panel elements directly under the root are read; each is stored under its id,
            // replacing any panel with the same id that was added before the restore.
            var panels = reportXml.XPathSelectElements("/*/panel").ToList();
            foreach (XElement panel in panels)
            {
                // this restores _customPanels
                var reportPanel = new ReportPanel(_customPanels, null, panel, null, null, null);
                _customPanels[reportPanel.Id] = reportPanel;
            }

            // Groups are walked recursively to restore completed flags and findings into the
            // structures Initialize built from the current profile.
            foreach (ReportGroup reportGroup in serializedReport.Groups)
            {
                ReadXmlReportGroup(reportGroup);
            }
        }
        finally
        {
            Lock.ExitWriteLock();
        }
    }

    /// <summary>
    /// Marks a restored group and its checks completed, restores each check's findings and recurses
    /// into subgroups. When the count rebuilt from the subjects differs from the count stored in
    /// the XML, a filler finding with empty subject and detail carries the difference; e.g. a
    /// stored count of 5 with 3 restored gives a filler of 2, so the summed total stays 5.
    /// </summary>
    private void ReadXmlReportGroup(ReportGroup xmlReportGroup)
    {
        if (xmlReportGroup.Completed)
        {
            MarkAsCompletedInternal(xmlReportGroup.Id);
        }

        foreach (var element in xmlReportGroup.Elements)
        {
            if (element is ReportCheck xmlReportCheck)
            {
                if (xmlReportCheck.Completed)
                {
                    MarkAsCompletedInternal(xmlReportCheck.Id);
                }

                var serializedFindingCount = xmlReportCheck.Findings.Subjects.Sum(
                    reportSubject => RestoreReportFinding(xmlReportCheck.Id, reportSubject));

                if (serializedFindingCount != xmlReportCheck.Findings.DeserializedCount)
                {
                    ReportStructure? reportStructureItem = GetReportStructureItem(xmlReportCheck.Id);
                    if (reportStructureItem is null)
                    {
                        Logger.LogWarning("Activity '{activityId}' not found in the report context",
                            xmlReportCheck.Id);
                        continue;
                    }

                    reportStructureItem.Findings.Add(new ReportFinding
                    {
                        Subject = string.Empty,
                        Detail = string.Empty,
                        Count = xmlReportCheck.Findings.DeserializedCount - serializedFindingCount
                    });
                }
            }
            else if (element is ReportGroup xmlReportSubGroup)
            {
                ReadXmlReportGroup(xmlReportSubGroup);
            }
        }
    }

    /// <summary>
    /// Rebuilds one subject's findings for a check and returns their summed count. Each stored
    /// finding becomes one string: its attributes joined as name=value inside an &lt;fx&gt;
    /// wrapper, followed by the trimmed inner XML, e.g. attributes a="1" and b="2" with inner text
    /// T give &lt;fx&gt;a=1,b=2&lt;/fx&gt;T. Info subjects count 0 per finding and others 1;
    /// unknown activities and any parse error return 0 after a warning.
    /// </summary>
    private int RestoreReportFinding(string activityId, ReportSubject reportSubject)
    {
        try
        {
            var findings = new List<ReportFinding>();

            // retrieves findings as XElement from XmlReportCheck with all attributes and inner XML as a single string.
            // later, addFinding() will parse the attributes and inner XML again, remove wrapper XElements and give it to addFindingInternal()
            var serializedFindings = new List<string>();
            foreach (XElement findingXml in reportSubject.SerializableFindings)
            {
                var attributeText = string.Join(",", findingXml.Attributes().Select(a => a.Name + "=" + a.Value));
                if (!string.IsNullOrEmpty(attributeText))
                {
                    attributeText = "<fx>" + attributeText + "</fx>";
                }
                var reader = findingXml.CreateReader();
                reader.MoveToContent();
                serializedFindings.Add(attributeText + reader.ReadInnerXml().Trim());
            }

            // All findings of a subject share the subject's details text as their Subject.
            findings.AddRange(serializedFindings.Select(findingDetail => new ReportFinding
            {
                Subject = reportSubject.Details,
                Detail = findingDetail,
                Count = reportSubject.IsInfo ? 0 : 1
            }));
            
            ReportStructure? reportStructureItem = GetReportStructureItem(activityId);
            if (reportStructureItem is null)
            {
                Logger.LogWarning("Activity '{activityId}' not found in the report context", activityId);
                return 0;
            }
            reportStructureItem.Findings.AddRange(findings);
            return findings.Sum(f => f.Count);
        }
        catch (Exception e)
        {
            Logger.LogWarning(e, "Could not restore finding for activity '{activity}' with title '{title}' and data '{data}' in report context", 
                activityId, reportSubject.Details, string.Join("|", reportSubject.SerializableFindings));
            return 0;
        }
    }
    
    /// <summary>
    /// Returns the hierarchical representation as a flat list.
    /// </summary>
    /// <param name="checks"></param>
    /// <param name="group"> </param>
    /// <param name="reportStructures"> </param>
    /// <param name="parentId"> </param>
    /// <param name="index"></param>
    /// <param name="selectOnlyInvisibleOrDisabled"></param>
    private void GetReportStructures(ref List<ReportStructure> reportStructures, Dictionary<string, ReportStructure> checks, IWorkflowCompositeItem group, string? parentId, ref int index, bool selectOnlyInvisibleOrDisabled = false)
    {
        // Flattens a group tree into report structures in display order. A condition is not
        // emitted: its children are attached to the nearest non-condition ancestor and continue
        // numbering on the caller's counter, so they read as direct members of that ancestor.
        // Other groups are added with the given ParentId and number their own children from 0.
        IWorkflowCompositeItem? parent = group;
        var conditionDecomposed = false;
        if (group is WorkflowCondition)
        {
            while (parent is WorkflowCondition)
            {
                parent = parent.Parent;
            }

            conditionDecomposed = true;
        }
        else
        {
            // In the hidden-items pass a hidden or disabled group switches the filter off for
            // itself and everything below it, so the whole subtree is collected; visible, enabled
            // groups are not added but are still searched.
            if (selectOnlyInvisibleOrDisabled && (!group.IsVisible || !group.IsEnabled))
            {
                selectOnlyInvisibleOrDisabled = false;
            }

            if (!selectOnlyInvisibleOrDisabled)
            {
                reportStructures.Add(new ReportStructure
                {
                    Type = StructureType.Group,
                    OriginalItemId = group.OriginalGuid != group.Guid ? group.OriginalGuid : string.Empty,
                    ItemId = group.Guid,
                    ItemName = group.Name,
                    ParentId = parentId,
                    Index = index,
                    Completed = false,
                    ShowInSummary = group.ShowInSummary
                });
            }
        }

        var i = 0;
        // currentIndex aliases either the caller's counter (inside a condition) or the local one,
        // so both the increment on checks and the one after a subgroup move the right counter.
        ref int currentIndex = ref (conditionDecomposed ? ref index : ref i);
        // Children are ordered by the numeric last segment of their Id; ids that do not parse sort
        // first as -1.
        foreach (IWorkflowItem item in group.Children.OrderBy(TryParseId))
        {
            if (item is IWorkflowActivity check)
            {
                // In the hidden-items pass visible and enabled checks are skipped.
                if (selectOnlyInvisibleOrDisabled && check.IsVisible && check.IsEnabled)
                {
                    continue;
                }

                var structure = new ReportStructure
                {
                    Type = StructureType.Check,
                    OriginalItemId = check.OriginalGuid != check.Guid ? check.OriginalGuid : string.Empty,
                    ItemId = check.Guid,
                    ItemName = check.Name,
                    ParentId = parent?.Guid,
                    Index = currentIndex++,
                    Completed = false,
                    Severity = check.Severity
                };
                reportStructures.Add(structure);
                // The dictionary entry is overwritten when a GUID is seen again, so the last
                // structure built for a check is the one AddFindingInternal finds.
                checks[check.Guid] = structure;
            }
            else if (item is IWorkflowCompositeItem childGroup)
            {
                // A child group gets parent's GUID as ParentId, which for a condition is the
                // nearest non-condition ancestor; the counter is bumped afterwards so the next
                // sibling gets the following index.
                GetReportStructures(ref reportStructures, checks, childGroup, parent?.Guid, ref currentIndex, selectOnlyInvisibleOrDisabled);
                currentIndex++;
            }
        }
    }

    /// <summary>
    /// Returns the integer after the last dot of the item's Id, e.g. "2.10" gives 10, so children
    /// sort numerically rather than as text; a non-numeric tail is logged and gives -1.
    /// </summary>
    private int TryParseId(IWorkflowItem item)
    {
        if (int.TryParse(item.Id.Split('.').Last(), out var result))
            return result;
        Logger.LogDebug("Could not parse ID '{itemId}' for workflow item with GUID '{itemGuid}' and name '{itemName}'", item.Id,
            item.Guid, item.Name);
        return -1;
    }

    /// <inheritdoc/>
    public override void AddFinding(IWorkflowAction action, ReportFinding? detail, IParameters? modParams, string? subjectDetailsText, bool overrideActivitySubject, bool useRawText, bool allowDuplicates, params string?[] findingItems)
    {
        // When the action has a non-empty save_rule_failed_to parameter, the engine variable it
        // names is set to true before the finding is recorded; this step runs outside the lock.
        ActionParameter? checkFailedReportingProperty = action.Parameters.FirstOrDefault(parameter => parameter.Name.Equals("save_rule_failed_to"));
        if (checkFailedReportingProperty is not null and { Value: not null } && !string.IsNullOrEmpty(checkFailedReportingProperty.Value))
        {
            Engine.SetVariable(checkFailedReportingProperty.Value, true);
        }
        Lock.EnterWriteLock();

        try
        {
            // The activity's own subject, with variables resolved, is used unless it is empty or
            // overrideActivitySubject is set, in which case subjectDetailsText is used.
            string findingSubjectForReporting = ResolveSubjectText(action.ReportSubjectWrapped, modParams, subjectDetailsText, overrideActivitySubject);
            AddFindingInternal(action.Activity, detail, findingSubjectForReporting, findingItems, allowDuplicates, false, false, false, useRawText);
        }
        finally
        {
            Lock.ExitWriteLock();
        }
    }

    /// <inheritdoc/>
    public override void AddFindingPdf(IWorkflowAction action, string file, string? subjectDetailsText, bool overrideActivitySubject, params string?[] findingItems)
    {
        // Records the finding like AddFinding, without detail or parameters and with duplicate
        // suppression; for actions with a pdf parameter it also stores the activity name in the
        // baseline cache under the file path plus "/PDF?", replacing any earlier entry for that
        // key.
        AddFinding(action, null, null, subjectDetailsText, overrideActivitySubject, false, false, findingItems);
        if (action.Parameters.Any(parameter => parameter.Name == "pdf"))
            OutBaselineOptimizationCache("overwrite", file + "/PDF?", action.Activity.Name);
    }

    /// <inheritdoc/>
    public override void OutBaselineOptimizationCache(string mode, string key, string value)
    {
        // The cache is an XmlDocument kept in the r_baseline_optimization_cache engine variable
        // and created with a <root> element on first use; setting
        // r_baseline_optimization_do_not_write_cache turns writes into no-ops.
        if (Engine.GetVariable("r_baseline_optimization_do_not_write_cache", false))
        {
            return;
        }

        Lock.EnterWriteLock();

        try
        {
            // Mode "append" in any letter case always adds a new item, even for a repeated key;
            // any other mode updates the first item with the same key or adds one if none exists.
            var append = mode.Equals("append", StringComparison.InvariantCultureIgnoreCase);

            XmlDocument? doc = Engine.GetVariable("r_baseline_optimization_cache", (XmlDocument?)null);
            if (doc is null)
            {
                doc = new();
                doc.AppendChild(doc.CreateXmlDeclaration("1.0", Encoding.UTF8.HeaderName, "yes"));
                doc.AppendChild(doc.CreateElement("root"));
            }

            try
            {
                // The key is made XML-compliant first, so lookups compare the cleaned key with
                // keys that were cleaned the same way when stored.
                key = XmlHelper.MakeStringXmlCompliant(key);
                key = XmlHelper.ReplaceNonXmlChars(key);

                XmlNode? node;
                if (append)
                {
                    node = XmlHelper.Child(doc, "item", value, XmlHelper.Attr(doc, "key", key));
                    doc!.DocumentElement!.AppendChild(node);
                }
                else
                {
                    string lookupKey = key;
                    node = doc.SelectNodes("//item")?.Cast<XmlNode>().FirstOrDefault(item => item.Attributes?["key"]?.Value == lookupKey);
                    if (node is not null)
                    {
                        node.InnerText = value;
                    }
                    else
                    {
                        node = XmlHelper.Child(doc, "item", value, XmlHelper.Attr(doc, "key", key));
                        doc!.DocumentElement!.AppendChild(node);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error writing BOV cache! Possibly due to an invalid file name: '{key}'", key);
                Logger.LogError(ex, "Value was: '{value}'", value);
            }

            // The document is stored back even when writing the item failed, so a freshly created
            // cache still reaches the engine.
            Engine.SetVariable("r_baseline_optimization_cache", doc);
        }
        finally
        {
            Lock.ExitWriteLock();
        }
    }

    /// <inheritdoc/>
    public override XDocument? GetReportXml(string reportName)
    {
        // Recomputes finding counts on the live context, hence the write lock, then builds the
        // main report. An empty name or the main identifier returns the main report XML, a name
        // starting with "SubReport-" returns the matching sub-report or null, and any other name
        // returns null.
        if (_context is null)
        {
            throw new ReportingNotInitializedException(
                "Getting the report XML is only possible, if reporting was already initialized.");
        }

        Lock.EnterWriteLock();

        try
        {
            CalculateFindingCounts(_context);
            var main = string.IsNullOrEmpty(reportName) || reportName == MainReportIdentifier;
            if (main || reportName.StartsWith("SubReport-"))
            {
                Report report;
                List<SubReport> subReports;
                report = GetMainReport(out subReports, _context);
                if (main)
                {
                    return report.Serialize();
                }

                SubReport? subReport = TryGetSubReportByName(reportName, subReports);
                return subReport?.Serialize();
            }
            return null;
        }
        finally
        {
            Lock.ExitWriteLock();
        }
    }

    /// <inheritdoc/>
    public override void ClearCustomPanels()
    {
        // Removes all custom panels, restored ones included; the next count calculation then
        // writes an empty "panels" attribute.
        Lock.EnterWriteLock();
        try
        {
            _customPanels.Clear();
        }
        finally
        {
            Lock.ExitWriteLock();
        }
    }

    /// <inheritdoc/>
    public override void UpdateFinding(string ruleId, string? subjectTitle, int findingsCounterUpdate, params string?[] findingItems)
    {
        // Looks the activity up by id in the loaded profile and throws ArgumentException when it
        // is missing. The entries are added with duplicates allowed, and each non-null item
        // carries findingsCounterUpdate as its count, so one call can raise the check's total by
        // more than one.
        IWorkflowActivity? wfA = Engine.LoadedProfile?.GetActivity(ruleId);
        if (wfA is null)
        {
            throw new ArgumentException($"Unable to find activity with id '{ruleId}'.", nameof(ruleId));
        }
        Lock.EnterWriteLock();
        try
        {
            AddFindingInternal(wfA, null, subjectTitle, findingItems, allowDuplicates: true, overwrite: false, findingCount: findingsCounterUpdate);
        }
        finally
        {
            Lock.ExitWriteLock();
        }
    }

    /// <summary>
    /// Same path as AddFinding, but the entries are infos with a count of 0, so they never raise
    /// the check's finding total; the save_rule_failed_to parameter is not handled here.
    /// </summary>
    public override void AddInfo(IWorkflowAction action, ReportFinding? detail, IParameters? modParams, string? subjectDetailsText, bool overrideActivitySubject, bool useRawText, bool allowDuplicates, params string[] findingItems)
    {
        Lock.EnterWriteLock();

        try
        {
            string findingSubjectForReporting = ResolveSubjectText(action.ReportSubjectWrapped, modParams, subjectDetailsText, overrideActivitySubject);
            AddFindingInternal(action.Activity, detail, findingSubjectForReporting, findingItems, allowDuplicates, false, false, true, useRawText);
        }
        finally
        {
            Lock.ExitWriteLock();
        }
    }

    /// <inheritdoc/>
    public override void AddHyperLink(IWorkflowAction action, string? subjectText, string href, string data, string? target, bool isInfo = false)
    {
        // Resolves the subject like AddFinding, without parameters and without overriding the
        // activity subject, then adds the link.
        Lock.EnterWriteLock();

        try
        {
            AddHyperlinkFindingInternal(action.Activity, ResolveSubjectText(action.ReportSubjectWrapped, modParams: null, subjectText, overrideActivitySubject: false), href, data, target,
                isInfo);
        }
        finally
        {
            Lock.ExitWriteLock();
        }
    }

    public override void AddHyperLink(IWorkflowActivity activity, string? subjectText, string href, string data, string? target, bool isInfo = false)
    {
        Lock.EnterWriteLock();

        try
        {
            AddHyperlinkFindingInternal(activity, subjectText, href, data, target, isInfo);
        }
        finally
        {
            Lock.ExitWriteLock();
        }
    }

    /// <summary>
    /// Turns href into a pool URL when configured and adds the link data as one finding with
    /// duplicates allowed. Activities with a ReportName are left untouched, so links are only added
    /// to ordinary checks.
    /// </summary>
    private void AddHyperlinkFindingInternal(IWorkflowActivity activity, string? subjectText, string href,
        string data, string? target, bool isInfo = false)
    {
        if (string.IsNullOrEmpty(activity.ReportName))
        {
            AddFindingInternal(activity, null, subjectText, new[] { FindingHelper.GenerateLinkData(MakeUrl(href), data, target) }, true,
                false, false, isInfo);
        }
    }

    /// <inheritdoc/>
    public override void UpdateInfo(string ruleId, string? subjectTitle, params string?[] findingItems)
    {
        // Adds info entries with overwrite on, so earlier findings of the check whose Subject
        // equals subjectTitle are removed first and replaced by the new ones.
        IWorkflowActivity? wfA = Engine.LoadedProfile?.GetActivity(ruleId);
        if (wfA is null)
        {
            throw new ArgumentException($"Unable to find activity with id '{ruleId}'.", nameof(ruleId));
        }
        Lock.EnterWriteLock();
        try
        {
            AddFindingInternal(wfA, null, subjectTitle, findingItems, allowDuplicates: true, overwrite: true, isInfo: true);
        }
        finally
        {
            Lock.ExitWriteLock();
        }
    }

    /// <summary>
    /// An existing panel only gets its title and expanded state updated; its parent and content
    /// stay as they are. A new panel is built empty or from fromXml and linked under its parent
    /// only if that parent id is already registered, so parents must be added before their
    /// children. The method returns true in both cases.
    /// </summary>
    public override bool AddPanel(string panelId, string parentPanelId, string title, bool isExpanded, string? fromXml = null)
    {
        Lock.EnterWriteLock();

        try
        {
            if (_customPanels.TryGetValue(panelId, out ReportPanel? existingPanel))
            {
                existingPanel.Title = title;
                existingPanel.IsExpanded = isExpanded;
                return true;
            }

            ReportPanel panel = string.IsNullOrEmpty(fromXml) ? new ReportPanel(panelId, parentPanelId, title, isExpanded) : new ReportPanel(_customPanels, parentPanelId, XElement.Parse(fromXml), panelId, title, isExpanded);
            _customPanels[panel.Id] = panel;
            if (!string.IsNullOrEmpty(parentPanelId) && _customPanels.TryGetValue(parentPanelId, out ReportPanel? parentPanel))
            {
                parentPanel.AddChildPanel(panel);
            }

            return true;
        }
        finally
        {
            Lock.ExitWriteLock();
        }
    }

    /// <inheritdoc/>
    public override bool AddSection(string panelId, string sectionId, string title, string? fromXml, string[]? headers)
    {
        // A missing panel is created on the fly, using the section title as panel title and no
        // parent. An existing section only has its title changed; headers and fromXml are then
        // ignored.
        Lock.EnterWriteLock();
        try
        {
            if (!_customPanels.TryGetValue(panelId, out ReportPanel? panel))
            {
                panel = new ReportPanel(panelId, null, title, false);
                _customPanels[panelId] = panel;
            }

            if (panel.Sections.TryGetValue(sectionId, out ReportSection? existingSection))
            {
                existingSection.Title = title;
                return true;
            }

            ReportSection section = string.IsNullOrEmpty(fromXml) ? new ReportSection(sectionId, title, headers) : new ReportSection(XElement.Parse(fromXml), sectionId, title);
            panel.SetSection(section);

            return true;
        }
        finally
        {
            Lock.ExitWriteLock();
        }
    }

    /// <inheritdoc/>
    public override bool AddSectionItems(string sectionId, bool borderTop, string[]? items)
    {
        // Mirrors admin rows into context attributes, then adds the row to the first panel found
        // that holds a section with this id; returns false when no panel has it. If several panels
        // use the same section id, only the first one found receives the row.
        Lock.EnterWriteLock();
        try
        {
            StoreAsAttribute(sectionId, items!);
            foreach (ReportPanel reportPanel in _customPanels.Values)
            {
                if (reportPanel.Sections.TryGetValue(sectionId, out ReportSection? section))
                {
                    section.AddItem(new ReportSectionItem(borderTop, items!));
                    return true;
                }
            }

            return false;
        }
        finally
        {
            Lock.ExitWriteLock();
        }
    }
    
    /// <summary>
    /// Copies two-cell rows of the admin1 and admin2 sections into context attributes keyed by the
    /// first cell. A leading "[style=...]" marker is cut up to the first ']'. An empty key reuses
    /// the last key, so rows ("Owner", "A") then ("", "B") give Owner = [A, B] when Owner had no
    /// values before; a row with an empty value adds nothing but can still set the key.
    /// </summary>
    private void StoreAsAttribute(string sectionId, string[] items)
    {   // quick and dirty: store the .NET report section as key-value pair
        if (_context is null || items.Length != 2 || sectionId != "admin1" && sectionId != "admin2")
        {
            return;
        }
        var key = items[0].StartsWith("[style=") ? items[0].Substring(items[0].IndexOf(']') + 1) : items[0];
        var value = items[1].StartsWith("[style=") ? items[1].Substring(items[1].IndexOf(']') + 1) : items[1];
        if (!string.IsNullOrEmpty(key))
        {
            _tempLastAttributeKey = key;
        }
        if (string.IsNullOrEmpty(value))
        {
            return;
        }
        // Appends to the existing attribute values, or starts a new attribute if none exists yet.
        _context.TryGetAttribute(_tempLastAttributeKey!, out string[]? previousValues);
        _context.SetAttribute(_tempLastAttributeKey!, (previousValues ?? Array.Empty<string>()).Append(value).ToArray());
    }

    /// <inheritdoc/>
    public override void AddContext(string strElementNameI18N, string strValue)
    {
        // Sets or replaces one context attribute with a single value; throws
        // ReportingNotInitializedException before Initialize.
        Lock.EnterWriteLock();

        try
        {
            AddContext(_context, strElementNameI18N, strValue, true);
        }
        finally
        {
            Lock.ExitWriteLock();
        }
    }

    /// <summary>
    /// With replace false an attribute that already exists is kept; FinalizeContextInfo uses this
    /// for the header title, so a title set earlier through AddContext is not overwritten.
    /// </summary>
    private static void AddContext(ReportContext? context, string strElementNameI18N, string strValue, bool replace = true)
    {
        if (context is null)
        {
            throw new ReportingNotInitializedException("Unable to add context information before the reporting is initialized.");
        }

        if (!replace && context.TryGetAttribute(strElementNameI18N, out string[]? attributes))
        {
            return;
        }
        context.SetAttribute(strElementNameI18N, new[] { strValue });
    }

    /// <inheritdoc/>
    public override void AddAttributes(Dictionary<string, string[]> attributes)
    {
        // Appends the given values to any existing values of each key instead of replacing them;
        // keys with an empty array are ignored, so they neither create nor clear an attribute.
        Lock.EnterWriteLock();

        try
        {
            if (_context is null)
            {
                throw new ReportingNotInitializedException("Unable to add context information before the reporting is initialized.");
            }

            foreach (KeyValuePair<string, string[]> pair in attributes)
            {
                var newAttributeValues = pair.Value;
                if (newAttributeValues.Any())
                {
                    if (_context.TryGetAttribute(pair.Key, out string[]? previousAttributeValues))
                    {
                        newAttributeValues = previousAttributeValues!.Concat(newAttributeValues).ToArray();
                    }
                    _context.SetAttribute(pair.Key, newAttributeValues);
                }
            }
        }
        finally
        {
            Lock.ExitWriteLock();
        }
    }

    /// <inheritdoc/>
    public override void SaveReportSnapshot(string path, bool keepXml, bool zipContent, bool keepNewLocation = false)
    {
        // Saves a deep copy of the context to path (ReportFolder when empty), so the hidden-item
        // removal and branding done by Save do not touch the live context. With keepNewLocation
        // the report folder moves to path for later calls. Finalizing then runs on path without
        // copying a ZIP to the application or forcing a PDF, though engine variables can still
        // turn PDF and ZIP on.
        if (string.IsNullOrEmpty(path))
        {
            path = ReportFolder;
        }

        Save(path, true);

        if (keepNewLocation)
        {
            ReportFolder = path;
        }

        FinalizeReport(keepXml, zipContent, false, false, path);
    }

    /// <inheritdoc/>
    public override void GeneratePdfReport(string mainStyleSheet, string mainReportFileName, bool deleteXslfoTempFiles = true)
    {
        // Hands straight to the engine's PDF renderer; unlike the PDF step in FinalizeReport, no
        // lock is taken and IsPdfRenderingAllowed is not consulted.
        Engine.PdfRenderer.GeneratePdfReport(mainStyleSheet, mainReportFileName, deleteXslfoTempFiles);
    }

    /// <inheritdoc/>
    public override void UpdateSeverity(IWorkflowActivity activity, Severity severity)
    {
        // Changes the stored severity of the first structure whose ItemId equals the activity GUID
        // and ignores unknown activities; GetGroupResults then counts that check's findings under
        // the new level.
        if (_context is null)
        {
            throw new ReportingNotInitializedException("Unable to update severities, before the reporting is initialized.");
        }

        Lock.EnterWriteLock();

        try
        {
            ReportStructure? changeStructure = _context.ReportStructures.FirstOrDefault(structure => structure.ItemId.Equals(activity.Guid));
            if (changeStructure is null)
            {
                return;
            }

            changeStructure.Severity = severity.Level;
        }
        finally
        {
            Lock.ExitWriteLock();
        }
    }

    /// <inheritdoc/>
    public override IActivityResult GetActivityResult(string activityId)
    {
        // Returns the check's finding count and its findings element as an XmlDocument; an unknown
        // id gives count 0 and a null document. FindingCount reflects the last full count
        // calculation (EvaluateResults, Save or GetReportXml), because the call below only
        // recounts structures whose parent is this check.
        if (_context is null)
        {
            throw new ReportingNotInitializedException("Unable to get activity results, before the reporting is initialized.");
        }

        Lock.EnterWriteLock();
        try
        {
            ReportStructure? checkResult = GetReportStructureItem(activityId);

            var counter = 0;
            XmlDocument? resultElement = null;

            if (checkResult is not null)
            {
                CalculateFindingCounts(_context, checkResult);
                counter = checkResult.FindingCount;

                resultElement = new();
                var subReports = new List<SubReport>();
                var findingsXml =
                    _context.GenerateReportCheck(
                            checkResult,
                            key => Engine.Localization.Get(key),
                            ref subReports)
                        .Serialize();

                // The check is rendered through the same code path as the report and only its
                // findings element is kept; sub-reports produced along the way are dropped.
                resultElement.LoadXml(findingsXml.Element("findings")!.ToString());
            }

            return new ActivityResult(counter, resultElement);
        }
        finally
        {
            Lock.ExitWriteLock();
        }
    }
    
    /// <summary>
    /// Refreshes FindingCount on every check reachable from the root groups and rebuilds the panels
    /// attribute; GetGroupResults and GetActivityResult read the counts set here.
    /// </summary>
    public override void EvaluateResults()
    {
        if (_context is null)
        {
            throw new ReportingNotInitializedException("Unable to get evaluate results, before the reporting is initialized.");
        }

        Lock.EnterWriteLock();
        try
        {
            CalculateFindingCounts(_context);
        }
        finally
        {
            Lock.ExitWriteLock();
        }
    }

    /// <inheritdoc/>
    public override IEnumerable<Severity> GetGroupResults(string guid)
    {
        // Sums finding counts per severity level for one structure, starting from a zeroed copy of
        // each profile level; an unknown GUID returns an empty sequence. Only a read lock is
        // taken, so the counts are those of the last calculation.
        if (_context is null)
        {
            throw new ReportingNotInitializedException("Unable to get group results, before the reporting is initialized.");
        }

        Lock.EnterReadLock();

        try
        {
            ReportStructure? group = _context.ReportStructures.FirstOrDefault(structure => structure.ItemId == guid);
            if (group is null)
            {
                return Array.Empty<Severity>();
            }

            var severityLevels = new Dictionary<int, Severity>();
            foreach (Severity level in Engine.LoadedProfile!.Severities.Levels)
            {
                var customSeverity = new Severity(level) { Counter = 0 };
                severityLevels[level.Level] = customSeverity;
            }

            GetGroupResults(severityLevels, group);

            return severityLevels.Values.OrderBy(severity => severity.Level);
        }
        finally
        {
            Lock.ExitReadLock();
        }
    }

    /// <summary>
    /// Walks the flat structure list depth first from reportStructure and adds check counts into
    /// results.
    /// </summary>
    private void GetGroupResults(Dictionary<int, Severity> results, ReportStructure reportStructure)
    {
        switch (reportStructure.Type)
        {
            case StructureType.Check:
                // Only checks add counts, under their own severity. A severity missing from the
                // profile levels is counted under a level of its own, named by its number.
                if (!results.TryGetValue(reportStructure.Severity, out var severity))
                {
                    results[reportStructure.Severity] = severity = new Severity(reportStructure.Severity, string.Empty, reportStructure.Severity.ToString(), string.Empty);
                }

                severity.Counter += reportStructure.FindingCount;
                break;
            // Groups recurse into every structure whose ParentId is this group, which includes
            // checks folded in from conditions, since those carry the group's id.
            case StructureType.Group:
                var childGroups = _context!.ReportStructures.Where(structure => structure.ParentId == reportStructure.ItemId);
                foreach (ReportStructure childStructure in childGroups)
                {
                    GetGroupResults(results, childStructure);
                }

                break;
            default: throw new ArgumentOutOfRangeException(nameof(reportStructure), $"Unknown report structure type '{reportStructure.Type}'.");
        }
    }

    /// <inheritdoc/>
    public override void MarkAsCompleted(string itemId)
    {
        MarkAsCompletedInternal(itemId);
    }

    /// <summary>
    /// While r_module_context_activity is set nothing is marked; unknown ids only log a warning.
    /// </summary>
    private void MarkAsCompletedInternal(string itemId)
    {
        if (!string.IsNullOrEmpty(Engine.GetVariable<string>("r_module_context_activity")))
        {
            return;
        }

        ReportStructure? reportStructure = GetReportStructureItem(itemId);
        if (reportStructure is null)
        {
            Logger.LogWarning("Unable to find GUID '{itemId}' to update 'completed' status.", itemId);
            return;
        }

        reportStructure.Completed = true;
    }

    /// <summary>
    /// Linear search over the flat list; returns null before Initialize or for unknown ids.
    /// </summary>
    private ReportStructure? GetReportStructureItem(string reportStructureItemId)
    {
        return _context?.ReportStructures.FirstOrDefault(reportStructure => reportStructure.ItemId == reportStructureItemId);
    }

    /// <inheritdoc/>
    public override void Save()
    {
        // Saves into the current report folder and updates the live context.
        Save(ReportFolder);
    }

    /// <inheritdoc/>
    public override string GetMainReportFilePath()
    {
        // Path of the main HTML report inside the current report folder; it reflects a new
        // location only after SaveReportSnapshot was told to keep it.
        return Path.Combine(ReportFolder, HtmlReportFileName);
    }

    /// <summary>
    /// Writes/Updates the report XML file.
    /// </summary>
    /// <param name="reportDirectoryPath">Defines the destination where the xml file and or transformations are stored</param>
    private void Save(string reportDirectoryPath, bool isSnapshot = false)
    {
        // Writes the main XML, the sub-report XML files, an optional database record and the HTML
        // files into reportDirectoryPath. The first phase changes state under the write lock:
        // counts, branding, context info, runtime, and removal of hidden or disabled items from
        // the context, which is the live one unless isSnapshot is set. The second phase only reads
        // the context and writes files under the read lock.
        if (_context is null)
        {
            throw new ReportingNotInitializedException(
                "The report cannot be saved if it was not initialized.");
        }

        // The deep copy is made before the lock is taken.
        ReportContext context = isSnapshot ? _context.DeepCopy() : _context;

        Lock.EnterWriteLock();
        try
        {
            CalculateFindingCounts(context);

            // License branding text is used first; the profile variable is the fallback.
            var reportBranding = Engine.License.BrandingText;

            if (string.IsNullOrEmpty(reportBranding))
            {
                reportBranding = Engine.GetVariable("p_report_branding_text", string.Empty);
            }

            context.SetAttribute("__I18N_RPT_BRANDINGTEXT", new[] { reportBranding });
            // Title and description are read again so changes made by activities since Initialize
            // reach the report.
            _reportTitle = Engine.GetVariable("p_report_title", string.Empty);
            _reportDescription = Engine.GetVariable("p_report_description", string.Empty);

            FinalizeContextInfo(context);
            // Runtime in whole milliseconds since the start time, e.g. 2.5 seconds gives 2500.
            context.Runtime = (int)(_timeProvider.GetUtcNow() - _startTime).TotalMilliseconds;

            // Runs GetReportStructures in its hidden-items mode to collect the ids of hidden or
            // disabled groups and checks, then removes them from the context; a hidden group's
            // whole subtree goes with it. The pass also writes the collected checks into _checks.
            var reportStructures = new List<ReportStructure>();
            int iterator = 0;

            foreach (IWorkflowCompositeItem group in Engine.LoadedProfile!.GetRootGroups(false))
            {
                GetReportStructures(ref reportStructures, _checks, group, null, ref iterator, selectOnlyInvisibleOrDisabled: true);
                iterator++;
            }

            var invisibleReportStructureIds = reportStructures.Select(structure => structure.ItemId).ToHashSet();
            context.ReportStructures.RemoveAll(structure => invisibleReportStructureIds.Contains(structure.ItemId));
        }
        finally
        {
            Lock.ExitWriteLock();
        }

        Lock.EnterReadLock();
        try
        {
            XDocument? reportXml;
            List<SubReport>? subReportDocuments;

            // Create a directory structure for the path if it does not already exist
            try
            {
                // The files subfolder is created up front because the sub-reports are written into
                // it; a failure is only logged, and the file writes below can then throw.
                Directory.CreateDirectory(Path.Combine(reportDirectoryPath, FilesDirectory));
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Unable to create report directory before saving.");
            }

            // Get stylesheets
            var styleSheetMain = Engine.GetVariable("p_report_stylesheet_main", DefaultReportStyleSheet);
            // e.g. Main.xslt gives Main_SubReport.xslt.
            var styleSheetSub = styleSheetMain.Replace(".xslt", "_SubReport.xslt");

            // Forces the report to also be saved as XML. Adds the possibility to analyze it in any business intelligence software (BI)
            reportXml = GetMainReport(out subReportDocuments, context).Serialize();

            string xmlReportFilePath = Path.Combine(reportDirectoryPath, XmlReportFileName);
            reportXml.Save(xmlReportFilePath);
            // Sub-reports are numbered from 1 in list order as files/SubReport-N.xml; the HTML
            // pass below resets the counter so SubReport-N.html matches its XML.
            int subReportNumber = 1;
            List<XDocument> subReports = subReportDocuments.Select(subReport => subReport.Serialize()).ToList();
            subReports.ForEach(subReport =>
            {
                subReport.Save(Path.Combine(reportDirectoryPath, FilesDirectory, "SubReport-" + subReportNumber++ + ".xml"));
            });

            // Database persistence needs a report storage, the configuration switch, a job id and
            // the profile variable. Unless p_save_full_report_in_database is set, hidden groups
            // and checks, all findings and result blocks are removed from a copy before it is
            // stored as the report structure, so the XML file on disk stays complete.
            if (ReportStorage is not null && Engine.Configuration.SaveResultsInDatabase
                && !string.IsNullOrEmpty(_context.JobId) && Engine.GetVariable("p_save_results_in_database", false))
            {
                var databaseReportDocument = new XDocument(reportXml);
                if (!Engine.GetVariable("p_save_full_report_in_database", false))
                {
                    databaseReportDocument.XPathSelectElements("//*[(local-name()='group' or local-name()='check') and @visible='false']").Remove();
                    databaseReportDocument.XPathSelectElements("//*[local-name()='findings' or local-name()='result' or (local-name()='results' and parent::group)]").Remove();
                }
                context.ReportStructure = databaseReportDocument.ToString();
                // Finding counts are summed per result severity and each profile level gets its
                // sum or 0; e.g. two structures with result level 3 and counts 2 and 4 give level
                // 3 a count of 6.
                Dictionary<int, int> severityCountMapping = context.ReportStructures
                    .GroupBy(group => group.ResultSeverity)
                    .ToDictionary(group => group.Key, group => group.Sum(g => g.FindingCount));
                context.Severities = Engine.LoadedProfile.Severities.Levels.Select(s =>
                        new Zalvavia.JobManagementServices.Report.Contracts.ReportSeverity
                        {
                            Level = s.Level,
                            Name = s.I18N,
                            Color = s.Color,
                            Count = severityCountMapping.TryGetValue(s.Level, out var count) ? count : 0
                        })
                    .ToList();

                ReportStorage.Persist(context, true);
            }

            TransformReportToHtml(styleSheetMain, Path.Combine(reportDirectoryPath, HtmlReportFileName), reportXml);

            subReportNumber = 1;
            subReports.ForEach(subReport => { TransformReportToHtml(styleSheetSub, Path.Combine(reportDirectoryPath, FilesDirectory, "SubReport-" + subReportNumber++ + ".html"), subReport); });
        }
        finally
        {
            Lock.ExitReadLock();
        }
    }

    /// <summary>
    /// Loads the stylesheet from the configured styles directory through the config file system and
    /// runs it over the report XML into htmlReportFilePath, using the stylesheet's own output
    /// settings. The resolver passes the default credentials when the stylesheet's includes and
    /// imports are fetched; no arguments or extension objects are given to the transform.
    /// </summary>
    private void TransformReportToHtml(string styleSheet, string htmlReportFilePath, XDocument reportXml)
    {
        var stylesDirectory = Path.Combine(Engine.Configuration.StylesDirectory, styleSheet);
        using Stream stylesheetStream = Engine.Configuration.ConfigFileSystem.OpenStream(stylesDirectory);
        using XmlReader xslStyleSheet = XmlReader.Create(stylesheetStream);
        var xmlResolver = new XmlUrlResolver
        {
            Credentials = System.Net.CredentialCache.DefaultCredentials
        };
        var transform = new XslCompiledTransform();
        transform.Load(xslStyleSheet, null, xmlResolver);

        using XmlWriter? htmlWriter = XmlWriter.Create(htmlReportFilePath, transform.OutputSettings);
        transform.Transform(reportXml.CreateNavigator(), null, htmlWriter);
    }

    /// <inheritdoc/>
    public override void FinalizeReport(bool keepXml, bool zipContent, bool copyZipToApplication, bool createPdf, string? path = null)
    {
        // Runs after Save on ReportFolder and its files subfolder, or on path and path/files,
        // where the files folder is created when missing.
        string report = ReportFolder;
        string reportFiles = ReportSubFolder;

        if (!string.IsNullOrEmpty(path))
        {
            report = path;
            reportFiles = Path.Combine(path, FilesDirectory);
            if (!Directory.Exists(reportFiles))
                Directory.CreateDirectory(reportFiles);
        }

        // PDF output is requested by the argument or r_report_generate_pdf and also needs
        // IsPdfRenderingAllowed for the profile. It reads the XML report, so it has to run before
        // the XML files are deleted below; any failure is logged and the rest continues.
        if (createPdf || Engine.GetVariable("r_report_generate_pdf", false))
        {
            try
            {
                if(Engine.IsPdfRenderingAllowed(Engine.LoadedProfile!.Path))
                {
                    Engine.PdfRenderer.GeneratePdfReport(
                        Engine.GetVariable("p_report_stylesheet_main", DefaultReportStyleSheet),
                        Path.Combine(report, XmlReportFileName), Engine.GetVariable("r_delete_xslfo_temp_files", true));
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Could not create PDF rendition for report");
            }
        }

        //Check for XML report feature
        var feature = Engine.License.GetLicenseValue("lickey_feature_xml_reports");
        // Raw XML files survive only when the license enables the XML report feature and keeping
        // was requested by argument or r_keep_raw_xml_reports. Otherwise every .xml file in the
        // tree except the profile copy is deleted, with each failure logged. Nothing is deleted
        // while the engine is suspended.
        var xmlFeatureToggle = feature is not null && feature.ToBool();
        var keepRawReports = keepXml || Engine.GetVariable("r_keep_raw_xml_reports", false);

        if (!Engine.IsSuspended)
        {
            if (!xmlFeatureToggle || !keepRawReports)
            {
                foreach (string file in Directory.EnumerateFiles(report, "*.xml", SearchOption.AllDirectories))
                {
                    if (!file.EndsWith(ProfileInReportDirectoryName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch (Exception ex)
                        {
                            Logger.LogError(ex, "Could not delete xml report files");
                        }
                    }
                }
            }
        }

        // The profile copy is saved into the files folder when both p_create_report and
        // p_copy_profile_to_report allow it; errors are logged only for unencrypted profiles.
        var strProfileInReportDirectory = Path.Combine(reportFiles, ProfileInReportDirectoryName);
        try
        {
            if (Engine.GetVariable("p_create_report", true) && Engine.GetVariable("p_copy_profile_to_report", true))
                Engine.SaveProfile(strProfileInReportDirectory, true, true, false);
        }
        catch (Exception ex)
        {
            if (!Engine.LoadedProfile!.IsEncrypted)
            {
                Logger.LogError(ex, "Error saving profile copy as '{targetPath}'.", strProfileInReportDirectory);
            }
        }

        // Zipping is requested by argument or r_compress_to_zip and packs the whole report folder.
        // A failed zip returns an empty path, so the copy into r_app_path then fails and is only
        // logged.
        if (zipContent || Engine.GetVariable("r_compress_to_zip", false))
        {
            var reportZipFilePath = ZipReports(report);
            if (copyZipToApplication)
            {
                try
                {
                    File.Copy(reportZipFilePath, Path.Combine(Engine.GetVariable<string>("r_app_path")!, Path.GetFileName(reportZipFilePath)), true);
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "Could not copy zipped report to application folder");
                }
            }
        }
    }

    /// <summary>
    /// Creates the ZIP file of the report.
    /// </summary>
    private string ZipReports(string reportDirectory)
    {
        //releases all handles on the files to allow complete zipping
        foreach (string file in Directory.EnumerateFiles(reportDirectory, "*.*", SearchOption.AllDirectories))
        {

            // Each file is opened and its first bytes read, retrying every 100 ms until that
            // succeeds, so files still held open elsewhere are released before zipping; a file
            // that never opens keeps this loop waiting.
            var done = false;
            while (!done)
            {
                try
                {
                    using (var stream = File.OpenRead(file))
                    {
                        var test = new byte[10];
                        stream.Read(test, 0, test.Length);
                        done = true;
                    }
                }
                catch (Exception ex)
                { // Could be pbs with AV applications
                    Logger.LogError(ex, ex.Message);
                    Thread.Sleep(100);
                }
            }
        }

        try
        {
            // The ZIP name is the report prefix plus "-" and the app name and "-" and the sequence
            // when those variables are set, made URL-safe; e.g. prefix report, app Demo and
            // sequence 0001 give report-Demo-0001.zip inside the report folder.
            var strRptApp = string.Empty;
            var strSequenceExtension = string.Empty;

            if (!string.IsNullOrEmpty(Engine.GetVariable("r_app_sequence", string.Empty)))
            {
                strSequenceExtension = "-" + Engine.GetVariable<string>("r_app_sequence");
            }

            if (!string.IsNullOrEmpty(Engine.GetVariable("r_app_name", string.Empty)))
            {
                strRptApp = "-" + Engine.GetVariable<string>("r_app_name");
            }

            var reportZipFilePath = Path.Combine(reportDirectory, _reportPrefix + MakeValidFileOrFolderNameForUrl(strRptApp + strSequenceExtension, "_").Trim() + ".zip");
            // Any old ZIP is deleted first; a failure here is only logged at debug level.
            try
            {
                File.Delete(reportZipFilePath);
            }
            catch (Exception ex)
            {
                Logger.LogDebug(ex, "Unable to delete old report ZIP file from '{zipFile}'.", reportZipFilePath);
            }
            _zipUnzip.ZipFiles(reportDirectory, reportZipFilePath, string.Empty, ".*");

            // Retries creating a FileInfo for the new ZIP with 100 ms pauses until no exception
            // occurs, then publishes the path in r_report_zip_file.
            var done = true;
            while (done)
            {
                try
                {
                    done = false;
                    new FileInfo(reportZipFilePath);
                }
                catch
                {
                    Thread.Sleep(100);
                    done = true;
                }
            }

            this.Engine.SetVariable("r_report_zip_file", reportZipFilePath);
            return reportZipFilePath;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error compressing report files");
            return string.Empty;
        }
    }

    /// <summary>
    /// Counts the findings recursively.
    /// </summary>
    /// <param name="context">The context for a report to calculate the finding counts.</param>
    private void CalculateFindingCounts(ReportContext context)
    {
        // Serializes each top-level custom panel, with localization, into the "panels" context
        // attribute, so every count calculation also refreshes panel content. Counting starts at
        // the root groups, those without a ParentId.
        context.SetAttribute("panels", _customPanels.Values.Where(panel => string.IsNullOrEmpty(panel.ParentPanelId)).Select(panel => panel.ToXElement(Engine.Localization).ToString()).ToArray());
        foreach (ReportStructure group in context.ReportStructures.Where(group => group.Type == StructureType.Group && string.IsNullOrEmpty(group.ParentId)))
        {
            CalculateFindingCounts(context, group);
        }
    }

    /// <summary>
    /// Counts the findings recursively.
    /// </summary>
    /// <param name="context">The context for a report to calculate the finding counts.</param>
    /// <param name="group">The group to add report structures values for the reporting.</param>
    private static void CalculateFindingCounts(
        ReportContext context,
        ReportStructure group)
    {
        // Sets each check's FindingCount to the sum of its findings' Count values, which can
        // include negative filler entries, e.g. counts 1, 1, 1 and -2 give 1, and recurses into
        // subgroups. Group structures get no count of their own here.
        foreach (ReportStructure childGroup in context.ReportStructures.Where(childGroup => childGroup.ParentId == group.ItemId))
        {
            if (childGroup.Type == StructureType.Group)
            {
                CalculateFindingCounts(context, childGroup);
            }
            else if (childGroup.Type == StructureType.Check)
            {
                childGroup.FindingCount = childGroup.Findings.Sum(f => f.Count);
            }
        }
    }

    /// <summary>
    /// Adds a finding internally.
    /// </summary>
    /// <param name="activity">The activity which has finding(s).</param>
    /// <param name="detail">The detail of the finding.</param>
    /// <param name="subjectTitle">The subject of the finding.</param>
    /// <param name="data">The finding details, usually sorted by metadata (columns).</param>
    /// <param name="allowDuplicates">Specifies whether to allow duplicated entries.</param>
    /// <param name="overwrite">Specifies whether to overwrite an existing entry.</param>
    /// <param name="ignoreEmptySubject"></param>
    /// <param name="isInfo">Specifies whether an info is added.</param>
    /// <param name="isRaw">Specifies whether a raw report info entry added.</param>
    /// <param name="findingCount">The number of findings.</param>
    private void AddFindingInternal(
        IWorkflowActivity activity,
        ReportFinding? detail,
        string? subjectTitle,
        IEnumerable<string?> data,
        bool allowDuplicates = false,
        bool overwrite = false,
        bool ignoreEmptySubject = false,
        bool isInfo = false,
        bool isRaw = false,
        int findingCount = 1)
    {
        // Builds findings for the target check and appends them to it. The target is the activity
        // named by r_module_context_activity, else by r_invoke_item_context_activity, else the
        // given activity, so findings can be redirected to another check than the one reporting
        // them.
        List<ReportFinding>? findings = new List<ReportFinding>();
        string localizedSubjectTitle = string.Empty;

        IWorkflowActivity checkToBeUpdatedForReporting;
        string contextActivityId = Engine.GetVariable<string>("r_module_context_activity")!;
        if (string.IsNullOrEmpty(contextActivityId))
        {
            contextActivityId = Engine.GetVariable<string>("r_invoke_item_context_activity");
        }

        if (string.IsNullOrEmpty(contextActivityId))
        {
            contextActivityId = activity.Guid;
            checkToBeUpdatedForReporting = activity;
        }
        else
        {
            checkToBeUpdatedForReporting = Engine.LoadedProfile!.GetActivity(contextActivityId)!;
        }

        // With ignoreEmptySubject set and an empty subject no finding is built; for single-column
        // activities the duplicate check below then returns early unless duplicates are allowed.
        if (!ignoreEmptySubject || !string.IsNullOrEmpty(subjectTitle))
        {
            string? subject;
            Func<string, string?> processDetail;
            // Activities with a ReportName keep the subject as given and turn each detail into a
            // pool URL when configured; all others have the cut-off text removed from subject and
            // details and get the raw marker when isRaw is set. Details are made XML-compliant in
            // both cases.
            if (!string.IsNullOrEmpty(checkToBeUpdatedForReporting.ReportName))
            {
                subject = subjectTitle;
                processDetail = item => XmlHelper.MakeStringXmlCompliant(MakeUrl(item));
            }
            else
            {
                subject = CutOffPathInfo(subjectTitle);
                processDetail = item => XmlHelper.MakeStringXmlCompliant(AddRawStyle(CutOffPathInfo(item), isRaw));
            }

            // The subject is localized through the engine's localization; duplicate detection
            // below compares this localized text.
            localizedSubjectTitle = LocalizationHelper.Localize(subject, key => Engine.Localization.Get(key));

            // Activities without a ReportName, or with one but no columns, get one finding per
            // non-null data item; activities with both get a single finding holding one column
            // element per item.
            if (string.IsNullOrEmpty(checkToBeUpdatedForReporting.ReportName) || !checkToBeUpdatedForReporting.ReportColumns.Any())
            {
                var reportFindings = data.Where(item => item is not null).Select(item => new ReportFinding
                {
                    Subject = subject,
                    LocalizedSubject = localizedSubjectTitle,
                    SubjectCode = detail?.SubjectCode,
                    Detail = processDetail(item),
                    ItemId = detail?.ItemId,
                    ItemType = detail?.ItemType,
                    Count = isInfo ? 0 : findingCount
                }).ToList();
                // auto adjust the number of pure (i.e non-info) findings in infosheets for reporting with just 1 column, since we're only counting findings

                if (!isInfo && findingCount == 1)
                {
                    // Makes a plain finding call add exactly one to the count however many items
                    // it carries: the filler entry brings the sum to 1, e.g. three items give
                    // counts 1, 1, 1 plus -2, and zero non-null items give a single filler of 1.
                    var adjustedInfoItemCount = 1 - reportFindings.Sum(f => f.Count);

                    if (adjustedInfoItemCount != 0)
                    {
                        reportFindings.Add(new ReportFinding
                        {
                            Subject = string.Empty,
                            LocalizedSubject = string.Empty,
                            Detail = string.Empty,
                            Count = adjustedInfoItemCount
                        });
                    }
                }

                findings.AddRange(reportFindings);
            }
            else
            {
                // we are replacing all column inner columns with one encapsulating <columns></columns> node with all column XElements inside, since
                // the ReportFinding.Detail is not an XML document
                findings.Add(new ReportFinding
                {
                    Subject = subject,
                    LocalizedSubject = localizedSubjectTitle,
                    SubjectCode = detail?.SubjectCode,
                    Detail = string.Concat(data.Select(d => "<column>" + XmlHelper.ReplaceNonXmlChars(processDetail(d)) + "</column>")),
                    ItemId = detail?.ItemId,
                    ItemType = detail?.ItemType,
                    Count = isInfo ? 0 : findingCount
                });
            }
        }

        // Findings for a check id missing from _checks are dropped with a warning.
        if (!_checks.TryGetValue(contextActivityId, out ReportStructure? check))
        {
            Logger.LogWarning("Activity '{activityGuid}' not found in the database", contextActivityId);
            return;
        }

        // Without allowDuplicates, single-column findings are dropped when every new entry with
        // this localized subject already has an equal Detail among the check's findings under that
        // subject; a call with no such entries is dropped too.
        if (!allowDuplicates)
        {
            if (string.IsNullOrEmpty(checkToBeUpdatedForReporting.ReportName) || !checkToBeUpdatedForReporting.ReportColumns.Any())
            {
                IEnumerable<ReportFinding> existingFindings = check.Findings.Where(f => f.LocalizedSubject == localizedSubjectTitle);
                if (findings.Where(f => f.LocalizedSubject == localizedSubjectTitle).All(newFinding => existingFindings.Any(f => f.Detail == newFinding.Detail)))
                {
                    return;
                }
            }
        }

        // Overwrite removes existing findings whose Subject equals subjectTitle as passed in,
        // before the new ones are added.
        if (overwrite)
        {
            check.Findings = check.Findings.Where(finding => finding.Subject != subjectTitle).ToList();
        }

        //Temp fix - will remove duplicates to prevent checks like aC008_check_module_version_in_submission_unit / aC022_du_file_naming_structures / aC013_unpublished_files
        if (!checkToBeUpdatedForReporting.IsAccumulativeCounting)
        {
            // Non-accumulative activities keep only the count of the first entry added while the
            // check has no positive count: once a positive count exists all new counts become 0,
            // and otherwise every new entry after the first gets 0, e.g. 1, 1, 1, -2 becomes 1, 0,
            // 0, 0.
            if (check.Findings.Any(f => f.Count > 0))
            {
                findings.ForEach(f => f.Count = 0);
            }
            else
            {
                findings.Skip(1).ToList().ForEach(f => f.Count = 0);
            }
        }

        check.Findings.AddRange(findings);
    }
    /// <summary>
    /// Marks a detail as raw by putting raw=true first in its &lt;fx&gt; attribute block:
    /// "&lt;fx&gt;a=1&lt;/fx&gt;T" becomes "&lt;fx&gt;raw=true,a=1&lt;/fx&gt;T", and text without a
    /// block gets "&lt;fx&gt;raw=true&lt;/fx&gt;" in front.
    /// </summary>
    private static string AddRawStyle(string text, bool isRaw)
    {
        if (!isRaw)
        {
            return text;
        }

        if (text.StartsWith("<fx>"))
        {
            return $"<fx>raw=true," + text.Substring(4);
        }

        return $"<fx>raw=true</fx>" + text;
    }
    
    /// <summary>
    /// Removes every occurrence of the cut-off text; cut-off values of two characters or fewer are
    /// ignored. E.g. cut-off C:\data\ turns C:\data\0001\a.pdf into 0001\a.pdf.
    /// </summary>
    private string CutOffPathInfo(string text)
    {
        if (!string.IsNullOrEmpty(CutOff) && CutOff.Length > 2)
        {
            text = text.Replace(CutOff, string.Empty);
        }

        return text;
    }

    /// <summary>
    /// Rewrites a path under the pool path into a pool URL through IO.MakeUrl when both pool values
    /// are set; otherwise returns it unchanged.
    /// </summary>
    internal string MakeUrl(string path)
    {
        if (!_useAppPoolUrl)
        {
            return path;
        }

        return IO.MakeUrl(path, _poolPath, _poolUrl);
    }

    /// <summary>
    /// Resolves engine variables in the activity's subject template with the given parameters; the
    /// result is never null.
    /// </summary>
    private string ResolveSubjectText(string? reportSubjectWrapped, IParameters? modParams, string? subjectDetailsText, bool overrideActivitySubject)
    {
        string? subjectText = Engine.ResolveVariables(reportSubjectWrapped, false, modParams);
        if (string.IsNullOrEmpty(subjectText) || overrideActivitySubject)
        {
            subjectText = subjectDetailsText;
        }

        return subjectText ?? string.Empty;
    }

    /// <summary>
    /// Checks if Report Folder does not collide with application path.
    /// </summary>
    public static bool IsReportFolderCollisionFree(string appPath, string reportPath, string format)
    {
        // Returns false when the report folder would sit inside, on or around the application
        // folder. Trailing separators are dropped first, and reportPath must exist because its
        // subfolders are listed. For the AppBased format only nesting in either direction counts,
        // compared without case; other formats also reject a report path at or under the
        // application's parent folder, and the case where the app or its parent is a listed
        // subfolder of the report path.
        if (appPath.EndsWith(Path.DirectorySeparatorChar))
            appPath = appPath[..^1];
        if (reportPath.EndsWith(Path.DirectorySeparatorChar))
            reportPath = reportPath[..^1];

        DirectoryInfo? parentDir = Directory.GetParent(appPath);
        List<string?> appPathContentNames = new();
        appPathContentNames.AddRange(Directory.GetDirectories(reportPath).Select(directory => directory.ToLower()));

        #region project reports

        if (format.Equals("AppBased"))
        {
            // if reports are generated in the same folder, posterior checkout would fail
            if (reportPath.ToLower().StartsWith(appPath.ToLower() + Path.DirectorySeparatorChar)
                || reportPath.ToLower().Equals(appPath.ToLower()))
                return false; // return false if folder is already existing
            // if reports are generated in the parent folder or this would locate it in another root folder, posterior checkout would fail
            if (parentDir != null && appPath.StartsWith(reportPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                return false;
            return true;
        }
        #endregion

        // if reports are generated in the parent folder or this would locate it in another root folder, posterior checkout would fail
        if (parentDir != null && (reportPath + Path.DirectorySeparatorChar).StartsWith(parentDir.FullName.ToLower() + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            return false;

        // if findings reports are stored in application path (f.e. sequence) then posterior checkout would fail
        if (appPath.StartsWith(reportPath, StringComparison.OrdinalIgnoreCase) && appPathContentNames.Contains(appPath.ToLower()))
            return false;

        // if findings reports are stored in application path parent folder (f.e. submission unit) then posterior checkout would fail
        if (parentDir != null && appPath.StartsWith(reportPath, StringComparison.OrdinalIgnoreCase) && appPathContentNames.Contains(parentDir.FullName.ToLower()))
            return false;

        // Special case with appPath myapp\en12_701
        if (appPath.StartsWith(reportPath, StringComparison.OrdinalIgnoreCase) && appPath.ToLower().Equals(reportPath, StringComparison.OrdinalIgnoreCase))
            return false;

        return true;
    }

    /// <summary>
    /// Fills the variables in the report XML file.
    /// </summary>
    /// <param name="context">The report context.</param>
    /// <exception cref="ReportingNotInitializedException">When called without initializing the report first.</exception>
    private void FinalizeContextInfo(ReportContext context)
    {
        // Fills context values computed at save time: base path, application name, link cut-off
        // text, sequence summaries, PDF page count, header title, description, profile protection
        // status and version, and the stylesheet name. For single-file runs the file path is the
        // base path and the cut-off is marked as not configured.
        string singleFileResourceName = Engine.GetVariable("r_app_single_file", string.Empty);
        if (!string.IsNullOrEmpty(singleFileResourceName))
        {
            context.BasePath = singleFileResourceName;
            context.Application = Path.GetFileName(singleFileResourceName);
            context.SetAttribute("__I18N_RPT_LINK_URL_CUT_OFF", new[] { "---NOT CONFIGURED---" });
        }
        else
        {
            // formerly the link was taken from this.m_applicationPath, however this fails for eTMF applications
            // using the local file system resource provided (since they are not in the alternative root paths defined in the profile)
            string strBasePath = Engine.GetVariable("r_app_path", string.Empty);
            context.BasePath = strBasePath;
            context.Application = AppName;

            // Cut-off text for links: with r_cut_off_pool_url_from_links on (the default) it is
            // the pool URL with a trailing slash, or r_cut_off_text_from_findings when there is no
            // pool URL; with the switch off it stays empty. Blank or one-character results become
            // "---NOT CONFIGURED---".
            string cutOffText = string.Empty;
            string cutOffFindings = Engine.GetVariable("r_cut_off_text_from_findings", string.Empty);

            var cutOffPool = Engine.GetVariable("r_cut_off_pool_url_from_links", true);
            if (cutOffPool)
            {
                if (cutOffPool && !string.IsNullOrEmpty(_poolUrl))
                {
                    cutOffText = _poolUrl;
                    if (!_poolUrl.EndsWith("/"))
                    {
                        cutOffText += "/";
                    }
                }
                else
                {
                    cutOffText = cutOffFindings;
                }
            }

            if (string.IsNullOrEmpty(cutOffText.Trim()) || cutOffText.Length < 2)
            {
                cutOffText = "---NOT CONFIGURED---";
            }

            context.SetAttribute("__I18N_RPT_LINK_URL_CUT_OFF", new[] { cutOffText });
        }

        // Sequence summaries are filled only for the eCTD and SequenceBased formats, in any letter
        // case; other formats get "n/a" for all three. A failed scan for preceding sequences shows
        // "?".
        if (Engine.LoadedProfile!.Format.Equals("eCTD", StringComparison.InvariantCultureIgnoreCase) ||
            Engine.LoadedProfile.Format.Equals("SequenceBased", StringComparison.InvariantCultureIgnoreCase))
        {
            try
            {
                var optimizedSequences = GetOptimizedSequenceList(Engine.GetVariable<string>("r_app_path"));
                if (string.IsNullOrEmpty(optimizedSequences))
                {
                    optimizedSequences = "n/a";
                }

                AddContext(context, "__I18N_REPORT_PRECEDINGSEQS", optimizedSequences);
            }
            catch
            {
                AddContext(context, "__I18N_REPORT_PRECEDINGSEQS", "?");
            }

            // Referenced and missing sequence lists are sorted as text and then compressed into
            // ranges, e.g. 0001, 0002, 0003, 0005 gives 0001-0003,0005; a missing list shows n/a.
            if (Engine.GetVariable("r_context_info_sequences", true))
            {
                List<string>? referencedseqs = Engine.GetVariable("r_referenced_seqs", (List<string>?)null);
                List<string>? missingseqs = Engine.GetVariable("r_missing_seqs", (List<string>?)null);

                if (referencedseqs is not null)
                {
                    referencedseqs.Sort();
                    OptimizeSummary(referencedseqs);
                    AddContext(context, "__I18N_REPORT_REFERENCEDSEQS", SequenceListToString(referencedseqs));
                }
                else
                {
                    AddContext(context, "__I18N_REPORT_REFERENCEDSEQS", "n/a");
                }

                if (missingseqs is not null)
                {
                    missingseqs.Sort();
                    OptimizeSummary(missingseqs);
                    AddContext(context, "__I18N_REPORT_MISSINGSEQS", SequenceListToString(missingseqs));
                }
                else
                {
                    AddContext(context, "__I18N_REPORT_MISSINGSEQS", "n/a");
                }
            }
        }
        else
        {
            AddContext(context, "__I18N_REPORT_PRECEDINGSEQS", "n/a");
            AddContext(context, "__I18N_REPORT_MISSINGSEQS", "n/a");
            AddContext(context, "__I18N_REPORT_REFERENCEDSEQS", "n/a");
        }

        // Total PDF pages are shown when positive, or, with baseline optimization on and a
        // previous cache present, always, with the localized baseline note appended.
        if (Engine.GetVariable("p_report_show_pdf_info", true))
        {
            // for report summary
            long generatedPagesCount = Engine.GetVariable("r_pdf_total_pages", 0L);
            if (Engine.GetVariable("r_baseline_optimization_enabled", false) && 
                Engine.GetVariable("r_baseline_optimization_previous_cache", (XmlDocument?)null) != null)
                AddContext(context, "__I18N_RPT_TOTAL_PDF_PAGES", generatedPagesCount + this.Engine.Localization.Get("i18n_rpt_baseline_impact")!);
            else if (generatedPagesCount > 0L)
            {
                AddContext(context, "__I18N_RPT_TOTAL_PDF_PAGES", generatedPagesCount.ToString());
            }
        }

        AddContext(context, "__I18N_RPT_HEADER_TITLE", _reportTitle, false);
        context.ReportDescription = _reportDescription;

        // The protection status is stored as a localization wrapper of one of three keys, with
        // customer protection checked first.
        string strProfileStatus;

        if (Engine.LoadedProfile.IsProtectedByCustomer)
            strProfileStatus = Engine.Localization.AddWrapper("__I18N_PROFILE_PROTECTED_CUSTOMER");
        else if (Engine.LoadedProfile.IsProtectedByZalvavia)
            strProfileStatus = Engine.Localization.AddWrapper("__I18N_PROFILE_PROTECTED");
        else
            strProfileStatus = Engine.Localization.AddWrapper("__I18N_PROFILE_NOT_PROTECTED");

        AddContext(context, "profile_status", strProfileStatus);
        if (!string.IsNullOrEmpty(Engine.LoadedProfile.VersionString))
            AddContext(context, "profile_version", Engine.LoadedProfile.VersionString);

        context.SetAttribute("__I18N_RPT_STYLESHEET_MAIN", new[] { Engine.GetVariable("p_report_stylesheet_main", DefaultReportStyleSheet) });
    }

    /// <summary>
    /// Lists numeric subfolder names below the current sequence found in the application folder and
    /// in each alternative root, without repeats, sorts them by value and compresses runs. E.g.
    /// with sequence 0005 and folders 0001, 0002, 0003, 0007 and docs the result is 0001-0003. A
    /// failed scan of the application folder is logged and the alternative roots are still scanned.
    /// </summary>
    internal string GetOptimizedSequenceList(string? appPath)
    {
        int sequenceFormatLength = Engine.GetVariable("p_seqnumber_length", 4);
        // getting preceding sequences
        List<string?> sequences = new();
        try
        {
            foreach (var directory in Directory.GetDirectories(appPath!))
            {
                // The folder name ends up as the text after the last separator of the directory
                // path.
                string folder = directory.EndsWith(Path.DirectorySeparatorChar)
                    ? directory.Substring(directory.Length - sequenceFormatLength - 2)
                    : directory;
                if (directory.Contains(Path.DirectorySeparatorChar))
                {
                    folder = directory.Substring(directory.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                }

                // Only numeric names lower than the current sequence are kept; a non-numeric
                // current sequence makes the conversion throw, which ends this scan through the
                // catch below.
                if (folder.IsNumeric() && Convert.ToInt32(folder) < Convert.ToInt32(_sequence) && !sequences.Contains(folder))
                {
                    sequences.Add(folder);
                }
            }
        }
        catch (Exception ex)
        {
            Logger.LogTrace(ex, "Unable to scan for related sequences in application path '{appPath}'.", appPath);
        }

        try
        {
            if (!string.IsNullOrEmpty(Engine.GetVariable("r_alternative_root_paths", string.Empty)))
            {
                // Alternative root paths are separated by '|'; empty segments are skipped. If any
                // root throws, the rest of the roots are skipped and only the sequences found so
                // far are kept.
                foreach (var rootPath in Engine.GetVariable("r_alternative_root_paths", string.Empty).Split('|', StringSplitOptions.RemoveEmptyEntries))
                {
                    foreach (var directory in Directory.GetDirectories(rootPath))
                    {
                        string folder = directory.EndsWith(Path.DirectorySeparatorChar)
                            ? directory.Substring(directory.Length - sequenceFormatLength - 2)
                            : directory;
                        if (directory.Contains(Path.DirectorySeparatorChar))
                        {
                            folder = directory.Substring(directory.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                        }

                        if (folder.IsNumeric() && Convert.ToInt32(folder) < Convert.ToInt32(_sequence) && !sequences.Contains(folder))
                        {
                            sequences.Add(folder);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Logger.LogTrace(ex, "Unable to scan for related sequences in alternative root paths.");
        }

        // Sorting by integer value puts 0010 after 0009 whatever the padding.
        sequences = sequences.OrderBy(int.Parse).ToList();
        OptimizeSummary(sequences);
        return SequenceListToString(sequences);
    }

    /// <summary>
    /// Replaces each entry inside a run of consecutive numbers with "-1", keeping a run's first and
    /// last entries. An entry is replaced when the next number is one higher and the previous one
    /// is one lower or was already replaced; e.g. 1, 2, 3, 4, 7 becomes 1, -1, -1, 4, 7. Lists with
    /// fewer than three entries stay as they are, and a non-numeric entry stops the pass with a
    /// debug log, keeping earlier replacements.
    /// </summary>
    internal void OptimizeSummary(List<string?> list)
    {
        try
        {
            for (var i = 1; i < list.Count - 1; ++i)
            {
                var a = int.Parse(list[i - 1]!);
                var b = int.Parse(list[i]!);
                var c = int.Parse(list[i + 1]!);
                if (b == c - 1)
                {
                    if (a == -1 || a == b - 1)
                    {
                        list[i] = "-1";
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Logger.LogDebug(ex, "Unable to optimize List '{0}'.", string.Join(",", list));
        }
    }

    /// <summary>
    /// Joins entries with commas and turns each run of "-1" markers into one dash: 1, -1, -1, 4, 7
    /// builds "1,-4,7,", the trailing comma is removed and ",-" becomes "-", giving 1-4,7. An empty
    /// list gives n/a.
    /// </summary>
    private static string SequenceListToString(List<string?> list)
    {
        var result = string.Empty;
        foreach (string? item in list)
        {
            result += item!.Equals("-1") ? !result.EndsWith('-') ? "-" : "" : item + ",";
        }

        if (result.EndsWith(','))
        {
            result = result.Remove(result.Length - 1);
        }

        result = result.Replace(",-", "-");

        if (string.IsNullOrEmpty(result))
        {
            result = "n/a";
        }

        return result;
    }
}
