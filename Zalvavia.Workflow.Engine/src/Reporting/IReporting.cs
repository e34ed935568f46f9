/*
 * Declares a reporting contract. Findings, infos and hyperlinks attach to workflow actions or
 * activities, layout goes into panels and sections, and output is saved, snapshotted or finalized
 * as XML, zip or PDF.
 */
#region

using Zalvavia.JobManagementServices.Report.Contracts;
using Zalvavia.Workflow.Engine.Extensions;
using Zalvavia.Workflow.Engine.Profiles;
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using IActivityResult = Zalvavia.Workflow.Engine.ExtensionContracts.v1.IActivityResult;

#endregion

namespace Zalvavia.Workflow.Engine.Reporting
{
    /// <summary>
    /// Inheriting IDisposable means every implementation must supply Dispose, so holders can wrap
    /// instances in using blocks.
    /// </summary>
    public interface IReporting : IDisposable
    {
        string ReportFolder { get; }
        string ReportSubFolder { get; }
        string XmlReportFileName { get; }
        string HtmlReportFileName { get; }

        void Initialize();

        void RestoreReport(string reportDirectory);

        /// <summary>
        /// AddInfo takes the same parameters. findingItems is a params array, so callers may pass
        /// any number of strings, and passing none arrives as an empty array.
        /// </summary>
        void AddFinding(IWorkflowAction action, ReportFinding detail, IParameters modParams, string subjectDetailsText, bool overrideActivitySubject, bool useRawText, bool allowDuplicates, params string[] findingItems);

        void AddFindingPdf(IWorkflowAction action, string file, string subjectDetailsText, bool overrideActivitySubject, params string[] findingItems);

        /// <summary>
        /// Unlike the add methods, the update methods address their target by a rule id string
        /// instead of an action.
        /// </summary>
        void UpdateFinding(string ruleId, string subjectTitle, int findingsCounterUpdate, params string[] findingItems);

        void AddInfo(IWorkflowAction action, ReportFinding detail, IParameters modParams, string subjectDetailsText, bool overrideActivitySubject, bool useRawText, bool allowDuplicates, params string[] findingItems);

        void UpdateInfo(string ruleId, string subjectTitle, params string[] findingItems);

        /// <summary>
        /// Panels nest through parentPanelId. Sections name a panel and section items name a
        /// section, each through an id string, and each of these three methods returns a bool.
        /// </summary>
        bool AddPanel(string panelId, string parentPanelId, string title, bool isExpanded, string fromXml = null);

        bool AddSection(string panelId, string sectionId, string title, string fromXml, string[] headers);

        bool AddSectionItems(string sectionId, bool borderTop, string[] items);

        void AddContext(string strElementNameI18N, string strValue);

        void AddAttributes(Dictionary<string, string[]> attributes);

        XDocument GetAppSequencesFromDatabase(string application);

        XDocument GetReportFromDatabase(string jobId, string application, string sequence, string reportName);

        /// <summary>
        /// Default values such as keepNewLocation, deleteXslfoTempFiles, isInfo and path are
        /// compiled into each call site, so changing a default only affects callers that are
        /// rebuilt.
        /// </summary>
        void SaveReportSnapshot(string path, bool keepXml, bool zipContent, bool keepNewLocation = false);

        void GeneratePdfReport(string mainStyleSheet, string mainReportFileName, bool deleteXslfoTempFiles = true);

        void UpdateSeverity(IWorkflowActivity activity, Severity severity);
        /// <summary>
        /// Through the using alias, IActivityResult here is the ExtensionContracts.v1 type.
        /// </summary>
        IActivityResult GetActivityResult(string activityId);
        void EvaluateResults();

        IEnumerable<Severity> GetGroupResults(string guid);
        void AddHyperLink(IWorkflowAction action, string subjectText, string href, string data, string target, bool isInfo = false);
        void AddHyperLink(IWorkflowActivity activity, string subjectText, string href, string data, string target, bool isInfo = false);
        void MarkAsCompleted(string itemId);

        void Save();

        void FinalizeReport(bool keepXml, bool zipContent, bool copyZipToApplication, bool createPdf, string path = null);

        string GetReportStringFromRegex(string regexString);
        bool CheckPreviousPdfValidationResults(string file, IWorkflowAction action);

        string GetMainReportFilePath();

        void OutBaselineOptimizationCache(string mode, string key, string value);

        XDocument GetReportXml(string reportName);

        void ClearCustomPanels();
    }
}
