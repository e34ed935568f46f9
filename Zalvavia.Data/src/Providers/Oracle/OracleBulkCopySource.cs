/*
 * Supplies rows for a bulk load in batches, either from an IDataReader or from an array of objects
 * read by reflection. Each batch is column-major: Buffer[i] holds BatchSize slots for mapping i,
 * and BufferSize counts how many rows were filled. The caller calls BeginFillBuffer to allocate
 * fresh arrays and EndFillBuffer to fill them. It repeats this until a fill returns false because
 * no rows remained.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;

namespace Zalvavia.Data.Providers.Oracle
{
    internal abstract class OracleBulkCopySource
    {
        private int _ColumnCount;
        private int _BatchSize;
        private int _BufferSize;
        private object[][] _Buffer;
        private FillInvoker Filler;
        private IAsyncResult _Cookie;

        protected int ColumnCount
        {
            get { return this._ColumnCount; }
        }

        protected int BatchSize
        {
            get { return this._BatchSize; }
        }

        public int BufferSize
        {
            get { return this._BufferSize; }
            protected set { this._BufferSize = value; }
        }

        public object[][] Buffer
        {
            get { return this._Buffer; }
        }

        protected OracleBulkCopySource(OracleBulkCopyColumnMapping[] columnMappings, int batchSize)
        {
            this._ColumnCount = columnMappings.Length;
            this._BatchSize = batchSize;
            this._BufferSize = 0;
            this.Filler = new FillInvoker(this.FillBuffer);

            // Example: three mappings and a batch size of 100 give three arrays of 100 slots each;
            // unfilled slots stay null.
            this.NewBuffer();
        }

        public void BeginFillBuffer()
        {
            this.NewBuffer();
        }

        public bool EndFillBuffer()
        {
            return this.FillBuffer();
        }

        public abstract bool FillBuffer();

        /// <summary>
        /// A new set of arrays is allocated each time rather than clearing the old one, so a Buffer
        /// returned earlier is not overwritten by the next fill.
        /// </summary>
        protected void NewBuffer()
        {
            this._Buffer = new object[this._ColumnCount][];

            for (int i = 0; i < this._ColumnCount; i++)
            {
                this._Buffer[i] = new object[this._BatchSize];
            }
        }

        #region Nested type: FillInvoker

        private delegate bool FillInvoker();

        #endregion
    }

    internal class OracleBulkCopyReaderSource : OracleBulkCopySource
    {
        private readonly IDataReader _reader;
        private readonly int[] _columnOrdinals;

        public OracleBulkCopyReaderSource(OracleBulkCopyColumnMapping[] columnMappings, int batchSize, IDataReader reader)
            : base(columnMappings, batchSize)
        {
            this._reader = reader;

            // Source ordinals are resolved once here, so FillBuffer can read values by position. A
            // named column is looked up with GetOrdinal, and any failure is reported as a missing
            // source column. An ordinal must lie within the reader's FieldCount.
            this._columnOrdinals = new int[this.ColumnCount];

            for (int i = 0; i < this.ColumnCount; i++)
            {
                if (columnMappings[i].SourceColumn != null)
                {
                    try
                    {
                        this._columnOrdinals[i] = this._reader.GetOrdinal(columnMappings[i].SourceColumn);
                    }
                    catch
                    {
                        throw new Exception("Invalid column mapping! Source column '" + columnMappings[i].SourceColumn + "' not found.");
                    }
                }
                else
                {
                    this._columnOrdinals[i] = columnMappings[i].SourceOrdinal;

                    if (this._columnOrdinals[i] < 0 || this._columnOrdinals[i] >= this._reader.FieldCount)
                    {
                        throw new Exception($"Invalid column mapping! Source ordinal {this._columnOrdinals[i]} is out of range.");
                    }
                }
            }
        }

        /// <summary>
        /// Reads up to BatchSize rows and stops early when the reader is exhausted. It returns
        /// false only when no row was read, which ends the load loop.
        /// </summary>
        public override bool FillBuffer()
        {
            this.BufferSize = 0;

            while (this.BufferSize < this.BatchSize)
            {
                if (!this._reader.Read()) break;

                for (int i = 0; i < this.ColumnCount; i++)
                {
                    this.Buffer[i][this.BufferSize] = this._reader.GetValue(this._columnOrdinals[i]);
                }

                this.BufferSize++;
            }

            return (this.BufferSize > 0);
        }
    }

    internal class OracleBulkCopyObjectSource<T> : OracleBulkCopySource
    {
        private readonly T[] _srcObjects;
        private readonly FieldInfo[] _fieldInfos;
        private int _srcPos;

        public OracleBulkCopyObjectSource(OracleBulkCopyColumnMapping[] columnMappings, int batchSize, T[] objects)
            : base(columnMappings, batchSize)
        {
            this._srcObjects = objects;
            this._srcPos = 0;

            // Values are read from fields, not properties, so every mapping must name its source
            // member. A name that matches no field on the type or its base types is rejected.
            if (columnMappings.Any(m => m.SourceColumn == null))
                throw new ArgumentException("Source columns refering to object members must be named.");

            this._fieldInfos =
                columnMappings.Select(m => GetFieldInfo(typeof(T), m.SourceColumn)).ToArray();

            if (this._fieldInfos.Any(fi => fi == null))
                throw new ArgumentException("Unable to resolve member mapping.");
        }

        public override bool FillBuffer()
        {
            // Takes the smaller of BatchSize and the number of objects left. Example: 250 objects
            // with a batch size of 100 fill 100, 100 and 50 rows, and the fourth call fills 0 and
            // returns false.
            int iterSize = this.BatchSize < this._srcObjects.Length - this._srcPos
                               ? this.BatchSize
                               : this._srcObjects.Length - this._srcPos;

            this.BufferSize = 0;

            while (this.BufferSize < iterSize)
            {
                for (int i = 0; i < this.ColumnCount; i++)
                {
                    this.Buffer[i][this.BufferSize] =
                        this._fieldInfos[i].GetValue(this._srcObjects[this._srcPos + this.BufferSize]);
                }

                this.BufferSize++;
            }

            this._srcPos += this.BufferSize;

            return (this.BufferSize > 0);
        }

        /// <summary>
        /// Searches public and non-public instance fields, then recurses into the base type,
        /// because private fields declared on a base class are not returned when the derived type
        /// is queried. Returns null when no type in the chain has the field.
        /// </summary>
        private static FieldInfo GetFieldInfo(Type objType, string fieldName)
        {
            FieldInfo field =
                objType.GetField(fieldName,
                                 BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

            if (field == null && objType.BaseType != null) field = GetFieldInfo(objType.BaseType, fieldName);

            return field;
        }
    }
}
