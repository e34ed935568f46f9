using System.IO;

namespace Zalvavia.PDFiumCore.Compat;

public static class PathExtensions
{
    /// <summary>
    /// On Windows, gives a path longer than MAX_PATH the <c>\\?\</c> (or <c>\\?\UNC\</c>) prefix, so
    /// the engine can open it; other paths, and every path on other systems, are returned unchanged.
    /// </summary>
    public static string ToLongWindowsPath(this string path)
    {
        if (!OperatingSystem.IsWindows() || path.Length < 260 || path.StartsWith(@"\\?\", StringComparison.Ordinal))
            return path;

        var fullPath = Path.GetFullPath(path);
        return fullPath.StartsWith(@"\\", StringComparison.Ordinal) ? @"\\?\UNC\" + fullPath[2..] : @"\\?\" + fullPath;
    }
}
