namespace Zalvavia.Workflow.Extension.docuBridge.Helpers;

public static class PathExtensions
{
    /// <summary>
    /// Writes the path with '/' separators, as docuBridge gives pool paths, so a local path can be
    /// compared with them; e.g. "C:\pools\app" becomes "C:/pools/app".
    /// </summary>
    public static string NormalizePath(this string path) => path.Replace('\\', '/');
}
