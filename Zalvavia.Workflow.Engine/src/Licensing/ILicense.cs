/*
 * License contract exposing loaded, activated, expiry and type state, feature permissions and
 * limits, branding and info text, and raw license values, with methods to reload, check a serial
 * number, and test extensions, regions and profiles.
 */
using System;
using System.Collections.Generic;
using System.Security;
using Zalvavia.Workflow.Engine.Profiles;

namespace Zalvavia.Workflow.Engine.Licensing;

public interface ILicense
{
    bool IsSolutionLicense { get; }

    bool IsLoaded { get; }

    bool IsActivated { get; }

    bool AllowOemMode { get; }

    int MaxOemClients { get; }

    bool AllowBaselineOptimization { get; }

    bool IsServerLicense { get; }

    string? BrandingText { get; }

    string? LicenseInfoText { get; }

    bool AllowDistributedSequences { get; }

    LicenseType LicenseType { get; }

    /// <summary>
    /// ExpirationDate is nullable, so it may hold no value while IsExpired still yields a plain
    /// bool.
    /// </summary>
    DateTime? ExpirationDate { get; }

    bool IsExpired { get; }

    bool AllowConsole { get; }

    void ReloadLicense(string? serialNumber = null, string? licensePath = null);

    void CheckLicense(string? serialNumber = null);

    IReadOnlyDictionary<string, string> GetLicenseValues();

    string? GetLicenseValue(string key, string? defaultValue = null);

    SecureString? GetLicenseValueSecured(string key);

    public bool IsExtensionLicensed(string? licenseKey);

    public bool IsRegionLicensed(string? regionIdentifier);

    void CheckProfileLicensed(IEngineContainer engine, IProfile profile);

    bool CheckSerialNumber(string serialNumber);
}
