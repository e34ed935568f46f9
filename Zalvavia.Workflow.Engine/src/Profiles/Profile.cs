/*
 * Holds one loaded workflow profile: its settings, severity levels, backbone definitions and a
 * tree of root items, and runs, searches and reports on that tree. Run executes the root items in
 * list order, each with its own fresh ModParams. It returns as soon as the engine is suspended.
 * After an exit point, or after a completed item whose next item is "[End Workflow]", it marks
 * every later root item skipped. Lookups, anchor counting, licence checks and the activity and
 * action listings all walk the same tree recursively through Children. GetProfileReport builds an
 * XML report through LegacyProfileWriter, localizes and enriches it, strips disabled parts, saves
 * it and renders HTML from it with an XSLT.
 */
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Xml.Xsl;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Common.Extensions;
using Zalvavia.Workflow.Engine.Extensions;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Engine.Licensing;
using Zalvavia.Workflow.Engine.Profiles.Writers;
using Zalvavia.Workflow.Engine.Reporting;
using Zalvavia.Workflow.Engine.Utils;
using Microsoft.Extensions.Logging;
using ISeverity = Zalvavia.Workflow.Engine.ExtensionContracts.v1.ISeverity;

namespace Zalvavia.Workflow.Engine.Profiles;

public class Profile : IProfile
{
    private readonly ILogger<Profile> _logger;
    private readonly IEngineContainer _engine;

    public string ProfileId { get; set; } = string.Empty;

    /// <summary>
    /// Get-only and set only by the constructor, from the file name minus its last extension; it
    /// stays empty when the path is null or empty.
    /// </summary>
    public string TagForLocalization { get; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? LocalizedName { get; set; } = string.Empty;
    public string Path { get; set; } = string.Empty;
    public string? BasedOnProfile { get; set; }
    public string Format { get; set; } = "None";
    public string VersionString { get; set; } = string.Empty;
    public string? Picture { get; set; } = string.Empty;
    public bool ShowInBrowser { get; set; }

    /// <summary>
    /// Text form of ShowInBrowser; the setter parses through the ToBool extension, so assigning it
    /// changes ShowInBrowser.
    /// </summary>
    public string ShowInBrowserString
    {
        get => ShowInBrowser.ToString();
        set => ShowInBrowser = value.ToBool();
    }

    /// <summary>
    /// Starts as the array built by the constructor; AddSetting reassigns it to an appended
    /// sequence, so a caller holding an earlier reference does not see settings added later.
    /// </summary>
    public IEnumerable<ProfileSetting> Settings { get; private set; }
    public Severities Severities { get; set; } = new Severities();
    public List<IWorkflowCompositeItem> RootItems { get; set; } = new List<IWorkflowCompositeItem>();
    public string? CustomData { get; set; } = string.Empty;

    // For profile export into external format
    public Dictionary<string, XmlDocument> NamingFilesEmbedded { get; } = [];
    public Dictionary<string, List<string>> CustomEnums { get; } = [];

    // Remember if profile has been encrypted/decrypted
    public bool IsEncrypted { get; set; } = false;

    // Identify protected profiles
    public bool IsProtected => IsProtectedByCustomer || IsProtectedByZalvavia;
    public bool IsProtectedByCustomer { get; set; }
    public bool IsProtectedByZalvavia { get; set; }

    public string? AllowedWithLicenseType { get; internal set; }

    private readonly Dictionary<string, IBackboneDefinition> _backboneDefinitions;

    /// <summary>
    /// Add new profile setting if not existing or replace old value with new value.
    /// </summary>
    /// <param name="profileSetting"></param>
    public void AddSetting(ProfileSetting profileSetting) // NOSONAR - if null no add or replace
    {
        // Matching is by exact, case-sensitive name, and the first match wins; on a match only
        // Value is overwritten, so Help, Regex, Type and LicenseLevel of the existing setting are
        // kept.
        var setting = Settings.FirstOrDefault(setting => setting?.Name == profileSetting.Name);

        if (setting == null)
            Settings = Settings.Append(profileSetting);
        else
            setting.Value = profileSetting.Value;
    }

    /// <summary>
    /// Lets each root item append its structure at depth 0, in root order.
    /// </summary>
    private string StructureAsString
    {
        get
        {
            var builder = new StringBuilder();

            foreach (var item in RootItems)
                item.AppendStructure(builder, 0);

            return builder.ToString();
        }
    }

    public Profile(ILogger<Profile> logger, IEngineContainer engine, string? path, IEnumerable<ProfileSetting> settings, Dictionary<string, IBackboneDefinition> backboneDefinitions)
    {
        _logger = logger;
        _engine = engine;
        _backboneDefinitions = backboneDefinitions;

        // Path receives the raw argument, possibly null, before path is normalized to empty for
        // the rest of the constructor.
        Path = path!;
        path ??= string.Empty;

        if (!string.IsNullOrEmpty(path))
        {
            TagForLocalization = new FileInfo(path).Name;
            // Only the last extension is cut: "profiles/demo.v2.xml" gives the name "demo.v2.xml"
            // and the tag "demo.v2"; a name with no dot is kept whole.
            var lastDotLocation = TagForLocalization.LastIndexOf('.');

            if (lastDotLocation >= 0)
                TagForLocalization = TagForLocalization[..lastDotLocation];
        }

        // Feeds the built-in p_profile_path settings below; on Unix, "profiles/demo.xml" gives
        // "profiles" and "profiles/" for the backslash variant. The built-ins come after the
        // passed settings, so a passed setting of the same name is found first by AddSetting.
        var profileDirectoryName = string.IsNullOrEmpty(path) ? string.Empty : System.IO.Path.GetDirectoryName(path);

        // settings which should be part of every profile
        Settings = settings.Concat(
        [
            new ProfileSetting {Name = "p_fullpathname", Value = path},
            new ProfileSetting {Name = "p_profile_fullpathname", Value = path},
            new ProfileSetting {Name = "p_profile_path", Value = profileDirectoryName!},
            new ProfileSetting {Name = "p_profile_path_backslash", Value = profileDirectoryName + System.IO.Path.DirectorySeparatorChar}
        ]).ToArray();
    }

    /// <summary>
    /// Returns null both when no item has the id and when the found item is not an activity.
    /// </summary>
    public IWorkflowActivity? GetActivity(string id)
    {
        return GetItem(id) as IWorkflowActivity;
    }

    /// <summary>
    /// Returns null, despite the null-forgiving operator, when no level matches; with duplicate
    /// levels the first in Levels wins.
    /// </summary>
    public ISeverity GetSeverity(int level)
    {
        return Severities.Levels.FirstOrDefault(severity => severity.Level == level)!;
    }

    public ISeverity GetSeverity(string name)
    {
        return Severities.Levels.FirstOrDefault(severity => severity.Name == name)!;
    }

    public IReadOnlyDictionary<string, IBackboneDefinition> GetBackboneDefinitions()
    {
        return _backboneDefinitions;
    }

    /// <summary>
    /// A null key returns false with an empty list; any other key is a plain dictionary lookup.
    /// </summary>
    public bool TryGetCustomEnum(string? key, out List<string> values)
    {
        values = [];

        if (key == null)
            return false;

        return CustomEnums.TryGetValue(key, out values!);
    }

    /// <summary>
    /// Gets the groups defined in the root of the profile.
    /// </summary>
    /// <param name="unpackConditionTrees">Whether to replicate groups defined inside flat conditions.</param>
    public IEnumerable<IWorkflowCompositeItem> GetRootGroups(bool unpackConditionTrees = true)
    {
        // Without unpacking, this is the live RootItems list itself, not a copy.
        if (!unpackConditionTrees)
            return RootItems;

        var rootGroups = new List<IWorkflowCompositeItem>();
        // Seeding in reverse and pushing children in reverse makes pops come out in document
        // order, and conditions are replaced by their children at any depth: roots [A, Cond(B1,
        // Cond(B2)), D] yield A, B1, B2, D.
        var groupStack = new Stack<IWorkflowCompositeItem>(RootItems.AsEnumerable().Reverse());

        while (groupStack.Count > 0)
        {
            var group = groupStack.Pop();

            if (group is WorkflowCondition)
            {
                // Every child of a condition must be composite; any other child makes this cast
                // throw InvalidCastException.
                foreach (var child in group.Children.Reverse())
                    groupStack.Push((IWorkflowCompositeItem)child);
            }
            else
            {
                rootGroups.Add(group);
            }
        }

        return rootGroups;
    }

    public void Run()
    {
        // Becomes true once a root item ends the workflow; from then on, every later root item is
        // only marked skipped.
        var precedingItemEndedActivity = false;

        foreach (var item in RootItems)
        {
            if (!precedingItemEndedActivity)
                item.Execute(new ModParams(_engine));
            else
                item.IsSkipped = true;

            // Check if the profile execution is suspended by a breakpoint
            if (_engine.IsSuspended)
                return;

            // Checked after the item has run, so the item that ends the workflow still executes;
            // on suspension the method has already returned before this check and before
            // ApplyNextItem.
            if (item.IsExitPoint || (item.NextItem.Equals("[End Workflow]") && item.IsCompleted))
                precedingItemEndedActivity = true;

            // check with next item exists or not
            item.ApplyNextItem(ItemExists);
        }
    }

    //checks that Activity with passed guid exists or not
    internal bool ItemExists(string guid)
    {
        // Only root items' Guids are compared, by exact ordinal match; descendants never count.
        if (string.IsNullOrEmpty(guid))
            return false;

        return RootItems.Any(item => item.Guid.Equals(guid));
    }

    /// <summary>
    /// A root item counts when its anchor is at least 0 and it is enabled, and its children are
    /// always searched as well, unlike the private overload.
    /// </summary>
    public int GetProgressAnchorCount()
    {
        var count = 0;

        foreach (var rootItem in RootItems)
        {
            // If root item has anchor defined and it is enabled then add an anchor to total anchor count
            if (rootItem.ProgressAnchor > -1 && rootItem.IsEnabled)
                ++count;

            count += GetProgressAnchorCount(rootItem);
        }

        return count;
    }

    /// <summary>
    /// Select is lazy, so the search stops at the first root whose own Guid or descendant matches;
    /// null when nothing matches.
    /// </summary>
    public IWorkflowItem? GetItem(string itemId)
    {
        return RootItems.Select(rootItem =>
            (rootItem.Guid == itemId) ? rootItem : rootItem.GetDescendant(itemId)
        ).FirstOrDefault(item => item != null);
    }

    /// <summary>
    /// Non-composite items are ignored, and only the root list is touched.
    /// </summary>
    public void RemoveRootItem(IWorkflowItem item)
    {
        if (item is IWorkflowCompositeItem compositeItem)
            RootItems.Remove(compositeItem);
    }

    public void ReplaceRootItem(IWorkflowItem oldItem, IWorkflowItem newItem)
    {
        if (oldItem is not IWorkflowCompositeItem oldCompositeItem || newItem is not IWorkflowCompositeItem newCompositeItem)
            return;

        // If oldItem is not a root item, IndexOf gives -1 and the list indexer throws
        // ArgumentOutOfRangeException.
        var index = RootItems.IndexOf(oldCompositeItem);
        RootItems[index] = newCompositeItem;
    }

    /// <summary>
    /// A child with an enabled anchor counts once and its subtree is not searched; otherwise it is
    /// searched unless it is an activity. For example, group G holding activity A1 (anchor 0) and
    /// subgroup S holding A2 (anchor 1) gives 2.
    /// </summary>
    private int GetProgressAnchorCount(IWorkflowCompositeItem item)
    {
        var count = 0;

        // get all composite child items
        foreach (var composite in item.Children.OfType<IWorkflowCompositeItem>())
        {
            // check current child item anchor and if found then it will be added to count
            if (composite.ProgressAnchor > -1 && composite.IsEnabled)
            {
                count++;
            }
            // if child item is not an activity then check its child items
            else if (composite is not IWorkflowActivity)
            {
                // get child node anchor count
                count += GetProgressAnchorCount(composite);
            }
        }

        return count;
    }

    public void CheckLicensedBackbones()
    {
        // Only definitions marked allowed are checked; the first one whose key is not a licensed
        // region aborts with a localized message.
        if (_backboneDefinitions.Any(backboneDefinition => backboneDefinition.Value.IsAllowed && !_engine.License.IsRegionLicensed(backboneDefinition.Key)))
            throw new ProfileNotLicensedException(
                _engine.Localization.Get("i18n_profile_not_licensed"),
                ProfileNotLicensedReason.Region
            );
    }

    public void CheckActionsLicense()
    {
        foreach (var item in RootItems)
            CheckActionsLicense(item);
    }

    private void CheckActionsLicense(IWorkflowItem item)
    {
        // Disabled items and their whole subtree are skipped, but conditions are descended into
        // even when disabled.
        if (!item.IsEnabled && item is not WorkflowCondition)
            return;

        if (item is IWorkflowAction action)
        {
            if (!_engine.License.IsExtensionLicensed(action.LicenseKey))
                throw new ProfileNotLicensedException(
                    _engine.Localization.Get("i18n_profile_not_licensed"),
                    ProfileNotLicensedReason.Extension
                );
        }

        // An action that is also composite has its children checked too.
        if (item is IWorkflowCompositeItem composite)
        {
            foreach (var child in composite.Children)
                CheckActionsLicense(child);
        }
    }

    /// <summary>
    /// Gets all activities inside this profile.
    /// </summary>
    public IEnumerable<IWorkflowActivity> GetActivities()
    {
        // Deferred and depth-first in document order; an activity is yielded without descending,
        // so activities nested inside it are not listed.
        foreach (var item in RootItems)
            foreach (var activity in GetActivities(item))
                yield return activity;
    }

    private static IEnumerable<IWorkflowActivity> GetActivities(IWorkflowItem item)
    {
        if (item is IWorkflowActivity activity)
            yield return activity;
        else if (item is IWorkflowCompositeItem composite)
            foreach (var child in composite.Children)
                foreach (var childActivity in GetActivities(child))
                    yield return childActivity;
    }

    /// <summary>
    /// Gets all actions inside this profile.
    /// </summary>
    public IEnumerable<IWorkflowAction> GetActions()
    {
        // Deferred and depth-first; activities are descended into because they are composite, but
        // an action's own children are not visited.
        foreach (var item in RootItems)
            foreach (var action in GetActions(item))
                yield return action;
    }

    private static IEnumerable<IWorkflowAction> GetActions(IWorkflowItem item)
    {
        if (item is IWorkflowAction action)
            yield return action;
        else if (item is IWorkflowCompositeItem composite)
            foreach (var child in composite.Children)
                foreach (var childAction in GetActions(child))
                    yield return childAction;
    }

    /// <summary>
    /// Creates a profile report xml file with the name Report_<profilename>.xml in the specified directory.
    /// </summary>
    /// <param name="reportPath">full directory path where file will be saved</param>
    /// <param name="isExtendedReport">if true additional checks will be performed</param>
    /// <param name="includeDisabledSections">if true disabled sections will be included in the report (not applied in standard report)</param>
    /// <exception cref="ArgumentException">is thrown if the directory <paramref name="reportPath"/> does not exist</exception>
    public void GetProfileReport(string reportPath, bool isExtendedReport, bool includeDisabledSections)
    {
        if (!Directory.Exists(reportPath))
            throw new ArgumentException($"'{reportPath}' does not exist!", nameof(reportPath));

        var reportXmlDocument = new XDocument();

        var profile = new XElement("ProfileReport",
            new XAttribute("name", Name),
            new XAttribute("format", Format),
            new XAttribute("version", VersionString),
            new XAttribute("extended_report", isExtendedReport.ToString())
        );

        if (!string.IsNullOrEmpty(BasedOnProfile))
            profile.Add(new XAttribute("based_on", BasedOnProfile));

        reportXmlDocument.Add(profile);

        // The writers must run before the localization loops below, because those loops select the
        // elements written here.
        LegacyProfileWriter.WriteSettings(this, profile, null, false);
        LegacyProfileWriter.WriteSeverities(this, profile, null, false);

        // Write definitions to report even if there are no items that reference defined backbone type
        LegacyProfileWriter.WriteBackboneDefinitions(this, profile);

        foreach (var setting in reportXmlDocument.XPathSelectElements("//settings/setting"))
        {
            try
            {
                var attr = setting.Attribute("name");
                // A missing name attribute throws here; like any localization failure, it is
                // logged at trace level and the raw name is kept.
                attr!.Value = _engine.Localization.Get(attr.Value);
            }
            catch(Exception ex)
            {
                _logger.LogTrace(ex, "Unable to localize setting.");
            }
        }

        foreach (var severity in reportXmlDocument.XPathSelectElements("//severities/severity"))
        {
            try
            {
                var attr = severity.Attribute("name");
                // The key is the severity name with a prefix, e.g. "Error" is looked up as
                // "i18n_severity_Error".
                attr!.Value = _engine.Localization.Get("i18n_severity_" + attr.Value);
            }
            catch (Exception ex)
            {
                _logger.LogTrace(ex, "Unable to localize severity.");
            }
        }

        foreach (var item in RootItems)
            LegacyProfileWriter.WriteItem(_engine, this, item, profile, true, false, null);

        // Each group or loop guid must resolve through GetItem, since GetFullGroupName
        // dereferences the result.
        foreach (var element in reportXmlDocument.XPathSelectElements("//group|//loop"))
        {
            var guid = element.GetAttributeValueOrDefault("guid", "");
            var item = GetItem(guid);
            element.Add(new XElement("help", _engine.Localization.Get(string.Format("i18n_item_{0}_name", guid))));
            element.Add(new XElement("fullname", GetFullGroupName(item!)));
        }

        foreach (var rule in reportXmlDocument.XPathSelectElements("//rule"))
        {
            var guid = rule.GetAttributeValueOrDefault("guid", "");
            // Every rule needs a numeric severity attribute, because an empty value makes
            // Convert.ToInt32 throw; an unknown level gets no reportcolor or levelname.
            var severity = GetSeverity(Convert.ToInt32(rule.GetAttributeValueOrDefault("severity", "")));
            var shorttext = _engine.Localization.Get(string.Format("i18n_rule_{0}_shorttext", guid));
            var help = _engine.Localization.Get(string.Format("i18n_rule_{0}_help", guid));

            rule.Add(new XElement("shorttext", shorttext));
            // Help is left empty when it equals the short text, e.g. when both keys localize to
            // the same string.
            rule.Add(new XElement("help", help.Equals(shorttext) ? string.Empty : help));
            if (severity != null)
            {
                rule.Add(new XAttribute("reportcolor", severity.Color));
                rule.Add(new XAttribute("levelname", severity.Name));
            }
        }

        foreach (var implementation in reportXmlDocument.XPathSelectElements("//implementation"))
        {
            // The id comes from the child meta element named 'id'; lickey is empty when the engine
            // has no implementation for it.
            var id = implementation.XPathSelectElement("meta[@name='id']").GetElementValueOrDefault("");
            implementation.Add(new XElement("help", _engine.Localization.Get(string.Format("i18n_extension_{0}", id))));
            implementation.Add(new XElement("lickey", _engine.GetActionImplementation(id)?.LicenseKey ?? string.Empty));
        }

        // Path "profiles/demo.xml" gives "Report_demo.xml" here and "Report_demo.html" below, both
        // inside reportPath.
        var profileName = System.IO.Path.GetFileNameWithoutExtension(Path);
        var reportPathXml = System.IO.Path.Combine(reportPath, $"Report_{profileName}.xml");

        try
        {
            // remove all not operative parts

            if (!includeDisabledSections)
            {
                // Removing an element also drops its subtree, and the query is re-run until a pass
                // finds nothing, so matches missed while the tree changed during a pass are caught
                // on the next pass.
                bool deleted;
                do
                {
                    deleted = false;
                    foreach (var element in reportXmlDocument.XPathSelectElements("//*[@enabled='false' or @visible='false']"))
                    {
                        element.Remove();
                        deleted = true;
                    }
                } while (deleted);
            }

            reportXmlDocument.Save(reportPathXml); //save report xml

        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error saving profile report");
            // After logging, the exception is rethrown, so no HTML is produced.
            throw;
        }

        // The stylesheet is read through the configuration file system; passing null settings
        // means the default XSLT settings, with the document() function and scripts off.
        var stylesheetFile = System.IO.Path.Combine(_engine.Configuration.StylesDirectory, "eValidator5ProfileReport.xslt");
        using var stylesheetStream = _engine.Configuration.ConfigFileSystem.OpenStream(stylesheetFile);
        using var xsltReader = XmlReader.Create(stylesheetStream);

        var resolver = new XmlUrlResolver { Credentials = System.Net.CredentialCache.DefaultCredentials };
        var style = new XslCompiledTransform();
        style.Load(xsltReader, null, resolver);

        using var reportWriter = XmlWriter.Create(System.IO.Path.Combine(reportPath, $"Report_{profileName}.html"), style.OutputSettings);
        // The in-memory document is transformed after the disabled parts were removed, so the HTML
        // matches the saved XML.
        style.Transform(reportXmlDocument.CreateNavigator(), null, reportWriter);
    }

    /// <summary>
    /// Walks up the parents and prefixes each non-condition ancestor with " / "; a group "Fonts"
    /// under a condition under "Checks" gives "Checks / Fonts".
    /// </summary>
    private string GetFullGroupName(IWorkflowItem group)
    {
        var item = group;

        var fullname = item.Name;
        item = item.Parent;
        while (item != null)
        {
            if (item is not WorkflowCondition)
                fullname = item.Name + " / " + fullname;

            item = item.Parent;
        }

        return fullname;
    }
}
