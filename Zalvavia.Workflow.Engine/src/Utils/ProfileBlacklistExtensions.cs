using System.IO;

namespace Zalvavia.Workflow.Engine.Utils
{
    public static class ProfileBlacklistExtensions
    {
        /// <summary>
        /// The blacklist is a '|'-separated list of profile file names or full paths; a profile is
        /// on it when its file name or its path equals an entry, ignoring case.
        /// </summary>
        public static bool IsOnBlacklist(this string profilePath, string? blacklist)
            => !string.IsNullOrEmpty(profilePath) && (blacklist ?? string.Empty)
                .Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Any(entry => entry.Equals(Path.GetFileName(profilePath), StringComparison.OrdinalIgnoreCase)
                              || entry.Equals(profilePath, StringComparison.OrdinalIgnoreCase));
    }
}
