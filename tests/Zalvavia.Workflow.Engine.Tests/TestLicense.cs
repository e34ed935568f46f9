using System.Security;
using Zalvavia.Workflow.Engine.Licensing;
using Zalvavia.Workflow.Engine.Profiles;

namespace Zalvavia.Workflow.Engine.Tests;

/// <summary>
/// The tests' own licence double, registered by the tests only: a loaded licence that allows the
/// console, every extension, region and profile.
/// </summary>
public sealed class TestLicense : ILicense
{
    private readonly Dictionary<string, string> _values = new() { ["lickey_feature_xml_reports"] = "true" };

    public bool IsSolutionLicense => false;
    public bool IsLoaded => true;
    public bool IsActivated => true;
    public bool AllowOemMode => false;
    public int MaxOemClients => 0;
    public bool AllowBaselineOptimization => false;
    public bool IsServerLicense => false;
    public string? BrandingText => "Test licence";
    public string? LicenseInfoText => "Test licence";
    public bool AllowDistributedSequences => false;
    public LicenseType LicenseType => LicenseType.NotSet;
    public DateTime? ExpirationDate => null;
    public bool IsExpired => false;
    public bool AllowConsole => true;

    public void ReloadLicense(string? serialNumber = null, string? licensePath = null) { }
    public void CheckLicense(string? serialNumber = null) { }
    public IReadOnlyDictionary<string, string> GetLicenseValues() => _values;
    public string? GetLicenseValue(string key, string? defaultValue = null) => _values.TryGetValue(key, out var value) ? value : defaultValue;
    public SecureString? GetLicenseValueSecured(string key) => null;
    public bool IsExtensionLicensed(string? licenseKey) => true;
    public bool IsRegionLicensed(string? regionIdentifier) => true;
    public void CheckProfileLicensed(IEngineContainer engine, IProfile profile) { }
    public bool CheckSerialNumber(string serialNumber) => true;
}
