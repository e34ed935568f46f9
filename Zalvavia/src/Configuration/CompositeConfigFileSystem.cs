/*
 * Merges several config file systems into one, with the first acting as the default. Reads and
 * copies go to the first system that has the file, and writes always go to the first. Searches and
 * folder checks consult every system, and change events from each inner system are re-raised as
 * this one's.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Zalvavia.Configuration
{
    public class CompositeConfigFileSystem : ConfigFileSystemBase, IDisposable
    {
        /// <summary>
        /// Order matters: index 0 is the default for writes and for archive opening when no system
        /// has matches.
        /// </summary>
        private readonly List<IConfigFileSystem> _cfss;

        public CompositeConfigFileSystem(IEnumerable<IConfigFileSystem> cfss)
        {
            _cfss = cfss.ToList();
            // The inner sender is passed through unchanged, so handlers see which inner file
            // system reported the change.
            _cfss.ForEach(cfs =>
                cfs.FilesChanged += (sender, args) =>
                    {
                        FilesChanged?.Invoke(sender, args);
                    });
        }

        public override event EventHandler<FileChangesEventArgs> FilesChanged;

        public override Stream OpenStream(string path)
        {
            // With one system the existence check is skipped, so that system's own OpenStream
            // decides how a missing file is handled.
            if (_cfss.Count == 1)
            {
                return _cfss.Single().OpenStream(path);
            }

            var fs = _cfss.FirstOrDefault(c => c.FileExists(path));
            if (fs != null)
            {
                return fs.OpenStream(path);
            }

            throw new FileNotFoundException("File not found.", path);
        }

        public override void WriteAllBytes(string path, byte[] content)
        {
            _cfss.First().WriteAllBytes(path, content);
        }

        public override Stream OpenZipArchiveStream(string path, string pattern, bool recursive)
        {
            // Systems are kept only if they hold matching files. If exactly one qualifies, it
            // builds the archive itself. If several qualify, the base class implementation handles
            // it.
            var cfsToOpenFrom = _cfss.Where(cfs => cfs.FindFiles(path, pattern, recursive).Any()).ToList();
            if (cfsToOpenFrom.Count == 0)
            {
                // No matching archives to open. Use the default file system provider,
                // which is the first one, and open the archive from there.
                cfsToOpenFrom.Add(_cfss.First());
            }

            if (cfsToOpenFrom.Count == 1)
            {
                return cfsToOpenFrom.Single().OpenZipArchiveStream(path, pattern, recursive);
            }

            return base.OpenZipArchiveStream(path, pattern, recursive);
        }

        public override IEnumerable<string> FindFiles(string path, string pattern, bool recursive)
        {
            // A path found in several systems is returned once, compared ignoring case, at the
            // position where it first appears.
            return _cfss
                .SelectMany(cfs => cfs.FindFiles(path, pattern, recursive))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToArray();
        }

        public override void CopyFile(string sourcePath, string destPath, bool overwrite = true)
        {
            var fs = _cfss.FirstOrDefault(c => c.FileExists(sourcePath));
            if (fs != null)
            {
                fs.CopyFile(sourcePath, destPath, overwrite);
                return;
            }

            throw new FileNotFoundException("File not found.", sourcePath);
        }

        public override void CopyFolder(string sourcePath, string destPath, bool recursive = true)
        {
            // Reversed so the first system copies last, e.g. with A and B both holding the folder,
            // B copies and then A.
            var validCfss = _cfss.Where(c => c.FolderExists(sourcePath)).Reverse().ToList();
            if (validCfss.Count == 0)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourcePath);
            }

            validCfss.ForEach(c => c.CopyFolder(sourcePath, destPath, recursive));
        }

        public override bool FolderExists(string path)
        {
            return _cfss.Any(c => c.FolderExists(path));
        }

        public void Dispose()
        {
            // Only inner systems that implement IDisposable are disposed.
            _cfss.ForEach(cfs => (cfs as IDisposable)?.Dispose());
        }
    }
}
