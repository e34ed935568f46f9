/*
 * Loads rows into a Postgres table through Npgsql's binary COPY. Column mappings are collected
 * first. WriteToServer then reads the destination table's schema once, resolves each mapping to an
 * exact column name and type, and builds the COPY statement that every batch reuses. Rows are
 * streamed from an IDataReader in batches of BatchSize, one binary import per batch, and progress
 * is reported through OnRowsCopied. Afterwards the identity column is restarted above the highest
 * stored value, because values copied explicitly into it do not advance its sequence.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using Npgsql;
using NpgsqlTypes;

namespace Zalvavia.Data.Providers.Postgres
{
    public class PostgresBulkCopy : DbBulkCopy
    {
        /// <summary>
        /// PrepareColumnMapping edits these entries in place to fill in destination names and
        /// types, so the list must be complete before WriteToServer starts.
        /// </summary>
        readonly List<PostgresBulkCopyColumnMapping> _columnMappings = new List<PostgresBulkCopyColumnMapping>();
        /// <summary>
        /// Set by PrepareColumnMapping and read by every batch; it matches only the mappings
        /// present when it was built.
        /// </summary>
        string _copyStatement;


        public PostgresBulkCopy()
        {
            // Gives ToQE access to the Postgres dialect for quoting table and column names.
            ProviderFactory = new PostgresExtProviderFactory();
        }

        public override void AddColumnMapping(string sourceColumn, string destinationColumn)
        {
            _columnMappings.Add(new PostgresBulkCopyColumnMapping(sourceColumn, destinationColumn));
        }

        public override void AddColumnMapping(int sourceOrdinal, string destinationColumn)
        {
            _columnMappings.Add(new PostgresBulkCopyColumnMapping(sourceOrdinal, destinationColumn));
        }

        public override void AddColumnMapping(string sourceColumn, int destinationOrdinal)
        {
            _columnMappings.Add(new PostgresBulkCopyColumnMapping(sourceColumn, destinationOrdinal));
        }

        public override void AddColumnMapping(int sourceOrdinal, int destinationOrdinal)
        {
            _columnMappings.Add(new PostgresBulkCopyColumnMapping(sourceOrdinal, destinationOrdinal));
        }

        public override void ClearColumnMappings()
        {
            _columnMappings.Clear();
        }

        /// <summary>
        /// Uses its own connection unless ExternalTransaction is set. With its own connection it
        /// uses one transaction for the whole load, or one per batch when TransactionPerBatch is
        /// set. The identity column is realigned afterwards whether the load succeeds or fails,
        /// except after a database error inside an external transaction.
        /// </summary>
        public override void WriteToServer(IDataReader reader)
        {
            // Runs before any connection is opened, so a rejected configuration touches no
            // database.
            CheckParameters();

            NpgsqlTransaction? transaction = null;
            NpgsqlConnection? connection = null;
            // Stays true unless the catch below clears it; the finally block reads it after the
            // connection is disposed.
            var realign = true;

            try
            {
                if (ExternalTransaction is null)
                {
                    // A dedicated connection owned and disposed by this method; the schema query,
                    // the COPY batches and the transaction all run on it.
                    connection = new NpgsqlConnection
                    {
                        ConnectionString = ConnectionString
                    };

                    connection.Open();

                    var command = connection.CreateCommand();
                    command.CommandTimeout = BulkCopyTimeout;
                    // Must run before the first batch because it sets _copyStatement and the
                    // column types that WriteBatch uses.
                    PrepareColumnMapping(command);

                    if (!TransactionPerBatch)
                    {
                        // One transaction covers the whole load; with TransactionPerBatch it stays
                        // null and WriteBatch opens one per batch on the connection passed in.
                        transaction = connection.BeginTransaction();
                    }
                }
                else
                {
                    var command = (NpgsqlCommand)ExternalTransaction.Connection!.CreateCommand();
                    // The schema query uses the caller's connection and joins the caller's
                    // transaction; that connection is not disposed here.
                    command.Transaction = (NpgsqlTransaction)ExternalTransaction;
                    command.CommandTimeout = BulkCopyTimeout;
                    PrepareColumnMapping(command);
                }

                long total = 0;
                long lastRowsCopied = 0;
                // Each call writes up to BatchSize rows and returns false once the reader runs
                // dry. With an external transaction no connection is passed, and every batch runs
                // inside that transaction.
                while (WriteBatch(ExternalTransaction is null ? connection : null, ExternalTransaction is null ? transaction : (NpgsqlTransaction)ExternalTransaction, reader))
                {
                    // Only batches that returned true are counted, so the total grows in steps of
                    // BatchSize and the final partial batch is not added. Example: 2500 rows with
                    // BatchSize 1000 and NotifyAfter 1500 give totals of 1000 and 2000 and a
                    // single notification at 2000.
                    total += BatchSize;
                    if (total - lastRowsCopied >= NotifyAfter)
                    {
                        var e = new DbRowCopyEventArgs(false, total);
                        OnRowsCopied(e);
                        lastRowsCopied = total;

                        if (e.Abort)
                        {
                            // A handler that sets Abort stops the load. The exception reaches the
                            // catch below, which rolls back the whole-load transaction and still
                            // lets the identity column be realigned.
                            throw new OperationCanceledException();
                        }
                    }
                }

                transaction?.Commit();
                // Cleared once committed; if Commit itself throws, the transaction is still set
                // and the catch block rolls it back.
                transaction = null;
            }
            catch (Exception e)
            {
                // Only the whole-load transaction is rolled back here; per-batch transactions are
                // handled in WriteBatch, and an external one is left to its owner.
                transaction?.Rollback();
                // An external transaction that a database error aborted is rolled back by its
                // owner, so nothing is realigned in it and the load's own error is thrown.
                realign = ExternalTransaction is null || e is OperationCanceledException;
                throw;
            }
            finally
            {
                // The connection is disposed before realignment, which opens a connection of its
                // own when there is no external transaction.
                connection?.Dispose();
                if (realign) RealignIdentityColumn();
            }
        }

        /// <summary>
        /// Copies the instance fields of T named by the source columns (as the Oracle loader does),
        /// read through a table of those columns.
        /// </summary>
        public override void WriteToServer<T>(T[] objects)
        {
            // The source names of the current mappings choose which fields of T become reader
            // columns.
            using var reader = ReadFields(objects, _columnMappings.Select(m => m.SourceColumn));
            WriteToServer(reader);
        }

        bool WriteBatch(NpgsqlConnection? connection, NpgsqlTransaction? outerTransaction, IDataReader reader)
        {
            NpgsqlTransaction? transaction = null;
            try
            {
                bool hasMore;
                if (TransactionPerBatch)
                {
                    // Begun on the connection passed in, so this path needs the method's own
                    // connection; the batch either commits as a whole or is rolled back.
                    transaction = connection!.BeginTransaction();
                    hasMore = WriteBatch(transaction, reader);
                }
                else
                {
                    hasMore = WriteBatch(outerTransaction, reader);
                }

                transaction?.Commit();
                transaction = null;

                return hasMore;
            }
            catch (Exception ex)
            {
                transaction?.Rollback();
                // Wraps any failure with the destination table name; the inner exception keeps the
                // column-level message from the writer below.
                throw new Exception(
                    "Write buffer to server failed for '" + DestinationTableName + "'.",
                    ex);
            }
        }

        bool WriteBatch(NpgsqlTransaction? transaction, IDataReader reader)
        {
            // Starts the COPY statement built by PrepareColumnMapping on the transaction's
            // connection. Leaving through an exception disposes the importer without Complete,
            // which Npgsql treats as cancelling the import.
            using var writer = transaction!.Connection!.BeginBinaryImport(_copyStatement);

            for (var i = 0; i < BatchSize; i++)
            {
                // Running out of rows finishes the import with the rows written so far, possibly
                // none, and tells the caller to stop. Example: 2000 rows with BatchSize 1000 take
                // three calls, and the third imports zero rows.
                if (!reader.Read())
                {
                    writer.Complete();
                    writer.Close();
                    return false;
                }

                writer.StartRow();

                // Values are written in mapping order, which is the column order listed in the
                // COPY statement.
                foreach (var columnMapping in _columnMappings)
                {
                    var sourceOrdinal = columnMapping.SourceOrdinal;
                    try
                    {
                        // A non-negative ordinal takes precedence; otherwise the column is looked
                        // up by its source name.
                        var val = sourceOrdinal >= 0
                            ? reader[sourceOrdinal]
                            : reader[columnMapping.SourceColumn];

                        if (val is null || val is DBNull)
                        {
                            writer.WriteNull();
                        }
                        else if (columnMapping.DbType == NpgsqlDbType.Xml)
                        {
                            XDocument parsed;
                            try
                            {
                                parsed = XDocument.Parse(val.ToString());
                                // Namespace declarations are stripped from every element before
                                // the document is written back as text. Input that fails to parse
                                // or write is stored as NULL instead of stopping the load.
                                parsed.Descendants().Attributes().Where(a => a.IsNamespaceDeclaration).Remove();
                                writer.Write(parsed.ToString());
                            }
                            catch
                            {
                                writer.WriteNull();
                            }
                        }
                        else if (val is string s)
                        {
                            // Embedded NUL characters are removed because Postgres text values
                            // cannot contain the zero byte.
                            writer.Write(s.Replace("\0", string.Empty), columnMapping.DbType);
                        }
                        else
                        {
                            // The type resolved from the destination schema tells Npgsql how to
                            // encode the value; a mismatch throws and is reported with the column
                            // name.
                            writer.Write(val, columnMapping.DbType);
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(
                            "Error writing column '" + columnMapping.DestinationColumn + "'.",
                            ex);
                    }
                }
            }

            writer.Complete();
            writer.Close();
            return true;
        }

        void PrepareColumnMapping(NpgsqlCommand command)
        {
            IReadOnlyCollection<Npgsql.Schema.NpgsqlDbColumn> destinationColumns = null;

            try
            {
                // Get destination schema
                command.CommandText = "SELECT * FROM " + ToSPQE(DestinationTableName);
                // SchemaOnly returns column metadata without reading any rows.
                using var reader = command.ExecuteReader(CommandBehavior.SchemaOnly);
                destinationColumns = reader.GetColumnSchema();
            }
            catch (Exception ex)
            {
                throw new Exception(
                    "Unable to retrieve schema of destination table '"
                    + DestinationTableName + "!",
                    ex);
            }

            // The first pass turns destination ordinals into column names, so the second pass can
            // handle every mapping by name.
            foreach (var columnMapping in _columnMappings)
            {
                if (columnMapping.DestinationOrdinal >= 0)
                {
                    var col = destinationColumns.FirstOrDefault(c => c.ColumnOrdinal == columnMapping.DestinationOrdinal);
                    if (col is null)
                    {
                        throw new Exception($"Invalid column mapping! Destination ordinal {columnMapping.DestinationOrdinal} is out of range.");
                    }

                    columnMapping.DestinationColumn = col.ColumnName;
                }
            }

            foreach (var columnMapping in _columnMappings)
            {
                // Names are matched ignoring case and then replaced by the table's own spelling,
                // so a mapping to "ID" finds a column named id and is quoted correctly in COPY.
                var col = destinationColumns.FirstOrDefault(c => columnMapping.DestinationColumn.Equals(c.ColumnName, StringComparison.OrdinalIgnoreCase));
                if (col is null)
                {
                    throw new Exception("Invalid column mapping! Unknown destination column " + columnMapping.DestinationColumn + ".");
                }

                columnMapping.DestinationColumn = col.ColumnName;

                // Columns whose type Npgsql cannot name are written as varchar.
                columnMapping.DbType = col.NpgsqlDbType ?? NpgsqlDbType.Varchar;
            }

            // For table orders in schema sales with mappings to id and name this yields COPY
            // sales.orders (id, name) FROM STDIN (FORMAT BINARY), with each name quoted by the
            // dialect.
            _copyStatement = $"COPY {ToSPQE(DestinationTableName)} ({string.Join(", ", _columnMappings.Select(m => ToQE(m.DestinationColumn)))}) FROM STDIN (FORMAT BINARY)";
        }

        /// <summary>
        /// Postgres does not encounter explicitly specified identity column values so we need to recalculate the appropriate identity index.
        /// </summary>
        void RealignIdentityColumn()
        {
            if (DestinationIdentityColumn is null)
            {
                return;
            }

            try
            {
                // get index from actual table
                using var ownConnection = ExternalTransaction is null ? new NpgsqlConnection(ConnectionString) : null;
                // Without an external transaction a short-lived connection is opened and disposed
                // here. Otherwise the caller's connection and transaction are reused, so the
                // change becomes part of that transaction.
                var connection = ownConnection ?? (NpgsqlConnection)ExternalTransaction!.Connection!;
                ownConnection?.Open();

                int index;
                using (var command = connection.CreateCommand())
                {
                    command.CommandTimeout = BulkCopyTimeout;
                    command.Transaction = (NpgsqlTransaction?)ExternalTransaction;

                    // COALESCE makes an empty table yield 0, so the identity restarts at 1.
                    command.CommandText = "SELECT COALESCE(MAX(" + ToQE(DestinationIdentityColumn) + "), 0) FROM " + ToSPQE(DestinationTableName);
                    index = int.Parse(command.ExecuteScalar().ToString());
                }

                using (var command = connection.CreateCommand())
                {
                    command.CommandTimeout = BulkCopyTimeout;
                    command.Transaction = (NpgsqlTransaction?)ExternalTransaction;

                    // Example: a highest stored value of 42 restarts the identity at 43, so the
                    // next generated key does not collide with copied rows.
                    command.CommandText = $"ALTER TABLE {ToSPQE(DestinationTableName)} ALTER COLUMN {ToQE(DestinationIdentityColumn)} RESTART WITH {index + 1}";
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                // This is thrown from the finally block of WriteToServer, so it replaces any
                // exception the load itself was throwing.
                throw new Exception(
                    $"Failed to realign identity column {DestinationIdentityColumn} of table {DestinationTableName}.",
                    ex);
            }
        }

        /// <summary>
        /// Adds the schema only when DestinationSchemaName is set; otherwise the bare quoted name
        /// is resolved through the connection's search path.
        /// </summary>
        protected string ToSPQE(string entityName) =>
            DestinationSchemaName is null
                ? ToQE(entityName)
                : ToQE(DestinationSchemaName) + "." + ToQE(entityName);

        protected string ToQE(string entityName) => ProviderFactory.Sql.ToQuotedEntity(entityName);
    }
}
