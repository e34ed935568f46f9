/*
 * Pairs a source column with a destination column, each given by name or ordinal, and adds an
 * Npgsql column type for Postgres bulk copies.
 */
using System;
using System.Data.Common;
using NpgsqlTypes;

namespace Zalvavia.Data.Providers.Postgres
{
    public class PostgresBulkCopyColumnMapping : DbBulkCopyColumnMapping
    {
        public PostgresBulkCopyColumnMapping(string sourceColumn, string destinationColumn) : base(sourceColumn, destinationColumn)
        {
        }
        public PostgresBulkCopyColumnMapping(Int32 sourceOrdinal, string destinationColumn) : base(sourceOrdinal, destinationColumn)
        {
        }
        public PostgresBulkCopyColumnMapping(string sourceColumn, Int32 destinationOrdinal) : base(sourceColumn, destinationOrdinal)
        {
        }
        public PostgresBulkCopyColumnMapping(Int32 sourceOrdinal, Int32 destinationOrdinal) : base(sourceOrdinal, destinationOrdinal)
        {
        }

        /// <summary>
        /// No constructor sets this, so it holds default(NpgsqlDbType) until assigned.
        /// </summary>
        public NpgsqlDbType DbType { get; set; }
    }
}
