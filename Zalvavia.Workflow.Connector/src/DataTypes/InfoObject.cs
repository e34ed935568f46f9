using System;

namespace Zalvavia.Workflow.Connector.DataTypes
{
    /// <summary>
    /// Base class for phisical information objects (Folder, Document, etc.)
    /// </summary>
    [Serializable]
    public abstract class InfoObject : DVOBase
    {
        /// <summary>
        /// Id of the latest version of the document.
        /// </summary>
        public String VersionId { get; set; }
    }
}
