/*
 * Converts the deserialized authentication settings into InternalAccessTokenOptions. Configure
 * writes into an existing target, and InternalAccessTokenOptions creates a fresh target and
 * delegates to Configure.
 */
using System;

namespace Zalvavia.Api.Security
{
	public static class ServiceAuthenticationOptionsExtensions
	{ 
		public static void Configure(this ServiceAuthenticationOptions authOptions, InternalAccessTokenOptions tokenOptions)
		{
			// Wraps the store settings in a new CertificateOptions, which replaces any certificate
			// already set on the target.
			tokenOptions.Certificate = new CertificateOptions { Store = authOptions.ClientCertificate };
			// Reads each integer setting as seconds, so 300 becomes a five-minute TimeSpan.
			// TokenOptions must be non-null from here on, or dereferencing it throws.
			tokenOptions.MinLifeTime = TimeSpan.FromSeconds(authOptions.TokenOptions.MinLifeTime);
			tokenOptions.MaxLifeTime = TimeSpan.FromSeconds(authOptions.TokenOptions.MaxLifeTime);
			tokenOptions.ProviderCacheCleanupInterval = TimeSpan.FromSeconds(authOptions.TokenOptions.ProviderCacheCleanupInterval);
			tokenOptions.ValidatorCacheCleanupInterval = TimeSpan.FromSeconds(authOptions.TokenOptions.ValidatorCacheCleanupInterval);
			// The XML value blackListCacheRefreshInterval is written to
			// SessionBlacklistRefreshInterval.
			tokenOptions.SessionBlacklistRefreshInterval = TimeSpan.FromSeconds(authOptions.TokenOptions.BlackListRefreshInterval);
		}

		public static InternalAccessTokenOptions InternalAccessTokenOptions(this ServiceAuthenticationOptions authOptions)
		{
			var tokenOptions = new InternalAccessTokenOptions();
			authOptions.Configure(tokenOptions);

			return tokenOptions;
		}
	}
}
