using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Linq;

namespace Zalvavia.Data
{
    /// <summary>
    /// Represents a generic way to quickly write many rows into a database.
    /// </summary>
    public abstract class DbBulkCopy
    {
        /// <summary>
        /// Gets the <see cref="DbExtProviderFactory"/> object used.
        /// </summary>
        public DbExtProviderFactory ProviderFactory { get; protected set; }

        /// <summary>
        /// Gets or sets the number of rows in each batch. At the end of each batch, the RowsCopied event is fired.
        /// Default value is 1000.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">BatchSize is set to value less than 1.</exception>
        public int BatchSize
        {
            get { return m_BatchSize; }
            set
            {
                if (value < 1)
                {
                    throw new ArgumentOutOfRangeException("BatchSize");
                }
                m_BatchSize = value;
            }
        }

        /// <summary>
        /// BulkCopy timeout in seconds.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">BulkCopyTimeout is set to value less than zero.</exception>
        public int BulkCopyTimeout
        {
            get { return m_BulkCopyTimeout; }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("BulkCopyTimeout");
                }
                m_BulkCopyTimeout = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the number of rows to be processed before generating a notification event.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">NotifyAfter is set to value less than zero.</exception>
        public int NotifyAfter
        {
            get { return m_NotifyAfter; }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("NotifyAfter");
                }
                m_NotifyAfter = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the schema of the destination table in the database.
        /// </summary>
        public string DestinationSchemaName { get; set; }

        /// <summary>
        /// Gets or sets the name of the destination table in the database.
        /// </summary>
        public string DestinationTableName
        {
            get { return m_DestinationTableName; }
            set
            {
                m_DestinationTableName = value;
                // Any earlier identity column or sequence belongs to the previous table, so both
                // are reset whenever the name changes. Identity settings must therefore be set
                // after DestinationTableName, or they are lost.
                DestinationIdentityColumn = null;
                DestinationIdentitySequence = null;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to copy every batch in a different transaction.
        /// </summary>
        public bool TransactionPerBatch
        {
            get { return m_TransactionPerBatch; }
            set
            {
                m_TransactionPerBatch = value;
                if (value)
                {
                    // Per-batch transactions and an external transaction exclude each other, so
                    // turning this on drops any external transaction. The ExternalTransaction
                    // setter does the reverse.
                    m_ExternalTransaction = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to keep the identity values from the source, or allow the destination to create new ID's.
        /// </summary>
        public bool KeepIdentity { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating the connection string.
        /// </summary>
        public string ConnectionString
        {
            get { return m_ConnectionString; }
            set
            {
                if (value != null)
                {
                    // The builder parses the string and throws on a malformed one. The value is
                    // stored only after it parses, so a bad string leaves the previous value in
                    // place. Null skips the check and clears the string.
                    ProviderFactory.CreateConnectionStringBuilder().ConnectionString = value;
                }
                m_ConnectionString = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the transaction to use. TransactionPerBatch must be false in order to set/get this property.
        /// </summary>
        /// <exception cref="ArgumentException">Transaction type does not match the provider type.</exception>
        public IDbTransaction ExternalTransaction
        {
            get { return m_ExternalTransaction; }
            set
            {
                if (value != null)
                {
                    // A transaction whose connection type differs from the one this provider
                    // creates is rejected. A new connection is made only to read its type.
                    if (value.Connection.GetType() != ProviderFactory.CreateConnection().GetType())
                    {
                        throw new ArgumentException("Transaction type is not matching the current provider.");
                    }
                    // Setting an external transaction forces TransactionPerBatch off, so the two
                    // are never both active. Setting null leaves TransactionPerBatch as it is.
                    m_TransactionPerBatch = false;
                }
                m_ExternalTransaction = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to fire triggers on the destination table.
        /// </summary>
        public bool FireTriggers { get; set; }

        /// <summary>
        /// Gets or sets the column name used for identity column.
        /// </summary>
        public string DestinationIdentityColumn { get; set; }

        /// <summary>
        /// Gets or sets the name of the trigger used for copying identity column. 
        /// </summary>
        public string DestinationIdentityTrigger { get; set; }

        /// <summary>
        /// Gets or sets the name of the sequence used for auto-incrementing identity.
        /// </summary>
        public string DestinationIdentitySequence { get; set; }

        /// <summary>
        /// Occurs when DbBulkCopy copies the number of rows specified by the <see cref="DbBulkCopy.NotifyAfter"/> property.
        /// </summary>
        public event EventHandler<DbRowCopyEventArgs> RowsCopied;

        /// <summary>
        /// Raises the RowsCopied event.
        /// </summary>
        /// <param name="e">DbRowCopyEventArgs object that contains the row copy event data.</param>
        protected virtual void OnRowsCopied(DbRowCopyEventArgs e)
        {
            // With no subscribers the event field is null, so it is checked before raising.
            if (RowsCopied != null)
            {
                RowsCopied(this, e);
            }
        }

        /// <summary>
        /// Copies all rows in the supplied IDataReader to a destination table specified by the DestinationTableName property of the DbBulkCopy object.
        /// </summary>
        /// <param name="reader">The <see cref="IDataReader"/> object used as the source of the data to be copied.</param>
        public abstract void WriteToServer(IDataReader reader);

        /// <summary>
        /// Copies all objects in the supplied array to a destination table specified by the DestinationTableName property of the DbBulkCopy object.
        /// </summary>
        /// <param name="objects">Array of objects of type T to be copied.</param>
        public abstract void WriteToServer<T>(T[] objects);

        /// <summary>
        /// Loads settings from an ORM mapping document. 
        /// This method must be called before any calls to AddColumnMapping or ClearColumnMappings.
        /// </summary>
        /// <typeparam name="T">Type of class mapping.</typeparam>
        /// <param name="mappings">A stream that contains a valid ORM mapping document.</param>
        public void LoadMappingFromORMFile<T>(Stream mappings)
        {
            XDocument xdoc;
            try
            {
                // Any load or parse failure, including a null stream, is wrapped in a single
                // generic exception. The original error is kept as the inner exception.
                xdoc = XDocument.Load(XmlReader.Create(mappings));
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to load mapping file.", ex);
            }

            // Settings from any earlier mapping are cleared before parsing. A failure later in
            // parsing leaves the schema and table unset and the column mappings empty, not
            // half-loaded.
            DestinationSchemaName = null;
            // This setter also clears DestinationIdentityColumn and DestinationIdentitySequence.
            DestinationTableName = null;

            // Clearing here is why this method must run before any AddColumnMapping call: mappings
            // added earlier would be discarded.
            ClearColumnMappings();
            try
            {
                // The first entity whose type attribute equals typeof(T).FullName is used; later
                // duplicates are ignored. If none matches, First throws, and the error is reported
                // as a parse error by the outer catch.
                XElement entityElement = xdoc.Root.Elements("entity").Where(e => e.Attribute("type") != null && e.Attribute("type").Value == typeof(T).FullName).First();
                // The table attribute is split on dots. For example, "sales.Orders" gives schema
                // "sales" and table "Orders", "Orders" gives table only, and "a.b.c" is rejected.
                string[] tableDescription = entityElement.Attribute("table").Value.Split('.');
                if (tableDescription.Length == 2)
                {
                    DestinationSchemaName = tableDescription[0];
                    DestinationTableName = tableDescription[1];
                }
                else if (tableDescription.Length == 1)
                {
                    DestinationTableName = tableDescription[0];
                }
                else
                {
                    throw new Exception("Invalid table name: " + entityElement.Attribute("table").Value);
                }
                // Attributes with persistType "ReadOnly" are not mapped. Attributes that omit
                // persistType are mapped.
                foreach (XElement columnElement in entityElement.Elements("attribute").Where(c => c.Attribute("persistType") == null || c.Attribute("persistType").Value != "ReadOnly"))
                {
                    // The member name is the source column and the field name is the destination
                    // column. A missing member or field attribute throws NullReferenceException,
                    // which the outer catch wraps.
                    AddColumnMapping(columnElement.Attribute("member").Value, columnElement.Attribute("field").Value);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error parsing mapping file.", ex);
            }
        }

        /// <summary>
        /// Reads the instance fields of T named by the source columns (as the Oracle loader does),
        /// through a table of those columns.
        /// </summary>
        protected static IDataReader ReadFields<T>(T[] objects, IEnumerable<string> sourceColumns)
        {
            if (sourceColumns.Any(string.IsNullOrEmpty))
                throw new ArgumentException("Source columns refering to object members must be named.");

            var table = new DataTable();
            var fields = sourceColumns.Distinct().Select(name =>
            {
                table.Columns.Add(name, typeof(object));
                return GetField(typeof(T), name) ?? throw new ArgumentException("Unable to resolve member mapping.");
            }).ToArray();

            foreach (var obj in objects)
                table.Rows.Add(fields.Select(f => f.GetValue(obj) ?? DBNull.Value).ToArray());

            return table.CreateDataReader();
        }

        static System.Reflection.FieldInfo? GetField(Type? type, string name) =>
            type is null ? null : type.GetField(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance) ?? GetField(type.BaseType, name);

        /// <summary>
        /// Throws an ArgumentException if missing necessary parameters.
        /// </summary>
        protected virtual void CheckParameters()
        {
            // A connection can come either from ConnectionString or from the external
            // transaction's connection, so only having neither is an error.
            if (ConnectionString == null && ExternalTransaction == null)
            {
                throw new ArgumentException("Either ConnectionString or ExternalTransaction must not be null");
            }

            // DestinationSchemaName may stay null; only the table name is required.
            if (DestinationTableName == null)
            {
                throw new ArgumentException("Destination table must not be null");
            }
        }

        /// <summary>
        /// With both defaults at 1000, batches and notifications line up until either is changed.
        /// </summary>
        private int m_BatchSize = 1000;
        /// <summary>
        /// A timeout of 0 is the default, and zero is accepted by the setter.
        /// </summary>
        private int m_BulkCopyTimeout;
        private int m_NotifyAfter = 1000;
        private string m_DestinationTableName;
        private bool m_TransactionPerBatch;
        private string m_ConnectionString;
        private IDbTransaction m_ExternalTransaction;

        /// <summary>
        /// Adds a DbBulkCopyColumnMapping to the collection of column mappings between an internal data source (IDataReader) and another database table.
        /// </summary>
        /// <param name="sourceColumn">The string name of the column that is the source of column mapping.</param>
        /// <param name="destinationColumn">The string name of the column that is the destination of column mapping.</param>
        public abstract void AddColumnMapping(string sourceColumn, string destinationColumn);

        /// <summary>
        /// Adds a DbBulkCopyColumnMapping to the collection of column mappings between an internal data source (IDataReader) and another database table.
        /// </summary>
        /// <param name="sourceOrdinal">The zero-based ordinal value of the column that is the source of column mapping.</param>
        /// <param name="destinationColumn">The string name of the column that is the destination of column mapping.</param>
        public abstract void AddColumnMapping(int sourceOrdinal, string destinationColumn);

        /// <summary>
        /// Adds a DbBulkCopyColumnMapping to the collection of column mappings between an internal data source (IDataReader) and another database table.
        /// </summary>
        /// <param name="sourceColumn">The string name of the column that is the source of column mapping.</param>
        /// <param name="destinationOrdinal">The zero-based ordinal value of the column that is the destination of column mapping.</param>
        public abstract void AddColumnMapping(string sourceColumn, int destinationOrdinal);

        /// <summary>
        /// Adds a DbBulkCopyColumnMapping to the collection of column mappings between an internal data source (IDataReader) and another database table.
        /// </summary>
        /// <param name="sourceOrdinal">The zero-based ordinal value of the column that is the source of column mapping.</param>
        /// <param name="destinationOrdinal">The zero-based ordinal value of the column that is the destination of column mapping.</param>
        public abstract void AddColumnMapping(int sourceOrdinal, int destinationOrdinal);

        /// <summary>
        /// Clears all items in the collection of column mappings between an internal data source (IDataReader) and another database table.
        /// </summary>
        public abstract void ClearColumnMappings();

        /// <summary>
        /// Represents a generic way to quickly write many rows into a database.
        /// </summary>
        protected DbBulkCopy()
        {
        }
    }
}
