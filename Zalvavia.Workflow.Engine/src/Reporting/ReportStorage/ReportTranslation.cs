namespace Zalvavia.Workflow.Engine.Reporting.ReportStorage
{
    /// <summary>
    /// A stored report text (table FOUNDATION.JM_REPORT_TRANSLATION): the text of an i18n key in a
    /// translation context from a revision on. The language columns are properties named after the
    /// two-letter language code (read by name in ZalvaviaDataReportStorage.GetTranslation).
    /// </summary>
    public class ReportTranslation
    {
        public string Context { get; set; }

        public int Revision { get; set; }

        public string I18N { get; set; }

        public string En { get; set; }
    }
}
