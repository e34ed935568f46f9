/*
 * Builds a layered configuration file system on top of a local folder. Layers are added in this
 * order: the "_overlay" subfolder if it exists, then the archives, then the default folder when
 * the configured path differs from it, then the base folder itself. When the base folder is the
 * only layer it is returned directly; otherwise all layers are wrapped in a composite.
 */
namespace Zalvavia.Configuration;

public static class ConfigFileSystemHelper
{
    public static IConfigFileSystem CreateBase(string path = null)
    {
        return new LocalConfigFileSystem(path ?? ZalvaviaConfigFolder.Path);
    }

    public static IConfigFileSystem Create(string path = null, Func<byte[], byte[]> decrypt = null, string[] updateArchives = null)
    {
        var baseCfs = CreateBase(path);

        var layers = new List<IConfigFileSystem>();

        if (baseCfs.FolderExists("_overlay"))
        {
            var overlayCfs = new NestedConfigFileSystem(baseCfs, "_overlay");
            layers.Add(overlayCfs);
        }

        // Archives found in the base folder are appended after the caller's list. One whose name
        // matches a listed path's file name, ignoring case, is skipped.
        var updateArchivesFiles = updateArchives?.ToList() ?? [];
        
        foreach (var file in baseCfs.FindFiles("", "*.cfa", recursive: false))
        {
            if (!updateArchivesFiles.Any(af => file.Equals(Path.GetFileName(af), StringComparison.OrdinalIgnoreCase)))
            {
                updateArchivesFiles.Add(file);
            }
        }

        foreach (var archiveFile in updateArchivesFiles)
        {
            // Without a decrypt function, encrypted entries are left out of the table of contents,
            // and an archive with no remaining entries adds no layer.
            var toc = GetArchiveToc(baseCfs, archiveFile, decrypt is null);
            if (toc != null && toc.Length != 0)
            {
                // The archive is opened again only when the lazy layer first needs it; the stream
                // used to read the table of contents is already closed.
                var fileSystem = new LazyConfigFileSystem(toc, () => new ArchivedConfigFileSystem(baseCfs.OpenStream(archiveFile), decrypt: decrypt, leaveOpen: false));

                layers.Add(fileSystem);
            }
        }
        if (!ZalvaviaConfigFolder.Path.Equals(ZalvaviaConfigFolder.DefaultPath) &&
            Directory.Exists(ZalvaviaConfigFolder.DefaultPath))
        {
            layers.Add(new LocalConfigFileSystem(ZalvaviaConfigFolder.DefaultPath));
        }

        layers.Add(baseCfs);

        IConfigFileSystem cfs = layers.Count == 1
            ? baseCfs
            : new CompositeConfigFileSystem(layers);

        return cfs;
    }

    private static string[] GetArchiveToc(IConfigFileSystem cfs, string file, bool excludeEncrypted)
    {
        using (var archiveStream = cfs.OpenStream(file))
        {
            return ArchivedConfigFileSystem.GetEntries(archiveStream, excludeEncrypted);
        }
    }
}
