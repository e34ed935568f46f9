/*
 * Loads rows from a data reader into a SQL Server table through SqlBulkCopy. Column mappings added
 * through the AddColumnMapping overloads are kept in a list and handed to each load, and the copy
 * settings inherited from the base class choose the options, the connection and the transaction.
 * Row-count notifications pass through the base class's OnRowsCopied, whose Abort answer stops the
 * load. The typed overload wraps an object array in a reader over the mapped source columns and
 * then takes the same path.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.Data.SqlClient;

namespace Zalvavia.Data.Providers.MsSql
{
    /// <summary>
    /// Bulk copy into SQL Server through SqlBulkCopy.
    /// </summary>
    public class MsSqlBulkCopy : DbBulkCopy
    {
        /// <summary>
        /// Mappings persist across loads until ClearColumnMappings is called; each WriteToServer
        /// adds all of them to its own SqlBulkCopy.
        /// </summary>
        readonly List<SqlBulkCopyColumnMapping> _columnMappings = new List<SqlBulkCopyColumnMapping>();

        public MsSqlBulkCopy()
        {
            ProviderFactory = new MsSqlExtProviderFactory();
        }

        public override void AddColumnMapping(string sourceColumn, string destinationColumn)
        {
            _columnMappings.Add(new SqlBulkCopyColumnMapping(sourceColumn, destinationColumn));
        }

        public override void AddColumnMapping(int sourceOrdinal, string destinationColumn)
        {
            _columnMappings.Add(new SqlBulkCopyColumnMapping(sourceOrdinal, destinationColumn));
        }

        public override void AddColumnMapping(string sourceColumn, int destinationOrdinal)
        {
            _columnMappings.Add(new SqlBulkCopyColumnMapping(sourceColumn, destinationOrdinal));
        }

        public override void AddColumnMapping(int sourceOrdinal, int destinationOrdinal)
        {
            _columnMappings.Add(new SqlBulkCopyColumnMapping(sourceOrdinal, destinationOrdinal));
        }

        public override void ClearColumnMappings()
        {
            _columnMappings.Clear();
        }

        /// <summary>
        /// Uses its own connection unless ExternalTransaction is set. With its own connection it
        /// uses one transaction for the whole load, or one per batch when TransactionPerBatch is
        /// set. Kept identity values move the table's identity on by themselves.
        /// </summary>
        public override void WriteToServer(IDataReader reader)
        {
            CheckParameters();

            // Each flag adds one option: KeepIdentity and TransactionPerBatch set give
            // KeepIdentity | UseInternalTransaction, and all three off give Default.
            var options = (KeepIdentity ? SqlBulkCopyOptions.KeepIdentity : SqlBulkCopyOptions.Default)
                          | (FireTriggers ? SqlBulkCopyOptions.FireTriggers : SqlBulkCopyOptions.Default)
                          | (TransactionPerBatch ? SqlBulkCopyOptions.UseInternalTransaction : SqlBulkCopyOptions.Default);

            // With ExternalTransaction set, no connection is made here and the bulk copy runs on
            // that transaction's connection; otherwise the method opens its own connection and
            // disposes it at the end.
            using var connection = ExternalTransaction is null ? new SqlConnection(ConnectionString) : null;
            connection?.Open();
            var transaction = (SqlTransaction)ExternalTransaction ?? (TransactionPerBatch ? null : connection.BeginTransaction());

            // Without a schema name only the quoted table name is given, so the server resolves it
            // in the login's default schema.
            using var bulkCopy = new SqlBulkCopy(connection ?? transaction.Connection, options, transaction)
            {
                DestinationTableName = (DestinationSchemaName is null ? "" : ProviderFactory.Sql.ToQuotedEntity(DestinationSchemaName) + ".")
                                       + ProviderFactory.Sql.ToQuotedEntity(DestinationTableName),
                BatchSize = BatchSize,
                BulkCopyTimeout = BulkCopyTimeout,
                NotifyAfter = NotifyAfter
            };
            _columnMappings.ForEach(mapping => bulkCopy.ColumnMappings.Add(mapping));
            // Raised each time NotifyAfter rows have been copied; copying the handler's Abort into
            // e.Abort makes SqlBulkCopy stop and throw OperationAbortedException, which is caught
            // below.
            bulkCopy.SqlRowsCopied += (_, e) =>
            {
                var args = new DbRowCopyEventArgs(false, e.RowsCopied);
                OnRowsCopied(args);
                e.Abort = args.Abort;
            };

            try
            {
                bulkCopy.WriteToServer(reader);
            }
            catch (OperationAbortedException)
            {
                // A handler that sets Abort cancels the load, as on the other providers; the
                // whole-load transaction rolls back with its connection.
                throw new OperationCanceledException();
            }

            if (ExternalTransaction is null)
            {
                // An external transaction is left for its owner to commit; in per-batch mode
                // transaction is null, since SqlBulkCopy has already committed each batch.
                transaction?.Commit();
            }
        }

        public override void WriteToServer<T>(T[] objects)
        {
            // The reader is built from the source column names of the mappings added so far, so
            // those mappings decide which fields of the objects are read.
            using var reader = ReadFields(objects, _columnMappings.Select(m => m.SourceColumn));
            WriteToServer(reader);
        }
    }
}
