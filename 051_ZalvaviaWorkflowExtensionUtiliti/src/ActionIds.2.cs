namespace Zalvavia.Workflow.Extension.Utilities
{
    /// <summary>
    /// Numeric values are the action ids the engine sees through Id strings; each must stay unique
    /// across the enum.
    /// </summary>
    public enum ActionIds
    {
        RequestLock = 2025081401,

        ReleaseLock = 2025081402,

        /// <summary>
        /// Reads custom config file from profile
        /// </summary>
        ReadProfileConfig = 2025081403,

        /// <summary>
        /// Extract ZIP archives
        /// </summary>
        ProcessZipArchive = 2025081404,

        /// <summary>
        /// Extract compressed archives
        /// </summary>
        ProcessCompressedArchive = 2025081405,

    }
}
