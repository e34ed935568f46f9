/*
 * Declares a certificate options subtype that adds no members of its own.
 */
namespace Zalvavia.Api.Security
{
	public class SystemClientCertificateOptions : CertificateOptions
	{
	}
}
