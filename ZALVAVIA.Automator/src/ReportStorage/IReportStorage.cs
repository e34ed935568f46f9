using Zalvavia.JobManagementServices.Report.Contracts;

namespace ZALVAVIA.Automator.ReportStorage
{
    /// <summary>
    /// Interface for accessing storage and persisting <see cref="ReportContext"/>
    /// </summary>
    public interface IReportStorage
    {
        /// <summary>
        /// Create a new <see cref="ReportContext"/> with the supplied <paramref name="reportContext"/>.
        /// </summary>
        /// <param name="reportContext">The new <see cref="ReportContext"/>to be persisted</param>
        ReportContext Create(ReportContext reportContext);

        /// <summary>
        /// Update the persisted report with the specified <paramref name="updatedContext"/>.
        /// </summary>
        /// <param name="updatedContext">A <see cref="ReportContext"/> that is intended to replace the persisted <see cref="ReportContext"/></param>
        /// <param name="removePrevious">Boolean flag specifying if previous <see cref="ReportContext"/> should be deleted or not.</param>
        void Persist(ReportContext updatedContext, bool removePrevious);

        /// <summary>
        /// Get the report structure element with the matching guid <paramref name="reportStructureItemId"/>.
        /// </summary>
        /// <param name="reportStructureItemId">Guid of the <see cref="ReportStructure"/> we want to get</param>
        /// <returns>The <see cref="ReportStructure"/> with a guid matching the <paramref name="reportStructureItemId"/>.</returns>
        ReportStructure GetReportStructureItem(string reportStructureItemId);

        /// <summary>
        /// Mark the report context with guid matching parameter value as complete
        /// </summary>
        /// <param name="guid">The guid to search for and marked as complete.</param>
        void Complete(string guid);

        /// <summary>
        /// Get the report context from the last ingested automator context.
        /// </summary>
        ReportContext GetCurrentReportContext();

        /// <summary>
        /// Get the <see cref="ReportContext"/> with the matching ID <paramref name="jobId"/>
        /// </summary>
        /// <param name="jobId">The ID of the job we are searching for</param>
        /// <returns>The <see cref="ReportContext"/> matching the <paramref name="jobId"/></returns>
        ReportContext GetReportContext(string jobId);

        /// <summary>
        /// Get the <see cref="ReportContext"/>
        /// </summary>
        /// <param name="jobId">An optional jobId. If null or empty, the app and seq will be used</param>
        /// <param name="application">Optional in case jobId is set</param>
        /// <param name="sequence">Optional in case jobId is set</param>
        ReportContext GetReportContext(string jobId, string reportName, string application = null, string sequence = null);

        /// <summary>
        /// Update the report structure item with the matching guid <see cref="ReportStructure"/> with updated severity value.
        /// </summary>
        /// <param name="guid">The guid of the report structure item to update</param>
        /// <param name="updatedSeverity">The updated severity value of supplied report structure</param>
        void UpdateReportStructureItemSeverity(string guid, int updatedSeverity);

        /// <summary>
        /// Remove a collection of report structure items.
        /// </summary>
        /// <param name="jobId">ID of the report context corresponding to the report structure items</param>
        /// <param name="idsToRemove">A collection of ids of report structure items to remove to the database and from persisting</param>
        void RemoveReportStructureItems(string jobId, string[] idsToRemove);

        /// <summary>
        /// Search the database for all jobs based on a given application. Return all sequences.
        /// </summary>
        /// <param name="application">The application name we want to find</param>
        string GetAppSequencesFromDatabase(string application);

        /// <summary>
        /// Removes every stored row whose JobId matches that of reportContext.
        /// </summary>
        void Delete(ReportContext reportContext);
        /// <summary>
        /// Returns the text for i18N in the given language from the highest revision not above
        /// revision. It falls back to English, then to the i18N key itself.
        /// </summary>
        string GetTranslation(string context, int revision, string i18N, string language);
        /// <summary>
        /// Returns the highest revision stored for the context, or 0 when it has none.
        /// </summary>
        int GetCurrentRevision(string contextIdentifier);
    }
}
