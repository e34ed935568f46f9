using System;

namespace Zalvavia.Workflow.Connector.DataTypes
{
    /// <summary>
    /// Represents the info object of a simple version/document 
    /// </summary>
    [Serializable]
    public class SimpleObject : InfoObject
    {
        /// <summary>
        /// The user-id of the person who checked out the doc
        /// </summary>
        public Int32? CheckedOutBy { get; set; }
        /// <summary>
        /// The datetime when the doc was checked out
        /// </summary>
        public DateTime? CheckedOutDate { get; set; }
        /// <summary>
        /// The attached physical file with relative path to the file-repository root.
        /// </summary>
        public string RefFile { get; set; }
        /// <summary>
        /// The number of pages if applicable
        /// </summary>
        public Int32 Pages { get; set; }
        /// <summary>
        /// MD5 checksum of the file
        /// </summary>
        public String MD5 { get; set; }
        /// <summary>
        /// The XML format version
        /// </summary>
        public string FormatVersion { get; set; }
        /// <summary>
        /// Size of the file
        /// </summary>
        public long? Size { get; set; }
        /// <summary>
        /// True when the file is protected from modifications
        /// </summary>
        public bool? Protected { get; set; }
        /// <summary>
        /// True when the file has the fastweb property
        /// </summary>
        public bool? FastWebview { get; set; }
    }
}
