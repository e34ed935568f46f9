/*
 * Holds a job's report data (metadata, a flat list of report structures forming a group/check
 * tree, key/value attributes and the severity scale) and turns it into an XML report model plus
 * optional paged subreports. GenerateXmlReport builds the header context items from properties and
 * attributes. It then calls ProcessFindingGroupChildren, which walks the tree from the root,
 * recursing into groups and calling GenerateReportCheck for checks. Each check uses
 * GetHelpAndHelpMoreText, the column-header helpers and CreateSubReports. Severity counts travel
 * upward through cloned GroupResults objects, and subreports collect in one list passed by ref so
 * their file numbers stay consecutive across the whole report.
 */
using Zalvavia.JobManagementServices.Report.Contracts.Utils;
using Zalvavia.JobManagementServices.Report.Contracts.XmlReport;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Zalvavia.JobManagementServices.Report.Contracts
{
    /// <summary>
    /// Mutable report state; the collections are plain lists that callers may edit directly, and
    /// derived views such as Attributes and CreatedUtc are recomputed from them on every read.
    /// </summary>
    public class ReportContext
    {
        public string JobId { get; set; }

        public string TranslationContext { get; set; } = null;

        public int TranslationRevision { get; set; } = 0;

        public string Application { get; set; }

        public string Sequence { get; set; }

        public string JobDescription { get; set; }

        public string ReportDescription { get; set; }

        public string BasePath { get; set; }

        public string ReportPath { get; set; }

        /// <summary>
        /// Creation date even offset. Use this to insert date and time into html reports.
        /// </summary>
        public DateTimeOffset? Created { get; set; }

        /// <summary>
        /// Creation date in UTC but without UTC parsing.<br/>
        /// Only use this when you save the report into database,
        /// so that you can still load the report in it's correct value regardless of your timezone.
        /// </summary>
        public DateTime? CreatedUtc
        {
            // UtcDateTime normalizes any stored offset, so a Created of 10:00 at +02:00 reads back
            // as 08:00 with Kind Utc.
            get => Created?.UtcDateTime;
            // The ticks are reinterpreted as UTC without any conversion, whatever Kind the
            // incoming value carries, so a Local 08:00 is stored as 08:00 UTC and round-trips
            // unchanged through the getter.
            set => Created = value == null ? (DateTimeOffset?)null : new DateTimeOffset(new DateTime(value.Value.Ticks, DateTimeKind.Utc));
        }

        /// <summary>
        /// in milliseconds
        /// </summary>
        public int Runtime { get; set; }

        public string Profile { get; set; }

        public int? UserId { get; set; }

        public string ResultOkColor { get; set; }

        public string ReportStructure { get; set; }

        /// <summary>
        /// Flat list of groups and checks; the tree is rebuilt from each entry's ParentId (null or
        /// empty at the root) and sibling order comes from Index.
        /// </summary>
        public List<ReportStructure> ReportStructures { get; set; } = new List<ReportStructure>();

        /// <summary>
        /// One entry per attribute value; values sharing a Key form one attribute, ordered by their
        /// Index.
        /// </summary>
        public List<ReportAttributeValue> AttributeValues { get; set; } = new List<ReportAttributeValue>();

        /// <summary>
        /// The severity scale; its levels drive the localized severity names, the per-level
        /// counters and the overall pass/warn/fail decision.
        /// </summary>
        public List<ReportSeverity> Severities { get; set; } = new List<ReportSeverity>();

        public IReadOnlyDictionary<string, string[]> Attributes
        {
            get
            {
                // Built fresh on each access, so GenerateXmlReport's repeated reads each regroup
                // the whole list; values come back ordered by Index, e.g. entries (k,1,"b") and
                // (k,0,"a") give k → ["a","b"].
                return AttributeValues
                    .GroupBy(attribute => attribute.Key)
                    .ToDictionary(
                        group => group.Key,
                        group => group.OrderBy(attribute => attribute.Index).Select(attribute => attribute.Value).ToArray());
            }
        }

        public bool TryGetAttribute(string key, out string[] values)
        {
            // Never leaves values null: a missing key yields an empty array and a false return.
            values = AttributeValues.Where(attribute => attribute.Key == key).OrderBy(attribute => attribute.Index).Select(attribute => attribute.Value).ToArray();
            return values.Any();
        }

        public void SetAttribute(string key, string[] values)
        {
            // Existing values for the key are dropped first, so the call replaces rather than
            // appends; passing an empty array therefore removes the attribute entirely.
            AttributeValues.RemoveAll(attribute => attribute.Key == key);
            for (int i = 0; i < values.Length; i++)
            {
                // Indexes are renumbered 0..n-1 in array order, and each entry is stamped with the
                // context's current JobId.
                AttributeValues.Add(new ReportAttributeValue { JobId = JobId, Key = key, Index = i, Value = values[i] });
            }
        }

        public bool RemoveAttribute(string key)
        {
            // True only if at least one value for the key existed.
            return AttributeValues.RemoveAll(attribute => attribute.Key == key) > 0;
        }

        public XmlReport.Report GenerateXmlReport(
            string criteriaFilePath,
            string userName,
            Func<string, string> localize,
            out List<XmlSubReport.SubReport> generatedSubReports,
            string base64Logo = null,
            TimeZoneInfo userTimeZoneInfo = null,
            int minSeverity = -1,
            bool keepInfoFindings = false,
            bool createSubReports = false,
            int maxFindingsPerSubReport = 3000)
        {
            // Each defined severity becomes an XML severity with a zero counter; the same
            // localized text fills both I18N and Name.
            List<XmlReportSeverity> xmlSeverities =
                Severities.Select(s => new XmlReportSeverity
                {
                    Level = s.Level,
                    I18N = localize($"i18n_severity_{s.Name}"),
                    Name = localize($"i18n_severity_{s.Name}"),
                    Color = s.Color,
                    Count = 0
                }).ToList();

            // Template for all per-group counters: every group and the total start from a deep
            // clone of this, so counts never leak between siblings.
            GroupResults emptyGroupResults = new GroupResults
            {
                DefaultColor = ResultOkColor,
                Severities = xmlSeverities
            };

            XDocument criteria = null;
            Dictionary<string, string> infoTypes = new Dictionary<string, string>();
            if (criteriaFilePath != null)
            {
                // The criteria file is only read when a path is given; infoTypes maps each
                // infoType's type attribute to its text, and ToDictionary throws if two infoType
                // elements share a type.
                criteria = XDocument.Load(criteriaFilePath);
                infoTypes = criteria.XPathSelectElements("//infoType")
                    .ToDictionary(infoType => infoType.Attribute("type")?.Value, infoType => infoType.Value);
            }

            // Composes "status - vversion", e.g. status "released" and version 3 give "released -
            // v3"; a version without a status gives " - v3".
            string profileStatus = string.Empty;
            if (Attributes.TryGetValue("profile_status", out string[] profileStatusValues))
            {
                profileStatus = profileStatusValues.First();
            }
            if (Attributes.TryGetValue("profile_version", out string[] profileVersionValues))
            {
                profileStatus += " - v" + profileVersionValues.First();
            }

            string configPackageVersion = string.Empty;
            if (Attributes.TryGetValue("config_package_version", out string[] configPackageVersionValues))
            {
                configPackageVersion = configPackageVersionValues.First();
            }

            string systemVersion = string.Empty;
            if (Attributes.TryGetValue("system_version", out string[] systemVersionValues))
            {
                systemVersion = systemVersionValues.First();
            }

            // Fixed header items; each key is passed through localize for its label while Value
            // carries the job data.
            ReportContextItem[] context = new[]
            {
                    new ReportContextItem { I18N = "__I18N_RPT_JOB_ID",              Name = localize("__I18N_RPT_JOB_ID"),             Value = JobId },
                    new ReportContextItem { I18N = "__I18N_RPT_DATETIME_UTC",        Name = localize("__I18N_RPT_DATETIME_UTC"),       Value = CreatedUtc?.ToString() },
                    new ReportContextItem { I18N = "__I18N_RPT_DATETIME",            Name = localize("__I18N_RPT_DATETIME"),           Value = CreatedUtc == null ? null : TimeZoneInfo.ConvertTimeFromUtc(CreatedUtc.Value, userTimeZoneInfo ?? TimeZoneInfo.Local).ToString("G") },
                    new ReportContextItem { I18N = "__I18N_RPT_PROFILESTATUS",       Name = localize("__I18N_RPT_PROFILESTATUS"),      Value = profileStatus.Localize(localize) },
                    new ReportContextItem { I18N = "__I18N_RPT_PROFILE",             Name = localize("__I18N_RPT_PROFILE"),            Value = localize(Profile) },
                    new ReportContextItem { I18N = "__I18N_RPT_USERNAME",            Name = localize("__I18N_RPT_USERNAME"),           Value = userName },
                    new ReportContextItem { I18N = "__I18N_RPT_SEQUENCE",            Name = localize("__I18N_RPT_SEQUENCE"),           Value = Sequence },
                    new ReportContextItem { I18N = "__I18N_RPT_APP_PATH",            Name = localize("__I18N_RPT_APP_PATH"),           Value = BasePath },
                    new ReportContextItem { I18N = "__I18N_RPT_APPLICATION",         Name = localize("__I18N_RPT_APPLICATION"),        Value = string.IsNullOrEmpty(JobDescription) ? Application : JobDescription },
                    new ReportContextItem { I18N = "__I18N_RPT_RUNTIME",             Name = localize("__I18N_RPT_RUNTIME"),            Value = new TimeSpan(0, 0, 0, 0, Runtime).ToString("hh\\:mm\\:ss") },
                    new ReportContextItem { I18N = "__I18N_RPT_HEADER_DESCRIPTION",  Name = localize("__I18N_RPT_HEADER_DESCRIPTION"), Value = ReportDescription },
                    new ReportContextItem { I18N = "__I18N_RPT_COPYRIGHT",             Name = localize("__I18N_RPT_COPYRIGHT"),            Value = localize("__i18n_copyright") + " (" + systemVersion + (string.IsNullOrEmpty(configPackageVersion) ? "" : ("/Configuration:" + configPackageVersion)) + ")" },
                    new ReportContextItem { I18N = "__I18N_RPT_LOGO_BASE64",         Name = localize("__I18N_RPT_LOGO_BASE64"),        Value = base64Logo },
            };

            // Static labels for the rendered report; only fold/unfold carry a value, with English
            // defaults when no translation exists.
            ReportContextItem[] strings = new[]
            {
                new ReportContextItem { I18N = "__I18N_RPT_FOLD_ALL",              Name = localize("__I18N_RPT_FOLD_ALL"),              Value = LocalizationHelper.LocalizeWithDefault("__I18N_RPT_FOLD_ALL",   localize, "Fold") },
                new ReportContextItem { I18N = "__I18N_RPT_UNFOLD_ALL",            Name = localize("__I18N_RPT_UNFOLD_ALL"),            Value = LocalizationHelper.LocalizeWithDefault("__I18N_RPT_UNFOLD_ALL", localize, "Unfold") },
                new ReportContextItem { I18N = "__I18N_RPT_TABLE_OF_CONTENT",      Name = localize("__I18N_RPT_TABLE_OF_CONTENT"),      Value = null },
                new ReportContextItem { I18N = "__I18N_RPT_ADMINISTRATIVE_INFORMATION",  Name = localize("__I18N_RPT_ADMINISTRATIVE_INFORMATION"),  Value = null },
                new ReportContextItem { I18N = "__I18N_RPT_GROUPED_APPLICATION",  Name = localize("__I18N_RPT_GROUPED_APPLICATION"),  Value = null },
                new ReportContextItem { I18N = "__I18N_RPT_GENERAL_INFORMATION",   Name = localize("__I18N_RPT_GENERAL_INFORMATION"),   Value = null },
                new ReportContextItem { I18N = "__I18N_RPT_STRUCTURED_OVERVIEW",   Name = localize("__I18N_RPT_STRUCTURED_OVERVIEW"),   Value = null },
                new ReportContextItem { I18N = "__I18N_RPT_DETAILS",               Name = localize("__I18N_RPT_DETAILS"),               Value = null },
                new ReportContextItem { I18N = "__I18N_RPT_ADDITIONAL_INFORMATION",Name = localize("__I18N_RPT_ADDITIONAL_INFORMATION"),Value = null },
                new ReportContextItem { I18N = "__I18N_RPT_OVERVIEW_START",        Name = localize("__I18N_RPT_OVERVIEW_START"),         Value = null },
                new ReportContextItem { I18N = "__I18N_RPT_OVERVIEW_END",          Name = localize("__I18N_RPT_OVERVIEW_END"),          Value = null },
                new ReportContextItem { I18N = "__I18N_RPT_SKIPPED",               Name = localize("__I18N_RPT_SKIPPED"),               Value = null },
                new ReportContextItem { I18N = "__I18N_RPT_APPENDIX",              Name = localize("__I18N_RPT_APPENDIX"),              Value = null }
            };

            // These attributes are already consumed by the header items above or become panels, so
            // they are kept out of the generic attribute list.
            List<string> attributesToSkip = new List<string> { "config_package_version", "profile_version", "profile_status", "main_report_file", "system_version", "panels" };
            // Remaining attributes come first, each value list comma-joined and localized,
            // followed by the fixed header items and then the labels; this combined list is also
            // what subreports inherit.
            List<ReportContextItem> allContextItems = Attributes.Where(kvp => !attributesToSkip.Contains(kvp.Key))
                .Select(kvp => new ReportContextItem
                {
                    I18N = kvp.Key,
                    Name = localize(kvp.Key),
                    Value = string.Join(",", kvp.Value).Localize(localize)
                }).Concat(context).Concat(strings).ToList();

            // A null template is the signal that switches subreport generation off all the way
            // down the tree.
            XmlSubReport.SubReport subReportTemplate = createSubReports ? new XmlSubReport.SubReport(allContextItems) : null;
            generatedSubReports = new List<XmlSubReport.SubReport>();

            // Object initializer members run in order, so Groups is evaluated before Results reads
            // totalGroupResults from the out parameter.
            XmlReport.Report report = new XmlReport.Report
            {
                Context = allContextItems,

                Panels = Attributes.TryGetValue("panels", out string[] panelsValues) ? (panelsValues.Select(XElement.Parse)).ToArray() : Array.Empty<XElement>(),

                Groups = ProcessFindingGroupChildren(
                    out GroupResults totalGroupResults,
                    ref generatedSubReports,
                    emptyGroupResults.DeepClone(),
                    localize,
                    criteria,
                    infoTypes,
                    new List<string>(),
                    minSeverity,
                    keepInfoFindings,
                    subReportTemplate,
                    maxFindingsPerSubReport: maxFindingsPerSubReport)
                    .Cast<ReportGroup>()
                    .ToList(),

                Results = new TopResults
                {
                    ReportColorTopLevel = totalGroupResults.ReportColor,
                    ReportResultText = LocalizationHelper.LocalizeWithDefault("__I18N_RPT_RESULT_TEXT_PASSED", localize, "Passed"),
                    ReportResultOk = false,
                    ReportResultOkColor = ResultOkColor,
                    Severities = totalGroupResults.Severities
                }
            };

            // Fails when no severities are defined or the worst severity reported by MaxSeverity
            // equals the highest level on the scale; e.g. with levels 1–3, worst 3 fails, worst 2
            // warns, and worst 1 or none passes.
            if (!totalGroupResults.Severities.Any() ||
                 totalGroupResults.MaxSeverity()?.Level == totalGroupResults.Severities.Max(s => s.Level))
            {
                report.Results.ReportResultText = LocalizationHelper.LocalizeWithDefault("__I18N_RPT_RESULT_TEXT_FAILED", localize, "Failed");
            }
            else if (totalGroupResults.MaxSeverity()?.Level > 1)
            {
                report.Results.ReportResultText = LocalizationHelper.LocalizeWithDefault("__I18N_RPT_RESULT_TEXT_WARNINGS", localize, "Warnings");
            }
            else
            {
                // Only the passing branch sets the flag; the result text keeps its initial
                // "Passed" value here.
                report.Results.ReportResultOk = true;
            }
            return report;
        }

        /// <summary>
        /// Take in <paramref name="minSeverity"/> since we have to calculate these values maximum of once and the difference of subreports and main report are these severities.<br/>
        /// Though the way the report files was designed (multiple checks containing the same subjects), we need to be able to calculate the severity for isolated findings that belong into subreports.
        /// </summary>
        private List<ReportElement> ProcessFindingGroupChildren(
            out GroupResults groupResults,
            ref List<XmlSubReport.SubReport> generatedSubReports,
            GroupResults emptyGroupResults,
            Func<string, string> localize,
            XNode validationCriteria,
            Dictionary<string, string> infoTypes,
            IList<string> breadcrumbs,
            int minSeverity,
            bool keepInfoFindings,
            XmlSubReport.SubReport subReportTemplate = null,
            string parentFindingId = null,
            int maxFindingsPerSubReport = 3000)
        {
            // Children of parentFindingId, or root entries with a null or empty ParentId when no
            // parent is given, in ascending Index order.
            IOrderedEnumerable<ReportStructure> children = ReportStructures.Where(group => parentFindingId != null ? (group.ParentId?.Equals(parentFindingId) ?? false) : string.IsNullOrEmpty(group.ParentId)).OrderBy(group => group.Index);

            List<ReportElement> reportChildren = new List<ReportElement>();
            // A fresh clone per level; the untouched template is what gets handed to recursive
            // calls, which clone it again themselves.
            groupResults = emptyGroupResults.DeepClone();
            foreach (ReportStructure child in children)
            {
                // Falls back to the raw item name when no translation exists for the item id.
                string translatedFindingName = LocalizationHelper.LocalizeWithDefault($"i18n_item_{child.LocalizationItemId}_name", localize, child.ItemName);

                switch (child.Type)
                {
                    case StructureType.Check:
                        // GenerateReportCheck adds this check's finding count into groupResults
                        // and may append to generatedSubReports; a null return means the check was
                        // filtered out.
                        ReportCheck reportCheck = GenerateReportCheck(child, localize, ref generatedSubReports, validationCriteria, infoTypes, groupResults, translatedFindingName, minSeverity, keepInfoFindings, subReportTemplate, maxFindingsPerSubReport);
                        if (reportCheck != null)
                        {
                            reportChildren.Add(reportCheck);
                        }
                        break;
                    case StructureType.Group:
                        // The breadcrumb stack is shared across the recursion, so the group name
                        // becomes the full path, e.g. "Root / Sub / Leaf".
                        breadcrumbs.Add(translatedFindingName);
                        ReportGroup reportGroup = new ReportGroup
                        {
                            Visible = true,
                            Completed = child.Completed,
                            ShowInSummary = child.ShowInSummary,
                            LocalName = translatedFindingName,
                            Name = string.Join(" / ", breadcrumbs),
                            Id = child.ItemId,
                            Elements = ProcessFindingGroupChildren(
                            out GroupResults groupResult,
                            ref generatedSubReports,
                            emptyGroupResults,
                            localize,
                            validationCriteria,
                            infoTypes,
                            breadcrumbs,
                            minSeverity,
                            keepInfoFindings,
                            subReportTemplate,
                            child.ItemId,
                            maxFindingsPerSubReport),
                            Results = groupResult.DeepClone()
                        };
                        // Pops this group before the empty-group check below, keeping the shared
                        // stack balanced even when the group is skipped.
                        breadcrumbs.RemoveAt(breadcrumbs.Count - 1);

                        // With a severity filter active, groups left without any elements are
                        // dropped and contribute nothing to the parent totals.
                        if (minSeverity != -1 && reportGroup.Elements.Count == 0)
                        {
                            break;
                        }

                        if (!reportGroup.Completed)
                        {
                            // Incomplete groups are shown in grey regardless of their findings.
                            reportGroup.Results.DefaultColor = "#CCCCCC";
                        }
                        foreach (XmlReportSeverity sev in groupResult.Severities)
                        {
                            // Adds each level's child count into this level's totals, so counts
                            // bubble up to the root and finally into totalGroupResults.
                            groupResults[sev.Level] += sev.Count;
                        }
                        reportChildren.Add(reportGroup);
                        break;
                }
            }

            return reportChildren;
        }

        /// <summary>
        /// Help and HelpMore are for html output.<br/>
        /// Either form is possible via the typed in expression. If this is not wished, call this method directly.
        /// </summary>
        /// <param name="validationCriteria">Only provide if you use criteria files instead of language.properties for text</param>
        /// <param name="infoTypes">Only provide if you use criteria files instead of language.properties for text</param>
        private static void GetHelpAndHelpMoreText(ReportStructure child, Func<string, string> localize, out string help, out string helpMore, XNode validationCriteria = null, Dictionary<string, string> infoTypes = null)
        {
            // Criteria mode is only used when both the criteria document and infoTypes are
            // provided; otherwise texts come from localization keys.
            if (validationCriteria != null && infoTypes != null)
            {
                // The rule is located by matching its id attribute against the check's ItemName.
                XElement ruleFromCriteria = validationCriteria.XPathSelectElement($"//rule[@id='{child.ItemName}']");
                string prb = ruleFromCriteria?.XPathSelectElement("info[@type='prb']")?.Value;
                string act = ruleFromCriteria?.XPathSelectElement("info[@type='act']")?.Value;

                help = ruleFromCriteria?.XPathSelectElement("description")?.Value ?? string.Empty;

                if (!string.IsNullOrEmpty(prb) && !string.IsNullOrEmpty(act))
                {
                    // When both texts exist they are joined with their infoType labels, e.g.
                    // "P:\nproblem\n\nA:\naction"; this indexer requires both "prb" and "act"
                    // infoTypes to exist.
                    helpMore = infoTypes["prb"] + ":\n" + prb + "\n\n" + infoTypes["act"] + ":\n" + act;
                }
                else
                {
                    // With only one of the two texts present, that text is used alone; with
                    // neither, helpMore ends up null or empty.
                    helpMore = string.IsNullOrEmpty(act) ? prb : act;
                }
            }
            else
            {
                // A null default means a missing translation leaves help and helpMore as whatever
                // LocalizationHelper returns for that case.
                help = LocalizationHelper.LocalizeWithDefault($"i18n_rule_{child.LocalizationItemId}_shorttext", localize, null);
                helpMore = LocalizationHelper.LocalizeWithDefault($"i18n_rule_{child.LocalizationItemId}_help", localize, null);
            }
        }

        /// <summary>
        /// Generates a <see cref="ReportCheck"/> with or without subreports - depending on <paramref name="subReportTemplate"/> param being nullable.<br/>
        /// Modifies <paramref name="groupResults"/> by incrementing it's <see cref="ReportContext.Severities"/> count-values with the number of total findings in this check.<br/>
        /// Skips and returns null when given <paramref name="minSeverity"/> is unequal -1 and a subject does not match the minimum severity.<br/>
        /// Returns null when no subject is left after filtering.
        /// </summary>
        /// <param name="child">provider for help and helpMore texts</param>
        /// <param name="generatedSubReports">List of <seealso cref="XmlSubReport.SubReport"/>s that you should use to copy the freshly created subreports into.<br/>
        /// This should not be returned in this method since <paramref name="generatedSubReports"/> is <c>ref</c>.</param>
        /// <param name="validationCriteria">If you wish to also use a validation criteria file for help and helpMore texts</param>
        /// <param name="infoTypes">If you wish to also use a validation criteria file for help and helpMore texts</param>
        public ReportCheck GenerateReportCheck(ReportStructure child, Func<string, string> localize, ref List<XmlSubReport.SubReport> generatedSubReports, XNode validationCriteria = null, Dictionary<string, string> infoTypes = null, GroupResults groupResults = null, string translatedFindingName = null, int minSeverity = -1, bool keepInfoFindings = false, XmlSubReport.SubReport subReportTemplate = null, int maxFindingsPerSubReport = 3000)
        {
            if (translatedFindingName == null)
            {
                translatedFindingName = LocalizationHelper.LocalizeWithDefault($"i18n_item_{child.LocalizationItemId}_name", localize, child.ItemName);
            }

            GetHelpAndHelpMoreText(child, localize, out string help, out string helpMore, validationCriteria, infoTypes);

            bool withSubReport = subReportTemplate != null;

            // Raw subjects are deduplicated before building the map so ToDictionary sees each key
            // once; grouping below uses the localized text, so two raw subjects that translate
            // identically merge into one subject.
            Dictionary<string, string> subjectLocalizationMapping = child.Findings.Select(f => f.Subject).Distinct().ToDictionary(subject => subject, subject => LocalizationHelper.Localize(subject, localize));

            ReportCheck currentReportCheck = new ReportCheck
            {
                Completed = child.Completed,
                Visible = true,
                Description = translatedFindingName,
                Id = child.ItemId,
                Help = help,
                HelpMore = helpMore,
                HelpReferences = ""
            };

            // A defined report title is the switch for table-style output, both for subreports and
            // for main-report column headers.
            bool reportTitleDefined = IsReportTitleDefined(child.LocalizationItemId, localize, out string localizedReportTitle);

            List<XmlSubReport.SubReportColumn> mainReportColumnHeaderCells = new List<XmlSubReport.SubReportColumn>();
            if (reportTitleDefined && withSubReport)
            {
                // Subreports get every defined column header, probing sequentially until a column
                // key has no translation.
                mainReportColumnHeaderCells = GetColumnHeaders(child.LocalizationItemId, localize, maxColumns: -1).Select(kvp => new XmlSubReport.SubReportColumn { I18N = kvp.Key, Value = kvp.Value }).ToList();
            }

            List<XmlSubReport.SubReport> localSubReports = new List<XmlSubReport.SubReport>();
            // Sum of finding counts that go into subreports, shown on the link entry instead of
            // per subject.
            int findingsNotAccumulated = 0;
            foreach (IGrouping<string, ReportFinding> subject in child.Findings.GroupBy(f => subjectLocalizationMapping[f.Subject]))
            {
                List<ReportFinding> findings = subject.ToList();
                if (minSeverity != -1)
                {
                    // The severity test uses the check's severity, not the finding's, so a check
                    // either keeps all counted findings or none; e.g. with minSeverity 2 and check
                    // severity 1 only zero-count info findings survive, and only if
                    // keepInfoFindings is set.
                    findings = findings.Where(reportFinding => (keepInfoFindings && reportFinding.Count == 0) || (reportFinding.Count > 0 && child.Severity >= minSeverity)).ToList();
                    if (findings.Count == 0)
                    {
                        continue;
                    }
                }

                if (reportTitleDefined && withSubReport)
                {
                    // Splits the subject into info findings (Count 0), which stay inline in the
                    // main report, and counted findings, which are paged out to subreports.
                    foreach (IGrouping<bool, ReportFinding> reportFindings in findings.GroupBy(f => f.Count == 0))
                    {
                        if (reportFindings.Key)
                        {
                            currentReportCheck.Findings.Subjects.Add(new XmlReport.ReportSubject
                            {
                                Details = subject.Key,
                                Findings = reportFindings.Select(f => LocalizationHelper.Localize(f.Detail, localize)).ToList().ConvertAll(finding => FindingHelper.RemoveColumnMarkerAndUnescape(finding)),
                                Count = 0,
                                IsInfo = true
                            });
                        }
                        else
                        {
                            CreateSubReports(subReportTemplate, ref localSubReports, mainReportColumnHeaderCells, localizedReportTitle, subject.Key, reportFindings.Select(f => LocalizationHelper.Localize(f.Detail, localize)).ToList(), maxFindingsPerSubReport);
                            // Summing the whole subject is equivalent to summing only the counted
                            // group, because info findings add zero.
                            findingsNotAccumulated += findings.Sum(f => f.Count);
                        }
                    }
                }
                else
                {
                    // Without subreports a subject becomes a single main-report entry with its
                    // summed count, marked as info if any of its findings has a zero count.
                    currentReportCheck.Findings.Subjects.Add(new XmlReport.ReportSubject
                    {
                        Details = subject.Key,
                        Findings = findings.Select(f => LocalizationHelper.Localize(f.Detail, localize)).ToList(),
                        Count = findings.Sum(f => f.Count),
                        IsInfo = findings.Any(f => f.Count == 0)
                    });
                }
            }

            if (reportTitleDefined && withSubReport && localSubReports.Count > 0)
            {
                // Links continue the global numbering: with 4 subreports already generated and 2
                // new ones, they point to SubReport-5.html and SubReport-6.html.
                currentReportCheck.Findings.Subjects.Add(new XmlReport.ReportSubject
                {
                    Details = localize("I18N_RPT_CLICK_HERE"),
                    Links = Enumerable.Range(generatedSubReports.Count + 1, localSubReports.Count).Select(subReportNumber => "files/SubReport-" + subReportNumber + ".html").ToList(),
                    Count = findingsNotAccumulated
                });
                // Appended only after the link numbers are computed from the old count, which is
                // why the two steps must stay in this order.
                generatedSubReports.AddRange(localSubReports);
            }

            // Only with a severity filter active does a check without subjects vanish; otherwise
            // an empty check is still reported.
            if (minSeverity != -1 && currentReportCheck.Findings.Subjects.Count == 0)
            {
                return null;
            }

            if (reportTitleDefined && generatedSubReports.Count == 0)
            {
                // When we have to display multiple tables in the main-report we need one <th> for the longest row in all <table>s.<br/>
                // Therefore find longest row and make <th> for every column in it
                int max = currentReportCheck.Findings.Subjects.DefaultIfEmpty().Max(reportSubject => reportSubject?.ColumnCount ?? 0);
                // Builds exactly max headers from column 1 to max, with an empty label for any
                // column lacking a translation; with no subjects max is 0 and no headers are
                // added.
                currentReportCheck.Findings.Columns.AddRange(GetColumnHeaders(child.LocalizationItemId, localize, maxColumns: max).Values);
            }

            // Only checks that have findings contribute to severity counts; the unfiltered
            // FindingCount is used, not the count left after filtering.
            if (child.FindingCount > 0)
            {
                if (groupResults == null)
                {
                    // write infos
                    ReportSeverity severity = Severities.First(s => s.Level == child.Severity);
                    // Standalone call without group counters: the severity is looked up directly,
                    // and First throws if no severity with the check's level is defined.
                    currentReportCheck.Result = new CheckResult
                    {
                        Name = localize($"i18n_severity_{severity.Name}"),
                        I18N = localize($"i18n_severity_{severity.Name}"),
                        Color = severity.Color,
                        Level = severity.Level
                    };
                }
                else
                {
                    // save the infos
                    currentReportCheck.Result = groupResults.CreateCheckResult(child.Severity);
                    // Adds the check's findings to its level; the caller aggregates these counters
                    // upward.
                    groupResults[child.Severity] += child.FindingCount;
                }
            }
            else if (!child.Completed)
            {
                // An incomplete check without findings is greyed out instead of being marked OK.
                currentReportCheck.Result.Color = "#CCCCCC";
            }
            else
            {
                currentReportCheck.OkText = localize("__I18N_RPT_TEXT_OK");
            }

            return currentReportCheck;
        }

        /// <summary>
        /// Maps column key to label; -1 means discover as many columns as are translated, any other
        /// value means exactly that many.
        /// </summary>
        private static Dictionary<string, string> GetColumnHeaders(string ruleGuid, Func<string, string> localize, int maxColumns = -1)
        {
            if (maxColumns == -1)
            {
                Dictionary<string, string> headers = new Dictionary<string, string>();
                int column = 1;
                string columnI18N = CreateReportColumn(ruleGuid, column);
                string localizedColumn;
                // Stops at the first untranslated column, so with columns 1, 2 and 4 translated
                // only 1 and 2 are returned.
                while (LocalizeColumn(columnI18N, out localizedColumn))
                {
                    headers.Add(columnI18N, localizedColumn);
                    column++;
                    columnI18N = CreateReportColumn(ruleGuid, column);
                }
                return headers;
            }
            else
            {
                return Enumerable.Range(1, maxColumns).Select(columnNumber => CreateReportColumn(ruleGuid, columnNumber)).ToDictionary(columnI18N => columnI18N, columnI18N => LocalizeColumn(columnI18N, out string localizedColumn) ? localizedColumn : string.Empty);
            }

            bool LocalizeColumn(string columnI18N, out string localizedColumn)
            {
                // A translation equal to the key is treated as missing, since localize returns the
                // key unchanged when it has no text.
                localizedColumn = localize(columnI18N); return localizedColumn != columnI18N;
            }
        }

        /// <summary>
        /// Modifies <paramref name="alreadyGeneratedSubReports"/> by adding new <see cref="XmlSubReport.SubReport"/>s if necessary.<br/>
        /// Checks if passed <paramref name="alreadyGeneratedSubReports"/> has a "wastebasket" subreport that has free capacities and fills this up first.<br/>
        /// If the total capacity is smaller than the <paramref name="findings"/> count, then it adds new subreports.
        /// </summary>
        private static void CreateSubReports(XmlSubReport.SubReport subReportTemplate, ref List<XmlSubReport.SubReport> alreadyGeneratedSubReports, List<XmlSubReport.SubReportColumn> columnHeaders, string reportTitle, string details, List<string> findings, int maxFindingsPerSubReport)
        {
            // The last subreport in the list is the only one that can receive more findings; its
            // free room is the limit minus the findings it already holds.
            XmlSubReport.SubReport wastebasket = alreadyGeneratedSubReports.LastOrDefault();
            // The subtraction binds before ??, so with no previous subreport the null result
            // becomes 0 free slots; e.g. a limit of 3000 with 2500 already stored gives 500.
            int findingsForNextSubReport = maxFindingsPerSubReport - wastebasket?.Subjects.Sum(s => s.Findings.Count) ?? 0;
            // The step uses the capacity after the body has run, so a fresh subreport advances i
            // by the full limit; e.g. 1200 findings with 500 free fill 500 into the old subreport
            // and 700 into a new one.
            for (int i = 0; i < findings.Count; i += findingsForNextSubReport)
            {
                if (wastebasket == null || findingsForNextSubReport == 0)
                {
                    // A new subreport copies the template's context and receives the check's
                    // report title.
                    wastebasket = new XmlSubReport.SubReport(subReportTemplate)
                    {
                        Title = reportTitle,
                    };
                    alreadyGeneratedSubReports.Add(wastebasket);
                    findingsForNextSubReport = maxFindingsPerSubReport;
                }

                // Takes at most the free capacity from position i; the final chunk may be shorter.
                List<string> findingsForCurrentSubReport = findings.Skip(i).Take(findingsForNextSubReport).ToList();

                // if we have only one column in our subreport, then we dont need subsubjects
                if (columnHeaders.Count <= 1)
                {
                    // With one column or none, the column label (or else the subject text) becomes
                    // the heading and column markers are stripped from each finding.
                    wastebasket.Subjects.Add(new XmlSubReport.SubReportSubject
                    {
                        Details = columnHeaders.FirstOrDefault()?.Value ?? details ?? string.Empty,
                        Findings = findingsForCurrentSubReport.ConvertAll(finding => FindingHelper.RemoveColumnMarkerAndUnescape(finding))
                    });
                }
                else
                {
                    // Multi-column findings keep their column markers so they can be split into
                    // table cells under the given headers.
                    wastebasket.Subjects.Add(new XmlSubReport.SubReportSubject
                    {
                        Details = details,
                        ColumnHeaders = columnHeaders,
                        Findings = findingsForCurrentSubReport
                    });
                }
                // make sure this subreport can no longer be used to insert findings
                wastebasket = null;
            }
        }

        internal static string CreateReportColumn(string guid, int columnNumber)
        {
            // E.g. guid "abc" and column 2 give "i18n_rule_abc_report_column__2".
            return string.Format("i18n_rule_{0}_report_column__{1}", guid, columnNumber);
        }

        private static bool IsReportTitleDefined(string ruleGuid, Func<string, string> localize, out string localizedReportTitle)
        {
            string i18nFindingTitle = $"i18n_rule_{ruleGuid}_report";
            localizedReportTitle = localize(i18nFindingTitle);
            // Defined only when localize returns a non-empty text that differs from the key
            // itself.
            return i18nFindingTitle != localizedReportTitle && !string.IsNullOrEmpty(localizedReportTitle);
        }

        public ReportContext DeepCopy()
        {
            // Scalar properties are assigned directly; CreatedUtc and Attributes are derived and
            // need no copying.
            return new ReportContext
            {
                JobId = JobId,
                TranslationContext = TranslationContext,
                TranslationRevision = TranslationRevision,
                Application = Application,
                Sequence = Sequence,
                JobDescription = JobDescription,
                ReportDescription = ReportDescription,
                BasePath = BasePath,
                ReportPath = ReportPath,
                Created = Created,
                Runtime = Runtime,
                Profile = Profile,
                UserId = UserId,
                ResultOkColor = ResultOkColor,
                ReportStructure = ReportStructure,

                ReportStructures = ReportStructures.ConvertAll(r => r.Copy()),
                AttributeValues = AttributeValues.ConvertAll(a => a.Copy()),
                Severities = Severities.ConvertAll(s => s.Copy())
            };
        }
    }
}
