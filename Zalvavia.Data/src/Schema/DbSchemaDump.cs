/*
 * Writes a database schema and its table rows into a dump archive, and restores such an archive
 * into a database. Dump stores the serialized schema as a tagged meta entry, records the schema
 * version on the archive, then streams each non-temporary table through a data reader into the
 * archive. Restore widens string column lengths from the archived data, creates the tables,
 * bulk-copies the chosen non-empty entries, then creates the remaining schema objects and writes
 * the version. Both paths report through one shared progress-state object, and a handler that sets
 * Abort on it cancels the run. Open reads an existing archive, while Dump creates a new archive
 * file and holds it.
 */
using Zalvavia.Data.Schema;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.IO;

namespace Zalvavia.Data.Schema
{
    public class DbSchemaDump : IDisposable
    {
        /// <summary>
        /// The same instance is passed to every Progress handler and keeps its field values between
        /// calls. Its Abort flag is how a handler stops a dump or restore.
        /// </summary>
        private DbSchemaDumpEventArgs _ProgressState;
        private DbDumpArchive _archive;

        public event EventHandler<DbSchemaDumpEventArgs> Progress;

        /// <summary>
        /// Passed as NotifyAfter to the archive and to each bulk copy, but only when Progress
        /// already has subscribers at that point. The constructor sets it to 1000.
        /// </summary>
        public int DumpFileNotifyAfter { get; set; }
        /// <summary>
        /// When true, a table whose bulk copy fails is reported as an Error action and the restore
        /// goes on with the next table. Cancellation is rethrown either way.
        /// </summary>
        public bool ContinueOnError { get; set; }
        /// <summary>
        /// A new instance that has not yet dumped or opened anything returns an empty dictionary
        /// here.
        /// </summary>
        public Dictionary<string, long> Entries { get { return _archive?.Entries ?? new Dictionary<string, long>(); } }
        /// <summary>
        /// Unlike Entries, this has no null check and throws when no archive is held.
        /// </summary>
        public Version SchemaVersion { get { return _archive.DataVersion; } }
        public bool IncludesSchema { get { return _archive?.MetaEntries.Any(e => e.Value == (uint)MetaEntryTag.Schema) ?? false; } }

        public DbSchemaDump() 
        {
            DumpFileNotifyAfter = 1000;
            _ProgressState = new DbSchemaDumpEventArgs();
        }

        private DbSchemaDump(DbDumpArchive archive)
            : this()
        {
            _archive = archive;
        }

        public static DbSchemaDump Open(Stream stream)
        {
            return new DbSchemaDump(DbDumpArchive.Open(stream));
        }

        public static DbSchemaDump Open(string filename)
        {
            return new DbSchemaDump(DbDumpArchive.Open(filename));
        }

        /// <summary>
        /// Tag stored with the schema meta entry. AddSchema writes it, and IncludesSchema and
        /// GetSchema search for it.
        /// </summary>
        private enum MetaEntryTag
        {
            Schema = 2
        }

        private void AddSchema(DbSchema schema)
        {
            var chunk = DbFileChunk.Create();
            schema.Serialize(chunk.DataStream);
            _archive.WriteMetaData(schema.Name, (uint)MetaEntryTag.Schema, chunk);
        }


        public DbSchema GetSchema()
        {
            if (!IncludesSchema) return null;

            // If several entries carry the schema tag, the first one is read.
            var entryName = _archive.MetaEntries.First(e => e.Value == (uint)MetaEntryTag.Schema).Key;
            return DbSchema.Deserialize((_archive.ReadMetaData(entryName)).DataStream);
        }

        public void Dump(string filename, ConnectionStringSettings css, string schemName)
        {
            // Builds the schema from the live database before dumping it.
            Dump(filename, css, DbSchema.Create(css, schemName, ZalvaviaSchema.Specifics));
        }

        public void Dump(string filename, ConnectionStringSettings css, DbSchema schema)
        {
            // The archive's entry list has the schema name first, then every table name, including
            // temporary tables.
            _archive = DbDumpArchive.Create(filename, new[] { schema.Name }.Concat(schema.Tables.Keys));
            _ProgressState = new DbSchemaDumpEventArgs();

            AddSchema(schema);

            _archive.DataVersion = schema.SchemaVersion;

            // Subscribers added after this check get no row-count events from the archive during
            // this dump.
            if (Progress != null)
            {
                _archive.Progress += new EventHandler<DbRowCopyEventArgs>(DumpFileProgress);
                _archive.NotifyAfter = DumpFileNotifyAfter;
            }

            var tableId = 1;
            using (var db = new DbConnector(css))
            {				
                foreach (var table in schema.Tables.Values.Where(t => !t.IsTemporary))
                {
                    // The total counts all tables, including temporary ones, so Current can stay
                    // below Total. With 5 tables, 1 of them temporary, the last report is 4 of 5.
                    SetDumpProgress(DbDumpAction.CreateDump, table.Name, tableId++, schema.Tables.Keys.Count);

                     using (var reader = db.GetDataReader(String.Format("SELECT * FROM [{0}].[{1}]", schema.Name, table.Name)))
                    {
                        _archive.Write(table.Name, reader);					
                        reader.Close();
                    }										
                }
            }
        }

        /// <summary>
        /// A null selectedEntries restores every entry. Names are matched ignoring case.
        /// </summary>
        public void Restore(ConnectionStringSettings css, DbSchema schema, IEnumerable<string> selectedEntries=null, bool transactionPerBatch = false)
        {
            if (schema.Provider != css.Provider())
                throw new Exception("Dump can only be restored to " + schema.Provider.ToString());

            _ProgressState = new DbSchemaDumpEventArgs();

            var cnnHelper = new DbConnector(css);
            
            // Pre-pass that opens each entry and reads only its first row, then compares the
            // archived string column lengths with the schema before any table is created.
            foreach(var entry in _archive.Entries.Keys) {
                using(var reader = _archive.GetReader(entry)) 
                {
                    if(reader.Read()) {
                        for(int c = 0; c < reader.FieldCount; c++) {
                            var columnName = reader.GetName(c);
                            if(schema.Tables.ContainsKey(entry) && schema.Tables[entry].Columns.ContainsKey(columnName)) {
                                var col = schema.Tables[entry].Columns[columnName];
                                if(col.CLRType == typeof(string) && col.Length > 0) {
                                    int maxLength = reader.GetDataTypeLength(c);
                                    // A schema length of 50 with an archived length of 80 becomes
                                    // 80. If the archived length is above the provider's maximum
                                    // for character types, 50 is kept.
                                    if(maxLength > col.Length && maxLength <= cnnHelper.ProviderFactory.Sql.MaxCharTypeLength) {
                                        col.Length = maxLength; // If a CHAR was longer that expected result will be truncated!
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Only tables are created here. Keys, indexes, triggers and the other objects come
            // after the data has been loaded.
            RunStatementBlocks(css, DbDumpAction.PrepareSchema, schema.GetCreateStatementBlocks(DbSchemaObjectType.Table));

            // Entries that have no table in the schema, or that hold zero rows, are skipped.
            var restoreTables = _archive.Entries.Keys.Where(t => schema.Tables.ContainsKey(t) && _archive.Entries[t] > 0 && (selectedEntries == null || selectedEntries.Any(e => t.Equals(e, StringComparison.OrdinalIgnoreCase)))).ToArray();
            int tableId = 1;
            foreach (var table in restoreTables)
            {
                SetDumpProgress(DbDumpAction.RestoreDump, table, tableId++, restoreTables.Length);

                using (var reader = _archive.GetReader(table))
                {
                    var bulkCopy = cnnHelper.ProviderFactory.CreateBulkCopy();
                    bulkCopy.TransactionPerBatch = transactionPerBatch;
                    bulkCopy.ConnectionString = css.ConnectionString;
                    bulkCopy.DestinationSchemaName = schema.Name;
                    bulkCopy.DestinationTableName = table;
                    // One bulk copy is made per table, and triggers are not fired while rows are
                    // inserted.
                    bulkCopy.FireTriggers = false;

                    // Only columns present in both the archive and the schema are mapped.
                    for (int f = 0; f < reader.FieldCount; f++)
                    {
                        var columnName = reader.GetName(f);
                        if (schema.Tables[table].Columns.ContainsKey(columnName))
                            bulkCopy.AddColumnMapping(columnName, schema.Tables[table].Columns[columnName].Name);
                    }

                    // KeepIdentity keeps the archived identity values instead of generating new
                    // ones.
                    if (schema.Tables[table].HasIdentityColumn)
                    {
                        bulkCopy.KeepIdentity = true;
                        bulkCopy.DestinationIdentityColumn = schema.Tables[table].IdentityColumn.Name;
                        bulkCopy.DestinationIdentitySequence = schema.Tables[table].IdentitySequenceName;
                        bulkCopy.DestinationIdentityTrigger = schema.Tables[table].IdentityTriggerName;
                    }

                    if (Progress != null)
                    {
                        bulkCopy.RowsCopied += new EventHandler<DbRowCopyEventArgs>(DumpFileProgress);
                        bulkCopy.NotifyAfter = DumpFileNotifyAfter;
                    }
                    try
                    {
                        bulkCopy.WriteToServer(reader);
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        if (ContinueOnError)
                        {
                            // The error message goes in Item with zero counts. If a handler sets
                            // Abort, this call throws OperationCanceledException instead of
                            // continuing.
                            SetDumpProgress(DbDumpAction.Error, (ex.InnerException ?? ex).Message, 0, 0);
                            continue;
                        }
                        else
                            throw ex;
                    }
                    // A final report for the table with its archived row count. A table skipped
                    // after an error gets no such report.
                    DumpFileProgress(this, new DbRowCopyEventArgs(_archive.Entries[table]));
                }
            }


            // These are all the object kinds except tables, created once the data is in place.
            RunStatementBlocks(css, DbDumpAction.FinalizeSchema, schema.GetCreateStatementBlocks(DbSchemaObjectType.PrimaryKey | 
                DbSchemaObjectType.Index |
                DbSchemaObjectType.Function |
                DbSchemaObjectType.Procedure |
                DbSchemaObjectType.Trigger |
                DbSchemaObjectType.Sequence |
                DbSchemaObjectType.TableColumn |
                DbSchemaObjectType.IndexColumn |
                DbSchemaObjectType.TypeDef |
                DbSchemaObjectType.SchemaDependency |
                DbSchemaObjectType.ObjectPermission |
                DbSchemaObjectType.PostCreationStatements |
                DbSchemaObjectType.View |
                DbSchemaObjectType.ForeignKey |
                DbSchemaObjectType.ForeignKeyColumn |
                DbSchemaObjectType.PreCreationStatements
            ));

            // The version is written to the database only when the schema has specifics.
            if (schema.SchemaSpecifics != null)
            {
                schema.SchemaSpecifics.WriteVersionToDb(css, schema.Name, schema.SchemaVersion);
            }
        }

        /// <summary>
        /// Runs each statement on one connection with SQL translation off and reports progress
        /// after each one. An Abort set by a handler stops the run after the current statement.
        /// </summary>
        void RunStatementBlocks(ConnectionStringSettings css, DbDumpAction action, IEnumerable<DbSchema.StatementBlock> blocks) {
            int i = 1;
            int cnt = blocks.SelectMany(b => b.Statements).Count();
            using(var cnnHelper = new DbConnector(css) { TranslatesSql = false}) {
                foreach(var block in blocks) {
                    foreach(var set in block.StatementSets)
                        foreach(var statement in set.Statements) {
                            cnnHelper.ExecuteCommand(statement);
                            SetDumpProgress(action, String.Format("{0} {1}: {2}", block.Operation, block.ObjectType, set.ObjectName), i++, cnt);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the row count into the shared state, raises Progress, then passes Abort back to
        /// the archive or bulk copy that sent the event.
        /// </summary>
        void DumpFileProgress(object sender, DbRowCopyEventArgs e)
        {
            _ProgressState.RowsCopied = e.RowsCopied;
            if (Progress != null)
                Progress(this, _ProgressState);

            e.Abort = _ProgressState.Abort;
        }

        /// <summary>
        /// Throws OperationCanceledException whenever Abort is set, whether a handler set it during
        /// this call or earlier.
        /// </summary>
        void SetDumpProgress(DbDumpAction action, string item, long current, long total)
        {
            _ProgressState.Action = action;
            _ProgressState.Item = item;
            _ProgressState.Current = current;
            _ProgressState.Total = total;

            if (Progress != null)
                Progress(this, _ProgressState);

            if (_ProgressState.Abort)
                throw new OperationCanceledException();
        }

        #region IDisposable implementation

        public void Dispose()
        {
            // call the central disposal method
            this.Dispose(true);
            // suppress finalization for this object (since we are impleminting the IDisposable pattern)
            GC.SuppressFinalize(this);
        }

        // the pattern for the disposal method is - the boolean value is to indicate if the method is being
        // called from the IDispose method or from a finalizer. By defining it this way allows us to create some
        // logic to determine how resources are being disposed. If you don't do this, all you will be able to tell is
        // that the object is being disposed, but not how (Dispose-called or finalized)

        protected virtual void Dispose(bool disposing)
        {
            // Any exception from disposing the archive is swallowed. The finalizer path disposes
            // the archive too.
            try
            {

                if (this._archive != null)
                    _archive.Dispose();
            }
            catch { }
        }



        #endregion

        #region Finalizer

        /// <summary>
        /// Finalizer/Destructor implementation used to cleanup un-managed resources
        /// when we this type is garbage collected
        /// </summary>
        ~DbSchemaDump()
        {
            this.Dispose(false);
        }
        #endregion
    }
}
