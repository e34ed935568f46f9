/*
 * Stores report contexts, with their attribute values, severities, report structures and findings,
 * plus report translations, in a database through a Zalvavia.Data ObjectSpace. The constructor
 * opens the object space from an embedded mapping resource and refuses a database older than
 * version 24.1, so instance methods can rely on a live _objectSpace. Reads use GetObject or
 * GetCollection with filter strings built by the GetExpression extension below, joined with " AND
 * ". Persist and Delete each run inside one transaction on an isolated context, and Persist
 * replaces a job's stored rows wholesale. UpdateChildren offers a key-and-value diff for child
 * collections instead.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Xml.Linq;
using Zalvavia.Data.ORMapper;
using Zalvavia.Data.Schema;
using Zalvavia.JobManagementServices.Report.Contracts;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Engine.Reporting.ReportStorage
{
    /// <summary>
    /// Storing of report contexts in a database using Zalvavia.Data
    /// </summary>
    public class ZalvaviaDataReportStorage : BaseReportStorage
    {
        /// <summary>
        /// Schema whose version Connect reads; the raw query in GetCurrentRevision names the same
        /// schema literally rather than through this constant.
        /// </summary>
        private const string SchemaName = "FOUNDATION";
        /// <summary>
        /// Set once in Connect and shared by every read and write; each transaction opens its own
        /// isolated context from it.
        /// </summary>
        private ObjectSpace _objectSpace;

        public ZalvaviaDataReportStorage(ConnectionStringSettings connectionString, ILogger<ZalvaviaDataReportStorage> logger) : base(logger)
        {
            // Connect throws on a database below version 24.1, so construction fails instead of
            // yielding an instance bound to an old schema.
            Connect(connectionString);
        }

        private static Stream GetMappingStream()
        {
            // The Type overload scopes the resource name by that type's namespace, so mappings.xml
            // must be embedded under the namespace of this class.
            return typeof(ZalvaviaDataReportStorage).Assembly.GetManifestResourceStream(typeof(ZalvaviaDataReportStorage), "mappings.xml");
        }

        /// <summary>
        /// Creates the schema FOUNDATION's report tables (and its version rows) where they do not
        /// exist yet, from the PostgreSQL script schema.sql beside the mappings.
        /// </summary>
        public static void CreateSchema(ConnectionStringSettings connectionString)
        {
            // The null-forgiving operator only silences the compiler; a missing schema.sql
            // resource makes the StreamReader constructor throw. The whole script is then sent as
            // a single command.
            using var reader = new StreamReader(typeof(ZalvaviaDataReportStorage).Assembly.GetManifestResourceStream(typeof(ZalvaviaDataReportStorage), "schema.sql")!);
            using var connector = new Zalvavia.Data.DbConnector(connectionString);
            connector.ExecuteCommand(reader.ReadToEnd());
        }

        private void Connect(ConnectionStringSettings connectionString)
        {
            // The mapping XML is read from a resource embedded next to this class.
            _objectSpace = new ObjectSpace(GetMappingStream(), connectionString, 0, 5);
            Logger.LogInformation("Established database connection");

            var dbVersion = ZalvaviaSchema.Specifics.ReadVersionFromDb(connectionString, SchemaName);
            Logger.LogInformation("Database is version {dbVersion}", dbVersion);

            // Versions compare component by component: 23.9 throws, while 24.1, 24.1.0 and 24.2
            // pass.
            if (dbVersion < new Version(24, 1))
            {
                throw new Exception("Database does not support latest improvements for storing findings");
            }
        }

        /// <summary>
        /// Get the <see cref="ReportContext"/> with the matching ID <paramref name="jobId"/>
        /// </summary>
        /// <param name="jobId">The ID of the job we are searching for</param>
        /// <returns>The <see cref="ReportContext"/> matching the <paramref name="jobId"/></returns>
        public override ReportContext GetReportContext(string jobId)
        {
            // GetObject looks the context up by its key; a null result becomes an
            // ArgumentException naming the job ID.
            return _objectSpace.GetObject<ReportContext>(jobId) ?? throw new ArgumentException("Could not get report context for job with ID '" + jobId + "'.");
        }

        /// <inheritdoc />
        public override ReportContext GetReportContext(string jobId, string application = null, string sequence = null)
        {
            ReportContext result;
            // Without a job ID the search falls back to Application plus an optional Sequence; for
            // application "App1" and no sequence the filter holds only the Application comparison.
            if (string.IsNullOrEmpty(jobId))
            {
                var wheres = new List<string>()
                {
                     _objectSpace.GetExpression<ReportContext>("Application", application),
                };
                if (!string.IsNullOrEmpty(sequence))
                {
                    wheres.Add(_objectSpace.GetExpression<ReportContext>("Sequence", sequence));
                }
                // First throws when nothing matches, so this branch never reaches the null check
                // with null; when several contexts match, whichever the query returns first is
                // used.
                result = _objectSpace.GetCollection<ReportContext>(string.Join(" AND ", wheres)).First();
            }
            else
            {
                // With a job ID, application and sequence are ignored entirely.
                result = _objectSpace.GetObject<ReportContext>(jobId);

            }
            // The report name is chosen by the caller (ReportingBase.GetReportFromDatabase); only a
            // missing context raises the ArgumentException.
            if (result == null)
            {
                throw new ArgumentException("Could not get report for job with search parameters: ID '" + jobId + "', application '" + application + "', sequence '" + sequence + "'.");
            }
            return result;
        }

        /// <inheritdoc />
        public override void Delete(ReportContext reportContext)
        {
            using (var isolatedContext = _objectSpace.IsolatedContext)
            {
                using (var transaction = isolatedContext.BeginTransaction())
                {
                    try
                    {
                        // Removes every ReportContext row whose JobId equals the given context's
                        // JobId.
                        transaction.ExecuteDelete(typeof(ReportContext), isolatedContext.GetExpression<ReportContext>("JobId", reportContext.JobId));

                        transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        // The error is logged and the transaction rolled back but not rethrown, so
                        // a failed delete returns normally and the row stays in place.
                        Logger.LogError(ex, "Error removing Results from database.");
                        transaction.Rollback();
                    }
                }
            }
        }

        /// <inheritdoc />
        public override XDocument GetAppSequencesFromDatabase(string application)
        {
            var jobs = _objectSpace.GetCollection<ReportContext>(_objectSpace.GetExpression<ReportContext>("Application", application));
            // Each matching job becomes a Table element with sJobId, sApplication and sSequence
            // under a NewDataSet root; no matching jobs yield an empty NewDataSet.
            var xDocument = new XElement("NewDataSet");

            foreach (var table in jobs)
            {
                xDocument.Add(new XElement("Table",
                                                  new XElement("sJobId", table.JobId),
                                                  new XElement("sApplication", table.Application),
                                                  new XElement("sSequence", table.Sequence)));
            }

            return new XDocument(xDocument);
        }

        public override void Persist(ReportContext updatedContext, bool removePrevious)
        {
            using (var isolatedContext = _objectSpace.IsolatedContext)
            {
                using (var transaction = isolatedContext.BeginTransaction())
                {
                    // Rows already stored for this JobId are deleted first and the whole tree is
                    // reinserted in the same transaction, so a commit swaps old for new and the
                    // rollback in the catch restores the old rows.
                    transaction.ExecuteDelete(typeof(ReportContext), isolatedContext.GetExpression<ReportContext>("JobId", updatedContext.JobId));

                    try
                    {
                        isolatedContext.StartTracking(updatedContext);

                        foreach (var attributeValue in updatedContext.AttributeValues)
                        {
                            // Each child gets its parent's JobId before being written, so it is
                            // attached to this context even if it was built without one.
                            attributeValue.JobId = updatedContext.JobId;
                            isolatedContext.StartTracking(attributeValue);
                            transaction.PersistChanges(attributeValue);
                        }
                        foreach (var severity in updatedContext.Severities)
                        {
                            severity.JobId = updatedContext.JobId;
                            isolatedContext.StartTracking(severity);
                            transaction.PersistChanges(severity);
                        }
                        foreach (var reportStructure in updatedContext.ReportStructures)
                        {
                            reportStructure.JobId = updatedContext.JobId;
                            isolatedContext.StartTracking(reportStructure);
                            transaction.PersistChanges(reportStructure);
                            foreach (var finding in reportStructure.Findings)
                            {
                                // Findings link to their structure through the structure's Id
                                // rather than the JobId, and they are written after that
                                // structure.
                                finding.ReportStructureIdFk = reportStructure.Id;
                                isolatedContext.StartTracking(finding);
                                transaction.PersistChanges(finding);
                            }
                        }
                        // The context row itself is written only after all of its children.
                        transaction.PersistChanges(updatedContext);

                        if (removePrevious)
                        {
                            // Deletes other contexts that share Application, Sequence and
                            // JobDescription but have a different JobId; saving job B for
                            // App1/Seq2/Nightly removes an earlier job A with the same three
                            // values and keeps B.
                            transaction.ExecuteDelete(typeof(ReportContext),
                                isolatedContext.GetExpression<ReportContext>("Application", updatedContext.Application) + " AND " +
                                isolatedContext.GetExpression<ReportContext>("Sequence", updatedContext.Sequence) + " AND " +
                                isolatedContext.GetExpression<ReportContext>("JobDescription", updatedContext.JobDescription) + " AND " +
                                isolatedContext.GetExpression<ReportContext>("JobId", updatedContext.JobId, ComparisonOperators.NotEqual));
                        }

                        transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        // Unlike Delete, a failure here is logged, rolled back and then rethrown
                        // to the caller.
                        Logger.LogError(ex, "Unable to update report context.");
                        transaction?.Rollback();
                        throw;
                    }
                }
            }
        }

        /// <inheritdoc />
        public override string GetTranslation(string context, int revision, string i18N, string language)
        {
            // Candidates share the context and i18N key and have a revision at or below the
            // requested one.
            var reportTranslations = _objectSpace.GetCollection<ReportTranslation>(
                _objectSpace.GetExpression<ReportTranslation>("Context", context) + " AND " +
                _objectSpace.GetExpression<ReportTranslation>("I18N", i18N) + " AND " +
                _objectSpace.GetExpression<ReportTranslation>("Revision", revision, ComparisonOperators.LessThanEqual));

            // With no candidate the i18N key itself is returned as the text.
            if (!reportTranslations.Any()) return i18N;

            //get max revision
            int highestRevision = reportTranslations.Max(reportTranslation => reportTranslation.Revision);
            // Example: requesting revision 5 when rows exist at revisions 2, 4 and 7 keeps 2 and
            // 4, so the first row at revision 4 is chosen.
            var maxRevisionTranslation = reportTranslations.FirstOrDefault(reportTranslation => reportTranslation.Revision == highestRevision);

            // The language code is matched case-insensitively to a public property, so "de" reads
            // a property named De; a missing property or a null value falls back to En, then to
            // the key.
            return (string)maxRevisionTranslation?.GetType().GetProperty(language, BindingFlags.Public | BindingFlags.IgnoreCase | BindingFlags.Instance)?.GetValue(maxRevisionTranslation, null)
                   ?? maxRevisionTranslation?.En
                   ?? i18N;
        }

        public override int GetCurrentRevision(string translationContext)
        {
            var connector = _objectSpace.GetConnector(null);
            // Single quotes are doubled before the value is placed inside the SQL literal, so
            // O'Neil becomes O''Neil; a null context becomes an empty string.
            var escapedContext = (translationContext ?? string.Empty).Replace("'", "''");
            using (var dr = connector.GetDataReader("SELECT DISTINCT [nRevision] FROM [FOUNDATION].[JM_REPORT_TRANSLATION] WHERE [sContext] = '" + escapedContext + "'"))
            {
                var revisions = new List<int>();
                while (dr.Read())
                {
                    revisions.Add(dr.GetInt32(0));
                }

                // DefaultIfEmpty yields 0 when no rows come back, so an unknown context reports
                // revision 0; revisions 1 and 3 give 3.
                return revisions.DefaultIfEmpty().Max();
            }
        }

        public override void Dispose()
        {
            // The object space holds the connection opened in Connect, so disposing it releases
            // that connection.
            _objectSpace?.Dispose();
        }
    }

    public static class ObjectSpaceExtensions
    {
        /// <summary>
        /// Diffs two child collections within one transaction: children matched by key are
        /// rewritten only when their values differ, unmatched old children are deleted, and new
        /// keys are inserted. Example: old keys {A, B} and updated keys {B, C} delete A, update B
        /// when its values changed, and insert C.
        /// </summary>
        public static void UpdateChildren<TEntity, TChild>(this ObjectSpace os, Transaction transaction,
            TEntity old, TEntity updated, Func<TEntity, IEnumerable<TChild>> getChildren,
            IEqualityComparer<TChild> keyComparer, IEqualityComparer<TChild> valueComparer)
        {
            var oldChildren = getChildren(old).ToArray();
            var updatedChildren = getChildren(updated).ToArray();

            foreach (var oldChild in oldChildren)
            {
                bool updateComplete = false;
                // Only the first updated child with the same key counts; the break stops further
                // matches, and updateComplete records that one was found.
                foreach (var updatedChild in updatedChildren.Where(updatedSeverity => keyComparer.Equals(oldChild, updatedSeverity)))
                {
                    updateComplete = true;
                    if (!valueComparer.Equals(oldChild, updatedChild))
                    {
                        os.StartTracking(updatedChild, InitialState.Updated);
                        transaction.PersistChanges(updatedChild);
                    }

                    break;
                }
                if (updateComplete)
                {
                    continue;
                }

                // An old child with no key match is tracked as unchanged, then marked for
                // deletion, so persisting it issues a delete.
                os.StartTracking(oldChild, InitialState.Unchanged);
                os.MarkForDeletion(oldChild);
                transaction.PersistChanges(oldChild);
            }

            foreach (var newChild in updatedChildren)
            {
                // Keys are compared with keyComparer, not reference equality, so an updated child
                // whose key already existed is never inserted twice.
                if (!oldChildren.Contains(newChild, keyComparer))
                {
                    os.StartTracking(newChild, InitialState.Inserted);
                    transaction.PersistChanges(newChild);
                }
            }
        }

        private static string GetEntityAlias<T>(string propertyName)
        {
            // Prefixes the property with the entity type's name, so
            // GetEntityAlias<ReportContext>("JobId") gives "ReportContext.JobId".
            return typeof(T).Name + "." + propertyName;
        }

        public static string GetExpression<T>(this ObjectSpace os, string propertyName, object value, ComparisonOperators comparison = ComparisonOperators.Equals)
        {
            // Builds one comparison through the object space's QueryHelper, equality by default;
            // callers combine several of these with " AND " to form a filter.
            return os.QueryHelper.GetExpression(GetEntityAlias<T>(propertyName), value, comparison);
        }
    }
}
