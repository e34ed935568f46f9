/*
 * Defines zalvavia_user as the constant name of the authentication cookie.
 */
namespace Zalvavia.Api.Security;

public class ZalvaviaAuthCookie {
    public const string Name = "zalvavia_user";
}
