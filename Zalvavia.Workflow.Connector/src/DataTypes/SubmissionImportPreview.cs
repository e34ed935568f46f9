using System;
using System.Collections.Generic;
using Attribute = Zalvavia.Workflow.Connector.Attribute;

namespace Zalvavia.Workflow.Connector.DataTypes
{
    /// <summary>
    /// This class represents the preview result of an XML submission.
    /// </summary>
    [Serializable]
    public class SubmissionImportPreview
    {
        /// <summary>
        /// Lazily created list, kept by reference when assigned.
        /// </summary>
        private List<Attribute> _attributePresets;

        /// <summary>
        /// Path to the XML submission.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Mandatory attributes found from the metaData.x file.
        /// </summary>
        public List<Attribute> AttributePresets
        {
            // Never returns null: a missing list becomes a new empty one, which is then stored, so
            // further reads return that same instance.
            get => _attributePresets ?? (_attributePresets = []);
            // Setting null drops the current list; the next read starts a fresh empty one.
            set => _attributePresets = value;
        }

        /// <summary>
        /// The pool version the Submission can be found in.
        /// </summary>
        public string EnforceVersionNo { get; set; }

        /// <summary>
        /// The submission format of the general package.
        /// </summary>
        public string GeneralFormat { get; set; }

        /// <summary>
        /// The version of the general package.
        /// </summary>
        public string GeneralVersion { get; set; }

        /// <summary>
        /// The regional specific format of the submission.
        /// </summary>
        public string RegionalFormat { get; set; }

        /// <summary>
        /// The regional specific version of the submission.
        /// </summary>
        public string RegionalVersion { get; set; }

        /// <summary>
        /// The errors encountered during preview of the submission.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// The group the submission is targeted at.
        /// </summary>
		public string GroupedChildApp { get; set; }

        /// <summary>
        /// The sequence inside the group the submission is targeted at.
        /// </summary>
		public string GroupedChildSeq { get; set; }
    }
}
