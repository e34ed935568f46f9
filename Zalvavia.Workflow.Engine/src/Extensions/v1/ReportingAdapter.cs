/*
 * Forwards the v1 reporting calls to the engine's reporting service, which it fetches from the
 * engine container on every access. Contract objects are turned back into engine objects before
 * forwarding: actions and activities are cast to their adapters to reach the wrapped engine
 * object, FindingDto and ISeverity go through the Assembler conversions, and modParams goes
 * through an as-cast. Return values are handed back without wrapping.
 */
using System.Collections.Generic;
using System.Xml.Linq;

using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

using Zalvavia.JobManagementServices.API.Client;
using Zalvavia.JobManagementServices.Report.Contracts;

namespace Zalvavia.Workflow.Engine.Extensions.v1
{
    public class ReportingAdapter : IReporting
    {
        /// <summary>
        /// The contract's ReportPath maps to the engine's ReportFolder.
        /// </summary>
        public string ReportPath => Reporting.ReportFolder;

        public string XmlReportFileName => Reporting.XmlReportFileName;

        /// <summary>
        /// Read through the container each time instead of being cached, so calls always reach the
        /// container's current reporting instance.
        /// </summary>
        private Reporting.IReporting Reporting => _engine.Reporting;

        private readonly IEngineContainer _engine;

        public ReportingAdapter(IEngineContainer engine)
        {
            _engine = engine;
        }

        public void AddFinding(IWorkflowAction action, FindingDto detail, ExtensionContracts.v1.IParameters modParams, string subjectDetailsText, bool overrideActivitySubject, bool useRawText, bool allowDuplicates, params string[] findingItems)
        {
            // The action must be the WorkflowActionAdapter the engine handed out, because any
            // other implementation fails the cast; a null detail stays null, and modParams that is
            // not also the IParameters type named here becomes null through the as-cast.
            Reporting.AddFinding(((WorkflowActionAdapter)action).BaseAction, detail != null ? detail.ToReportFinding() : null, modParams as IParameters, subjectDetailsText, overrideActivitySubject, useRawText, allowDuplicates, findingItems);
        }

        public void UpdateFinding(string ruleId, string subjectTitle, int findingsCounterUpdate, params string[] findingItems)
        {
            Reporting.UpdateFinding(ruleId, subjectTitle, findingsCounterUpdate, findingItems);
        }

        public void AddInfo(IWorkflowAction action, FindingDto detail, ExtensionContracts.v1.IParameters modParams, string subjectDetailsText, bool overrideActivitySubject, bool useRawText, bool allowDuplicates, params string[] findingItems)
        {
            // Uses the same conversions as AddFinding, but records the entry through AddInfo.
            this.Reporting.AddInfo(((WorkflowActionAdapter)action).BaseAction, detail != null ? detail.ToReportFinding() : null, modParams as IParameters, subjectDetailsText, overrideActivitySubject, useRawText, allowDuplicates, findingItems);
        }

        public void UpdateInfo(string ruleId, string subjectTitle, params string[] findingItems)
        {
            Reporting.UpdateInfo(ruleId, subjectTitle, findingItems);
        }

        public bool AddPanel(string panelId, string parentPanelId, string title, bool isExpanded, string fromXml = null)
        {
            // Returns the engine's result unchanged, and fromXml defaults to null.
            return this.Reporting.AddPanel(panelId, parentPanelId, title, isExpanded, fromXml);
        }

        public bool AddSection(string panelId, string sectionId, string title, string fromXml, string[] headers)
        {
            return this.Reporting.AddSection(panelId, sectionId, title, fromXml, headers);
        }

        public bool AddSectionItems(string sectionId, bool borderTop, string[] items)
        {
            return this.Reporting.AddSectionItems(sectionId, borderTop, items);
        }

        public void AddContext(string strElementNameI18N, string strValue)
        {
            Reporting.AddContext(strElementNameI18N, strValue);
        }

        public void AddAttributes(Dictionary<string, string[]> attributes)
        {
            Reporting.AddAttributes(attributes);
        }

        public XDocument GetAppSequencesFromDatabase(string application)
        {
            return this.Reporting.GetAppSequencesFromDatabase(application);
        }

        public XDocument GetReportFromDatabase(string jobId, string application, string sequence, string reportName)
        {
            return this.Reporting.GetReportFromDatabase(jobId, application, sequence, reportName);
        }

        public void SaveReportSnapshot(string path, bool keepXml, bool zipContent, bool keepNewLocation = false)
        {
            Reporting.SaveReportSnapshot(path, keepXml, zipContent, keepNewLocation);
        }

        public void GeneratePdfReport(string mainStyleSheet, string mainReportFileName, bool deleteXslfoTempFiles = true)
        {
            this.Reporting.GeneratePdfReport(mainStyleSheet, mainReportFileName, deleteXslfoTempFiles);
        }

        public void UpdateSeverity(IWorkflowActivity activity, ISeverity severity)
        {
            // The activity must be a WorkflowActivityAdapter, and the severity must not be null,
            // because ToSeverity reads its members to build a new engine Severity, Counter
            // included.
            Reporting.UpdateSeverity(((WorkflowActivityAdapter)(activity)).BaseActivity, severity.ToSeverity());
        }

        public IActivityResult GetActivityResult(string activityId)
            => this.Reporting.GetActivityResult(activityId);

        public void EvaluateResults()
        {
            this.Reporting.EvaluateResults();
        }

        public IEnumerable<ISeverity> GetGroupResults(string guid)
            => this.Reporting.GetGroupResults(guid);

        public void AddHyperLink(IWorkflowAction action, string subjectText, string href, string data, string target, bool isInfo = false)
        {
            // Has the same rule as the other action-taking methods: action must be a
            // WorkflowActionAdapter so its BaseAction can be unwrapped.
            Reporting.AddHyperLink(((WorkflowActionAdapter)action).BaseAction, subjectText, href, data, target, isInfo);
        }

        public void AddFindingPdf(IWorkflowAction action, string file, string subjectDetailsText, bool overrideActivitySubject, params string[] findingItems)
        {
            Reporting.AddFindingPdf(((WorkflowActionAdapter)action).BaseAction, file, subjectDetailsText, overrideActivitySubject, findingItems);
        }

        public void OutBaselineOptimizationCache(string mode, string key, string value)
        {
            Reporting.OutBaselineOptimizationCache(mode, key, value);
        }

        public string GetReportStringFromRegex(string regexString)
        {
            return this.Reporting.GetReportStringFromRegex(regexString);
        }

        public bool CheckPreviousPdfValidationResults(string file, IWorkflowAction action)
        {
            // The arguments reach the engine in the opposite order, with the file first and then
            // the unwrapped action.
            return this.Reporting.CheckPreviousPdfValidationResults(file, ((WorkflowActionAdapter)action).BaseAction);
        }
    }
}
