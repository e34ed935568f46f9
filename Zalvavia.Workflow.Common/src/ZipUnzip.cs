using System.Formats.Tar;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;
using ICSharpCode.SharpZipLib.Zip;

namespace Zalvavia.Workflow.Common
{
    /// <summary>
    /// Packs folders into ZIP (optionally password-protected) and tar.gz archives and unpacks ZIP,
    /// tar, tar.gz and gzip files. Filters are regular expressions matched against the full file
    /// path, ignoring case.
    /// </summary>
    public class ZipUnzip
    {
        /// <summary>
        /// Zips the matching files under path into zipFile; entry names are relative to path, or
        /// start with the folder's own name when withoutRootFolder is false. The zip file itself is
        /// never packed. Returns an empty string on success, else the error message.
        /// </summary>
        public string ZipFiles(string path, string zipFile, string password, string filter, bool withoutRootFolder = true)
        {
            try
            {
                var files = GetFiles(path, filter, withoutRootFolder, Path.GetFullPath(zipFile));
                using var zip = new ZipOutputStream(File.Create(zipFile));
                if (!string.IsNullOrEmpty(password))
                    zip.Password = password;

                foreach (var (file, entryName) in files)
                {
                    zip.PutNextEntry(new ZipEntry(entryName) { DateTime = File.GetLastWriteTime(file) });
                    using var source = File.OpenRead(file);
                    source.CopyTo(zip);
                    zip.CloseEntry();
                }

                return string.Empty;
            }
            catch (Exception exception)
            {
                return exception.Message;
            }
        }

        public void UnZipStream(Stream stream, string extractPath, string password)
            => new FastZip { Password = string.IsNullOrEmpty(password) ? null : password }
                .ExtractZip(stream, extractPath, FastZip.Overwrite.Always, null, null, null, true, false);

        public void CreateTarGZ(string archiveName, string path, string filter, bool withoutRootFolder)
        {
            var files = GetFiles(path, filter, withoutRootFolder, Path.GetFullPath(archiveName));
            using var gzip = new GZipStream(File.Create(archiveName), CompressionLevel.Optimal);
            using var tar = new TarWriter(gzip, TarEntryFormat.Pax);
            foreach (var (file, entryName) in files)
                tar.WriteEntry(file, entryName);
        }

        public void ExtractTGZ(string file, string extractPath)
        {
            using var gzip = new GZipStream(File.OpenRead(file), CompressionMode.Decompress);
            ExtractTar(gzip, extractPath);
        }

        public void ExtractTar(string file, string extractPath)
        {
            using var stream = File.OpenRead(file);
            ExtractTar(stream, extractPath);
        }

        /// <summary>
        /// Unpacks a single gzip file into extractPath, under its name without the .gz/.gzip suffix.
        /// </summary>
        public void ExtractGZipArchive(string file, string extractPath)
        {
            Directory.CreateDirectory(extractPath);
            using var gzip = new GZipStream(File.OpenRead(file), CompressionMode.Decompress);
            using var target = File.Create(Path.Combine(extractPath, Path.GetFileNameWithoutExtension(file)));
            gzip.CopyTo(target);
        }

        private static void ExtractTar(Stream stream, string extractPath)
        {
            Directory.CreateDirectory(extractPath);
            TarFile.ExtractToDirectory(stream, extractPath, true);
        }

        private static IEnumerable<(string File, string EntryName)> GetFiles(string path, string filter, bool withoutRootFolder, string excludedFile)
        {
            var basePath = withoutRootFolder ? path : Path.GetDirectoryName(Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar))!;
            var regex = new Regex(string.IsNullOrEmpty(filter) ? ".*" : filter, RegexOptions.IgnoreCase);
            return Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories)
                .Where(file => regex.IsMatch(file) && Path.GetFullPath(file) != excludedFile)
                .Select(file => (file, Path.GetRelativePath(basePath, file).Replace(Path.DirectorySeparatorChar, '/')))
                .ToArray();
        }
    }
}
