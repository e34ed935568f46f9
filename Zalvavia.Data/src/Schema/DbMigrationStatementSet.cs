/*
 * Keeps an ordered list of statements plus a flag, fixed at construction, marking whether the set
 * runs as one transaction; enumeration yields statements in the order Add received them.
 */
using System.Collections;
using System.Collections.Generic;

namespace Zalvavia.Data.Schema
{
    /// <summary>
    /// Data set of sql statements
    /// </summary>
    public class DbMigrationStatementSet : IEnumerable<DbMigrationStatement>
    {
        /// <summary>
        /// Should the set be executed as a single transaction
        /// </summary>
        public bool AsTransaction { get; }

        private readonly List<DbMigrationStatement> _statements = new List<DbMigrationStatement>();
        public DbMigrationStatementSet(bool asTransaction = false)
        {
            AsTransaction = asTransaction;     
        }
        /// <summary>
        /// No checks are made, so null or duplicate statements are stored as given.
        /// </summary>
        public void Add(DbMigrationStatement statement)
        {
            _statements.Add(statement);
        }

        public IEnumerator<DbMigrationStatement> GetEnumerator()
        {
            return _statements.GetEnumerator();
        }

        /// <summary>
        /// Returns the same list enumerator as the generic version, so both forms of enumeration
        /// see the same order.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return _statements.GetEnumerator();
        }
    }
}
