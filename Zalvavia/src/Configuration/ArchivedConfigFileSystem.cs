using System.IO.Compression;
using System.Text;

namespace Zalvavia.Configuration;

public class ArchivedConfigFileSystem : ConfigFileSystemBase, IDisposable
{
    public const string FileExtension = ".cfa";
    public const string EncryptionEntry = "*~*";
    public static readonly byte[] EncryptionEntryContent = Encoding.UTF8.GetBytes("The quick brown fox jumps over the lazy dog");

    private readonly object _sync = new();

    private readonly string _baseFolder;

    private readonly ZipArchive _archive;
    private readonly Dictionary<string, ZipArchiveEntry> _entries;
    private readonly Func<byte[], byte[]>? _decrypt;

    public override event EventHandler<FileChangesEventArgs>? FilesChanged;

    /// <summary>
    /// Create a configuration file system from a zip archive stream
    /// </summary>
    /// <param name="inputStream">Input stream for zip archive. This stream will be closed / disposed when the instance of this class is disposed, unless <paramref name="leaveOpen"/> is set.</param>
    /// <param name="baseFolder">[Optional] Base folder within the archive containing the configuration system.</param>
    /// <param name="decrypt">[Optional] Func<byte[], byte[]> to decrypt archive contents.</param>
    /// <param name="copyStream">[Optional] Copy the input stream into memory before reading the archive.</param>
    /// <param name="leaveOpen">[Optional] Leave the input stream open.</param>
    public ArchivedConfigFileSystem(Stream inputStream, string? baseFolder = null, Func<byte[], byte[]>? decrypt = null, bool copyStream = false, bool leaveOpen = false)
    {
        Stream archiveStream;
        if (copyStream)
        {
            archiveStream = new MemoryStream();
            inputStream.CopyTo(archiveStream);
            if (!leaveOpen)
            {
                inputStream.Close();
            }
            // Rewinds the stream so the archive is read from its start.
            archiveStream.Position = 0;
        }
        else
        {
            archiveStream = inputStream;
        }
        // The copied memory stream is always owned and disposed here, so leaveOpen only applies
        // when the caller's stream is used directly.
        _archive = new ZipArchive(archiveStream, ZipArchiveMode.Read, !copyStream && leaveOpen);
        // Keys are compared case-insensitively, so two entries whose normalized names differ only
        // by case make this throw.
        _entries = _archive.Entries.ToDictionary(e => NormalizePath(e.FullName), StringComparer.OrdinalIgnoreCase);
        _baseFolder = NormalizePath(baseFolder);
        _decrypt = CheckDecrypt(_archive, decrypt);
    }

    /// <summary>
    /// Create a configuration file system from a zip archive
    /// </summary>
    /// <param name="archive">Zip archive. The archive will be disposed when the instance of this class is disposed.</param>
    /// <param name="baseFolder">[Optional] Base folder within the archive containing the configuration system.</param>
    /// <param name="decrypt">[Optional] Func<byte[], byte[]> to decrypt archive contents.</param>
    public ArchivedConfigFileSystem(ZipArchive archive, string? baseFolder = null, Func<byte[], byte[]>? decrypt = null)
    {
        _archive = archive;
        _entries = _archive.Entries.ToDictionary(e => NormalizePath(e.FullName), StringComparer.OrdinalIgnoreCase);
        _baseFolder = NormalizePath(baseFolder);
        _decrypt = CheckDecrypt(archive, decrypt);
    }

    /// <summary>
    /// Get the names of all the entries in a config file system archive
    /// </summary>
    /// <param name="excludeEncrypted">[Optional] indicates if base64 encrypted entries should be ignored.</param>
    public static string[] GetEntries(Stream stream, bool excludeEncrypted = false)
    {
        using var archive = new ZipArchive(stream, ZipArchiveMode.Read);

        // When the marker entry exists, entries with nonzero external attributes are the ones
        // stored unencrypted, so this keeps only those; without the marker every entry is
        // returned.
        return (excludeEncrypted && archive.GetEntry(EncryptionEntry) != null
            ? archive.Entries.Where(e => e.ExternalAttributes > 0)
            : archive.Entries)
            .Select(e => NormalizePath(e.FullName))
            .ToArray();
    }

    private static Func<byte[], byte[]>? CheckDecrypt(ZipArchive archive, Func<byte[], byte[]>? decrypt)
    {
        var encryptionEntry = archive.GetEntry(EncryptionEntry);
        // A supplied function is discarded when the archive has no marker entry, so an unencrypted
        // archive never runs it.
        if (encryptionEntry == null || decrypt == null) return null;

        // Check if the decryption key is correct
        try
        {
            using var encrStream = DecryptEntry(encryptionEntry, decrypt);
            using var ms = new MemoryStream();
            encrStream.CopyTo(ms);
            // Decrypting the marker must give back exactly the known text; any mismatch or
            // exception turns into the ArgumentException below.
            if (!EncryptionEntryContent.SequenceEqual(ms.ToArray())) throw new Exception();
        }
        catch
        {
            // Don't throw the original exception because it could include a stack trace with the encryption key used.
            throw new ArgumentException("Invalid decryption function for config archive provided.", nameof(decrypt));
        }
        return decrypt;
    }

    public override Stream OpenStream(string path)
    {
        if (!IsArchivePath(path) || !_entries.TryGetValue(ToArchivePath(path), out var entry))
        {
            throw new FileNotFoundException("Could not find the file specified.", path ?? string.Empty);
        }
        // Reads from the shared archive are serialized because ZipArchive is not thread-safe.
        lock (_sync)
        {
            // Only entries with zero external attributes are decrypted; others are read as stored.
            // When no decrypt function was kept, every entry is read raw.
            return _decrypt != null && entry.ExternalAttributes == 0
                ? DecryptEntry(entry, _decrypt)
                : OpenEntry(entry);
        }
    }

    private static Stream DecryptEntry(ZipArchiveEntry entry, Func<byte[], byte[]>? decrypt)
    {
        if (decrypt == null)
            throw new ArgumentNullException(nameof(decrypt), "Missing decryption function to decrypt entry '" + entry.FullName + "'");

        byte[] bin;
        using (var gzStream = entry.Open()) // We grab a gzipped stream which then encrypted
        using (var mStream = new MemoryStream())
        {
            gzStream.CopyTo(mStream);// Copy encrypted gzipped stream
            bin = mStream.ToArray(); // Get encrypted gzipped bytes
        }

        // Entries are stored as gzip data that was then encrypted, so decryption has to come
        // before decompression.
        using var mDecStream = new MemoryStream(decrypt.Invoke(bin)); // Decrypt the gzipped bytes and put into memory stream
        var mzStream = new MemoryStream();
        using (var unzip = new GZipStream(mDecStream, CompressionMode.Decompress)) // Decompress gzipped stream to memory stream
        {
            unzip.CopyTo(mzStream); // Copy decompressed stream to memory stream for return value
        }
        mzStream.Position = 0; // Set the position of the memory stream to the beginning so that it can be used.
        return mzStream; // Return memory stream of decrypted and decompressed stream.
    }

    private Stream OpenEntry(ZipArchiveEntry entry)
    {
        // Copying into memory lets the returned stream outlive the entry stream and the lock.
        using var stream = entry.Open();
        var memStream = new MemoryStream();
        stream.CopyTo(memStream);
        memStream.Position = 0;
        return memStream;
    }

    public override void WriteAllBytes(string path, byte[] content) => throw new InvalidOperationException("ArchivedConfigFileSystem does not support write operations.");

    public override IEnumerable<string> FindFiles(string path, string pattern, bool recursive)
    {
        if (!IsArchivePath(path))
        {
            // A path outside the base folder returns no files rather than throwing.
            return [];
        }

        return FindFiles(_entries.Keys, ToArchivePath(path), pattern, recursive)
            .Select(e => string.IsNullOrEmpty(_baseFolder) ? e : _baseFolder + "/" + e);
    }

    public override bool FolderExists(string path)
    {
        if (IsArchivePath(path))
        {
            return FolderExists(_entries.Keys, ToArchivePath(path));
        }
        return false;
    }

    private string ToArchivePath(string? path)
    {
        path = NormalizePath(path);

        if (string.IsNullOrEmpty(_baseFolder))
        {
            return path;
        }
        if (!IsArchivePath(path))
        {
            throw new DirectoryNotFoundException("Could not find the path:" + (path ?? string.Empty));
        }
        // Drops the base folder and its separator, e.g. base "cfg" and path "cfg/app.json" give
        // "app.json".
        return path.Length > _baseFolder.Length ? path.Substring(_baseFolder.Length + 1) : string.Empty;
    }

    private bool IsArchivePath(string? path)
    {
        // The trailing "/" on both sides stops base "cfg" from matching "cfg2/x", while "cfg/x"
        // still matches.
        return string.IsNullOrEmpty(_baseFolder) || (NormalizePath(path) + "/").StartsWith(_baseFolder + "/", StringComparison.OrdinalIgnoreCase);
    }

    #region IDisposable

    public void Dispose() => _archive?.Dispose();

    #endregion
}
