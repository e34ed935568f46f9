/*
 * Exposes one subfolder of another config file system as if it were the root. Every call prefixes
 * its path with the subfolder and forwards to the wrapped instance; FindFiles strips that prefix
 * from the results again, and change events from the wrapped instance are filtered to the
 * subfolder and re-rooted before being raised. Copy destinations are passed through without the
 * prefix.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Zalvavia.Configuration
{
    /// <summary>
    /// A config system which nests into a subfolder of another config system
    /// </summary>
    public class NestedConfigFileSystem : IConfigFileSystem
    {
        private readonly string _subFolder;
        private readonly IConfigFileSystem _cfs;

        /// <inheritdoc />
        public event EventHandler<FileChangesEventArgs> FilesChanged;

        /// <summary>
        /// Initializes the nested config FS on the given subfolder of another config FS.
        /// </summary>
        public NestedConfigFileSystem(IConfigFileSystem cfs, string subFolder)
        {
            // The subfolder must already exist in the wrapped system when the wrapper is built.
            if (!cfs.FolderExists(subFolder))
            {
                throw new ArgumentException($"Subfolder '{subFolder}' not found in given IConfigFileSystem.", nameof(subFolder));
            }

            _cfs = cfs;
            // Stored normalized so the event filter's prefix test can use plain slash separators.
            _subFolder = ConfigFileSystemBase.NormalizePath(subFolder);

            _cfs.FilesChanged += (sender, args) => 
            {
                // Only files under the subfolder pass, with the folder name and its slash cut off:
                // for subfolder "Foundation", "Foundation/Schemas/a.xsd" becomes "Schemas/a.xsd",
                // while "Other/x.xml" is dropped.
                var changedFiles = new FileChangesEventArgs(args.Files.Where(f => f.Replace('\\', '/').StartsWith(_subFolder + '/')).Select(f => f.Substring(_subFolder.Length + 1)));

                // Nothing is raised when no changed file lies in the subfolder.
                if (changedFiles.Files.Length > 0)
                {
                    FilesChanged?.Invoke(this, changedFiles);
                }
            };
        }

        /// <inheritdoc />
        public Stream OpenStream(string path)
        {
            return _cfs.OpenStream(Path.Combine(_subFolder, path));
        }

        /// <inheritdoc />
        public void WriteAllBytes(string path, byte[] content)
        {
            _cfs.WriteAllBytes(Path.Combine(_subFolder, path), content);
        }

        /// <inheritdoc />
        public Stream OpenZipArchiveStream(string path, string pattern, bool recursive)
        {
            return _cfs.OpenZipArchiveStream(Path.Combine(_subFolder, path), pattern, recursive);
        }

        /// <inheritdoc />
        public IEnumerable<string> FindFiles(string path, string pattern, bool recursive)
        {
            // Cuts the subfolder name plus one separator from each result, so the paths are
            // relative to this wrapper again.
            return _cfs.FindFiles(Path.Combine(_subFolder, path), pattern, recursive).Select(f => f.Substring(_subFolder.Length + 1));
        }

        /// <inheritdoc />
        public void CopyFile(string sourcePath, string destPath, bool overwrite = true)
        {
            _cfs.CopyFile(Path.Combine(_subFolder, sourcePath), destPath, overwrite);
        }

        /// <inheritdoc />
        public void CopyFolder(string sourcePath, string destPath, bool recursive = true)
        {
            _cfs.CopyFolder(Path.Combine(_subFolder, sourcePath), destPath, recursive);
        }

        /// <inheritdoc />
        public bool FolderExists(string path)
        {
            return _cfs.FolderExists(Path.Combine(_subFolder, path));
        }
    }
}
