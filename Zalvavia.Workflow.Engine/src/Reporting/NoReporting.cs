/*
 * Subclass of ReportingBase whose overrides all drop their work: writes, saves and finalizing do
 * nothing, and queries return zero, false, empty or null values, while a request for report XML
 * throws. It keeps no state of its own, so its methods can be called in any order and any number
 * of times.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Microsoft.Extensions.Logging;
using Zalvavia.JobManagementServices.Report.Contracts;
using Zalvavia.Workflow.Engine.Extensions;
using Zalvavia.Workflow.Engine.Profiles;
using Zalvavia.Workflow.Engine.Reporting.ReportStorage;

namespace Zalvavia.Workflow.Engine.Reporting
{
    /// <summary>
    /// Reporting for runs that create no report: every finding, panel and save is dropped, and
    /// queries answer as for an empty report.
    /// </summary>
    public class NoReporting : ReportingBase
    {
        /// <summary>
        /// The dependencies are passed only to the base constructor; none of the overrides here
        /// uses them.
        /// </summary>
        public NoReporting(ILogger<NoReporting> logger, IEngineContainer engine, IReportStorageFactory reportStorageFactory)
            : base(logger, engine, reportStorageFactory)
        {
        }

        /// <summary>
        /// Initialize and RestoreReport skip all setup, so no report directory is read.
        /// </summary>
        public override void Initialize() { }

        public override void RestoreReport(string reportDirectory) { }

        public override void AddFinding(IWorkflowAction action, ReportFinding detail, IParameters modParams, string subjectDetailsText,
            bool overrideActivitySubject, bool useRawText, bool allowDuplicates, params string[] findingItems) { }

        public override void AddFindingPdf(IWorkflowAction action, string file, string subjectDetailsText, bool overrideActivitySubject, params string[] findingItems) { }

        public override void UpdateFinding(string ruleId, string subjectTitle, int findingsCounterUpdate, params string[] findingItems) { }

        public override void AddInfo(IWorkflowAction action, ReportFinding detail, IParameters modParams, string subjectDetailsText,
            bool overrideActivitySubject, bool useRawText, bool allowDuplicates, params string[] findingItems) { }

        public override void UpdateInfo(string ruleId, string subjectTitle, params string[] findingItems) { }

        /// <summary>
        /// AddPanel, AddSection and AddSectionItems return false for any input, without reading
        /// fromXml or any other argument.
        /// </summary>
        public override bool AddPanel(string panelId, string parentPanelId, string title, bool isExpanded, string fromXml = null) => false;

        public override bool AddSection(string panelId, string sectionId, string title, string fromXml, string[] headers) => false;

        public override bool AddSectionItems(string sectionId, bool borderTop, string[] items) => false;

        public override void AddContext(string strElementNameI18N, string strValue) { }

        public override void AddAttributes(Dictionary<string, string[]> attributes) { }

        /// <summary>
        /// Nothing is written to path or anywhere else, here or in GeneratePdfReport and
        /// FinalizeReport.
        /// </summary>
        public override void SaveReportSnapshot(string path, bool keepXml, bool zipContent, bool keepNewLocation = false) { }

        public override void GeneratePdfReport(string mainStyleSheet, string mainReportFileName, bool deleteXslfoTempFiles = true) { }

        public override void UpdateSeverity(IWorkflowActivity activity, Severity severity) { }

        /// <summary>
        /// Each call builds a new result with FindingsCounter 0 and ActivityReport null, for any
        /// activityId, including one no run has used.
        /// </summary>
        public override ExtensionContracts.v1.IActivityResult GetActivityResult(string activityId) => new ActivityResult(0, null);

        public override void EvaluateResults() { }

        /// <summary>
        /// An empty sequence rather than null, so callers can enumerate it directly.
        /// </summary>
        public override IEnumerable<Severity> GetGroupResults(string guid) => Array.Empty<Severity>();

        public override void AddHyperLink(IWorkflowAction action, string subjectText, string href, string data, string target, bool isInfo = false) { }

        public override void AddHyperLink(IWorkflowActivity activity, string subjectText, string href, string data, string target, bool isInfo = false) { }

        public override void MarkAsCompleted(string itemId) { }

        public override void Save() { }

        public override void FinalizeReport(bool keepXml, bool zipContent, bool copyZipToApplication, bool createPdf, string path = null) { }

        public override string GetMainReportFilePath() => string.Empty;

        public override void OutBaselineOptimizationCache(string mode, string key, string value) { }

        /// <summary>
        /// Unlike the other queries this one throws, so code that reads report XML while this
        /// reporting is in use receives ReportingNotInitializedException.
        /// </summary>
        public override XDocument GetReportXml(string reportName)
            => throw new ReportingNotInitializedException("No report is created in this run.");

        /// <summary>
        /// There is nothing to clear, because AddPanel keeps no panels.
        /// </summary>
        public override void ClearCustomPanels() { }
    }
}
