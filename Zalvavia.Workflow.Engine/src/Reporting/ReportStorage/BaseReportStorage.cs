/*
 * Keeps one report context in memory and answers item lookups, completion marks, severity changes
 * and removals against its list of report structures, while subclasses supply persistence, history
 * and sequence queries, translations and revisions. Create only caches the context it is given, so
 * Create (or a subclass setting the cache) must run before the item methods have anything to work
 * on.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Extensions.Logging;
using Zalvavia.JobManagementServices.Report.Contracts;

namespace Zalvavia.Workflow.Engine.Reporting.ReportStorage
{
    public abstract class BaseReportStorage : IReportStorage
    {
        protected ReportContext CachedReportContext;

        protected BaseReportStorage(ILogger logger)
        {
            Logger = logger;
        }

        public ReportContext Create(ReportContext reportContext)
        {
            CachedReportContext = reportContext;
            return reportContext;
        }

        /// <summary>
        /// Returns null both when no context is cached yet and when no structure has this item id;
        /// if several share the id, the first one in list order wins.
        /// </summary>
        public ReportStructure GetReportStructureItem(string reportStructureItemId)
        {
            return CachedReportContext?.ReportStructures.FirstOrDefault(reportStructure => reportStructure.ItemId == reportStructureItemId);
        }

        public void Complete(string guid)
        {
            var item = GetReportStructureItem(guid);
            // An unknown guid is logged as a warning and skipped instead of throwing, so the
            // completion mark is simply lost.
            if (item == null)
            {
                Logger.LogWarning("Unable to find GUID '{guid}' to update 'completed' status.", guid);
                return;
            }

            item.Completed = true;
        }

        public ReportContext GetCurrentReportContext()
        {
            return CachedReportContext;
        }

        public abstract void Persist(ReportContext updatedContext, bool removePrevious);
        public abstract ReportContext GetReportContext(string jobId);

        public abstract ReportContext GetReportContext(string jobId, string application = null, string sequence = null);

        public abstract XDocument GetAppSequencesFromDatabase(string application);
        public abstract void Delete(ReportContext reportContext);
        public void UpdateReportStructureItemSeverity(string guid, int updatedSeverity)
        {
            var reportStructure =
                CachedReportContext.ReportStructures.FirstOrDefault(g => g.ItemId.Equals(guid));

            // An unknown guid leaves every severity unchanged.
            if (reportStructure == null)
                return;
            
            reportStructure.Severity = updatedSeverity;
        }

        public void RemoveReportStructureItems(string jobId, string[] idsToRemove)
        {
            // Removes from the cached list every structure whose id is listed; ids not present are
            // ignored, and nothing is written to storage here.
            CachedReportContext.ReportStructures.RemoveAll(group => idsToRemove.Contains(group.ItemId));
        }

        public abstract string GetTranslation(string context, int revision, string i18N, string language);
        public abstract int GetCurrentRevision(string contextIdentifier);

        public virtual void Dispose()
        {
        }

        protected ILogger Logger { get; }
    }
}
