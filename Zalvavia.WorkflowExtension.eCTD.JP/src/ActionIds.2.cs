namespace Zalvavia.Workflow.Extension.eCTD.JP
{
    using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

    /// <summary>
    /// Hint to workflow
    /// </summary>
    public enum ActionIds
    {
        /// <summary>
        /// Path length in leaf is within tolerance
        /// </summary>
        LeafCheck_PathLength,

        /// <summary>
        /// Referenced Modified file exists
        /// </summary>
        LeafCheck_ModFileExistence,

        /// <summary>
        /// Referenced Modified file properties
        /// </summary>
        LeafCheck_ModFileProperties,

        /// <summary>
        /// Checksum for content files (single Xml file)
        /// </summary>
        LeafCheck_ChecksumValue_SingleFile
        
    }
}
