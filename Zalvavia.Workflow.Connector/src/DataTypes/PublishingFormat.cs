using System;
using System.Collections.Generic;

namespace Zalvavia.Workflow.Connector.DataTypes
{
    /// <summary>
    /// This class represents the publishing format with all variations possible.
    /// </summary>
    [Serializable]
	public class PublishingFormat
    {
        /// <summary>
        /// A unique format name of the publishing format.
        /// </summary>
        public required String FormatName { get; set; }
		
		/// <summary>
		/// A list of key value pairs representing the all available parameters.
		/// The availability depends on the chosen publishing format.
		/// </summary>
        public Dictionary<String, String> Parameters { get; set; }
    }
}
