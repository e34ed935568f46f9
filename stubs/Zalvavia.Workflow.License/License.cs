// Stand-in for License of the maker's licensing component (Zalvavia.Workflow.License), which is
// not available. It ALWAYS refuses: no licence is loaded, every check fails, and CheckLicense
// throws the engine's authorization error. Nothing here can make it pass.
using System;
using System.Collections.Generic;
using System.Security;
using Zalvavia.Workflow.Common.Configuration;
using Zalvavia.Workflow.Engine;
using Zalvavia.Workflow.Engine.Licensing;
using Zalvavia.Workflow.Engine.Profiles;

namespace Zalvavia.Workflow.License;

/// <summary>
/// The engine's licence when no licence is available: it refuses the engine, every profile,
/// extension and region.
/// </summary>
public class License(ILicenseContainer container) : ILicense
{
    private const string Refusal = "No valid licence is available for the workflow engine.";

    public bool IsSolutionLicense => false;
    public bool IsLoaded => false;
    public bool IsActivated => false;
    public bool AllowOemMode => false;
    public int MaxOemClients => 0;
    public bool AllowBaselineOptimization => false;
    public bool IsServerLicense => false;
    public string? BrandingText => null;
    public string? LicenseInfoText => Refusal;
    public bool AllowDistributedSequences => false;
    public LicenseType LicenseType => LicenseType.NotSet;
    public DateTime? ExpirationDate => null;
    public bool IsExpired => true;
    public bool AllowConsole => false;

    public void ReloadLicense(string? serialNumber = null, string? licensePath = null) { }

    public void CheckLicense(string? serialNumber = null)
        => throw new EngineAuthorizationException(EngineAuthorizationExceptionReason.RequiresOtherLicense, Refusal);

    public IReadOnlyDictionary<string, string> GetLicenseValues() => container.Values;

    public string? GetLicenseValue(string key, string? defaultValue = null)
        => container.Values.TryGetValue(key, out var value) ? value : defaultValue;

    public SecureString? GetLicenseValueSecured(string key) => null;

    public bool IsExtensionLicensed(string? licenseKey) => false;

    public bool IsRegionLicensed(string? regionIdentifier) => false;

    public void CheckProfileLicensed(IEngineContainer engine, IProfile profile)
        => throw new ProfileNotLicensedException(Refusal, ProfileNotLicensedReason.SerialNumber);

    public bool CheckSerialNumber(string serialNumber) => false;
}
