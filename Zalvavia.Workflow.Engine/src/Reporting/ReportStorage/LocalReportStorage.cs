/*
 * Report context lives only in the inherited in-memory cache: Persist replaces it, Delete clears
 * it, and any request for stored contexts, sequences or translations throws NotSupportedException.
 */
using System;
using System.Xml.Linq;
using Microsoft.Extensions.Logging;
using Zalvavia.JobManagementServices.Report.Contracts;

namespace Zalvavia.Workflow.Engine.Reporting.ReportStorage
{
    public class LocalReportStorage : BaseReportStorage
    {
        public LocalReportStorage(ILogger<LocalReportStorage> logger) : base(logger)
        {
        }

        public override ReportContext GetReportContext(string jobId)
        {
            throw new NotSupportedException("Local report storage does not support getting report context by ID.");
        }

        public override ReportContext GetReportContext(string jobId, string application = null, string sequence = null)
        {
            throw new NotSupportedException("Local report storage does not support querying old reports.");
        }

        public override void Delete(ReportContext reportContext)
        {
            // The argument is not consulted; whatever context is cached is dropped, so
            // GetCurrentReportContext and GetReportStructureItem return null until Create or
            // Persist sets a new one.
            CachedReportContext = null;
        }

        public override XDocument GetAppSequencesFromDatabase(string application)
        {
            throw new NotSupportedException("Local report storage does not support querying sequences.");
        }

        public override void Persist(ReportContext updatedContext, bool removePrevious)
        {
            // Persisting only swaps the cached reference, so later base-class lookups and updates
            // act on updatedContext itself.
            CachedReportContext = updatedContext;
        }

        public override string GetTranslation(string context, int revision, string i18N, string language)
        {
            throw new NotSupportedException("Local report storage does not support querying translations.");
        }

        /// <summary>
        /// The same revision, 1, is returned for any context identifier.
        /// </summary>
        public override int GetCurrentRevision(string translationContext)
        {
            //local report use case - translation revision will be irrelevant
            return 1;
        }
    }
}
