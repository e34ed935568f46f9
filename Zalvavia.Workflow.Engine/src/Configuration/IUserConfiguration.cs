/*
 * Per-user settings contract that merges two interfaces named IConfiguration and adds profile
 * selection, recent-item lists, parallelism, culture, report output switches, proxy settings and a
 * Save method. Nearly every member has both a getter and a setter, so callers change settings by
 * plain assignment.
 */
using System.Collections.Generic;

namespace Zalvavia.Workflow.Engine.Configuration;

/// <summary>
/// Both base interfaces are written with their full namespaces because each is named
/// IConfiguration, and a short name would be ambiguous here.
/// </summary>
public interface IUserConfiguration : Zalvavia.Workflow.Common.Configuration.IConfiguration, Zalvavia.Workflow.Engine.ExtensionContracts.v1.Configuration.IConfiguration
{
    string Profile { get; set; }

    string ProfileBinder { get; set; }

    /// <summary>
    /// RecentProfiles and RecentLists have no setter, so callers change them by adding to or
    /// removing from the returned List rather than replacing it; RecentApplications, by contrast,
    /// can be replaced.
    /// </summary>
    List<string> RecentProfiles { get; }

    List<string> RecentLists { get; }

    int MaxParallel { get; set; }

    List<string> RecentApplications { get; set; }

    string Culture { get; set; }

    string SerialNumber { get; set; }

    string ReportFolder { get; set; }

    string ApplicationPath { get; set; }

    bool CompressReportsToZip { get; set; }

    bool CopyZipToAppFolder { get; set; }

    bool KeepXmlReports { get; set; }

    bool GeneratePdfReport { get; set; }

    bool OfflineValidation { get; set; }

    bool CreateDateTimeFolder { get; set; }

    bool UseBaselineOptimization { get; set; }

    bool PromptBeforeStartingTriggeredProfile { get; set; }

    bool UseAutoDetection { get; set; }

    string AltRootFolder { get; set; }

    bool UseNewReporting { get; set; }

    string ProxyUrl { get; set; }

    string ProxyDomain { get; set; }

    string ProxyUser { get; set; }

    string ProxyPassword { get; set; }

    string ProxyPasswordCertStore { get; set; }

    bool ProxyEncryptPassword { get; set; }

    bool ProxyBypass { get; set; }

    bool ProxyShowDialogOnStart { get; set; }

    bool ProxyUseDefaultCredentials { get; set; }

    string InitialSequenceNumber { get; set; }

    string WorkstationQuickBarSettings { get; set; }

    bool PreferExtendedProfiles { get; set; }

    void Save();
}
