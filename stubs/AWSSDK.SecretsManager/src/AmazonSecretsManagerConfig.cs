// Stands in for Amazon.SecretsManager.AmazonSecretsManagerConfig of the AWSSDK.SecretsManager package
// (not served by the NuGet feed): only the members that Zalvavia's secrets provider sets.
using Amazon.Runtime.CredentialManagement;

namespace Amazon.SecretsManager;

public class AmazonSecretsManagerConfig
{
    public RegionEndpoint RegionEndpoint { get; set; }

    public Profile Profile { get; set; }

    /// <summary>Overrides the service address (default https://secretsmanager.REGION.amazonaws.com/).</summary>
    public string ServiceURL { get; set; }

    /// <summary>The region set here, else the profile's, else the SDK's fallback (AWS_REGION ...).</summary>
    internal RegionEndpoint ResolveRegion()
    {
        if (RegionEndpoint != null) return RegionEndpoint;
        if (Profile != null && new CredentialProfileStoreChain(Profile.Location).TryGetProfile(Profile.Name, out var profile) && profile.Region != null)
            return profile.Region;
        return Amazon.Runtime.FallbackRegionFactory.GetRegionEndpoint() ?? throw new AmazonSecretsManagerException("No region was configured.");
    }
}
