using System.IO;
using System.Text.RegularExpressions;

namespace Zalvavia.Workflow.Common
{
    public static class PathsHelper
    {
        /// <summary>
        /// True for paths rooted on this system and for Windows drive ("C:\...", "C:/...") and UNC
        /// ("\\server\...") paths, which hrefs in submissions may contain on any system.
        /// </summary>
        public static bool IsPathRooted(this string path)
            => !string.IsNullOrEmpty(path) && (Path.IsPathRooted(path) || Regex.IsMatch(path, @"^([A-Za-z]:[\\/]|\\\\)"));
    }
}
