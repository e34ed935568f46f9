/*
 * Defines zalvavia as the constant name of the authentication token.
 */
namespace Zalvavia.Api.Security;

public class ZalvaviaAuthToken {
    public const string Name = "zalvavia";
}
