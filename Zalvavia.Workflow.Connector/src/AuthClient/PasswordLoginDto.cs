/*
 * Credentials that BasicAuth_LoginAsync sends as the body of its login request.
 */
namespace Zalvavia.CoreServices.API.AuthClient.v1
{
    public class PasswordLoginDto
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
