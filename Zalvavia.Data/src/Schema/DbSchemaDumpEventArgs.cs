/*
 * Carries the progress of a schema dump to event handlers: the current action and item, item and
 * row counters, and an Abort flag that a handler can set. Total and RowsTotal start at -1 instead
 * of 0.
 */
using System;

namespace Zalvavia.Data.Schema
{
    public class DbSchemaDumpEventArgs : EventArgs
    {
        public bool Abort { get; set; }
        public DbDumpAction Action { get; set; }
        public string Item { get; set; }
        public long Current { get; set; }
        public long Total { get; set; }
        public long RowsCopied { get; set; }
        public long RowsTotal { get; set; }

        public DbSchemaDumpEventArgs()
        {
            Abort = false;
            Action = DbDumpAction.Prepare;
            Total = -1;
            RowsTotal = -1;
        }
    }
}
