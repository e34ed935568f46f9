using System;

namespace Zalvavia.Data
{
    /// <summary>
    /// General event arguments when <code>DbBulkerBase</code> or derived instance
    /// has copied some row data
    /// </summary>
    public class DbRowCopyEventArgs : EventArgs
    {
        /// <summary>
        /// All copy operations should abort 
        /// </summary>
        /// <remarks>Users should set this value to inform the <code>DbBulkCopier</code> to stop right away</remarks>
        public bool Abort { get; set; }
        /// <summary>
        /// Estimated number of rows copied (might not equal values reader)
        /// </summary>
        /// <remarks>When the <code>SkipEmpty</code> is <code>true</code> the value will differ from the reader</remarks>
        public long RowsCopied { get; set; }

        /// <summary>
        /// Creates a new event arguments intance
        /// </summary>
        /// <param name="abort">Initial value for <code>Abort</code></param>
        /// <param name="rowsCopied">Rows copied so far</param>
        public DbRowCopyEventArgs(bool abort, long rowsCopied)
        {
            // Handlers may set Abort to true to request that copying stop.
            Abort = abort;
            RowsCopied = rowsCopied;
        }
        /// <summary>
        /// Creates a new event arguments intance
        /// </summary>
        /// <param name="rowsCopied">Rows copied so far</param>
        public DbRowCopyEventArgs(long rowsCopied) { Abort = false; RowsCopied = rowsCopied; }


    }
}
