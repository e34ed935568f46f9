/*
 * Holds the access-token timing attributes, each an integer count of seconds that the extension
 * converts to a TimeSpan.
 */
using System.Xml.Serialization;

namespace Zalvavia.Api.Security
{
	public class ServiceAuthenticationTokenOptions
	{
		[XmlAttribute("minLifeTime")]
		public int MinLifeTime { get; set; }

		[XmlAttribute("maxLifeTime")]
		public int MaxLifeTime { get; set; }

		[XmlAttribute("providerCacheCleanupInterval")]
		public int ProviderCacheCleanupInterval { get; set; }

		[XmlAttribute("validatorCacheCleanupInterval")]
		public int ValidatorCacheCleanupInterval { get; set; }

		/// <summary>
		/// The XML attribute name differs from the property name, so config files must spell it
		/// blackListCacheRefreshInterval.
		/// </summary>
		[XmlAttribute("blackListCacheRefreshInterval")]
		public int BlackListRefreshInterval { get; set; }
	}
}
