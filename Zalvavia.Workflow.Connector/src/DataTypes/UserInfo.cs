/*
 * Plain data holder for a user's name, numeric id, e-mail and description, all of which must be
 * set when the object is created.
 */
using System.Linq.Expressions;
using System.Xml.Serialization;


namespace Zalvavia.Workflow.Connector.DataTypes
{
    public class UserInfo
    {
        public required string UserName { get; set; }
        public required int UserId { get; set; }
        public required string EMail { get; set; }
        public required string Description { get; set; }
    }
}
