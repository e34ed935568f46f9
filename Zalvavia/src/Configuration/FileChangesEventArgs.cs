/*
 * Carries the changed file paths for FilesChanged, copied into an array at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalvavia.Configuration
{
    public class FileChangesEventArgs : EventArgs
    {
        public readonly string[] Files;

        public FileChangesEventArgs(IEnumerable<string> files)
        {
            Files = files.ToArray();
        }
    }
}
