using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Zalvavia.Configuration
{
    /// <summary>
    /// A <see cref="IConfigFileSystem"/> implementation which maps to a local directory.
    /// </summary>
    public class LocalConfigFileSystem : ConfigFileSystemBase, IDisposable
    {
        private readonly HashSet<string> _requestedFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly string _rootPath;
        private readonly Dictionary<string, string> _pathMappings;
        private readonly FileSystemWatcher _fileWatcher;

        /// <inheritdoc />
        public override event EventHandler<FileChangesEventArgs> FilesChanged;

        /// <summary>
        /// Creates a new <see cref="LocalConfigFileSystem"/> instance with <paramref name="rootPath"/>.
        /// It can optionally disable file change watcher and provide a path mapping.
        /// </summary>
        public LocalConfigFileSystem(string rootPath, bool enableFileWatcher = true, Dictionary<string, string> pathMappings = null)
        {
            // Null throws here; otherwise GetFullPath would fail with a less clear error.
            if (rootPath == null)
            {
                throw new ArgumentNullException(nameof(rootPath));
            }

            // Remove ending / or \ which may be there

            _rootPath = Path.GetFullPath(rootPath).TrimEnd('\\', '/');

            // Keys and values are normalized so they compare to normalized request paths.
            _pathMappings = new Dictionary<string, string>();
            
            if (pathMappings != null)
            {
                foreach (var mapping in pathMappings)
                {
                    // Normalize the mappings

                    _pathMappings[NormalizePath(mapping.Key)] = NormalizePath(mapping.Value);
                }
            }

            // Only Windows (NTFS) supports filesystem change watchers so far, so we also wouldn't have a purpose in any other OS
            // just yet.

            if (!enableFileWatcher || !RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return;
            }
            
            // Watches the whole tree, but only files already opened cause FilesChanged events.
            _fileWatcher = new FileSystemWatcher(_rootPath);
            _fileWatcher.Created += (s, e) => NotifyFileChange(new[] { e.FullPath });
            _fileWatcher.Changed += (s, e) => NotifyFileChange(new[] { e.FullPath });
            _fileWatcher.Deleted += (s, e) => NotifyFileChange(new[] { e.FullPath });
            // A rename reports both the new and the old path.
            _fileWatcher.Renamed += (s, e) => NotifyFileChange(new[] { e.FullPath, e.OldFullPath });
            _fileWatcher.IncludeSubdirectories = true;
            _fileWatcher.EnableRaisingEvents = true;
        }

        private void NotifyFileChange(IEnumerable<string> filenames)
        {
            try
            {
                string[] changedFiles;

                // The lock is needed because watcher events arrive on other threads while
                // OpenStream adds entries.
                lock (_requestedFiles)
                {
                    // Turns absolute watcher paths into normalized relative paths, removing the
                    // root and its separator, e.g. "C:\cfg\a\b.xml" under "C:\cfg" becomes
                    // "a/b.xml".
                    // Requested paths are compared after mapping, since the watcher reports
                    // mapped locations.
                    var reported = new HashSet<string>(filenames.Select(f => NormalizePath(f.Substring(_rootPath.Length + 1))), StringComparer.OrdinalIgnoreCase);
                    changedFiles = _requestedFiles.Where(r => reported.Contains(MapPath(r))).ToArray();
                }

                if (changedFiles.Length == 0)
                {
                    return;
                }

                FilesChanged?.Invoke(this, new FileChangesEventArgs(changedFiles));
            }
            catch { } // No risk of bringing down the server for unexpected exceptions
        }
        
        /// <inheritdoc />
        public override Stream OpenStream(string path)
        {
            var absolutePath = ToAbsolutePath(path);

            // Record requested file

            lock (_requestedFiles)
            {
                // The path is recorded before opening, so a file that does not exist yet still
                // causes a notice once it is created.
                _requestedFiles.Add(NormalizePath(path));
            }

            try
            {
                return File.OpenRead(absolutePath);
            }
            catch(DirectoryNotFoundException)
            {
                // A missing folder is reported as a missing file, so callers only need to catch
                // one exception type.
                throw new FileNotFoundException("Could not find the file specified.", absolutePath);
            }
        }

        /// <inheritdoc />
        public override void WriteAllBytes(string path, byte[] content)
        {
            var absolutePath = ToAbsolutePath(path);

            // Creates any missing parent folders; an existing file is overwritten.
            Directory.CreateDirectory(Path.GetDirectoryName(absolutePath));

            File.WriteAllBytes(absolutePath, content);
        }

        /// <inheritdoc />
        public override IEnumerable<string> FindFiles(string path, string pattern, bool recursive)
        {
            // FindFiles doesn't return the path. It assumes the client knows the path to search.

            if (!Directory.Exists(ToAbsolutePath(path)))
            {
                return new string[0];
            }

            // The Directory.GetFiles wildcard rules apply here, which differ from the regex
            // matching in the base helper.
            var files = Directory.GetFiles(ToAbsolutePath(path), string.IsNullOrEmpty(pattern) ? "*" : pattern, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);

            // The results are relative to the root, not to path.
            return files.Select(f => NormalizePath(f.Substring(_rootPath.Length + 1))).ToArray();
        }

        /// <inheritdoc />
        public override bool FolderExists(string path)
        {
            return Directory.Exists(ToAbsolutePath(path));
        }
        
        private string ToAbsolutePath(string relativePath)
        {
            // Null or empty means the root itself. The mapping applies only after normalization
            // has resolved "..".
            return !string.IsNullOrEmpty(relativePath) ? Path.Combine(_rootPath, MapPath(NormalizePath(relativePath))) : _rootPath;
        }

        private string MapPath(string path)
        {
            if (string.IsNullOrEmpty(path) || _pathMappings.Count == 0)
            {
                return path;
            }

            // Only whole leading segments match. When mappings overlap, the first key in
            // dictionary order wins.
            var mapped = _pathMappings.Keys.FirstOrDefault(k => path.StartsWith(k + "/", StringComparison.InvariantCultureIgnoreCase));

            // Example: mapping "a" to "x/y" turns "a/b.xml" into "x/y/b.xml". A path equal to a
            // key, with nothing after it, is not mapped.
            return mapped != null ? (_pathMappings[mapped] + path.Substring(mapped.Length)).TrimStart('/') : path;
        }
        
        /// <inheritdoc />
        public void Dispose()
        {
            _fileWatcher?.Dispose();
        }
    }
}
