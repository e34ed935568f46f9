/*
 * Declares persisting, loading and deleting ReportContext records, and translation lookup by
 * context, revision, i18N key and language.
 */
#region

using System;
using System.Xml.Linq;
using Zalvavia.JobManagementServices.Report.Contracts;
using Zalvavia.Workflow.Engine.Profiles;

#endregion

namespace Zalvavia.Workflow.Engine.Reporting.ReportStorage
{
    public interface IReportStorage : IDisposable
    {
        void Persist(ReportContext updatedContext, bool removePrevious);

        /// <summary>
        /// application and sequence default to null, so a call may pass jobId alone.
        /// </summary>
        ReportContext GetReportContext(string jobId, string application = null, string sequence = null);

        XDocument GetAppSequencesFromDatabase(string application);

        void Delete(ReportContext reportContext);

        string GetTranslation(string context, int revision, string i18N, string language);

        int GetCurrentRevision(string contextIdentifier);
    }
}
