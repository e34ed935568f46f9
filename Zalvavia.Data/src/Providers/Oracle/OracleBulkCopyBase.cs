/*
 * Coordinates an Oracle bulk load. It reads the destination table's schema, builds one INSERT
 * statement from the column mappings, pulls rows from a source in column-major batches and hands
 * each batch to the provider-specific WriteBufferToServer. A load runs in a fixed order: check
 * settings, disable triggers on a separate connection, then open a connection or use
 * ExternalTransaction. It then prepares the mappings, writes batches with progress notifications,
 * commits, and always re-enables triggers. The mapping objects are shared state:
 * PrepareColumnMapping fills in their destination names, types, sizes and nullability, which the
 * subclass reads when creating parameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace Zalvavia.Data.Providers.Oracle
{
    public abstract class OracleBulkCopyBase : DbBulkCopy
    {
        /// <summary>
        /// Mappings keep the order in which they were added. That order sets the column order of
        /// the insert, of the source buffers and of the command parameters.
        /// </summary>
        private readonly List<OracleBulkCopyColumnMapping> _columnMappings =
            new List<OracleBulkCopyColumnMapping>();

        private string _insertStatement;

        protected OracleBulkCopyBase(DbExtProviderFactory providerFactory)
        {
            this.ProviderFactory = providerFactory;
        }

        public List<OracleBulkCopyColumnMapping> ColumnMappings
        {
            get { return this._columnMappings; }
        }

        protected string InsertStatement
        {
            get { return this._insertStatement; }
            private set { this._insertStatement = value; }
        }

        /// <summary>
        /// True only when KeepIdentity is set and the identity column, trigger and sequence names
        /// are all given. It switches trigger handling to the single identity trigger and turns on
        /// resynchronizing the sequence afterwards.
        /// </summary>
        private bool ProcessIdentityColumn
        {
            get { return this.KeepIdentity && this.DestinationIdentityColumn != null && this.DestinationIdentityTrigger != null && this.DestinationIdentitySequence != null; }
        }

        public override void AddColumnMapping(string sourceColumn, string destinationColumn)
        {
            this.ColumnMappings.Add(new OracleBulkCopyColumnMapping(sourceColumn, destinationColumn));
        }

        public override void AddColumnMapping(int sourceOrdinal, string destinationColumn)
        {
            this.ColumnMappings.Add(new OracleBulkCopyColumnMapping(sourceOrdinal, destinationColumn));
        }

        public override void AddColumnMapping(string sourceColumn, int destinationOrdinal)
        {
            this.ColumnMappings.Add(new OracleBulkCopyColumnMapping(sourceColumn, destinationOrdinal));
        }

        public override void AddColumnMapping(int sourceOrdinal, int destinationOrdinal)
        {
            this.ColumnMappings.Add(new OracleBulkCopyColumnMapping(sourceOrdinal, destinationOrdinal));
        }

        public override void ClearColumnMappings()
        {
            this.ColumnMappings.Clear();
        }

        #region WriteToServer

        public override void WriteToServer<T>(T[] objects)
        {
            // The mappings are copied into an array, but the mapping objects themselves are
            // shared. The values PrepareColumnMapping later writes into them are the ones the
            // subclass sees.
            this.WriteToServer(new OracleBulkCopyObjectSource<T>(this.ColumnMappings.ToArray(), this.BatchSize, objects));
        }

        public override void WriteToServer(IDataReader reader)
        {
            this.WriteToServer(new OracleBulkCopyReaderSource(this.ColumnMappings.ToArray(), this.BatchSize, reader));
        }

        /// <summary>
        /// The source is built before this runs, so a reader source has already checked its source
        /// columns and ordinals.
        /// </summary>
        private void WriteToServer(OracleBulkCopySource source)
        {
            this.CheckParameters();

            IDbTransaction txOuter = null;
            IDbConnection connection = null;

            try
            {
                // Triggers are disabled before any row is written and re-enabled in the finally
                // block, whether the load succeeds, fails or is aborted.
                this.DisableDestinationTableTriggers();

                if (this.ExternalTransaction == null)
                {
                    connection = this.ProviderFactory.CreateConnection();
                    connection.ConnectionString = this.ConnectionString;
                    connection.Open();

                    // InsertStatement is built here, before the first batch, because
                    // WriteBufferToServer executes it.
                    this.PrepareColumnMapping(connection.CreateCommand());

                    // With TransactionPerBatch, no outer transaction is opened and WriteBatch
                    // commits each batch on its own, so batches already written stay committed if
                    // a later one fails. Otherwise all batches share txOuter and are rolled back
                    // together.
                    if (!this.TransactionPerBatch) txOuter = connection.BeginTransaction();
                }
                else
                {
                    var command = this.ExternalTransaction.Connection.CreateCommand();
                    command.Transaction = this.ExternalTransaction;

                    this.PrepareColumnMapping(command);
                }

                long rowsCopied = 0;
                long rowsNotified = 0;

                // BeginFillBuffer allocates a new set of arrays and EndFillBuffer fills it,
                // returning false once the source yields no rows.
                source.BeginFillBuffer();

                while (source.EndFillBuffer())
                {
                    object[][] buffer = source.Buffer;
                    int size = source.BufferSize;

                    // The next buffer is allocated before the write, so the arrays captured in
                    // buffer stay untouched while they are sent.
                    source.BeginFillBuffer();

                    // write buffer to server
                    if (this.ExternalTransaction == null)
                        this.WriteBatch(connection, txOuter, buffer, size);
                    else
                        this.WriteBatch(null, this.ExternalTransaction, buffer, size);

                    rowsCopied += size;

                    // notify rows copied
                    if (rowsCopied - rowsNotified >= this.NotifyAfter)
                    {
                        DbRowCopyEventArgs args = new DbRowCopyEventArgs(false, rowsCopied);
                        // If the handler sets Abort, an OperationCanceledException is thrown,
                        // which rolls back txOuter in the catch block below.
                        this.OnRowsCopied(args);
                        rowsNotified = rowsCopied;
                        // check for abort
                        if (args.Abort) throw new OperationCanceledException();
                    }
                }

                if (txOuter != null)
                {
                    txOuter.Commit();
                    txOuter = null;
                }
            }
            catch
            {
                // Only the outer transaction is rolled back here; an external transaction is left
                // to its owner.
                if (txOuter != null) txOuter.Rollback();
                throw;
            }
            finally
            {
                if (connection != null) connection.Dispose();

                this.EnableDestinationTableTriggers();
            }
        }

        /// <summary>
        /// connection is used only to begin a per-batch transaction; outerTransaction is used
        /// otherwise. Any failure rolls back the per-batch transaction and is rethrown wrapped,
        /// with the original exception as the inner exception.
        /// </summary>
        private void WriteBatch(IDbConnection connection, IDbTransaction outerTransaction,
                                object[][] columnBuffer, int numRows)
        {
            IDbTransaction txInner = null;
            try
            {
                if (this.TransactionPerBatch)
                {
                    txInner = connection.BeginTransaction();
                    this.WriteBufferToServer(txInner, columnBuffer, numRows);
                }
                else
                {
                    this.WriteBufferToServer(outerTransaction, columnBuffer, numRows);
                }

                if (txInner != null)
                {
                    txInner.Commit();
                    txInner = null;
                }
            }
            catch (Exception e)
            {
                if (txInner != null)
                {
                    txInner.Rollback();
                    txInner = null;
                }

                throw new Exception("Write buffer to server failed!", e);
            }
        }

        protected abstract void WriteBufferToServer(IDbTransaction transaction, object[][] columnBuffer, int numRows);

        #endregion

        protected abstract DbParameter CreateParameter(OracleBulkCopyColumnMapping columnMapping, object value);

        protected bool IsLob(OracleBulkCopyColumnMapping columnMapping)
        {
            return this.IsBlob(columnMapping) || this.IsClob(columnMapping);
        }

        protected abstract bool IsClob(OracleBulkCopyColumnMapping columnMapping);

        protected abstract bool IsBlob(OracleBulkCopyColumnMapping columnMapping);

        /// <summary>
        /// Builds InsertStatement from the destination schema. The schema table is first keyed by
        /// ColumnOrdinal to turn ordinal mappings into names. It is then re-keyed by ColumnName to
        /// look up each mapping's ProviderType, ColumnSize and AllowDBNull.
        /// </summary>
        private void PrepareColumnMapping(IDbCommand command)
        {
            DataTable schemaTable;

            try
            {
                command.CommandText = "SELECT * FROM " + this.ToSPQE(this.DestinationTableName);
                command.CommandTimeout = this.BulkCopyTimeout;

                using (IDataReader reader = command.ExecuteReader(CommandBehavior.SchemaOnly))
                {
                    schemaTable = reader.GetSchemaTable();
                }
            }
            catch (Exception e)
            {
                throw new Exception("Unable to retrieve schema of destination table '" + this.DestinationTableName + "!", e);
            }

            schemaTable.PrimaryKey = new DataColumn[] { schemaTable.Columns["ColumnOrdinal"] };

            foreach (OracleBulkCopyColumnMapping mapping in this.ColumnMappings)
            {
                // A negative DestinationOrdinal marks a mapping given by name. An ordinal equal to
                // or above the column count is rejected; for a three-column table, ordinal 3
                // throws.
                if (mapping.DestinationOrdinal >= 0)
                {
                    if (mapping.DestinationOrdinal >= schemaTable.Rows.Count)
                    {
                        throw new Exception($"Invalid column mapping! Destination ordinal {mapping.DestinationOrdinal} is out of range.");
                    }

                    mapping.DestinationColumn = schemaTable.Rows.Find(mapping.DestinationOrdinal)["ColumnName"].ToString();
                }
            }

            schemaTable.PrimaryKey = new DataColumn[] { schemaTable.Columns["ColumnName"] };

            foreach (OracleBulkCopyColumnMapping mapping in this.ColumnMappings)
            {
                try
                {
                    // Find returns null for an unknown name, so the indexer below fails. That
                    // failure is reported as a missing destination column, and so are failed
                    // casts.
                    DataRow schemaRow = schemaTable.Rows.Find(mapping.DestinationColumn);
                    mapping.ParameterType = (int)schemaRow["ProviderType"];
                    mapping.ParameterSize = (int)schemaRow["ColumnSize"];
                    mapping.ParameterNullable = (bool)schemaRow["AllowDBNull"];
                }
                catch (Exception e)
                {
                    throw new Exception("Invalid column mapping! Destination column '" + mapping.DestinationColumn +
                                        "' not found.", e);
                }
            }

            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("INSERT /*+ APPEND */ INTO {0} (", this.ToSPQE(this.DestinationTableName));
            sb.Append(String.Join(", ", this._columnMappings.Select(m => m.DestinationColumn).ToArray()));
            sb.Append(") VALUES (");
            sb.Append(String.Join(", ", this._columnMappings.Select(this.GetSqlDestinationColumnName).ToArray()));
            sb.Append(")");

            if (this._columnMappings.Any(this.IsLob))
            {
                sb.Append(" RETURNING ");
                sb.Append(String.Join(", ", this._columnMappings.Where(this.IsLob).Select(m => m.DestinationColumn).ToArray()));
                sb.Append(" INTO ");
                sb.Append(String.Join(", ", this._columnMappings.Where(this.IsLob).Select(m => ":" + m.DestinationColumn).ToArray()));
            }

            this.InsertStatement = sb.ToString();
        }

        /// <summary>
        /// LOB columns are inserted as empty LOBs so that their locators can be returned and
        /// written afterwards. Every other column binds to a placeholder named after the
        /// destination column.
        /// </summary>
        private string GetSqlDestinationColumnName(OracleBulkCopyColumnMapping columnMapping)
        {
            if (this.IsBlob(columnMapping))
            {
                return "EMPTY_BLOB()";
            }
            
            if (this.IsClob(columnMapping))
            {
                return "EMPTY_CLOB()";
            }

            return ":" + columnMapping.DestinationColumn;
        }

        protected override void CheckParameters()
        {
            base.CheckParameters();

            // Trigger handling opens its own connections with ConnectionString, even when
            // ExternalTransaction is used, so it must be set whenever triggers are disabled.
            if (this.ProcessIdentityColumn || (!this.FireTriggers))
            {
                if (this.ConnectionString == null)
                {
                    throw new ArgumentException("ConnectionString must be set in order to preserve identity column or to disable insert triggers.");
                }
            }
        }

        private void DisableDestinationTableTriggers()
        {
            // Nothing is done when triggers fire normally and the identity column is not
            // preserved. With FireTriggers off, every trigger of the table is disabled; with it
            // on, only the identity trigger is disabled, so supplied identity values are kept.
            if (this.FireTriggers && !this.ProcessIdentityColumn) return;

            try
            {
                using (DbConnection conn = this.ProviderFactory.CreateConnection())
                {
                    conn.ConnectionString = this.ConnectionString;
                    conn.Open();

                    using (DbCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = !this.FireTriggers
                                             ? "ALTER TABLE " + this.ToSPQE(this.DestinationTableName) + " DISABLE ALL TRIGGERS"
                                             : "ALTER TRIGGER " + this.ToSPQE(this.DestinationIdentityTrigger) + " DISABLE";
                        cmd.CommandTimeout = this.BulkCopyTimeout;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error: Cannot disable triggers on destination table", e);
            }
        }

        private void EnableDestinationTableTriggers()
        {
            if (this.FireTriggers && !this.ProcessIdentityColumn) return;

            try
            {
                using (DbConnection conn = this.ProviderFactory.CreateConnection())
                {
                    conn.ConnectionString = this.ConnectionString;
                    conn.Open();

                    using (DbCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandTimeout = this.BulkCopyTimeout;

                        if (this.ProcessIdentityColumn)
                        {
                            // The highest identity value is read through ExternalTransaction when
                            // there is one, since rows it has not yet committed are visible only
                            // on its connection.
                            cmd.CommandText = "SELECT COALESCE(MAX(" + this.ToQE(this.DestinationIdentityColumn) + "), 0) FROM " + this.ToSPQE(this.DestinationTableName);
                            long last;
                            if (this.ExternalTransaction == null)
                            {
                                last = long.Parse(cmd.ExecuteScalar().ToString());
                            }
                            else
                            {
                                using (IDbCommand txCmd = this.ExternalTransaction.Connection.CreateCommand())
                                {
                                    txCmd.Transaction = this.ExternalTransaction;
                                    txCmd.CommandText = cmd.CommandText;
                                    txCmd.CommandTimeout = this.BulkCopyTimeout;
                                    last = long.Parse(txCmd.ExecuteScalar().ToString());
                                }
                            }

                            if (last > 0)
                            {
                                long current = 0;

                                // sequence may be unusable until nextval has been called after insert trigger is enabled
                                try
                                {
                                    // CURRVAL fails on a session that has not yet called NEXTVAL,
                                    // as on this new connection. The error is swallowed and
                                    // current stays 0.
                                    cmd.CommandText = "SELECT " + this.ToSPQE(this.DestinationIdentitySequence) + ".CURRVAL FROM DUAL";
                                    current = long.Parse(cmd.ExecuteScalar().ToString());
                                }
                                catch { /* just ignore this exception */ }

                                // Advances the sequence by the gap in a single NEXTVAL, then
                                // restores a step of 1. Example: last 500 and current 0 set
                                // INCREMENT BY 500, call NEXTVAL once, then set INCREMENT BY 1.
                                if (current < last)
                                {
                                    cmd.CommandText = $@"ALTER SEQUENCE {this.ToSPQE(this.DestinationIdentitySequence)} INCREMENT BY {last - current}";
                                    cmd.ExecuteNonQuery();

                                    cmd.CommandText = "SELECT " + this.ToSPQE(this.DestinationIdentitySequence) + ".NEXTVAL FROM DUAL";
                                    cmd.ExecuteScalar();

                                    cmd.CommandText = "ALTER SEQUENCE " + this.ToSPQE(this.DestinationIdentitySequence) + " INCREMENT BY 1";
                                    cmd.ExecuteNonQuery();
                                }
                            }
                        }

                        // Re-enables whatever DisableDestinationTableTriggers disabled: all
                        // triggers when FireTriggers is off, otherwise only the identity trigger.
                        cmd.CommandText = !this.FireTriggers
                                             ? "ALTER TABLE " + this.ToSPQE(this.DestinationTableName) + " ENABLE ALL TRIGGERS"
                                             : "ALTER TRIGGER " + this.ToSPQE(this.DestinationIdentityTrigger) + " ENABLE";
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error: Cannot enable triggers on destination table", e);
            }
        }

        /// <summary>
        /// Prefixes the quoted entity with the quoted DestinationSchemaName when one is set;
        /// otherwise returns only the quoted entity. ToQE hands the quoting to the provider's SQL
        /// dialect.
        /// </summary>
        protected string ToSPQE(string entityName)
        {
            if (this.DestinationSchemaName != null) return this.ToQE(this.DestinationSchemaName) + "." + this.ToQE(entityName);

            return this.ToQE(entityName);
        }

        protected string ToQE(string entityName)
        {
            return this.ProviderFactory.Sql.ToQuotedEntity(entityName);
        }
    }
}
