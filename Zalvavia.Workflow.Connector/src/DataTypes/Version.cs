namespace Zalvavia.Workflow.Connector.DataTypes
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Serialization;

    public class Version : DVOBase
    {
        private readonly InfoObject[] _infoObjects;
        
        /// <summary>
        /// Gets or Sets DocumentId
        /// </summary>
        public required string DocumentId { get; set; }

        /// <summary>
        /// Gets or Sets VersionNo
        /// </summary>
        public required string VersionNo { get; set; }

        /// <summary>
        /// Gets or Sets CurrentObjectId
        /// </summary>
        public required string CurrentObjectId { get; set; }

        /// <summary>
        /// Gets or Sets InfoObjects
        /// </summary>
        public IEnumerable<InfoObject> InfoObjects
        {
            get
            {
                // A null backing array becomes an empty sequence, so callers never see null from
                // this getter.
                IEnumerable<InfoObject>?  retVal = _infoObjects;
                return retVal ?? Enumerable.Empty<InfoObject>();
            }
            init
            {
                // The init copies the incoming sequence into an array, and a null value leaves the
                // backing field null.
                _infoObjects = value?.ToArray();
            }
        }
    }
}
