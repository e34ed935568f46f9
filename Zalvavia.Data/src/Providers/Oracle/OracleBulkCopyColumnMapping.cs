/*
 * Maps one source column to one destination column for a bulk copy, adding parameter size, type
 * and nullability to the base mapping.
 */
using Oracle.ManagedDataAccess.Client;
using System.Buffers;
using System.Buffers.Binary;
using System.Buffers.Text;
using System.Collections.Concurrent;
using System.Data.Common;

namespace Zalvavia.Data.Providers.Oracle
{
    public class OracleBulkCopyColumnMapping : DbBulkCopyColumnMapping
    {
        /// <summary>
        /// Each constructor hands its names or ordinals unchanged to the base, with no checks here.
        /// </summary>
        public OracleBulkCopyColumnMapping(string sourceColumn, string destinationColumn) : base (sourceColumn, destinationColumn) 
        {
        }
        public OracleBulkCopyColumnMapping(int sourceOrdinal, string destinationColumn) : base(sourceOrdinal, destinationColumn) 
        {

        }
        public OracleBulkCopyColumnMapping(string sourceColumn, int destinationOrdinal) : base(sourceColumn, destinationOrdinal) 
        {

        }
        public OracleBulkCopyColumnMapping(int sourceOrdinal, int destinationOrdinal) : base(sourceOrdinal, destinationOrdinal) 
        {

        }

        /// <summary>
        /// These three settings are unvalidated; unset, they default to 0, 0 and false.
        /// </summary>
        public int ParameterSize { get; set; }
        public int ParameterType { get; set; }

        public bool ParameterNullable { get; set; }

    }
}
