using Zalvavia.Data.ORMapper;

namespace Zalvavia.Data.Entity
{
    /// <summary>
    /// Represent a state of an entity instance in the context of a transaction.
    /// </summary>
    internal class EntityInstance
    {
        /// <summary>
        /// Contains the entity instance
        /// </summary>
        public object Instance
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets object's key
        /// </summary>
        internal EntityKey EntityKey
        {
            get;
            set;
        }

        /// <summary>
        /// Indicates the initial state of the object
        /// </summary>
        public InitialState InitialState
        {
            get;
            set;
        }
    }
}
