using System.Collections.Generic;
using System.Xml;

namespace Zalvavia.Workflow.Engine.Profiles;

/// <summary>
/// A loaded profile: its metadata, severities, settings and the tree of workflow items.
/// </summary>
public interface IProfile
{
    string ProfileId { get; }

    string Path { get; }

    string BasedOnProfile { get; }

    string Format { get; }

    string Name { get; set; }

    string? LocalizedName { get; }

    string VersionString { get; }

    string? Picture { get; set; }

    Severities Severities { get; }

    IEnumerable<ProfileSetting> Settings { get; }

    /// <summary>
    /// Settable, unlike the other protection flags.
    /// </summary>
    bool IsEncrypted { get; set; }

    bool IsProtected { get; }

    bool IsProtectedByCustomer { get; }

    bool IsProtectedByZalvavia { get; }

    string CustomData { get; }

    string AllowedWithLicenseType { get; }

    Dictionary<string, XmlDocument> NamingFilesEmbedded { get; }

    /// <summary>
    /// Returns null when no activity has that id.
    /// </summary>
    IWorkflowActivity? GetActivity(string id);

    ExtensionContracts.v1.ISeverity GetSeverity(int level);

    ExtensionContracts.v1.ISeverity GetSeverity(string name);

    IReadOnlyDictionary<string, ExtensionContracts.v1.IBackboneDefinition> GetBackboneDefinitions();

    /// <summary>
    /// values is null when the method returns false.
    /// </summary>
    bool TryGetCustomEnum(string key, out List<string>? values);

    /// <summary>
    /// Gets all root level groups for the workflow. From these groups, all children can be obtained within the group.
    /// </summary>
    /// <returns>Enumerable with <see cref="IWorkflowCompositeItem"/></returns>
    IEnumerable<IWorkflowCompositeItem> GetRootGroups(bool unpackConditionTrees = true);

    void Run();

    /// <summary>
    /// Number of progress anchors, used to scale main progress.
    /// </summary>
    int GetProgressAnchorCount();

    /// <summary>
    /// Gets the <see cref="IWorkflowItem"/> with the defined GUID.
    /// </summary>
    /// <param name="itemId">GUID of the item.</param>
    /// <returns>Item or null if not found.</returns>
    IWorkflowItem? GetItem(string itemId);

    /// <summary>
    /// License checks on the profile; both run against the engine's license.
    /// </summary>
    void CheckLicensedBackbones();

    void CheckActionsLicense();

    IEnumerable<IWorkflowAction> GetActions();

    IEnumerable<IWorkflowActivity> GetActivities();

    void AddSetting(ProfileSetting profileSetting);

    /// <summary>
    /// isExtendedReport and includeDisabledSections widen what the report covers.
    /// </summary>
    void GetProfileReport(string reportPath, bool isExtendedReport, bool includeDisabledSections);
}
