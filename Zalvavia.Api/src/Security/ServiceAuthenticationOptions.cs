/*
 * Describes the XML layout of the service authentication settings, with an access-token element
 * and a client-certificate element. It also supplies the config source that loads these settings
 * through XmlSerializer from a fixed relative file, checked against a schema.
 */
using System.IO;
using System.Xml.Serialization;
using Zalvavia.Configuration;

namespace Zalvavia.Api.Security
{
	[XmlRoot("serviceAuthentication")]
	public class ServiceAuthenticationOptions
	{
		[XmlElement("accessToken")]
		public ServiceAuthenticationTokenOptions TokenOptions { get; set; }

		[XmlElement("clientCertificate")]
		public CertificateFromStoreOptions ClientCertificate { get; set; }

		/// <summary>
		/// Builds a new source object on every read, so callers never share one instance.
		/// </summary>
		public static XmlConfigSource ConfigSource
		{
			get
			{
				return new XmlConfigSource
				{
					QualifiedTypeName = typeof(ServiceAuthenticationOptions).AssemblyQualifiedName,
					SourceFileName = Path.Combine("Foundation\\CurrentConfig", "serviceauth.xml"), 
					SchemaFileName = Path.Combine("Foundation\\Schemas", "serviceauth.xsd"), 
					FileNotFoundAction = FileNotFoundAction.ThrowException, 
					UseXmlSerializer = true
			};
			}
		}
	}
}
