/*
 * Builds an activity report: findings and info entries are recorded against workflow actions,
 * content is arranged as panels, sections and section items, and context, attributes and
 * hyperlinks are added. It also reads stored reports from a database, saves snapshots, renders PDF
 * reports and evaluates and returns per-activity and per-group results.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace Zalvavia.Workflow.Engine.ExtensionContracts.v1
{
    public interface IReporting
    {
		string ReportPath { get; }
		string XmlReportFileName { get; }

		/// <summary>
		/// Only the action is required. Because findingItems is a params array after the optional
		/// parameters, passing items positionally means supplying every earlier argument first.
		/// </summary>
		void AddFinding(IWorkflowAction action, FindingDto detail = null, IParameters modParams = null, string subjectDetailsText = null, bool overrideActivitySubject = false, bool useRawText = false, bool allowDuplicates = false, params string[] findingItems);
		/// <summary>
		/// Finds the entry by rule id and subject title; findingsCounterUpdate adjusts the findings
		/// count, which UpdateInfo has no counterpart for.
		/// </summary>
		void UpdateFinding(string ruleId, string subjectTitle, int findingsCounterUpdate, params string[] findingItems);

		/// <summary>
		/// Same parameters as AddFinding, but none are optional here.
		/// </summary>
		void AddInfo(IWorkflowAction action, FindingDto detail, IParameters modParams, string subjectDetailsText, bool overrideActivitySubject, bool useRawText, bool allowDuplicates, params string[] findingItems);
		void UpdateInfo(string ruleId, string subjectTitle, params string[] findingItems);
		/// <summary>
		/// Panels nest through parentPanelId, and sections attach to a panel by panelId; items are
		/// added to a section by sectionId. Each returns a bool.
		/// </summary>
		bool AddPanel(string panelId, string parentPanelId, string title, bool isExpanded, string fromXml = null);
		bool AddSection(string panelId, string sectionId, string title, string fromXml, string[] headers);
        bool AddSectionItems(string sectionId, bool borderTop, string[] items);
        void AddContext(string strElementNameI18N, string strValue);
		void AddAttributes(Dictionary<string, string[]> attributes);

		XDocument GetAppSequencesFromDatabase(string application);
		XDocument GetReportFromDatabase(string jobId, string application, string sequence, string reportName);

		/// <summary>
		/// keepNewLocation is the only optional flag; keepXml and zipContent must always be given.
		/// </summary>
		void SaveReportSnapshot(string path, bool keepXml, bool zipContent, bool keepNewLocation = false);
		void GeneratePdfReport(string mainStyleSheet, string mainReportFileName, bool deleteXslfoTempFiles = true);

        void UpdateSeverity(IWorkflowActivity activity, ISeverity severity);

		IActivityResult GetActivityResult(string activityId);
		void EvaluateResults();

        IEnumerable<ISeverity> GetGroupResults(string guid);

        void AddHyperLink(IWorkflowAction action, string subjectText, string href, string data, string target, bool isInfo = false);

        void AddFindingPdf(IWorkflowAction action, string file, string subjectDetailsText, bool overrideActivitySubject, params string[] findingItems);
        void OutBaselineOptimizationCache(string mode, string key, string value);
        string GetReportStringFromRegex(string regexString);
        bool CheckPreviousPdfValidationResults(string file, IWorkflowAction action);
    }
}
