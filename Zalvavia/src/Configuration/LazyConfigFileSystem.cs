using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Zalvavia.Configuration
{
    /// <summary>
    /// A <see cref="IConfigFileSystem"/> implementation whic is instantiated the first time it is accessed.
    /// </summary>
    public class LazyConfigFileSystem : ConfigFileSystemBase, IDisposable
    {
        private readonly Lazy<IConfigFileSystem> _cfsLazy;
        /// <summary>
        /// A fixed list of known files, normalized, used to answer lookups without creating the
        /// wrapped instance.
        /// </summary>
        private readonly HashSet<string> _entries;

        private IConfigFileSystem Cfs => _cfsLazy.Value;

        /// <inheritdoc />
        public override event EventHandler<FileChangesEventArgs> FilesChanged;

        /// <summary>
        /// Creates a new <see cref="LazyConfigFileSystem"/> using the file <paramref name="entries"/> of the containing package and a factory to create
        /// the wrapped <see cref="IConfigFileSystem"/> instance.
        /// </summary>
        public LazyConfigFileSystem(IEnumerable<string> entries, Func<IConfigFileSystem> createCfs)
        {
            // entries is read once, here; later changes to it are ignored.
            _entries = new HashSet<string>(entries.Select(NormalizePath), StringComparer.OrdinalIgnoreCase);

            _cfsLazy = new Lazy<IConfigFileSystem>(() =>
            {
                var cfs = createCfs();

                // Change notices from the wrapped instance are passed on once it has been created.
                cfs.FilesChanged += (sender, args) => 
                {
                    FilesChanged?.Invoke(sender, args);
                };

                return cfs;
            });
        }

        /// <inheritdoc />
        public override Stream OpenStream(string path)
        {
            // Unknown files fail here without creating the wrapped instance.
            if (!_entries.Contains(NormalizePath(path)))
            {
                throw new FileNotFoundException("File not found.", path);
            }

            return Cfs.OpenStream(path);
        }


        /// <inheritdoc />
        public override void WriteAllBytes(string path, byte[] content)
        {
            // Writes always create the wrapped instance and are not added to the list of entries.
            Cfs.WriteAllBytes(path, content);
        }

        /// <inheritdoc />
        public override Stream OpenZipArchiveStream(string path, string pattern, bool recursive)
        {
            // The folder check runs on the list of entries, so a missing folder never creates the
            // wrapped instance.
            if (!FolderExists(path))
            {
                throw new DirectoryNotFoundException($"Could not find directory: {path ?? string.Empty}");
            }

            return Cfs.OpenZipArchiveStream(path, pattern, recursive);
        }

        /// <inheritdoc />
        public override void CopyFile(string sourcePath, string destPath, bool overwrite = true)
        {
            if (!_entries.Contains(NormalizePath(sourcePath)))
            {
                throw new FileNotFoundException("File not found.", sourcePath);
            }

            Cfs.CopyFile(sourcePath, destPath, overwrite);
        }

        /// <inheritdoc />
        public override void CopyFolder(string sourcePath, string destPath, bool recursive = true)
        {
            if (!FolderExists(sourcePath))
            {
                throw new DirectoryNotFoundException($"Could not find directory: {sourcePath ?? string.Empty}");
            }

            // An empty folder returns early without creating the wrapped instance.
            if (!FindFiles(sourcePath, pattern: null, recursive).Any())
            {
                return;
            }

            Cfs.CopyFolder(sourcePath, destPath, recursive);
        }

        /// <inheritdoc />
        public override IEnumerable<string> FindFiles(string path, string pattern, bool recursive)
        {
            return FindFiles(_entries, path, pattern, recursive);
        }

        /// <inheritdoc />
        public override bool FolderExists(string path)
        {
            return FolderExists(_entries, path);
        }

        /// <summary>
        /// Dispopses the wrapped <see cref="IConfigFileSystem"/>.
        /// </summary>
        public void Dispose()
        {
            // If it was already created, the instance needs to be disposed. If not, there's nothing to dispose.

            if (_cfsLazy.IsValueCreated)
            {
                (_cfsLazy.Value as IDisposable)?.Dispose();
            }
        }
    }
}
