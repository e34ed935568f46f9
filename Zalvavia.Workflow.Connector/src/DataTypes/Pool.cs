using System;

namespace Zalvavia.Workflow.Connector.DataTypes
{

    /// <summary>
    /// Datatype for creating a pool.
    /// </summary>
	[Serializable]
    public class Pool
    {
        /// <summary>
        /// Name of the pool.
        /// </summary>
        public required String Name { get; set; }
        /// <summary>
        /// Path to the pools mydocs / Docs folder.
        /// e.g. /projects/pool1
        /// </summary>
        public required String Path { get; set; }
        /// <summary>
        /// The minimum application folder level. Between 1 and 5.
        /// Level for uploading.
        /// </summary>
        public Int32 MinApplicationFolderLevel { get; set; }

        /// <summary>
        /// The maximum application folder level. Between 1 and 5
        /// Level for uploading.
        /// </summary>
        public Int32 MaxApplicationFolderLevel { get; set; }

        /// <summary>
        /// Type of the pool
        /// </summary>
        public PoolType Type { get; set; }
    }
}
