using System;

namespace Zalvavia.Workflow.Connector.DataTypes
{
    /// <summary>
    /// Represents a component version meta data.
    /// </summary>
    [Serializable]
    public class ComponentVersion
    {
        /// <summary>
        /// Gets initializes the name of the component.
        /// </summary>
        /// <value>The name of the component.</value>
        public required String ComponentName
        {
            // Both members are required and init-only, so they are set once at creation.
            get;
            init;
        }

        /// <summary>
        /// Gets initializes the actual version of the component.
        /// </summary>
        /// <value>The actual version.</value>
        public required String VersionActual
        {
            get;
            init;
        }
    }
}
