/*
 * Abstract base for the engine's reporting component, which keeps a reader-writer lock, a logger,
 * the engine container and a report storage created on first use. It builds the main report and
 * its sub-reports from a storage context, with options read from engine variables. It also serves
 * stored reports by name, turns regex patterns into display text and runs the
 * baseline-optimization path for PDFs. CheckPreviousPdfValidationResults decides from a cached
 * XmlDocument whether an unchanged PDF can be skipped; if so, it sends each sibling activity
 * through ReusePreviousPdfValidationResults, which reads the previous run's XML report and
 * sub-reports and re-adds matching findings through the abstract AddFindingPdf. The remaining
 * IReporting members are left to derived classes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Zalvavia.Configuration;
using Zalvavia.Workflow.Common.Extensions;
using Zalvavia.Workflow.Engine.Profiles;
using Zalvavia.Workflow.Engine.Reporting.ReportStorage;
using Microsoft.Extensions.Logging;
using Zalvavia.JobManagementServices.Report.Contracts;
using Zalvavia.JobManagementServices.Report.Contracts.XmlReport;
using Zalvavia.JobManagementServices.Report.Contracts.XmlSubReport;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.Extensions;
using IActivityResult = Zalvavia.Workflow.Engine.ExtensionContracts.v1.IActivityResult;

namespace Zalvavia.Workflow.Engine.Reporting
{
    public abstract class ReportingBase : IReporting
    {
        /// <summary>
        /// Shared with derived classes; the database reads here hold only the read lock, and
        /// Dispose releases it.
        /// </summary>
        protected readonly ReaderWriterLockSlim Lock = new ReaderWriterLockSlim();
        protected readonly ILogger Logger;
        protected readonly IEngineContainer Engine;

        /// <summary>
        /// Wraps the factory call so that storage is created on first access to ReportStorage and
        /// never just to be disposed.
        /// </summary>
        private readonly Lazy<IReportStorage> _reportStorageLazy;

        protected IReportStorage ReportStorage => _reportStorageLazy.Value;

        public string ReportFolder { get; protected set; } = string.Empty;
        public string ReportSubFolder { get; protected set; } = string.Empty;
        /// <summary>
        /// Empty until a derived class sets it; ReusePreviousPdfValidationResults combines it with
        /// the previous cache folder to find the earlier XML report.
        /// </summary>
        public string XmlReportFileName { get; protected set; } = string.Empty;
        public string HtmlReportFileName { get; protected set; } = string.Empty;

        protected ReportingBase(ILogger logger, IEngineContainer engine, IReportStorageFactory reportStorageFactory)
        {
            Logger = logger;
            Engine = engine;

            // The factory receives Engine, so it runs against the engine container as it is when
            // storage is first needed.
            _reportStorageLazy = new Lazy<IReportStorage>(() => reportStorageFactory.Create(Engine));
        }

        public XDocument GetAppSequencesFromDatabase(string application)
        {
            Lock.EnterReadLock();
            try
            {
                // Reading ReportStorage here triggers the lazy creation; a factory result of null
                // becomes a ReportStorageNotAvailableException rather than a null dereference
                // later.
                if (ReportStorage == null)
                {
                    throw new ReportStorageNotAvailableException("Unable to get app sequences from database without a database connection.");
                }
                var appSequencesDoc = ReportStorage.GetAppSequencesFromDatabase(application);

                return appSequencesDoc;
            }
            finally
            {
                Lock.ExitReadLock();
            }
        }

        public XDocument GetReportFromDatabase(string jobId, string application, string sequence, string reportName)
        {
            Lock.EnterReadLock();
            try
            {
                if (ReportStorage == null)
                {
                    throw new ReportStorageNotAvailableException("Unable to get a report from the database without a database connection.");
                }

                var context = ReportStorage.GetReportContext(jobId, application, sequence);
                // Takes the first two characters of the default language, so "de-DE" gives "de"; a
                // language name shorter than two characters throws.
                var language = Engine.Localization.DefaultLanguage.Substring(0, 2);

                // Sub-reports are generated together with the main report, and strings are
                // translated from storage using the context's translation context and revision.
                var mainReport = GetMainReport(out var generatedSubReports, context,
                    key => ReportStorage.GetTranslation(context.TranslationContext, context.TranslationRevision, key, language));

                // Any name that does not start with "SubReport-" gets the main report, whatever
                // the rest of the name is.
                if (!reportName.StartsWith("SubReport-")) return mainReport.Serialize();

                var subReportDocument = TryGetSubReportByName(reportName, generatedSubReports)?.Serialize();
                // A name like "SubReport-9" that matches no generated sub-report ends in an
                // ArgumentException that names the search parameters.
                if (subReportDocument is null)
                {
                    throw new ArgumentException($"Could not get report '{reportName}' " +
                                                        $"for job with search parameters: ID '{jobId}', application '{application}', sequence '{sequence}'.");
                }
                return subReportDocument;
            }
            finally
            {
                Lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Creates the report.
        /// The may be affected by one of the following Analyze Vars
        /// p_report_show_user
        /// p_report_min_severity
        /// p_report_split_threshold
        /// p_report_keep_info
        /// </summary>
        protected Report GetMainReport(out List<SubReport> generatedSubReports, ReportContext reportContext, Func<string, string> localize = null)
        {
            // A null context means reporting was not initialized, so it throws a
            // ReportingNotInitializedException.
            if (reportContext == null)
                throw new ReportingNotInitializedException($"Generating the main report is only possible, if reporting was already initialized.");

            // Without a caller-supplied localizer, keys are resolved by the engine's own
            // localization.
            if (localize is null)
                localize = key => Engine.Localization.Get(key, null);

            //logo
            string logoData = null;
            // Failure to open or parse the logo file is logged as a warning, and the report is
            // built with a null logo.
            try
            {
                using (var xmlreader = Engine.Configuration.ConfigFileSystem.OpenXml(Path.Combine(Engine.Configuration.StylesDirectory, "logo.sd7")))
                {
                    // Reads the text of the root/logo element; either element missing gives null.
                    logoData = XDocument.Load(xmlreader).Element("root")?.Element("logo")?.Value;
                }
            }
            catch (Exception e)
            {
                Logger.LogWarning(e, "Could not get the logo for the report generation.");
            }

            // A variable that is missing or not an integer yields -1, for example "" or "high"
            // both give -1.
            var minSeverity = int.TryParse(Engine.GetVariable("p_report_min_severity", string.Empty),out var minSev) ? minSev : -1;
            var keepInfo = Engine.GetVariable("p_report_keep_info", false);
            // The old inner-XML serialization stays on unless r_use_new_reporting is set to true.
            var useOldInnerXmlSerialisation = !Engine.GetVariable("r_use_new_reporting", false);

            var splitThreshold = Engine.GetVariable("p_report_split_threshold", 3000);

            // Zero or negative thresholds fall back to the default of 3000.
            if (splitThreshold <= 0)
                splitThreshold = 3000;

            // When showing the user is on, r_user_name is used with the OS user name as fallback;
            // otherwise the user field is empty.
            var showUser = Engine.GetVariable("p_report_show_user", true)
                ? Engine.GetVariable("r_user_name", Environment.UserName)
                : string.Empty;

            var report = reportContext.GenerateXmlReport(null, showUser, localize, out var subReports, logoData, Engine.GetUserTimeZoneInfo(), minSeverity, keepInfo, useOldInnerXmlSerialisation, splitThreshold);

            generatedSubReports = subReports;
            return report;
        }
        
        protected static SubReport? TryGetSubReportByName(string reportName, List<SubReport> subReports)
        {
            if (!reportName.StartsWith("SubReport-"))
                return null;

            // Strips every "SubReport-" and parses the text before the first dot:
            // "SubReport-3.xml" gives "3.xml", then "3", then 3.
            if (!int.TryParse(reportName.Replace("SubReport-", string.Empty).Split('.')[0], out var subReportNumber))
                return null;

            // Numbers are 1-based, so 3 selects index 2; 0, negatives or values past Count return
            // null.
            if (subReportNumber < 1 || subReportNumber > subReports.Count)
                return null;
            
            return subReports[subReportNumber - 1];
        }

        /// <summary>
        /// Converts a regex pattern into text for the report, then localizes it with the engine
        /// localization.
        /// </summary>
        public string GetReportStringFromRegex(string regexString)
        {
            var returnString = regexString;
            // With the "(?x)#" marker, the text after its 5 characters is trimmed and double
            // backslashes are collapsed: "^a.*(?x)# Missing font" gives "Missing font".
            if (returnString.Contains("(?x)#"))
            {
                returnString = returnString.Substring(returnString.IndexOf("(?x)#", StringComparison.Ordinal) + 5).Trim();
                returnString = returnString.Replace(@"\\", @"\");
            }
            else
            {
                // Without the marker, every "^", one trailing "$" and escaped dots are removed:
                // "^report\.pdf$" gives "report.pdf".
                returnString = returnString.Replace("^", "");
                if (returnString.EndsWith("$"))
                {
                    returnString = returnString[..^1];
                }
                returnString = returnString.Replace(@"\.", ".");
            }
            return Engine.Localization.Get(returnString, null);
        }

        /// <summary>
        /// Implementation ids whose earlier results are never reused by
        /// ReusePreviousPdfValidationResults.
        /// </summary>
        private static readonly Guid[] PdfActionsNotToReuse = { new Guid("{DF390977-E759-43B4-AF24-2972EBADA845}"),
            new Guid("{12FC8A9A-8281-4CF8-9A5D-6CE9454B1B96}"), new Guid("{5701F5F3-62D1-4B95-BB2A-2D6DE7B6BB12}"),
            new Guid("{0BD3BAC8-FF28-4176-AB5E-492EA2632A5A}") };

        private string FixUrlPathSeparator(string path)
        {
            // On platforms with '/' as separator the path is returned as is; otherwise
            // "sub/a.html" becomes "sub\a.html" on Windows.
            if (Path.DirectorySeparatorChar == '/')
                return path;
            return path.Replace('/', Path.DirectorySeparatorChar);
        }

        internal void ReusePreviousPdfValidationResults(IWorkflowItem item, string file)
        {
            // Composite items recurse into every child first; only items that are actions go on to
            // the reuse logic.
            if (item is IWorkflowCompositeItem compositeItem)
            {
                foreach (var child in compositeItem.Children)
                {
                    ReusePreviousPdfValidationResults(child, file);
                }
            }
            if (!(item is IWorkflowAction action))
                return;

            // The previous cache path names a file, and its parent folder holds the previous XML
            // report and the sub-report files.
            var previousCachePath = Engine.GetVariable("r_baseline_optimization_previous_cache_path", string.Empty);
            if (string.IsNullOrEmpty(previousCachePath))
            {
                Logger.LogError("Could not access previous report location.");
                return;
            }
            var previousCacheFolder = Directory.GetParent(previousCachePath).FullName;
            var previousResultsXmlPath = Path.Combine(previousCacheFolder, XmlReportFileName);
            var previousResults = Engine.GetXmlDocument(previousResultsXmlPath, false, out var nsManager, out var reportNav);
            // A missing previous report is recorded as an "Error in Baseline Optimization" finding
            // with a counter change of 0, and nothing is reused.
            if (previousResults == null)
            {
                UpdateFinding(action.Activity.Guid, "Error in Baseline Optimization", 0, new[] { "Missing: " + previousResultsXmlPath });
                return;
            }
            // Looks up the previous check element whose id child equals this activity's Guid.
            var previousResultsAction = previousResults.SelectSingleNode($"//check[id='{action.Activity.Guid}']");

            // Only implementation ids that parse as a GUID and appear in the list are excluded;
            // ids that are not GUIDs are never excluded.
            if (Guid.TryParse(action.ImplementationId, out var actionImplId) &&
                PdfActionsNotToReuse.Any(g => g.Equals(actionImplId)))
                return;

            // With no such check, or no finding links under it, there is nothing to reuse.
            if ((previousResultsAction?.SelectNodes("findings/subject/link")?.Count ?? 0) == 0)
                return;
            
            foreach (XmlNode node in previousResultsAction.SelectNodes("findings/subject/link"))
            {
                // Each link names an HTML sub-report; swapping ".html" for ".xml" and fixing
                // separators gives the XML file in the previous folder.
                var previousResultsActionSubResult = Engine.GetXmlDocument(Path.Combine(previousCacheFolder, FixUrlPathSeparator(node.InnerText).Replace(".html", ".xml")), false, out var subnsmanager, out var report);
                if (previousResultsActionSubResult == null)
                {
                    UpdateFinding(action.Activity.Guid, "Error in Baseline Optimization", 0,
                    new[] { "Missing: " + Path.Combine(previousCacheFolder, FixUrlPathSeparator(node.InnerText).Replace(".html", ".xml")) });
                    continue;
                }
                foreach (XmlNode finding in previousResultsActionSubResult.SelectNodes("//finding"))
                {
                    bool foundInCache = false;
                    // Findings with column children are table rows: a row matches when any column
                    // equals the file ignoring case, or contains "//" and, after separator fixing,
                    // contains the file with r_app_path removed.
                    if (finding.SelectSingleNode("column") != null)
                    {
                        var otherColumns = new List<string>();
                        foreach (XmlNode column in finding.SelectNodes("column"))
                        {
                            otherColumns.Add(column.InnerText);
                            if (column.InnerText.ToLower().Equals(file.ToLower()))
                            {
                                foundInCache = true;
                            }
                            if (column.InnerText.Contains(@"//") && FixUrlPathSeparator(column.InnerText.ToLower()).Contains(file.ToLower().Replace(Engine.GetVariable("r_app_path", string.Empty).ToLower(), string.Empty)))
                            {
                                foundInCache = true;
                            }
                        }
                        if (foundInCache)
                        {
                            // All column texts of a matching row are passed as finding items, with
                            // the details text taken from the finding's parent element.
                            AddFindingPdf(action, file, finding.ParentNode.SelectSingleNode("details").InnerText, false, otherColumns.ToArray());
                        }
                    }
                    else
                    {
                        // A finding without columns is matched on its own text by the same two
                        // tests.
                        if (finding.InnerText != null && finding.InnerText.ToLower().Equals(file.ToLower()))
                        {
                            AddFindingPdf(action, file, finding.ParentNode.SelectSingleNode("details").InnerText, false, finding.InnerText);
                        }
                        if (finding.InnerText != null && finding.InnerText.Contains(@"//") && FixUrlPathSeparator(finding.InnerText.ToLower()).Contains(file.ToLower().Replace(Engine.GetVariable("r_app_path", string.Empty).ToLower(), string.Empty)))
                        {
                            AddFindingPdf(action, file, finding.ParentNode.SelectSingleNode("details").InnerText, false, finding.InnerText);
                        }
                    }
                }
            }
        }

        public bool CheckPreviousPdfValidationResults(string file, IWorkflowAction action)
        {
            // Skipping applies only with baseline optimization enabled and only for
            // loop-initializing activities; otherwise it returns false at once.
            if (!Engine.GetVariable("r_baseline_optimization_enabled", false) || !action.Activity.IsLoopInit)
                return false;
            var cache = Engine.GetVariable<XmlDocument>("r_baseline_optimization_previous_cache", null);
            if (cache == null)
                return false;
            var doSkip = false;
            try
            {
                var key = file.MakeStringXmlCompliant();
                key = file.ReplaceNonXmlChars(true);
                // A "<key>/PDF" record holds the file's last write time in sortable "s" form
                // (yyyy-MM-ddTHH:mm:ss); equal text means the file is unchanged.
                var cacheRecord = cache.SelectSingleNode("//item[@key='" + key + "/PDF']");
                if (cacheRecord != null)
                {
                    if (cacheRecord.InnerText.Equals(new FileInfo(file).LastWriteTime.ToString("s")))
                    {
                        doSkip = true;
                    }
                }
                // A "<key>/PDF$" record prevents skipping even when the file is unchanged.
                var findingRecord = cache.SelectSingleNode("//item[@key='" + key + "/PDF$']");
                doSkip = doSkip && findingRecord == null;
                // If either the configuration or the variable turns off skipping for PDFs with
                // findings, a "<key>/PDF?" record also prevents skipping; both default to true.
                if (!Engine.Configuration.Get<bool>("r_baseline_optimization_skip_pdf_with_findings_if_unchanged", true) ||
                    !Engine.GetVariable("r_baseline_optimization_skip_pdf_with_findings_if_unchanged", true))
                {
                    findingRecord = cache.SelectSingleNode("//item[@key='" + key + "/PDF?']");
                    doSkip = doSkip && findingRecord == null;
                }
                else
                {
                    // Otherwise an existing "<key>/PDF?" record is carried into the new cache with
                    // the same value.
                    findingRecord = cache.SelectSingleNode("//item[@key='" + key + "/PDF?']");
                    if (findingRecord != null)
                        Engine.Reporting.OutBaselineOptimizationCache("append", file + "/PDF?", findingRecord.InnerText);
                }

                // A skipped file is optionally marked "/PDF!" as "skipped", then earlier findings
                // are replayed for every sibling under the activity's parent, using the file as
                // made into a URL by Engine.MakeUrl.
                if (doSkip)
                {
                    if (Engine.GetVariable("r_baseline_optimization_show_skipped", false))
                    {
                        Engine.Reporting.OutBaselineOptimizationCache("append", file + "/PDF!", "skipped");
                    }
                    var validationActions = action.Activity?.Parent?.Children ?? Array.Empty<IWorkflowItem>();
                    foreach (var validationAction in validationActions)
                    {
                        ReusePreviousPdfValidationResults(validationAction, Engine.MakeUrl(file));
                    }
                }
                return doSkip;
            }
            catch (Exception e)
            {
                // Any exception is logged and reported as no skip.
                Logger.LogError(e, "Error in CheckPreviousPDFValidationResults - file cannot be skipped");
                return false;
            }
        }

        public abstract void Initialize();

        public abstract void RestoreReport(string reportDirectory);

        public abstract void AddFinding(IWorkflowAction action, ReportFinding detail, IParameters modParams, string subjectDetailsText,
            bool overrideActivitySubject, bool useRawText, bool allowDuplicates, params string[] findingItems);

        /// <summary>
        /// The baseline-reuse path calls this with overrideActivitySubject false to re-add each
        /// matched earlier finding.
        /// </summary>
        public abstract void AddFindingPdf(IWorkflowAction action, string file, string subjectDetailsText, bool overrideActivitySubject, params string[] findingItems);

        /// <summary>
        /// The baseline-reuse path calls this to report a missing previous file, with a counter
        /// change of 0.
        /// </summary>
        public abstract void UpdateFinding(string ruleId, string subjectTitle, int findingsCounterUpdate, params string[] findingItems);

        public abstract void AddInfo(IWorkflowAction action, ReportFinding detail, IParameters modParams, string subjectDetailsText,
            bool overrideActivitySubject, bool useRawText, bool allowDuplicates, params string[] findingItems);

        public abstract void UpdateInfo(string ruleId, string subjectTitle, params string[] findingItems);

        public abstract bool AddPanel(string panelId, string parentPanelId, string title, bool isExpanded, string? fromXml = null);

        public abstract bool AddSection(string panelId, string sectionId, string title, string fromXml, string[]? headers);

        public abstract bool AddSectionItems(string sectionId, bool borderTop, string[] items);

        public abstract void AddContext(string strElementNameI18N, string strValue);

        public abstract void AddAttributes(Dictionary<string, string[]> attributes);

        public abstract void SaveReportSnapshot(string path, bool keepXml, bool zipContent, bool keepNewLocation = false);

        public abstract void GeneratePdfReport(string mainStyleSheet, string mainReportFileName, bool deleteXslfoTempFiles = true);

        public abstract void UpdateSeverity(IWorkflowActivity activity, Severity severity);

        public abstract IActivityResult GetActivityResult(string activityId);

        public abstract void EvaluateResults();

        public abstract IEnumerable<Severity> GetGroupResults(string guid);

        /// <summary>
        /// Adds a hyperlink as info / finding and to the report overview.
        /// </summary>
        public abstract void AddHyperLink(IWorkflowAction action, string subjectText, string href, string data, string target, bool isInfo = false);

        /// <summary>
        /// Adds a hyperlink to the info / finding and to the report overview.
        /// </summary>
        public abstract void AddHyperLink(IWorkflowActivity activity, string subjectText, string href, string data, string target, bool isInfo = false);

        public abstract void MarkAsCompleted(string itemId);

        public abstract void Save();

        public abstract void FinalizeReport(bool keepXml, bool zipContent, bool copyZipToApplication, bool createPdf, string? path = null);

        public abstract string GetMainReportFilePath();

        public abstract void OutBaselineOptimizationCache(string mode, string key, string value);

        public abstract XDocument GetReportXml(string reportName);

        public void Dispose()
        {
            // Disposes the lock first, then the storage only if it was already created.
            Lock.Dispose();

            // ReportStorage might implement IDisposable, but should not be created just for disposing
            if (_reportStorageLazy.IsValueCreated)
            {
                _reportStorageLazy.Value?.Dispose();
            }
        }

        public abstract void ClearCustomPanels();
    }
}
