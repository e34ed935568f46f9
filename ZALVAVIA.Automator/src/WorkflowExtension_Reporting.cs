/*
 * Collects the results of a workflow run into two parallel reports: an XML report kept by a
 * ReportBuilder, and, when a report storage is present, ReportStructure items and attributes of a
 * ReportContext held in a database or in local storage. Initialize must run before any other
 * member, because it creates the builder, chooses classic or new reporting, picks the storage and
 * registers the flattened group/check tree. The finding, info, context and hyperlink methods take
 * _runtimeData.ThisLock, pass the raw values to storage, then localize them and hand them to the
 * builder. Save persists the context and, for new reporting, renders XML and HTML from it.
 * FinalizeReport, SaveReportSnapshot and RestoreReport then handle PDF output, cleanup, zipping
 * and moving a suspended report out and back in.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Xml.Xsl;
using Common.Logging;
using Zalvavia.JobManagementServices.Report.Contracts;
using Zalvavia.JobManagementServices.Report.Contracts.Serialization;
using Zalvavia.JobManagementServices.Report.Contracts.Utils;
using XmlReport = Zalvavia.JobManagementServices.Report.Contracts.XmlReport;
using ZALVAVIA.Automator.docuBridge;
using ZALVAVIA.Automator.Globals;
using ZALVAVIA.Automator.Models;
using ZALVAVIA.Automator.ReportStorage;

namespace ZALVAVIA.Automator
{
    /// <summary>
    ///     Extension class implementing the reporting MEF contract
    /// </summary>
    [Export(typeof(global::ZALVAVIA.Automator.Globals.IReportingExtensionWithDetails))]
    [ReportingExport(Format = "HTML")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class WorkflowExtension_Reporting : global::ZALVAVIA.Automator.Globals.IReportingExtensionWithDetails, IReportingExtension
    {
        #region Fields

        /// <summary>
        /// Lazy so the Common.Logging logger is only created on first use; all static and instance
        /// members log through the Logger property.
        /// </summary>
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<WorkflowExtension_Reporting>);

        /// <summary>
        /// Shared serializer for the main XML report file; RestoreNewReport uses it to read a saved
        /// report back into XmlReport.Report objects.
        /// </summary>
        private static readonly XmlSerializer ReportSerializer = new XmlSerializer(typeof (XmlReport.Report));

        /// <summary>
        /// Filled by MEF composition after the empty importing constructor has run, so it is only
        /// usable from Initialize onward.
        /// </summary>
        [Import]
        private IProfileData _profileData;

        /// <summary>
        /// Runtime data of the current run; its ThisLock object serializes every writing method of
        /// this class.
        /// </summary>
        [Import]
        private IWorkflowRuntimeData _runtimeData;

        /// <summary>
        /// License data; FinalizeReport reads the XML report feature key from it.
        /// </summary>
        [Import]
        private ILicenseData _licenseData;

        /// <summary>
        /// Owns the in-memory XML reports and report folders; every public member except the two
        /// database readers goes through it, so it must be created by Initialize first.
        /// </summary>
        private ReportBuilder _reportBuilder;

        /// <summary>
        /// Gives typed access to profile and runtime variables with defaults; GetVariable and
        /// SetVariable calls in this class all go through it.
        /// </summary>
        private Extension Extension; // initialized in Initialize

        /// <summary>
        /// Null means database/local storage is off; every storage write checks for null first, and
        /// Initialize, Save and RestoreReport can replace or clear it after a failure.
        /// </summary>
        private IReportStorage _reportStorage;

        /// <summary>
        /// True keeps the builder's own XML/HTML files as the final report; false makes Save
        /// regenerate the report from the stored ReportContext.
        /// </summary>
        private bool _useClassicReporting; //initialized in Initialize;

        /// <summary>
        /// Base application path written into the stored report; Initialize may swap it for the
        /// original path.
        /// </summary>
        private string _applicationPath; // initialized in Initialize
        private Connector _connector; // initialized if needed in ConnecToDatabase
        /// <summary>
        /// Context created by the storage for this job; StoreAsAttribute and RestoreNewReport write
        /// into it directly and Save uses its JobId.
        /// </summary>
        private ReportContext _reportContext; // initialized in Initialize

        /// <summary>
        /// Remembers the last non-empty key seen by StoreAsAttribute so that a following row with
        /// an empty key adds its value to that key.
        /// </summary>
        private string _tempLastAttributeKey; // temp variable used for temp attribute-storage

        #endregion

        #region Properties

        private static ILog Logger
        {
            get { return LoggerLazy.Value; }
        }

        #endregion

        #region Constructor

        /// <summary>
        ///     The importing constructor.
        /// </summary>
        /// <seealso cref="T:global::ZALVAVIA.Automator.Globals.IReportingExtension" />
        [ImportingConstructor]
        public WorkflowExtension_Reporting()
        {
        }

        #endregion

        #region IReportingExtension Members

        /// <summary>
        ///     Is called by the main program before any other extension method is called.
        ///     Here the context for the configuration is given: either evalidator or automator
        /// </summary>
        /// <param name="context">The context.</param>
        public void Initialize(string context = null)
        {
            // Created first because every variable read below, including the classic/new decision,
            // goes through it.
            Extension = new Extension(_profileData, _runtimeData);
            // The builder gets the same Extension instance, so both see the same variables.
            _reportBuilder = new ReportBuilder(_profileData, _runtimeData, Extension, _licenseData);

            // initialize report context
            string application = Extension.GetVariable<string>("r_app_sequence");
            // Reset so that a run without storage, or a failed Create, leaves no context from an
            // earlier call.
            _reportContext = null;

            // New reporting needs r_use_new_reporting true, no old-stylesheet flag, and a main
            // stylesheet whose file name does not start with "eValidator5Main". With the variable
            // unset the default "eValidator5MainReport.xslt" matches, so classic stays on; with
            // "true", no old flag and "custom.xslt" it is false.
            _useClassicReporting = !Misc.BoolFromString(Extension.GetVariable("r_use_new_reporting", bool.FalseString)) || Misc.BoolFromString(Extension.GetVariable("r_report_use_old_stylesheet", bool.FalseString)) || Path.GetFileName(Extension.GetVariable<string>("p_report_stylesheet_main", "eValidator5MainReport.xslt")).StartsWith("eValidator5Main");

            // initialize report storage
            string jobId = _runtimeData.Get("r_job_id", "");
            // Database storage needs all three: a non-empty job id, the service app setting and
            // the profile flag; a missing job id always leads to the else branch.
            if (!string.IsNullOrEmpty(jobId) && Misc.BoolFromString(Config.GetAppSetting("jobhandler_svc_save_results_in_database", "")) && _profileData.Get("p_save_results_in_database", false))
            {
                // ConnectToDatabase returns null on failure, so storage can still be null after
                // this line.
                _reportStorage = ConnectToDatabase();
            }
            else
            {
                // Classic reporting without a database keeps no storage at all; new reporting
                // falls back to local storage.
                _reportStorage = _useClassicReporting ? null : new LocalReportStorage();
            }

            string userIdString = Extension.GetVariable("r_user_id", "");
            int temp;
            // An empty or non-numeric r_user_id gives null rather than 0, and the null is stored
            // as the context's UserId.
            int? userId = int.TryParse(userIdString, out temp) ? temp : new int?();
            TimeZoneInfo userTimeZoneInfo = GetUserTimeZoneInfo(userId);
            _applicationPath = Extension.GetVariable("r_app_path");
            try
            {
                // The setting is a '|'-separated list of profile file names; a case-insensitive
                // match with this profile's file name replaces r_app_path by r_app_path_original.
                // Example: "a.xml|b.xml" and a profile at C:\p\B.XML switches the path.
                var configValue = Config.GetAppSetting("use_original_app_path_in_report");
                if (!string.IsNullOrEmpty(configValue))
                {
                    
                    string name = new FileInfo(_profileData.FullName).Name;
                    // RemoveEmptyEntries means "a.xml||" yields just one name.
                    foreach (string p in configValue.Split(new[] {'|'}, StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (name.Equals(p, StringComparison.InvariantCultureIgnoreCase))
                        {
                            _applicationPath = Extension.GetVariable("r_app_path_original");
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only logged at debug level; _applicationPath then keeps the r_app_path value.
                Logger.Debug("Failed to check 'use_original_app_path_in_report' setting.", ex);
            }

            // The builder is initialized whether or not storage exists; the negated classic flag
            // tells it that new reporting is active.
            _reportBuilder.Initialize(_applicationPath, application, Extension.GetVariable("r_report_path"), Extension.GetVariable("p_name"), !_useClassicReporting, userTimeZoneInfo);

            // Without storage no report structure is registered and _reportContext stays null.
            if (_reportStorage == null)
            {
                return;
            }

            try
            {
                // add context
                var reportStructures = new List<ReportStructure>();
                // Root groups get the indexes 0, 1, 2 ... in the order GetRootGroups returns them.
                int i = 0;
                foreach (IWorkflowCompositeItem rootGroup in _profileData.GetRootGroups())
                {
                    // Each call appends the root group and its whole subtree to the shared list.
                    GetReportStructures(ref reportStructures, rootGroup, i++);
                }
                // The translation context selects which translation set the storage uses; its
                // current revision is pinned into the new context.
                string translationContext = Misc.IsAutomatorContext() ? "Automator" : "EValidator";
                // Create hands back the stored context, which all later storage writes and Save
                // refer to.
                _reportContext = _reportStorage?.Create(new ReportContext
                                          {
                                              JobId = jobId,
                                              TranslationContext = translationContext,
                                              TranslationRevision = _reportStorage.GetCurrentRevision(translationContext),
                                              UserId = userId,
                                              ResultOkColor = _profileData.DefaultColor,
                                              ReportStructures = reportStructures
                                          });

            }
            catch (Exception ex)
            {
                // Any failure disables storage for the rest of the run, so later Add* calls only
                // write to the builder.
                _reportStorage = null;
                Logger.Error("Could not add report to database.", ex);
            }
        }

        /// <summary>
        /// Resolves the user's time zone through FoundationClientHelper from the profile, the
        /// numeric id (may be null) and r_user_name (empty if unset).
        /// </summary>
        private TimeZoneInfo GetUserTimeZoneInfo(int? userId)
        {
            var userName = Extension.GetVariable("r_user_name", "");
            return FoundationClientHelper.GetUserTimeZoneInfo(_profileData, userId, userName);
        }

        /// <summary>
        /// If a ConnectionStringSettings object is in r_reporting_db_connection_string_settings it
        /// is used as is. Otherwise a docuBridge Connector is built and, when servicehosts.xml
        /// exists under its config path, the settings are read over a file-system connection.
        /// Without that file the settings stay null and are still passed on. Any exception is
        /// logged as a warning and null is returned.
        /// </summary>
        private BaseReportStorage ConnectToDatabase()
        {
            try
            {
                var externalSettings = Extension.GetVariable<ConnectionStringSettings>("r_reporting_db_connection_string_settings", null);
                if (externalSettings == null)
                {
                    // Connector version: profile value first, then the service app setting, then
                    // "22.2"; the extension folder is resolved two levels above this assembly's
                    // directory.
                    _connector = new Connector(_profileData.Get("p_docubridge_connector_version", Config.GetAppSetting("jobhandler_svc_docubridge_connector_version", "22.2")), Misc.IsAutomatorContext(),
                        Path.Combine(Path.GetDirectoryName(typeof(WorkflowExtension_Reporting).Assembly.Location), "..", "..", "WorkflowExtensions", "docuBridge"));
                    string zalvaviaConfigPath = _connector.GetZalvaviaConfigPath();
                    // Existence of this file decides whether the foundation configuration can be
                    // read.
                    string serviceHostFile = Path.Combine(zalvaviaConfigPath, "Foundation", "CurrentConfig", "servicehosts.xml");
                    if (File.Exists(serviceHostFile))
                    {
                        var connectionSettings = new ConnectionSettings { Mode = ConnectMode.FileSystem };
                        // The connection is disposed right after the settings are read; only the
                        // settings object is kept.
                        using (IDocuBridge connection = _connector.Connect(connectionSettings))
                        {
                            externalSettings = ((IFoundationConnector) connection).GetDbConnectionStringSettings();
                        }
                    }
                }
                // Storage is built from whatever settings were found, including null.
                return new ZalvaviaDataReportStorage(externalSettings);
            }
            catch (Exception ex)
            {
                Logger.Warn("Error connecting to database for reporting.", ex);
            }
            return null;
        }

        /// <summary>
        /// Flattens a group tree depth-first into ReportStructure rows: groups point to their own
        /// parent, checks to this group. Index is the position among the group's children after
        /// sorting, and the counter is shared by checks and subgroups. With selectOnlyInvisible set
        /// (used by Save) only invisible items are collected: in a visible group G with visible
        /// check A and invisible check B, only B is added, with index 0, because A is skipped
        /// before the counter moves.
        /// </summary>
        private static void GetReportStructures(ref List<ReportStructure> reportStructures, IWorkflowCompositeItem group, int index, bool selectOnlyInvisible = false)
        {
            // Once an invisible group is reached the flag is cleared, so that group and its entire
            // subtree are collected, visible children included.
            if (selectOnlyInvisible && !group.IsVisible)
            {
                selectOnlyInvisible = false;
            }

            // In invisible-only mode a visible group is not added itself, but recursion still
            // looks for invisible items below it.
            if (!selectOnlyInvisible)
            {
                
                reportStructures.Add(new ReportStructure
                                         {
                                             Type = StructureType.Group,
                                             ItemId = group.GUID,
                                             ItemName = group.Name,
                                             ParentId = group.Parent?.GUID,
                                             Index = index,
                                             Completed = false,
                                             ShowInSummary = group.ShowInSummary
                                         });
            }

            int i = 0;
            // Children are ordered numerically by the last Id segment, so "3.10" (10) comes after
            // "3.2" (2); unparsable ids get -1 and sort first, and OrderBy keeps the original
            // order among equal keys.
            foreach (IWorkflowItem child in group.Children.OrderBy(TryParseId))
            {
                if (child is IWorkflowActivity activity)
                {
                    // Visible checks are skipped before the counter increments, so the remaining
                    // checks get consecutive indexes.
                    if (selectOnlyInvisible && activity.IsVisible)
                    {
                        continue;
                    }

                    // Checks start as not completed; MarkAsCompleted later flips them through the
                    // storage.
                    reportStructures.Add(new ReportStructure
                                             {
                                                 Type = StructureType.Check,
                                                 ItemId = activity.GUID,
                                                 ItemName = activity.Name,
                                                 ParentId = group.GUID,
                                                 Index = i++,
                                                 Completed = false,
                                                 Severity = activity.Severity,
                                             });
                }
                else if (child is IWorkflowCompositeItem)
                {
                    // A nested group takes the next index from the same counter and inherits the
                    // current mode.
                    GetReportStructures(ref reportStructures, (IWorkflowCompositeItem) child, i++, selectOnlyInvisible);
                }
            }
        }

        /// <summary>
        /// Uses the text after the last '.', so "1.2.7" gives 7 and an id without dots is parsed
        /// whole; failures are logged at debug level and return -1.
        /// </summary>
        private static int TryParseId(IWorkflowItem item)
        {
            if (int.TryParse(item.Id.Split('.').Last(), out int id))
                return id;
            Logger.Debug($"Could not parse ID '{item.Id}' for workflow item with GUID '{item.GUID}' and name '{item.Name}'");
            return -1;
        }

        /// <summary>
        ///     Adds context parameter
        /// </summary>
        /// <param name="i18n">I18N key</param>
        /// <param name="value">Value</param>
        public void AddContext(string i18n, string value)
        {
            // Storage receives the raw key/value, the builder the localized value.
            lock (_runtimeData.ThisLock)
            {
                // Stored as a one-element array, replacing any earlier value for this key.
                _reportStorage?.GetCurrentReportContext().SetAttribute(i18n, new[] {value});
                value = I18N.L10NWrapper(value);
                _reportBuilder.AddContext(i18n, value, true);
            }
        }

        /// <summary>
        ///     Adds additional attributes, currently only used for profile specific attributes
        /// </summary>
        /// <param name="attributes">The attributes it -> value pairs.</param>
        public void AddAttributes(Dictionary<string, string[]> attributes)
        {
            // Only storage is updated; the builder never sees these attributes, and without
            // storage the call does nothing.
            lock (_runtimeData.ThisLock)
            {
                if (_reportStorage == null) return;

                ReportContext reportContext = _reportStorage.GetCurrentReportContext();
                // Values are appended per key: existing "k" = [a] plus new [b, c] gives [a, b, c].
                foreach (var attribute in attributes)
                {
                    // ToArray copies the values, so the stored array is independent of the
                    // caller's collection.
                    string[] newValues = attribute.Value.ToArray();
                    // Keys with no values are skipped, leaving any existing attribute untouched.
                    if(!newValues.Any()) continue; // null adds empty value -> for some reason

                    string[] concatenatedArray;
                    if (reportContext.TryGetAttribute(attribute.Key, out var existingValues))
                    {
                        concatenatedArray = existingValues.Concat(newValues).ToArray();
                    }
                    else
                    {
                        concatenatedArray = newValues;
                    }
                    reportContext.SetAttribute(attribute.Key, concatenatedArray);
                }
            }
        }

        /// <summary>
        /// Writes one call's data as ReportFinding rows under the rule's ReportStructure.
        /// Activities without ReportName get one row per data item; those with ReportName get one
        /// row whose Detail joins a &lt;column&gt; element per item. Infos are counted 0, findings
        /// findingCount. Duplicates can cancel the whole call and overwrite first removes rows with
        /// the same subject. Every exception is logged as a warning, so the builder path in the
        /// callers still runs.
        /// </summary>
        private void StoreFindingInDatabase(string ruleId, FindingDto detail, string subjectTitle, IEnumerable<string> data, bool omitDuplicates = true, bool overwrite = false, bool ignoreEmptySubject = false, bool isInfo = false, bool isRaw = false, int findingCount = 1)
        {
            try
            {
                // Without storage only the builder-side report is kept.
                if (_reportStorage == null)
                {
                    return;
                }
                // Hidden activities, as decided by the builder, are never written to storage.
                IWorkflowActivity activity = _profileData.GetActivity(ruleId);
                if (IsInvisible(activity))
                    return;
                var findings = new List<ReportFinding>();
                string localizedSubjectTitle = string.Empty; // needed for database filtering, it should not already use the html_repl_table color-style
                // The subject is only skipped when ignoreEmptySubject is set and the subject is
                // empty; then no rows are built.
                if (!ignoreEmptySubject || !string.IsNullOrEmpty(subjectTitle))
                {
                    if (string.IsNullOrEmpty(activity.ReportName))
                    {
                        // Path prefixes are cut off by the builder before storing the subject and
                        // each detail.
                        string subject = _reportBuilder.CutOffPathInfo(subjectTitle);
                        localizedSubjectTitle = LocalizationHelper.Localize(subject, I18N.L10N);
                        // AddRawStyle runs before MakeStringXmlCompliant, so the raw marker is
                        // part of the stored detail text.
                        var newfindings = data.Select(item => new ReportFinding
                            {
                                Subject = subject,
                                LocalizedSubject = localizedSubjectTitle,
                                SubjectCode = detail?.SubjectCode,
                                Detail = XmlHelper.MakeStringXmlCompliant(AddRawStyle(_reportBuilder.CutOffPathInfo(item), isRaw)),
                                ItemId = detail?.ItemId,
                                ItemType = detail?.ItemType,
                                Count = isInfo ? 0 : findingCount
                            })
                            .ToList();
                        // A plain finding must count exactly once per call. Three data items each
                        // count 1, summing to 3, so a blank row with Count -2 is added for a total
                        // of 1; no data items add a blank row with Count +1; one item needs
                        // nothing.
                        if (!isInfo && findingCount == 1)
                        {
                            int missingCount = 1 - newfindings.Sum(f => f.Count);
                            if (missingCount != 0)
                            {
                                // The balancing row has blank subject and detail so it only
                                // affects totals.
                                newfindings = newfindings.Append(new ReportFinding
                                {
                                    Subject = string.Empty,
                                    LocalizedSubject = string.Empty,
                                    Detail = string.Empty,
                                    Count = missingCount
                                }).ToList();
                            }
                        }

                        findings.AddRange(newfindings);
                    }
                    else
                    {
                        // Table-style activities keep the untranslated subject key in Subject and
                        // its translation in LocalizedSubject.
                        localizedSubjectTitle = LocalizationHelper.Localize(subjectTitle, I18N.L10N);
                        // Each data value becomes a parsed <column> element after URL conversion
                        // and XML character cleanup; the element strings are concatenated into one
                        // detail.
                        findings.Add(new ReportFinding
                        {
                            Subject = subjectTitle, // I18N
                            LocalizedSubject = localizedSubjectTitle,
                            SubjectCode = detail?.SubjectCode,
                            Detail = string.Concat(data.Select(d => XElement.Parse("<column>" + XmlHelper.ReplaceNonXmlChars(XmlHelper.MakeStringXmlCompliant(_reportBuilder.MakeURL(d))) + "</column>").ToString())),
                            ItemId = detail?.ItemId,
                            ItemType = detail?.ItemType,
                            Count = isInfo ? 0 : findingCount
                        });
                    }
                }
                // The structure row comes from the tree registered in Initialize; an unknown rule
                // id is logged and dropped.
                var reportStructure = _reportStorage.GetReportStructureItem(ruleId);
                if (reportStructure == null)
                {
                    Logger.WarnFormat("Activity '{0}' not found in the database", ruleId);
                    return;
                }
                // Duplicates are checked only for list-style activities (no ReportName, or no
                // report columns). If any new detail equals an existing detail under the same
                // localized subject, the entire call, including a balancing row, is discarded:
                // existing "x" plus new ["x","y"] stores nothing.
                if (omitDuplicates && (string.IsNullOrEmpty(activity.ReportName) || activity.ReportColumns.Length == 0))
                {
                    if (reportStructure.Findings.Where(f => f.LocalizedSubject == localizedSubjectTitle) // performance improvement only
                                       .Any(f =>findings.Any(newFinding => newFinding.Detail == f.Detail)))
                    {
                        return; // alreadyexisting -> do not store duplicates
                    }
                }
                if(overwrite)
                {
                    // Rows whose raw Subject equals the given title are removed before the new
                    // ones are appended.
                    reportStructure.Findings = reportStructure.Findings.Where(finding => finding.Subject != subjectTitle).ToList();
                }

                reportStructure.Findings.AddRange(findings);
            }
            catch (Exception ex)
            {
                // All data values are joined with '|' in the warning so the lost finding can still
                // be traced in the log.
                Logger.WarnFormat("Could not store finding for rule '{0}' with title '{1}' and data '{2}' in database", ex, ruleId, subjectTitle, string.Join("|", data));
            }
        }

        /// <summary>
        /// Marks a detail for raw output with an &lt;fx&gt; header: "&lt;fx&gt;a=b&lt;/fx&gt;t"
        /// becomes "&lt;fx&gt;raw=true,a=b&lt;/fx&gt;t", and plain "t" becomes
        /// "&lt;fx&gt;raw=true&lt;/fx&gt;t".
        /// </summary>
        private static string AddRawStyle(string text, bool isRaw)
        {
            if (!isRaw) return text;
            if (text.StartsWith("<fx>"))
            {
                // Substring(4) drops the four characters of the existing "<fx>" before the new
                // header text is added.
                return "<fx>raw=true," + text.Substring(4);
            }
            return "<fx>raw=true</fx>" + text;
        }

        /// <summary>
        ///     Adds finding to a indivdual rule
        /// </summary>
        /// <param name="ruleId">Id of the rule</param>
        /// <param name="subjectTitle">Title of the finding</param>
        /// <param name="data">Array of results, i.e. file name, path, ...</param>
        public void AddFinding(string ruleId, string subjectTitle, params string[] data)
        {
            // Overload without finding details; the full overload receives null.
            AddFinding(ruleId, null, subjectTitle, data);
        }

        /// <summary>
        /// Storage gets the untranslated values first. After that the data array is localized in
        /// place, so an array passed explicitly by the caller is changed.
        /// </summary>
        public void AddFinding(string ruleId, FindingDto detail, string subjectTitle, params string[] data)
        {
            lock (_runtimeData.ThisLock)
            {
                StoreFindingInDatabase(ruleId, detail, subjectTitle, data);
                subjectTitle = I18N.L10NWrapper(subjectTitle);
                for (int i = 0; i < data.Length; i++)
                {
                    data[i] = I18N.L10NWrapper(data[i]);
                }
                // The false flag marks a finding; the info methods pass true in the same position.
                _reportBuilder.AddFinding(ruleId, subjectTitle, data, false);
            }
        }

        /// <summary>
        ///     Adds findings as raw text
        /// </summary>
        /// <param name="ruleId"></param>
        /// <param name="subjectTitle"></param>
        /// <param name="data"></param>
        public void AddFindingRawText(string ruleId, string subjectTitle, params string[] data)
        {
            AddFindingRawText(ruleId, null, subjectTitle, data);
        }

        /// <summary>
        /// Raw text: only the subject is localized, the data is passed on unchanged, and the
        /// storage detail is marked raw.
        /// </summary>
        public void AddFindingRawText(string ruleId, FindingDto detail, string subjectTitle, params string[] data)
        {
            lock (_runtimeData.ThisLock)
            {
                // Duplicates are still omitted here, unlike AddInfoRawText.
                StoreFindingInDatabase(ruleId, detail, subjectTitle, data, isRaw:true);
                subjectTitle = I18N.L10NWrapper(subjectTitle);
                _reportBuilder.AddFinding(ruleId, subjectTitle, data, false, true, true);
            }
        }

        /// <summary>
        ///     Adds finding to a indivdual rule
        /// </summary>
        /// <param name="ruleId">Id of the rule</param>
        /// <param name="subjectTitle">Title of the finding</param>
        /// <param name="data">Array of results, i.e. file name, path, ...</param>
        /// <remarks>Even if there are duplicates, the finding is added. I.e. two indentical files would appear in the report.</remarks>
        public void AddFindingWithDuplicates(string ruleId, string subjectTitle, params string[] data)
        {
            // Overload without finding details.
            AddFindingWithDuplicates(ruleId, null, subjectTitle, data);
        }

        public void AddFindingWithDuplicates(string ruleId, FindingDto detail, string subjectTitle, params string[] data)
        {
            lock (_runtimeData.ThisLock)
            {
                // omitDuplicates false: identical data is stored again, and the builder gets flags
                // that skip its own duplicate handling.
                StoreFindingInDatabase(ruleId, detail, subjectTitle, data, omitDuplicates: false);
                subjectTitle = I18N.L10NWrapper(subjectTitle);
                for (int i = 0; i < data.Length; i++)
                {
                    data[i] = I18N.L10NWrapper(data[i]);
                }
                _reportBuilder.AddFinding(ruleId, subjectTitle, data, false, false, false);
            }
        }

        /// <summary>
        ///     Updates a finding
        /// </summary>
        /// <param name="ruleId">Id of the rule</param>
        /// <param name="subjectTitle">Title of the finding</param>
        /// <param name="data">Array of results, i.e. file name, path, ...</param>
        public void UpdateFinding(string ruleId, string subjectTitle, int findingsCounterUpdate, params string[] data)
        {
            // Not covered by the summary: findingsCounterUpdate becomes the Count of every stored
            // row.
            lock (_runtimeData.ThisLock)
            {
                // Positional arguments: omit duplicates false, overwrite when the subject is
                // non-empty, keep empty subjects, not info, not raw, count =
                // findingsCounterUpdate. A count other than 1 skips the balancing step, so two
                // items with count 3 add 6.
                StoreFindingInDatabase(ruleId, null, subjectTitle, data, false, !string.IsNullOrEmpty(subjectTitle), false, false, false, findingsCounterUpdate);
                subjectTitle = I18N.L10NWrapper(subjectTitle);
                for (int i = 0; i < data.Length; i++)
                {
                    data[i] = I18N.L10NWrapper(data[i]);
                }
                _reportBuilder.UpdateFinding(ruleId, subjectTitle, findingsCounterUpdate, data);
            }
        }

        /// <summary>
        ///     Updates a info data. Info data will be overwritten.
        /// </summary>
        /// <param name="ruleId">Id of the rule</param>
        /// <param name="subjectTitle">Title of the finding</param>
        /// <param name="data">Array of results, i.e. file name, path, ...</param>
        public void UpdateInfo(string ruleId, string subjectTitle, params string[] data)
        {
            lock (_runtimeData.ThisLock)
            {
                // Infos are stored with Count 0 and always replace earlier rows with the same
                // subject.
                StoreFindingInDatabase(ruleId, null, subjectTitle, data, false, overwrite:true, ignoreEmptySubject:false, isInfo:true);
                subjectTitle = I18N.L10NWrapper(subjectTitle);
                for (int i = 0; i < data.Length; i++)
                {
                    data[i] = I18N.L10NWrapper(data[i]);
                }
                _reportBuilder.UpdateInfo(ruleId, subjectTitle, data);
            }
        }

        /// <summary>
        ///     Called after all process are finished. Same options are possible as in settings.sbl <see cref="Report.SetConfiguration" />
        /// </summary>
        /// <param name="options">Post processing options, if any</param>
        public void FinalizeReport(string[] options)
        {

            // should the main file be renamed as well?
            _reportBuilder.MainReportFileName = Path.Combine(_reportBuilder.ReportFolder, _reportBuilder.ReportPrefix + ".xml");

            // should pdf documents be generated
            if (options.Contains("r_report_generate_pdf") || Extension.GetVariable("r_report_generate_pdf", false))
            {
                // PDF output renders the main stylesheet against MainReportFileName, just reset to
                // ReportFolder/ReportPrefix.xml; it runs only if the profile file name allows PDF
                // rendering, and any failure is only logged.
                try
                {
                    if (ProfileHelper.IsPdfRenderingAllowed(Path.GetFileName(_reportBuilder.ProfileData.FullName), null))
                    {
                    // The PDF helper object is supplied by the host through a runtime variable.
                    IPDFHelper pdfHelper = Extension.GetVariable<IPDFHelper>("r_pdf_helper");
                    pdfHelper.GeneratePDFReport(_reportBuilder._mainStylesheet, _reportBuilder.MainReportFileName, Extension.GetVariable("r_delete_xslfo_temp_files", true));
                }
                }
                catch (Exception ex)
                {
                    Logger.Error("Could not create PDF rendition for report", ex);
                }
            }

            // delete all xml reports? (profile files will be kept)
            if (!options.Contains("r_keep_raw_xml_reports") || !Misc.BoolFromString(_licenseData.GetLicenseValue("lickey_feature_xml_reports")))
            {
                // The block is entered unless both the keep option is given and the XML report
                // license feature is on. Inside, a suspended profile or the r_keep_raw_xml_reports
                // variable still keep the files.
                if(!_profileData.IsSuspended && !Extension.GetVariable("r_keep_raw_xml_reports", false))
                foreach (var file in Directory.EnumerateFiles(GetReportPath(), "*.xml", SearchOption.AllDirectories))
                {
                    // profile.xml files, including the one written by SaveReportSnapshot, are
                    // always kept.
                    if(file.EndsWith("profile.xml", StringComparison.InvariantCultureIgnoreCase))continue;

                    // Each delete has its own try, so one locked file does not stop the rest.
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Could not delete xml report files", ex);
                    }
                }
            }

            // zip reports
            if (options.Contains("r_compress_to_zip") || Extension.GetVariable("r_compress_to_zip", false))
            {
                // Zipping is triggered by the option or the variable; ZipReports returns "" when
                // it fails.
                string zipFile = ZipReports();
                if (options.Contains("r_report_copy_to_zip_application"))
                {
                    try
                    {
                        // The copy goes to r_app_path rather than _applicationPath and overwrites
                        // an existing zip of the same name.
                        File.Copy(zipFile, Path.Combine(Extension.GetVariable<string>("r_app_path"), Path.GetFileName(zipFile)), true);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Could not copy zipped report to application folder", ex);
                    }
                }
            }
        }

        /// <summary>
        /// First waits until every file under the report folder can be opened and read, then zips
        /// the folder into a file inside that same folder. Returns the zip path (also stored in
        /// r_report_zip_file) or "" after logging an error.
        /// </summary>
        private string ZipReports()
        {
            // make sure there are no files which are inuse
            // if the report is suspended hidden foldered are not moved yet and may be inuse
            foreach (var file in Directory.EnumerateFiles(GetReportPath(), "*.*", SearchOption.AllDirectories))
            {
                // Retries every 100 ms until the open succeeds; each failed attempt is logged at
                // error level.
                bool fileok = false;
                while (!fileok)
                {
                    try
                    {
                        // Reading a few bytes confirms the file is readable, not only openable.
                        var fileStream = File.OpenRead(file);
                        var testByte = new byte[10];
                        fileStream.Read(testByte, 0, testByte.Length);
                        fileok = true;
                        fileStream.Close();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex.Message, ex);
                        Thread.Sleep(100);
                    }
                }
            }

            try
            {
                // The name gets "-name" then "-sequence", each only if the variable is non-empty:
                // prefix "Report", name "App 1", sequence "0003" give "Report" + cleaned("-App
                // 1-0003") + ".zip".
                string filenamesuffix = "";
                string sequencesuffix = "";
                if (!string.IsNullOrEmpty(Extension.GetVariable("r_app_sequence", "")))
                    sequencesuffix = "-" + Extension.GetVariable("r_app_sequence");
                if (!string.IsNullOrEmpty(Extension.GetVariable("r_app_name", "")))
                    filenamesuffix = "-" + Extension.GetVariable("r_app_name");
                // IO.MakeValidFileOrFolderNameForURL replaces unusable characters with "_" before
                // Trim.
                string zipFile = Path.Combine(GetReportPath(), _reportBuilder.ReportPrefix + IO.MakeValidFileOrFolderNameForURL(filenamesuffix + sequencesuffix, "_").Trim() + ".zip");
                try
                {
                    // An earlier zip of the same name is removed first; any error here is ignored.
                    File.Delete(zipFile);
                }
                catch
                {
                }
                // The archive is written inside the folder it compresses.
                ZipUnzip.ZipFiles(GetReportPath(), zipFile, "", ".*");

                // Loops, sleeping 100 ms between tries, until a FileInfo for the zip can be
                // created without an exception.
                bool fileExists = true;
                while (fileExists)
                {
                    try
                    {
                        fileExists = false;
                        var info = new FileInfo(zipFile);
                    }
                    catch
                    {
                        Thread.Sleep(100);
                        fileExists = true;
                    }
                }

                // Publishes the zip path to other workflow parts through the runtime variables.
                Extension.SetVariable("r_report_zip_file", zipFile);

                return zipFile;
            }
            catch (Exception ex)
            {
                // Callers receive "" and must handle it as no zip.
                Logger.Error("Error compressing report files", ex);
                return "";
            }
        }

        /// <summary>
        ///     Gets the single activity rule's XML document and corresponding activity properties
        /// </summary>
        /// <param name="ruleId">Id of the rule</param>
        /// <returns>
        ///     Object of type <see cref="ActivityResults" />
        /// </returns>
        public ActivityResults GetActivityResults(string ruleId)
        {
            // Returns the rule's findings block from the builder's report plus its count and the
            // activity's implementations; no lock is taken here.
            XmlNode resultsNode = _reportBuilder.LocateFindingsBlock(ruleId);

            var ar = new ActivityResults();

            ar.ActivityReport = new XmlDocument();

            try
            {
                // A missing block, a missing count node or non-numeric text all fall to 0 in the
                // catch below.
                ar.FindingsCounter = Convert.ToInt32(resultsNode.SelectSingleNode("count").InnerText);
            }
            catch  // catch all errors
            {
                ar.FindingsCounter = 0;
            }

            // An unknown rule id leaves both the report copy and the parameters null.
            IWorkflowActivity activity = _profileData.GetActivity(ruleId);
            if (activity != null)
            {
                ar.ParametersUsed = activity.Implementations;
                // The block is imported as a deep copy and appended as the document root, so
                // changes to the result do not touch the builder's report.
                var node = ar.ActivityReport.ImportNode(resultsNode, true);
                ar.ActivityReport.AppendChild(node); //this is needed because of the special workflow/activity-report structure
            }
            else
            {
                ar.ParametersUsed = null;
                ar.ActivityReport = null;
            }

            return ar;
        }

        /// <summary>
        ///     Adds information to the report of a single rule
        /// </summary>
        /// <param name="ruleId">Id of the rule</param>
        /// <param name="subjectTitle">Title of the info</param>
        /// <param name="data">Array of information, i.e. file name, path, ...</param>
        public void AddInfo(string ruleId, string subjectTitle, params string[] data)
        {
            AddInfo(ruleId, null, subjectTitle, data);
        }

        /// <summary>
        /// Infos are stored with Count 0 and, by default, identical details are not stored twice.
        /// </summary>
        public void AddInfo(string ruleId, FindingDto detail, string subjectTitle, params string[] data)
        {
            lock (_runtimeData.ThisLock)
            {
                StoreFindingInDatabase(ruleId, detail, subjectTitle, data, isInfo:true);
                subjectTitle = I18N.L10NWrapper(subjectTitle);
                for (int i = 0; i < data.Length; i++)
                {
                    data[i] = I18N.L10NWrapper(data[i]);
                }
                // true marks the entry as info for the builder.
                _reportBuilder.AddFinding(ruleId, subjectTitle, data, true);
            }
        }

        /// <summary>
        ///     Adds information to the report of a single rule as raw text
        /// </summary>
        /// <param name="ruleId">Id of the rule</param>
        /// <param name="subjectTitle">Title of the info</param>
        /// <param name="data">Array of information, i.e. file name, path, ...</param>
        public void AddInfoRawText(string ruleId, string subjectTitle, params string[] data)
        {
            AddInfoRawText(ruleId, null, subjectTitle, data);
        }

        public void AddInfoRawText(string ruleId, FindingDto detail, string subjectTitle, params string[] data)
        {
            lock (_runtimeData.ThisLock)
            {
                // Raw info: duplicates allowed, data not localized, detail marked raw; the builder
                // gets the raw flag in the last position.
                StoreFindingInDatabase(ruleId, detail, subjectTitle, data, omitDuplicates:false, isInfo:true, isRaw:true);
                subjectTitle = I18N.L10NWrapper(subjectTitle);
                _reportBuilder.AddFinding(ruleId, subjectTitle, data, true, false, true);
            }
        }

        /// <summary>
        ///     Adds all information to the report of a single rule. No verification for duplicates is performed.
        /// </summary>
        /// <param name="ruleId">Id of the rule</param>
        /// <param name="subjectTitle">Title of the info</param>
        /// <param name="data">Array of information, i.e. file name, path, ...</param>
        public void AddInfoWithDuplicates(string ruleId, string subjectTitle, params string[] data)
        {
            AddInfoWithDuplicates(ruleId, null, subjectTitle, data);
        }

        public void AddInfoWithDuplicates(string ruleId, FindingDto detail, string subjectTitle, params string[] data)
        {
            lock (_runtimeData.ThisLock)
            {
                // Same as AddInfo except that identical details are stored and reported again.
                StoreFindingInDatabase(ruleId, detail, subjectTitle, data, omitDuplicates:false, isInfo:true);
                subjectTitle = I18N.L10NWrapper(subjectTitle);
                for (int i = 0; i < data.Length; i++)
                {
                    data[i] = I18N.L10NWrapper(data[i]);
                }
                _reportBuilder.AddFinding(ruleId, subjectTitle, data, true, false, false);
            }
        }

        /// <summary>
        /// Opens a new storage on each call instead of using _reportStorage, so it works without
        /// Initialize having found a database.
        /// </summary>
        public string GetAppSequencesFromDatabase(string application)
        {
            lock (_runtimeData.ThisLock)
            {
                var reportStorage = ConnectToDatabase();
                return reportStorage.GetAppSequencesFromDatabase(application);
            }
        }

        public string GetReportFromDatabase(string jobId, string application, string sequence, string reportName)
        {
            lock (_runtimeData.ThisLock)
            {
                // Loads a stored context for the job, report name, application and sequence.
                var reportStorage = ConnectToDatabase();
                var reportContext = reportStorage.GetReportContext(jobId, reportName, application, sequence);
                // Translation language is the first two letters of the default culture: "de-DE"
                // gives "de".
                var language = I18N.DefaultCulture.Substring(0, 2);
                // Each i18n key is translated through the storage using the translation context
                // and revision saved with that report.
                XDocument document = GenerateReport(reportContext, (string i18N) => reportStorage.GetTranslation(reportContext.TranslationContext, reportContext.TranslationRevision, i18N, language));
                return document.ToString();
            }
        }

        /// <summary>
        /// Builds the XML report from a context. The user name comes from the service by UserId
        /// when not given, the logo from Styles/logo.sd7 (root/logo), and the severity filter and
        /// info flag from the profile.
        /// </summary>
        private XDocument GenerateReport(ReportContext reportContext, Func<string, string> localize, string userName = null)
        {
            // For a null UserId, ToString yields an empty string.
            userName = userName ?? FoundationClientHelper.GetServiceConnection().GetUserName(reportContext.UserId.ToString());
            string logo = null;
            try
            {
                // A missing or unreadable logo file only logs a warning and leaves logo null.
                XDocument logoXml = XDocument.Load(Path.Combine(Config.ConfigPath, "Styles", "logo.sd7"));
                logo = logoXml.Element("root")?.Element("logo")?.Value;
            }
            catch (Exception)
            {
                Logger.Warn("Could not get the logo for the report generation.");
            }
            string strMinSeverity = _profileData.Get("p_report_min_severity", "");
            // An unset or non-numeric p_report_min_severity becomes -1.
            int minSeverity = int.TryParse(strMinSeverity, out int minSeverityInt) ? minSeverityInt : -1;
            bool keepInfo = _profileData.Get("p_report_keep_info", false);
            // The user's time zone is resolved again from the context's UserId.
            XDocument report = reportContext.GenerateXmlReport(localize: localize, userName: userName, logo: logo, 
                userTimeZone: GetUserTimeZoneInfo(reportContext.UserId), minSeverity: minSeverity, keepInfo: keepInfo).Serialize();
            return report;
        }

        /// <summary>
        ///     Adds an HTML hyperlink to the report of a single rule
        /// </summary>
        /// <param name="ruleId">Id of the rule</param>
        /// <param name="subjectTitle">Title of the info, null if no title</param>
        /// <param name="href">Hyperlink href</param>
        /// <param name="data">Text of the link</param>
        /// <param name="target">the value "_blank" if target page should be open in a new window.</param>
        public void AddInfoHyperlink(string ruleId, string subjectTitle, string href, string data, string target)
        {
            lock (_runtimeData.ThisLock)
            {
                // Storage receives only the link text as data, not the href.
                StoreFindingInDatabase(ruleId, null, subjectTitle, new[] {data}, omitDuplicates:false, isInfo:true);
                try
                {
                    subjectTitle = I18N.L10NWrapper(subjectTitle);
                    data = I18N.L10NWrapper(data);
                    // The info flag is true here and false in AddFindingHyperlink.
                    _reportBuilder.AddHyperlink(ruleId, subjectTitle, href, data, true, target);
                }
                catch (Exception ex)
                {
                    // Builder errors are logged and not rethrown, after storage has already been
                    // written.
                    Logger.Error("Error AddInfoHyperlink", ex);
                }
            }
        }

        /// <summary>
        ///     Adds an HTML hyperlink to the report of a single rule
        /// </summary>
        /// <param name="ruleId">Id of the rule</param>
        /// <param name="subjectTitle">Title of the info, null if no title</param>
        /// <param name="href">Hyperlink href</param>
        /// <param name="data">Text of the link</param>
        /// <param name="target">the value "_blank" if target page should be open in a new window.</param>
        public void AddFindingHyperlink(string ruleId, string subjectTitle, string href, string data, string target)
        {
            lock (_runtimeData.ThisLock)
            {
                // Stored as a finding, so it counts towards the rule's total.
                StoreFindingInDatabase(ruleId, null, subjectTitle, new []{data}, omitDuplicates:false);
                try
                {
                    subjectTitle = I18N.L10NWrapper(subjectTitle);
                    data = I18N.L10NWrapper(data);
                    _reportBuilder.AddHyperlink(ruleId, subjectTitle, href, data, false, target);
                }
                catch (Exception ex)
                {
                    Logger.Error("Error AddFindingHyperlink", ex);
                }
            }
        }

        /// <summary>
        ///     Gets the report of a given name
        /// </summary>
        /// <param name="reportName">Name of the report</param>
        /// <returns>The report as XmlDocument</returns>
        public object GetReport(string reportName)
        {
            // Returns the main report for an empty name or __I18N_REPORTNAME_MAIN, the summary
            // report for __I18N_REPORTNAME_SUMMARY, and otherwise the sub report of that name.
            lock (_runtimeData.ThisLock)
            {
                if (string.IsNullOrEmpty(reportName))
                    return _reportBuilder.Report;

                // Some extensions explicitly pass __I18N_REPORTNAME_MAIN constant --> used when evaluating profile!
                if (reportName.Equals("__I18N_REPORTNAME_MAIN"))
                    return _reportBuilder.Report;

                if (reportName.Equals("__I18N_REPORTNAME_SUMMARY"))
                    return _reportBuilder.SummaryReport;

                return _reportBuilder.GetSubReport(reportName);
            }
        }

        /// <summary>
        ///     Called after all processes have finished, saves the report and all sub reports to the disk
        /// </summary>
        public void Save()
        {
            // The builder writes its files first; storage work follows only when storage exists,
            // and any failure there deletes the stored context.
            lock (_runtimeData.ThisLock)
            {
                // save reports to folder
                _reportBuilder.Save();
                if (_reportStorage != null)
                {
                    try
                    {
                        // Works on a parsed copy so trimming it does not change the builder's
                        // report.
                        XDocument reportDoc = XDocument.Parse(_reportBuilder.Report.OuterXml);
                            // Unless the full report is requested, invisible groups/checks and all
                            // findings/results (plus group-level results) are removed, leaving
                            // only the structure; local-name() ignores namespaces.
                            if (!Misc.BoolFromString(_profileData.Get("p_save_full_report_in_database", false)))
                            {
                                reportDoc.XPathSelectElements("//*[(local-name()='group' or local-name()='check') and @visible='false']").Remove();
                                reportDoc.XPathSelectElements("//*[local-name()='findings' or local-name()='result' or (local-name()='results' and parent::group)]").Remove();
                            }

                            // Collects only invisible items from every root group; all roots start
                            // at index 0, which does not matter because only the ids are used.
                            var reportStructures = new List<ReportStructure>();
                            foreach (IWorkflowCompositeItem rootGroup in _profileData.GetRootGroups())
                            {
                                GetReportStructures(ref reportStructures, rootGroup, 0, true);
                            }
                            var resultGroupIds = reportStructures.Select(group => group.ItemId).ToArray();
                            // Hidden groups and checks are removed from the stored structure of
                            // this job so they do not show in the stored report.
                            _reportStorage.RemoveReportStructureItems(_reportContext.JobId, resultGroupIds);
                            ReportContext reportContext = _reportStorage.GetCurrentReportContext();
                            // Profiles with Format "None" store the application name as job
                            // description instead of application and sequence.
                            if (_reportBuilder.ProfileData.Format.Equals("None"))
                            {
                                reportContext.JobDescription = _reportBuilder.AppName;
                            }
                            else
                            {
                                reportContext.Application = _reportBuilder.GetContext("__I18N_RPT_APPLICATION");
                                reportContext.Sequence = _reportBuilder.GetContext("__I18N_RPT_SEQUENCE");
                            }

                            // Header values are read back from the builder's context entries.
                            reportContext.ReportDescription = _reportBuilder.GetContext("__I18N_RPT_HEADER_DESCRIPTION");
                            reportContext.BasePath = _applicationPath;
                            reportContext.ReportPath = _reportBuilder.ReportFolder;
                            reportContext.Profile = Path.GetFileName(_reportBuilder.GetContext("__I18N_RPT_PROFILE_PATH"));
                            // The UTC creation text is parsed with Extension's default date format
                            // and the current culture, then marked as UTC.
                            reportContext.Created = DateTime.SpecifyKind(DateTime.ParseExact(_reportBuilder.GetContext("__I18N_RPT_DATETIME_UTC"), Extension.GetDefaultDateTimeFormat(), CultureInfo.CurrentCulture), DateTimeKind.Utc);
                            // "01:02:03" gives 3,723,000 milliseconds.
                            reportContext.Runtime = (int) TimeSpan.ParseExact(_reportBuilder.GetContext("__I18N_RPT_RUNTIME"), "hh\\:mm\\:ss", CultureInfo.CurrentCulture.DateTimeFormat).TotalMilliseconds;
                            reportContext.ReportStructure = reportDoc.ToString();
                            // Finding counts are summed per result severity: rows with severities
                            // 2, 2, 3 and counts 1, 4, 2 give level 2 → 5 and level 3 → 2.
                            var severityCountMapping = reportContext.ReportStructures.GroupBy(group => group.ResultSeverity).ToDictionary(group => group.Key, group => group.Sum(g => g.FindingCount));
                            // Every profile severity is listed, with 0 when no row has that level.
                            reportContext.Severities = _profileData.Severities.Select(s =>
                            {
                                return new ReportSeverity
                                {
                                    Level = s.Level,
                                    Name = s.I18N,
                                    Color = s.Color,
                                    Count = severityCountMapping.TryGetValue(s.Level,out int val)?val:0,
                                };
                            }).ToList();
                            // Empty values are skipped; the three sequence lists below are split
                            // on commas.
                            AddAttributeIfNotEmpty(reportContext, "__I18N_RPT_TOTAL_FILES", _reportBuilder.GetContext("__I18N_RPT_TOTAL_FILES"));
                            AddAttributeIfNotEmpty(reportContext, "__I18N_RPT_TOTAL_FOLDERS", _reportBuilder.GetContext("__I18N_RPT_TOTAL_FOLDERS"));
                            AddAttributeIfNotEmpty(reportContext, "__I18N_RPT_TOTAL_SIZE", _reportBuilder.GetContext("__I18N_RPT_TOTAL_SIZE"));
                            AddAttributeIfNotEmpty(reportContext, "__I18N_RPT_TOTAL_PDF_FILES", _reportBuilder.GetContext("__I18N_RPT_TOTAL_PDF_FILES"));
                            AddAttributeIfNotEmpty(reportContext, "__I18N_RPT_TOTAL_PDF_PAGES", _reportBuilder.GetContext("__I18N_RPT_TOTAL_PDF_PAGES"));
                            AddAttributeIfNotEmpty(reportContext, "config_package_version", _reportBuilder.ConfigPackageVersion);
                            AddAttributeIfNotEmpty(reportContext, "system_version", _runtimeData.Get("r_systemversion"));
                            AddAttributeIfNotEmpty(reportContext, "profile_version", _reportBuilder.ProfileData.ProfileVersion);
                            AddAttributeIfNotEmpty(reportContext, "profile_status", _reportBuilder.I18NProfileStatus);
                            AddAttributeIfNotEmpty(reportContext, "__I18N_RPT_LINK_URL_CUT_OFF", _reportBuilder.GetContext("__I18N_RPT_LINK_URL_CUT_OFF"));
                            AddAttributeIfNotEmpty(reportContext, "__I18N_REPORT_PRECEDINGSEQS", _reportBuilder.GetContext("__I18N_REPORT_PRECEDINGSEQS"), ",");
                            AddAttributeIfNotEmpty(reportContext, "__I18N_REPORT_REFERENCEDSEQS", _reportBuilder.GetContext("__I18N_REPORT_REFERENCEDSEQS"), ",");
                            AddAttributeIfNotEmpty(reportContext, "__I18N_REPORT_MISSINGSEQS", _reportBuilder.GetContext("__I18N_REPORT_MISSINGSEQS"), ",");
                            AddAttributeIfNotEmpty(reportContext, "__I18N_RPT_BRANDINGTEXT", _reportBuilder.GetContext("__I18N_RPT_BRANDINGTEXT"));
                            AddAttributeIfNotEmpty(reportContext, "__I18N_RPT_LICENSETEXT", _reportBuilder.GetContext("__I18N_RPT_LICENSETEXT"));
                            AddAttributeIfNotEmpty(reportContext, "__I18N_RPT_HEADER_TITLE", _reportBuilder.GetContext("__I18N_RPT_HEADER_TITLE"));
                            AddAttributeIfNotEmpty(reportContext, "__I18N_RPT_PROFILE_PATH", _reportBuilder.GetContext("__I18N_RPT_PROFILE_PATH"));
                            // Only the file name of the main report is stored, not its folder.
                            AddAttributeIfNotEmpty(reportContext, "main_report_file", Path.GetFileName(_reportBuilder.MainReportFileName));
                            AddAttributeIfNotEmpty(reportContext, "__I18N_RPT_STYLESHEET_MAIN", _reportBuilder._mainStylesheet);
                            // Each panel is stored as its XML string.
                            reportContext.SetAttribute("panels", reportDoc.XPathSelectElements("//panel").Select(xPanel => xPanel.ToString()).ToArray());
                            // notify is false when persisting.
                            _reportStorage.Persist(reportContext, notify:false);

                            // Classic reporting keeps the builder's files as the final report.
                            if (_useClassicReporting) return;

                            // New reporting regenerates the main XML from the stored context,
                            // translated locally, and overwrites the builder's main XML file.
                            XDocument xmlReportDoc = GenerateReport(reportContext, I18N.L10N, _reportBuilder.GetContext("__I18N_RPT_USERNAME"));

                            xmlReportDoc.Save(_reportBuilder.MainReportFileName);


                            // External resources referenced by the stylesheet are resolved with
                            // the process's default credentials.
                            var xslResolver = new XmlUrlResolver {Credentials = CredentialCache.DefaultCredentials};
                            var xslt = new XslCompiledTransform();
                            // The stylesheet is looked up by name in the configuration's Styles
                            // folder.
                            string stylesheet = Path.Combine(Path.Combine(Config.ConfigPath, "Styles"), _reportBuilder._mainStylesheet);
                            // null settings load the stylesheet with default XsltSettings.
                            xslt.Load(stylesheet, null, xslResolver);

                            // The writer uses the stylesheet's own output settings and writes the
                            // HTML file named by the builder.
                            using (var writer = XmlWriter.Create(_reportBuilder.MainReportFileNameHtml, xslt.OutputSettings))
                            {
                                xslt.Transform(xmlReportDoc.CreateNavigator(), null, writer);
                            }
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn("Error storing final results", ex);
                        // Removes the partly persisted context so no incomplete report stays in
                        // storage.
                        _reportStorage.Delete(_reportContext);
                    }
                }

            }
        }

        /// <summary>
        /// Skips null or empty values; with a separator, "0001,,0002" becomes ["0001","0002"],
        /// otherwise the value is stored as one element.
        /// </summary>
        private void AddAttributeIfNotEmpty(ReportContext reportContext, string key, string value, string separator = null)
        {
            if (string.IsNullOrEmpty(value)) return;

            var values = separator != null ? value.Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries) : new[] {value};
            reportContext.SetAttribute(key, values);
        }

        /// <summary>
        ///     Gets the path of the report folder
        /// </summary>
        /// <returns>Path as string</returns>
        public string GetReportPath()
        {
            // The folder can point to a snapshot location while SaveReportSnapshot runs.
            return _reportBuilder.ReportFolder;
        }

        /// <summary>
        ///     Gets the name of the main xml report
        /// </summary>
        /// <returns></returns>
        public string GetMainXmlReportFileName()
        {
            // Only the file name, without folder.
            return _reportBuilder.ReportPrefix + ".xml";
        }

        /// <summary>
        ///     Gets the path of the finished HTML report. This returns either the summary- or the detailed report
        /// </summary>
        /// <returns>HTML-Report</returns>
        public string GetMainReportFilePath()
        {
            // The summary HTML is preferred when its name is set and the file exists; the fallback
            // path is not checked.
            if (!string.IsNullOrEmpty(_reportBuilder.SummaryReportFileNameHtml) && File.Exists(_reportBuilder.SummaryReportFileNameHtml))
                return _reportBuilder.SummaryReportFileNameHtml;
            return Path.Combine(_reportBuilder.ReportFolder, _reportBuilder.ReportPrefix + ".html");
        }

        /// <summary>
        /// Adds a HTML collapsible panel
        /// </summary>
        /// <param name="panelId"></param>
        /// <param name="parentPanelId"></param>
        /// <param name="title">Title, if null no title display</param>
        /// <param name="isExpanded">true if expanded at start</param>
        /// <param name="fromXml"> Add panel from existing xml representation</param>
        /// <returns></returns>
        public bool AddPanel(string panelId, string parentPanelId, string title, bool isExpanded, string fromXml = null)
        {
            // The title is localized; no lock and no storage write.
            title = I18N.L10NWrapper(title);
            return _reportBuilder.AddPanel(panelId, parentPanelId, title, isExpanded, fromXml);
        }

        /// <summary>
        /// Adds a HTML collapsible table section to a panel
        /// </summary>
        /// <param name="panelId">the panel to add the section to</param>
        /// <param name="sectionId"></param>
        /// <param name="title">section title</param>
        /// <param name="fromXml"> Add section from existing xml representation</param>
        /// <param name="headers">The table headers, null if no header should be displayed</param>
        /// <returns></returns>
        public bool AddSection(string panelId, string sectionId, string title, string fromXml, string[] headers)
        {
            title = I18N.L10NWrapper(title);
            // Header texts are localized in place when headers is not null.
            for (int i = 0; headers != null && i<headers.Length; i++)
                headers[i] = I18N.L10NWrapper(headers[i]);
            return _reportBuilder.AddSection(panelId, sectionId, title, fromXml, headers);
        }

        /// <summary>
        /// Adds items in a table format to a collapsible section
        /// </summary>
        /// <param name="sectionId"></param>
        /// <param name="borderTop">Should a top border be added</param>
        /// <param name="items">
        /// 
        /// A list of items to add
        /// </param>
        /// <returns></returns>
        public bool AddSectionItems(string sectionId, bool borderTop, string[] items)
        {
            // Storage gets the unlocalized cells before the array is localized in place.
            StoreAsAttribute(sectionId, items);

            for (int i = 0; i < items.Length; i++)
                items[i] = I18N.L10NWrapper(items[i]);
            return _reportBuilder.AddSectionItems(sectionId, borderTop, items);
        }

        private void StoreAsAttribute(string sectionId, string[] items)
        {
            // Only two-cell rows of the sections "admin1" and "admin2" become attributes, and only
            // when storage exists.
            if (_reportStorage == null || items.Length != 2 || (sectionId != "admin1" && sectionId != "admin2")) return;

            // A leading "[style=...]" prefix is cut up to the first ']': ["[style=bold]Owner",
            // "Team A"] gives key "Owner" and value "Team A".
            var key = items[0].StartsWith("[style=") ? items[0].Substring(items[0].IndexOf(']') + 1) : items[0];
            var value = items[1].StartsWith("[style=") ? items[1].Substring(items[1].IndexOf(']') + 1) : items[1];
            // A row with an empty key continues the previous key, so ["", "Team B"] after that row
            // adds "Team B" under "Owner".
            if (!string.IsNullOrEmpty(key))
                _tempLastAttributeKey = key;
            // Rows with an empty value only update the remembered key.
            if(string.IsNullOrEmpty(value))return;

            // A missing attribute yields null, treated as an empty list before appending.
            _reportContext.TryGetAttribute(_tempLastAttributeKey, out var currentValues);
            _reportContext.SetAttribute(_tempLastAttributeKey, (currentValues ?? Enumerable.Empty<string>()).Append(value).ToArray());
        }

        /// <summary>
        /// Gets the result severity levels. This function generate the evaluation of the result severities depending on of the percentage setting defined in the parent group.
        /// </summary>
        public void EvaluateResults()
        {
            // null is passed to SetGroupResults; no lock is taken.
            _reportBuilder.SetGroupResults(null);
        }

        /// <summary>
        /// Gets the results for a single group, starting with 1st severity level
        /// </summary>
        /// <param name="groupId">group ID</param>
        /// <returns>severity values sorted by severity level with ascending order</returns>
        public List<Severity> GetGroupResults(string groupId)
        {
            lock (_runtimeData.ThisLock)
            {
                // Counters are keyed by the severity level as text so they match the "level"
                // attributes in the XML.
                var tmpSeverities = new Dictionary<string, Severity>();
                // initialize counters
                Severity severity;
                int i = 1;
                // Reads profile severities from level 1 upward until the first missing level.
                while ((severity = _profileData.GetSeverity(i++)) != null) // level range is define in profile: 0-beginning for Ars, 1-beginning for invoking engine
                {
                    tmpSeverities.Add(severity.Level.ToString(), severity);
                }

                // The group id is inserted into the XPath as given.
                XmlNode groupResult = _reportBuilder.Report.SelectSingleNode(string.Format("//group[id='{0}']/results", groupId));
                // An unknown group returns an empty list rather than zero counters.
                if (groupResult == null) return new List<Severity>();
                XmlNodeList severityNodes = groupResult.SelectNodes("severity");
                foreach (XmlNode node in severityNodes)
                {
                    // Each severity node adds its count attribute to the counter of the same
                    // level.
                    tmpSeverities[node.Attributes["level"].Value].Counter += Convert.ToInt32(node.Attributes["count"].Value);
                }

                return tmpSeverities.Values.ToList();
            }
        }

        /// <summary>
        ///     Sets an activity or group to completed = progress finished; mainly used for GUI to give feedback of the progress.
        /// </summary>
        /// <param name="guid">GUID of the item</param>
        public void MarkAsCompleted(string guid)
        {
            lock (_runtimeData.ThisLock)
            {
                // Checks are searched first and groups only if no check has that id.
                XmlNode node = _reportBuilder.Report.SelectSingleNode(string.Format("//check[id='{0}']", guid));
                if (node != null)
                {
                    // Marks the check finished in the builder's report.
                    node.Attributes["completed"].Value = "true";

                    // hack to have some kind of green color when activity has nothing to report
                    if (node.SelectSingleNode("result").Attributes["reportcolor"].Value.Equals("#CCCCCC"))
                    {
                        // A check still shown in #CCCCCC gets the profile's default color and a
                        // localized OK text.
                        node.SelectSingleNode("result").Attributes["reportcolor"].Value = _profileData.DefaultColor;
                        // ugly hack, cannot lookup in database because only rule completed for global extension are transferred here
                        (node as XmlElement).SetAttribute("ok_text", I18N.L10N("__I18N_RPT_TEXT_OK"));
                    }
                }
                else
                {
                    // Groups only get their color replaced, without OK text.
                    node = _reportBuilder.Report.SelectSingleNode(string.Format("//group[id='{0}']", guid));
                    if (node != null)
                    {
                        node.Attributes["completed"].Value = "true";
                        if (node.SelectSingleNode("results").Attributes["reportcolor"].Value.Equals("#CCCCCC"))
                        {
                            node.SelectSingleNode("results").Attributes["reportcolor"].Value = _profileData.DefaultColor;
                        }
                    }
                }
                // Storage is told about completion even if no node with this id was found.
                _reportStorage?.Complete(guid);
            }
        }

        /// <summary>
        ///     Saves the current content of the report to the disk
        /// </summary>
        /// <param name="path">Path to store the content</param>
        /// <param name="keepXml">Keep XML report files</param>
        /// <param name="zipContent">Zip  content</param>
        /// <param name="keepNewLocation">Do not reset the report path to the original setting</param>
        public void SaveReportSnapshot(string path, bool keepXml, bool zipContent, bool keepNewLocation = false)
        {
            // Original folders are kept so they can be restored after the snapshot.
            string originalReportPath = _reportBuilder.ReportFolder;
            string originalReportSubPath = _reportBuilder.ReportSubFolder;
            string newReportSubPath = "";

            // set to a different path
            if (!string.IsNullOrEmpty(path))
            {
                // The snapshot keeps its files in a "files" subfolder, which is created if needed.
                newReportSubPath = Path.Combine(path, "files");
                if (!Directory.Exists(newReportSubPath))
                    Directory.CreateDirectory(newReportSubPath);

                _reportBuilder.ReportFolder = path; // trick that the report folder is used for a suspended report
                _reportBuilder.ReportSubFolder = Path.Combine(_reportBuilder.ReportFolder, "files");
            }

            // save profile if suspended or to new path
            try
            {
                // Encrypted profiles are not saved; any save error is ignored.
                if (!_profileData.IsEncrypted)
                {
                    // The profile lands in files\profile.xml of the current folder, which
                    // FinalizeReport never deletes.
                    _profileData.SaveProfile(Path.Combine(_reportBuilder.ReportFolder, "files\\profile.xml"), true, true, false);
                }
            }
            catch
            {
            }

            // save common results
            _runtimeData.Reporting.Save();

            // move content
            if (!string.IsNullOrEmpty(path))
            {
                // After the runtime's reporting has been saved, the top-level files of the
                // original subfolder are copied, overwriting; subdirectories are not copied.
                var reportSourcePathsub = new DirectoryInfo(originalReportSubPath);
                if (reportSourcePathsub.Exists)
                {
                    if (!Directory.Exists(newReportSubPath))
                        Directory.CreateDirectory(newReportSubPath);

                    foreach (string f in Directory.EnumerateFiles(reportSourcePathsub.FullName, "*", SearchOption.TopDirectoryOnly))
                    {
                        File.Copy(f, Path.Combine(newReportSubPath, new FileInfo(f).Name), true);
                    }
                }
            }

            // compress files
            if (zipContent)
            {
                // The zip is created in the folder currently set, so the snapshot location when a
                // path is given.
                ZipReports();
            }

            // revert to original path
            if (!string.IsNullOrEmpty(path) && !keepNewLocation)
            {
                // Without keepNewLocation the builder points back to the original folders.
                _reportBuilder.ReportFolder = originalReportPath;
                _reportBuilder.ReportSubFolder = originalReportSubPath;
            }
        }

        /// <summary>
        ///     Restores a report from a previously saved report snapshot
        /// </summary>
        /// <param name="path">Path of the previously stored files</param>
        public void RestoreReport(string path)
        {
            // An empty path does nothing.
            if (string.IsNullOrEmpty(path))
                return;

            // get db context
            if (_reportStorage is ZalvaviaDataReportStorage)
            {
                try
                {
                    // With database storage the stored context of this job is loaded again; if
                    // that fails, local storage is used instead.
                    _reportContext = _reportStorage.GetReportContext(_runtimeData.Get("r_job_id", ""));
                }
                catch (Exception)
                {
                    _reportStorage = new LocalReportStorage();
                }
            }

            try
            {
                string reportPath = GetReportPath();
                // Both paths get a trailing backslash so the DirectoryInfo names compare equal for
                // the same folder.
                if (!path.EndsWith("\\"))
                    path = path + "\\";
                if (!reportPath.EndsWith("\\"))
                    reportPath = reportPath + "\\";
                // The folders are compared case-insensitively; files are copied only when they
                // differ.
                var source = new DirectoryInfo(path);
                var destination = new DirectoryInfo(reportPath);

                // when having duplicate app names restored in 2 contexts, restoring for the 2nd (deaktivated) workflow this will result in missing report folders if path is the same
                // when working context-less (eVa) this will leftover some half-written reports esp. when duplicating applications
                if (!source.FullName.ToLower().Equals(destination.FullName.ToLower()))
                {
                    IO.CopyAll(source, destination);
                }

                // The main XML is reloaded into the builder before RestoreNewReport, which reads
                // panels from it.
                string xmlReport = Path.Combine(_reportBuilder.ReportFolder, _reportBuilder.ReportPrefix + ".xml");
                _reportBuilder.Report.Load(xmlReport);

                // Local storage has no stored findings, so they are rebuilt from the saved XML
                // file.
                if (_reportStorage is LocalReportStorage)
                {
                    RestoreNewReport(xmlReport);
                }

                string xmlSummaryReportFile = Path.Combine(_reportBuilder.ReportFolder, _reportBuilder.ReportSummaryPrefix + ".xml");
                // The summary report is optional and loaded only if its file exists.
                if (File.Exists(xmlSummaryReportFile))
                {
                    _reportBuilder.SummaryReport.Load(xmlSummaryReportFile);
                }

                try
                {
                    // The snapshot folder is deleted only when it is not the report folder itself.
                    if (!source.FullName.ToLower().Equals(destination.FullName.ToLower()))
                    {
                        // delete old folder, there might be problems if e.g. compressed files were opened and are now blocking
                        Directory.Delete(path, true);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Info(GetReportPath());
                    // A failed delete is logged with the snapshot path; the restored report stays
                    // in place.
                    Logger.Error(m => m("Could not delete old report folder (after restoring a snapshot) {0}", path), ex);
                }
            }
            catch (Exception ex)
            {
                Logger.Info(GetReportPath());
                // Restore errors are logged and not rethrown.
                Logger.Error(m => m("Could not restore report for suspended job:{0}", path), ex);
            }
        }
        /// <summary>
        /// Rebuilds the stored context from a saved main XML file: context items become attributes,
        /// builder panels are stored again, and each group tree is replayed.
        /// </summary>
        private void RestoreNewReport(string fullReportFilePath)
        {
            using (XmlReader reader = XmlReader.Create(fullReportFilePath))
            {
            XmlReport.Report reportFromViewer = (XmlReport.Report)ReportSerializer.Deserialize(reader);
            // These context keys are not copied back into the context.
            string[] attributesToSkip = {
                "__I18N_RPT_JOB_ID"
                , "__I18N_RPT_DATETIME_UTC"
                , "__I18N_RPT_DATETIME"
                , "__I18N_RPT_PROFILESTATUS"
                , "__I18N_RPT_PROFILE"
                , "__I18N_RPT_USERNAME"
                , "__I18N_RPT_SEQUENCE"
                , "__I18N_RPT_APP_PATH"
                , "__I18N_RPT_APPLICATION"
                , "__I18N_RPT_RUNTIME"
                , "__I18N_RPT_COPYRIGHT"
                , "__I18N_RPT_LOGO_BASE64"
                , "__I18N_RPT_FOLD_ALL"
                , "__I18N_RPT_UNFOLD_ALL"
                , "__I18N_RPT_TABLE_OF_CONTENT"
                , "__I18N_RPT_ADMINISTRATIVE_INFORMATION"
                , "__I18N_RPT_GROUPED_APPLICATION"
                , "__I18N_RPT_GENERAL_INFORMATION"
                , "__I18N_RPT_STRUCTURED_OVERVIEW"
                , "__I18N_RPT_DETAILS"
                , "__I18N_RPT_ADDITIONAL_INFORMATION"
                , "__I18N_RPT_OVERVIEW_START"
                , "__I18N_RPT_OVERVIEW_END"
                ,"__I18N_RPT_SKIPPED"
                ,"__I18N_RPT_APPENDIX"
            };
            // Empty values are skipped, and each value is split on ',' so "0001,0002" becomes two
            // values.
            foreach (XmlReport.ReportContextItem reportContextItem in reportFromViewer.Context.Where(item => !attributesToSkip.Contains(item.I18N) && !string.IsNullOrEmpty(item.Value)))
            {
                _reportContext.SetAttribute(reportContextItem.I18N,reportContextItem.Value.Split(','));
            }
            // Panels come from the builder's report loaded by RestoreReport.
            var panelNodes = _reportBuilder.Report.SelectNodes("//panel");
            if (panelNodes != null)
            {
                List<string> panelList = new List<string>();
                for (int p = 0; p < panelNodes.Count; p++)
                {
                    panelList.Add(panelNodes.Item(p)?.OuterXml);
                }
                _reportContext.SetAttribute("panels", panelList.ToArray());
            }
            // Group trees are replayed in file order.
            foreach (XmlReport.ReportGroup reportGroup in reportFromViewer.Groups)
            {
                ReadXmlReportGroup(reportGroup);
            }
            }
        }

        /// <summary>
        /// Replays completion flags and findings of one saved group and, recursively, of its
        /// subgroups.
        /// </summary>
        private void ReadXmlReportGroup(XmlReport.ReportGroup xmlReportGroup)
        {
            // MarkAsCompleted updates both the builder XML and storage.
            if (xmlReportGroup.Completed)
                MarkAsCompleted(xmlReportGroup.Id);
            foreach (XmlReport.ReportElement reportElement in xmlReportGroup.Elements)
            {
                switch (reportElement)
                {
                    case XmlReport.ReportCheck reportCheck:
                    {
                        if (reportCheck.Completed)
                            MarkAsCompleted(reportCheck.Id);
                        // Each subject returns the count it stored.
                        var findingsRestored = reportCheck.Findings.Subjects.Sum(reportSubject => RestoreReportFinding(reportCheck.Id, reportSubject));
                        // If restored counts differ from the saved count, a blank row with the
                        // difference is added: saved 5, restored 3 gives Count 2.
                        if (findingsRestored != reportCheck.Findings.DeserializedCount)
                        {
                            var reportStructure = _reportStorage.GetReportStructureItem(reportCheck.Id);
                            if (reportStructure == null)
                            {
                                Logger.WarnFormat("Activity '{0}' not found in the report context", reportCheck.Id);
                                // Skips to the next element of the group.
                                continue;
                            }
                            reportStructure.Findings.Add(new ReportFinding { Subject = string.Empty, Detail = string.Empty, Count = reportCheck.Findings.DeserializedCount - findingsRestored});
                        }
                        break;
                    }
                    // Nested groups are handled by recursion.
                    case XmlReport.ReportGroup reportGroup:
                        ReadXmlReportGroup(reportGroup);
                        break;
                }
            }
        }

        /// <summary>
        /// Turns a saved subject back into ReportFinding rows and returns the sum of their counts,
        /// or 0 when storage is missing, the rule is unknown or an error occurs.
        /// </summary>
        private int RestoreReportFinding(string ruleId, XmlReport.ReportSubject reportSubject)
        {
            try
            {
                if (_reportStorage == null)
                {
                    return 0;
                }

                var reportFindings = new List<ReportFinding>();
                var findingDetails = new List<string>();
                foreach (var serializableFinding in reportSubject.SerializableFindings)
                {
                    // Element attributes become a comma-separated "<fx>...</fx>" header, so
                    // raw="true" with content "a.pdf" gives "<fx>raw=true</fx>a.pdf", the same
                    // form AddRawStyle writes.
                    var attributes = string.Join(",", serializableFinding.Attributes().Select(a => a.Name + "=" + a.Value));
                    if (!string.IsNullOrEmpty(attributes))
                    {
                        attributes = "<fx>" + attributes + "</fx>";
                    }
                    // The inner XML of the element, trimmed, is the detail after the header.
                    var reader = serializableFinding.CreateReader();
                    reader.MoveToContent();
                    findingDetails.Add(attributes + reader.ReadInnerXml().Trim());
                }

                // A subject with count 0 restores infos with Count 0; otherwise each detail counts
                // 1.
                reportFindings.AddRange(findingDetails.Select(findingDetail => new ReportFinding
                {
                    Subject = reportSubject.Details,
                    Detail = findingDetail,
                    Count = reportSubject.Count == 0 ? 0 : 1
                }));
                var reportStructure = _reportStorage.GetReportStructureItem(ruleId);
                if (reportStructure == null)
                {
                    Logger.WarnFormat("Activity '{0}' not found in the report context", ruleId);
                    return 0;
                }
                reportStructure.Findings.AddRange(reportFindings);
                // The caller compares this sum with the saved count.
                return reportFindings.Sum(f => f.Count);
            }
            catch (Exception ex)
            {
                Logger.WarnFormat("Could not restore finding for rule '{0}' with title '{1}' and data '{2}' in report context", ex, ruleId, reportSubject.Details, string.Join("|",reportSubject.SerializableFindings));
            }

            return 0;
        }

        /// <summary>
        /// Has the same functionally of LOGINFO function: Updates groups result if there is any changes on parent groups min overall results settings.
        /// </summary>
        /// <param name="guid">GUID of the element to re-color</param>
        public void UpdateSeverity(string guid)
        {
            // The builder is always updated; storage only when it exists and the id names an
            // activity with a severity.
            _reportBuilder.UpdateSeverity(guid);
            if (_reportStorage == null) return;
            // For groups or unknown ids the activity lookup gives null and storage is left
            // unchanged.
            var newSeverity = _profileData.GetActivity(guid)?.Severity;
            if (!newSeverity.HasValue) return;
            _reportStorage.UpdateReportStructureItemSeverity(guid, newSeverity.Value);
        }

        /// <summary>
        ///     Check whether this rule/group should be excluded from the result output, e.g. if it should be omitted if there are no results
        /// </summary>
        /// <param name="item">The workflow item to check</param>
        public bool IsInvisible(IWorkflowItem item)
        {
            // Delegates to the builder, which is also how StoreFindingInDatabase skips hidden
            // activities.
            return _reportBuilder.IsInvisible(item);
        }

        #endregion

        #region Private methods

        private string ResolveVariables(string input)
        {
            // false is passed as the second argument of the runtime's resolver.
            return _runtimeData.ResolveVariables(input, false);
        }

        #endregion
    }
}
