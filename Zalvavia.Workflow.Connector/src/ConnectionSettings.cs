/*
 * Carries what Connect needs to build one connection, and Mode decides which identity fields are
 * read.
 */
namespace Zalvavia.Workflow.Connector
{
    public class ConnectionSettings
    {
        public string BaseAddressOverride { get; set; }
        public string UserName { get; set; }
        public int? UserId { get; set; }
        public string Password { get; set; }
        public ConnectMode Mode { get; set; }
    }
}
