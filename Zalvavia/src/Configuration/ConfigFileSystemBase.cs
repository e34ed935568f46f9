/*
 * Lets config file systems share zip and copy logic: a subclass supplies listing, reading, writing
 * and folder checks, and the virtual methods here build on those. Zipping and folder copies check
 * FolderExists, walk FindFiles and read each hit through OpenStream, and CopyFolder hands every
 * file to CopyFile, which writes to the local disk. The static helpers answer FindFiles and
 * FolderExists from a plain list of paths, compared in the slash-separated, root-relative form
 * NormalizePath produces.
 */
using Zalvavia.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;

namespace Zalvavia.Configuration
{
    /// <summary>
    /// A base implementation of <see cref="IConfigFileSystem"/>. Implements create file/folder operations by delegating 
    /// to abstract list/read operations.
    /// </summary>
    public abstract class ConfigFileSystemBase : IConfigFileSystem
    {   
        /// <inheritdoc />
        public abstract event EventHandler<FileChangesEventArgs> FilesChanged;

        /// <inheritdoc />
        public abstract Stream OpenStream(string path);

        /// <inheritdoc />
        public abstract void WriteAllBytes(string path, byte[] content);

        /// <inheritdoc />
        public virtual Stream OpenZipArchiveStream(string path, string pattern, bool recursive)
        {
            if (!FolderExists(path))
            {
                throw new DirectoryNotFoundException($"Could not find directory: {path ?? string.Empty}");
            }

            var memoryStream = new MemoryStream();

            // leaveOpen keeps the memory stream usable after the archive is disposed, which is the
            // step that writes the zip's central directory.
            using (var archive = new ZipArchive(memoryStream, ZipArchiveMode.Create, leaveOpen: true))
            {
                foreach (var file in FindFiles(path, pattern, recursive))
                {
                    // Entry names are relative to the zipped folder: path "a" and file "a/b/c.xml"
                    // give "b/c.xml".
                    var relativePath = string.IsNullOrEmpty(path) ? file : file.Substring(path.Length).TrimStart('/');

                    using (var entryStream = archive.CreateEntry(relativePath, CompressionLevel.Optimal).Open())
                    {
                        using (var fileStream = OpenStream(file))
                        {
                            fileStream.CopyTo(entryStream);
                        }
                    }
                }
            }

            // Rewinds so the caller, who owns the stream, reads the archive from its start.
            memoryStream.Position = 0;

            return memoryStream;
        }

        /// <inheritdoc />
        public abstract IEnumerable<string> FindFiles(string path, string pattern, bool recursive);

        /// <inheritdoc />
        public virtual void CopyFile(string sourcePath, string destPath, bool overwrite = true)
        {
            // The destination is a local disk path, so its folder is created there.
            if (!Directory.Exists(Path.GetDirectoryName(destPath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(destPath));
            }

            // With overwrite off an existing target is left alone without error; otherwise
            // File.Create truncates it.
            if (!overwrite && File.Exists(destPath))
            {
                return;
            }

            using (var stream = OpenStream(sourcePath))
            using (var fileStream = File.Create(destPath))
            {
                stream.CopyTo(fileStream);
            }
        }

        /// <inheritdoc />
        public virtual void CopyFolder(string sourcePath, string destPath, bool recursive = true)
        {
            if (!FolderExists(sourcePath))
            {
                throw new DirectoryNotFoundException($"Could not find directory: {sourcePath ?? string.Empty}");
            }

            var files = FindFiles(sourcePath, pattern: null, recursive);

            foreach (var file in files)
            {
                // Keeps the subfolder layout: "src/x/y.xml" copied from "src" lands under destPath
                // as x/y.xml.
                var dest = Path.Combine(destPath, file.Substring(sourcePath.Length).TrimStart('/'));
                CopyFile(file, dest, overwrite: true);
            }
        }

        /// <inheritdoc />
        public abstract bool FolderExists(string path);

        /// <summary>
        /// A helper implementation to filter and process a list of files to return as the result of <see cref="FindFiles"/>.
        /// </summary>
        protected static IEnumerable<string> FindFiles(IEnumerable<string> files, string path, string pattern, bool recursive)
        {
            // Empty, "*" and "*.*" all mean no name filter, so "*.*" also matches names without a
            // dot.
            var noPattern = string.IsNullOrEmpty(pattern) 
                            || string.Equals(pattern, "*", StringComparison.OrdinalIgnoreCase) 
                            || string.Equals(pattern, "*.*", StringComparison.OrdinalIgnoreCase);

            // The trailing slash makes the prefix test match whole folder names: "cfg" becomes
            // "cfg/", which "cfgx/a.xml" does not start with.
            path = string.IsNullOrEmpty(path) ? string.Empty : NormalizePath(path) + '/';

            // Files are normalized and compared ignoring case; non-recursive calls drop any file
            // with a slash after the prefix, so "cfg/x/y.xml" is out for "cfg". The pattern is
            // matched against the file name only, and the lazy query reruns on each enumeration.
            return from file in files.Select(NormalizePath)
                   where file.StartsWith(path, StringComparison.OrdinalIgnoreCase)
                      && (recursive || !file.Substring(path.Length).Contains("/"))
                      && (noPattern || new Regex(pattern.WildcardToRegex(), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant).IsMatch(Path.GetFileName(file)))
                   select file;
        }

        /// <summary>
        /// A helper implementation to implement a folder existence test on a list of files.
        /// </summary>
        protected static bool FolderExists(IEnumerable<string> files, string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return true;
            }

            path = NormalizePath(path) + '/';

            // A folder is found only if some listed file lies below it, so folders holding no
            // files never exist here; the entries are compared without normalizing.
            return files.Any(file => file.StartsWith(path, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A helper implementation to normalize paths as part of <see cref="IConfigFileSystem"/> implementations.
        /// Replaces \\ with /, strips leading or trailing /. /../ paths are resolved.
        /// </summary>
        public static string NormalizePath(string path)
        {
            var parts = new List<string>();

            // Backslashes become slashes and outer slashes are dropped, so null gives "" and
            // "\a\b/../c/" gives "a/c"; "." segments are skipped and empty inner segments are
            // kept.
            foreach (var part in (path?.Replace('\\', '/').Trim('/') ?? string.Empty).Split('/'))
            {
                if (part.Equals("."))
                {

                }
                else if (part.Equals(".."))
                {
                    if (parts.Count > 0)
                    {
                        parts.RemoveAt(parts.Count - 1);
                    }
                    else
                    {
                        // A ".." that would climb above the root, as in "../x", is rejected.
                        throw new ArgumentOutOfRangeException("Config path is out of range: " + path);
                    }
                }
                else
                {
                    parts.Add(part);
                }
            }

            return string.Join("/", parts);
        }
    }
}
