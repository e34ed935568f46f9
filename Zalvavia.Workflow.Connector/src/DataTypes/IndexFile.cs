using System;

namespace Zalvavia.Workflow.Connector.DataTypes
{
    /// <summary>
    /// Class for comparisons
    /// </summary>
    [Serializable]
    public class IndexFile
    {
        /// <summary>
        /// The path to the indexfile
        /// </summary>
        public required String Path { get; set; }
        /// <summary>
        /// The format name of the file
        /// </summary>
        public String Format { get; set; }
        /// <summary>
        /// The checksum (md5) of the file
        /// </summary>
        public String MD5 { get; set; }
        /// <summary>
        /// The license state of the file
        /// </summary>
        public Boolean Licensed { get; set; }
    }
}
