/*
 * Writes one batch of buffered rows to Oracle with a single array-bound INSERT, then fills
 * large-object columns in a second step. The base class builds InsertStatement and the column
 * mappings, then calls WriteBufferToServer once per batch. The buffer is column-major, so
 * columnBuffer[i] holds every row's value for ColumnMappings[i] and becomes parameter i. LOB
 * columns are inserted as empty LOBs and their locators come back through output parameters;
 * WriteClobData and WriteBlobData then stream the real text or bytes into each locator.
 */
using System;
using System.Data;
using System.Data.Common;
using Oracle.ManagedDataAccess.Client;
using Oracle.ManagedDataAccess.Types;

namespace Zalvavia.Data.Providers.Oracle
{
    public class OracleBulkCopy : OracleBulkCopyBase
    {
        public OracleBulkCopy() : base(new OracleExtProviderFactory())
        {
        }

        /// <summary>
        /// numRows is the count of filled rows and can be smaller than the length of each column
        /// array. ArrayBindCount limits execution to that many rows, so for a last batch of 50 rows
        /// in 100-slot arrays only the first 50 are sent.
        /// </summary>
        protected override void WriteBufferToServer(IDbTransaction transaction, object[][] columnBuffer, int numRows)
        {
            var command = (OracleCommand)transaction.Connection.CreateCommand();

            command.CommandText = this.InsertStatement;
            command.CommandTimeout = this.BulkCopyTimeout;

            command.BindByName = true;
            command.ArrayBindCount = numRows;

            // Name binding matches the placeholders in InsertStatement, which are named after
            // destination columns. Parameters are added in mapping order so that Parameters[i]
            // lines up with ColumnMappings[i] and columnBuffer[i] in the LOB loop below.
            for (int i = 0; i < this.ColumnMappings.Count; i++) command.Parameters.Add((OracleParameter)this.CreateParameter(this.ColumnMappings[i], columnBuffer[i]));

            command.ExecuteNonQuery();

            // After the insert, each LOB output parameter holds an array of locators, one per
            // inserted row, pointing at the EMPTY_CLOB() or EMPTY_BLOB() values just created.
            for (int i = 0; i < this.ColumnMappings.Count; i++)
            {
                if (this.IsClob(this.ColumnMappings[i]))
                {
                    this.WriteClobData(columnBuffer[i], (object[])command.Parameters[i].Value, numRows);
                }
                else if (this.IsBlob(this.ColumnMappings[i]))
                {
                    this.WriteBlobData(columnBuffer[i], (object[])command.Parameters[i].Value, numRows);
                }
            }
        }

        /// <summary>
        /// LOB columns become output parameters with no value, because the statement inserts empty
        /// LOBs and returns their locators into them. Other columns are bound to the column's value
        /// array, and a null value leaves Value unset. ParameterType holds the provider type read
        /// from the destination schema as an int.
        /// </summary>
        protected override DbParameter CreateParameter(OracleBulkCopyColumnMapping columnMapping, object value)
        {
            OracleParameter parameter =
                new OracleParameter()
                {
                    ParameterName = columnMapping.DestinationColumn,
                    OracleDbType = (OracleDbType)(columnMapping.ParameterType),
                    Size = columnMapping.ParameterSize,
                    IsNullable = columnMapping.ParameterNullable
                };
            if (this.IsLob(columnMapping)) parameter.Direction = ParameterDirection.Output;
            if (value != null && !this.IsLob(columnMapping)) parameter.Value = value;
            return parameter;
        }

        protected override bool IsClob(OracleBulkCopyColumnMapping columnMapping)
        {
            return columnMapping.ParameterType == (int)OracleDbType.Clob ||
                   columnMapping.ParameterType == (int)OracleDbType.NClob;
        }

        protected override bool IsBlob(OracleBulkCopyColumnMapping columnMapping)
        {
            return columnMapping.ParameterType == (int)OracleDbType.Blob;
        }

        private void WriteClobData(object[] dataBuffer, object[] lobBuffer, int numRows)
        {
            // Reading the chunk size from lobBuffer[0] needs numRows to be at least 1. This holds
            // because the base writes a batch only when the source filled at least one row.
            int optimumChunkWriteSize = ((OracleClob)lobBuffer[0]).OptimumChunkSize;
            for (int i = 0; i < numRows; i++)
            {
                // Null, empty and non-string values are skipped, so those rows keep the empty CLOB
                // from the insert.
                if (!String.IsNullOrEmpty(dataBuffer[i] as string))
                {
                    using (OracleClob lob = (OracleClob)lobBuffer[i])
                    {
                        char[] buffer = ((string)dataBuffer[i]).ToCharArray();
                        if (buffer.Length <= optimumChunkWriteSize)
                        {
                            lob.Write(buffer, 0, buffer.Length);
                        }
                        else
                        {
                            // Longer data is written in chunk-size pieces inside a chunk-write
                            // session. Example: with a chunk size of 100, 250 characters are
                            // written as 100, 100 and 50 at offsets 0, 100 and 200; the offset
                            // then reaches 300 and the loop ends.
                            lob.BeginChunkWrite();
                            int dataOffset = 0;
                            while (dataOffset < buffer.Length)
                            {
                                lob.Write(buffer, dataOffset,
                                          optimumChunkWriteSize < buffer.Length - dataOffset
                                              ? optimumChunkWriteSize
                                              : buffer.Length - dataOffset);
                                dataOffset += optimumChunkWriteSize;
                            }
                            lob.EndChunkWrite();
                        }
                        lob.Close();
                    }
                }
            }
        }

        private void WriteBlobData(object[] dataBuffer, object[] lobBuffer, int numRows)
        {
            int optimumChunkWriteSize = ((OracleBlob)lobBuffer[0]).OptimumChunkSize;
            for (int i = 0; i < numRows; i++)
            {
                // Only byte arrays are written; any other value, including null, leaves the row's
                // empty BLOB in place.
                if (dataBuffer[i] is byte[])
                {
                    using (OracleBlob lob = (OracleBlob)lobBuffer[i])
                    {
                        byte[] buffer = (byte[])dataBuffer[i];
                        if (buffer.Length <= optimumChunkWriteSize)
                        {
                            lob.Write(buffer, 0, buffer.Length);
                        }
                        else
                        {
                            lob.BeginChunkWrite();
                            int dataOffset = 0;
                            while (dataOffset < buffer.Length)
                            {
                                lob.Write(buffer, dataOffset,
                                          optimumChunkWriteSize < buffer.Length - dataOffset
                                              ? optimumChunkWriteSize
                                              : buffer.Length - dataOffset);
                                dataOffset += optimumChunkWriteSize;
                            }
                            lob.EndChunkWrite();
                        }
                        lob.Close();
                    }
                }
            }
        }
    }
}
