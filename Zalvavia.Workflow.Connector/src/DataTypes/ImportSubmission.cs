using System;
using System.Collections.Generic;
using Attribute = Zalvavia.Workflow.Connector.Attribute;

namespace Zalvavia.Workflow.Connector.DataTypes
{
    /// <summary>
    /// This class contains paramters to import an eSubmission.
    /// </summary>
    [Serializable]
    public class ImportSubmission
    {
        private List<Attribute> _attributePresets;

        /// <summary>
        /// Path to the eSubmission index.x file.
        /// </summary>
        /// <value>The path.</value>
        public string Path { get; set; }
        /// <summary>
        /// Gets or Sets the attribute presets.
        /// </summary>
        /// <value>The attribute presets.</value>
        public List<Attribute> AttributePresets
        {
            // Created on first read, so callers can add presets without assigning a list first;
            // assigning null resets it to a new empty list on the next read.
            get => _attributePresets ?? (_attributePresets = []);
            // The assigned list is kept by reference, not copied, so changes by the caller show
            // through.
            set => _attributePresets = value;
        }
        /// <summary>
        /// This sets if the links in hyperlinks.xml file be imported as a link or as a full document
        /// When this value is false Documumate imports the hyperlinks as a complete document
        /// </summary>
        public bool IncludeHyperlinks { get; set; } = true;
        /// <summary>
        /// Defaults to false, unlike IncludeHyperlinks, which defaults to true.
        /// </summary>
        public bool IncludeBookmarks { get; set; }
        public bool SetAsCurrentVersion { get; set; }
        /// <summary>
        /// Name of the group application.
        /// </summary>
        /// <value>The grouped child application.</value>
		public string GroupedChildApp { get; set; }
        /// <summary>
		/// Sequence of the group application.
		/// </summary>
        /// <value>The grouped child sequence.</value>
		public string GroupedChildSeq { get; set; }
    }
}
