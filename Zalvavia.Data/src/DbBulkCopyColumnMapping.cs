using System;

namespace Zalvavia.Data
{
    /// <summary>
    /// Defines the mapping between a column in the source to a column in the destination.
    /// </summary>
    public class DbBulkCopyColumnMapping
    {
        /// <summary>
        /// A mapping refers to each side either by name or by ordinal. An ordinal of -1 means that
        /// side uses the name instead.
        /// </summary>
        private string _sourceColumn;
        private string _destinationColumn;
        private int _sourceOrdinal = -1;
        private int _destinationOrdinal = -1;

        /// <summary>
        /// Creates a new instance of the <see cref="DbBulkCopyColumnMapping"/> object.
        /// </summary>
        /// <param name="sourceColumn">The name of the column being mapped in the source.</param>
        /// <param name="destinationColumn">The name of the column being mapped in the destination.</param>
        public DbBulkCopyColumnMapping(string sourceColumn, string destinationColumn)
        {
            // Neither side of a mapping may be null, so each constructor leaves every side with
            // either a name or a valid ordinal.
            _sourceColumn = sourceColumn ?? throw new ArgumentNullException("sourceColumn");
            _destinationColumn = destinationColumn ?? throw new ArgumentNullException("destinationColumn");
        }

        /// <summary>
        /// Creates a new instance of the <see cref="DbBulkCopyColumnMapping"/> object.
        /// </summary>
        /// <param name="sourceOrdinal">The zero-based ordinal of the column being mapped in the source.</param>
        /// <param name="destinationColumn">The name of the column being mapped in the destination.</param>
        public DbBulkCopyColumnMapping(int sourceOrdinal, string destinationColumn)
        {
            // Ordinals are zero-based, so 0 is valid and only negative values are rejected. -1
            // stays reserved as the "use the name" marker.
            if (sourceOrdinal < 0)
            {
                throw new ArgumentOutOfRangeException("sourceOrdinal");
            }

            _sourceOrdinal = sourceOrdinal;
            _destinationColumn = destinationColumn ?? throw new ArgumentNullException("destinationColumn");
        }

        /// <summary>
        /// Creates a new instance of the <see cref="DbBulkCopyColumnMapping"/> object.
        /// </summary>
        /// <param name="sourceColumn">The name of the column being mapped in the source.</param>
        /// <param name="destinationOrdinal">The zero-based ordinal of the column being mapped in the destination.</param>
        public DbBulkCopyColumnMapping(string sourceColumn, int destinationOrdinal)
        {
            _sourceColumn = sourceColumn ?? throw new ArgumentNullException("sourceColumn");
            if (destinationOrdinal < 0)
            {
                throw new ArgumentOutOfRangeException("destinationOrdinal");
            }
            _destinationOrdinal = destinationOrdinal;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="DbBulkCopyColumnMapping"/> object.
        /// </summary>
        /// <param name="sourceOrdinal">The zero-based ordinal of the column being mapped in the source.</param>
        /// <param name="destinationOrdinal">The zero-based ordinal of the column being mapped in the destination.</param>
        public DbBulkCopyColumnMapping(int sourceOrdinal, int destinationOrdinal)
        {
            if (sourceOrdinal < 0)
            {
                throw new ArgumentOutOfRangeException("sourceOrdinal");
            }

            // The source ordinal is stored before the destination check. This doesn't matter,
            // because a throw aborts construction.
            _sourceOrdinal = sourceOrdinal;
            if (destinationOrdinal < 0)
            {
                throw new ArgumentOutOfRangeException("destinationOrdinal");
            }

            _destinationOrdinal = destinationOrdinal;
        }

        /// <summary>
        /// Gets or sets the name of the source column.
        /// </summary>
        public string SourceColumn
        {
            get { return _sourceColumn; }
            set
            {
                _sourceColumn = value ?? throw new ArgumentNullException("SourceColumn");
                // Setting a name resets the ordinal to -1, so the name is what identifies this
                // side.
                _sourceOrdinal = -1;
            }
        }

        /// <summary>
        /// Gets or sets the ordinal position of the source column within the data source.
        /// </summary>
        public int SourceOrdinal
        {
            get { return _sourceOrdinal; }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("SourceOrdinal");
                }
                _sourceOrdinal = value;
                // Setting an ordinal clears the name, so each side is identified by only one of
                // the two.
                _sourceColumn = null;
            }
        }

        /// <summary>
        /// Gets or sets the name of the destination column.
        /// </summary>
        public string DestinationColumn
        {
            get { return _destinationColumn; }
            set
            {
                _destinationColumn = value ?? throw new ArgumentNullException("DestinationColumn");
                // Same rule as the source side: giving a name resets the ordinal to -1.
                _destinationOrdinal = -1;
            }
        }

        /// <summary>
        /// Gets or sets the ordinal position of the destination column within the database table.
        /// </summary>
        public int DestinationOrdinal
        {
            get { return _destinationOrdinal; }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("DestinationOrdinal");
                }
                _destinationOrdinal = value;
                // Giving an ordinal clears the destination name, so exactly one way of identifying
                // the column is left.
                _destinationColumn = null;
            }
        }
    }
}
