/*
 * Defines the authentication type string for Zalvavia identities as a constant.
 */
namespace Zalvavia.Api.Security;

public class ZalvaviaIdentity {
    public const string AuthenticationType = "ZALVAVIA Authentication";
}
