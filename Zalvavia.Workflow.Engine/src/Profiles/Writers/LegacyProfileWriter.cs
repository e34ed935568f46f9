/*
 * Serializes a workflow profile into a legacy XML document and saves it to disk. SaveProfile
 * writes the root attributes and embeds a copy of a resx template. It then writes settings,
 * severities, backbone definitions, custom data and every root group through the recursive
 * WriteItem dispatcher. When updateResX is set, each writer adds or overwrites localized strings
 * in the embedded resx through UpdateResxData. Some steps change the model: invalid severity I18N
 * values are replaced, and LinkedTo is cleared for a moment while children are written.
 */
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.Reporting;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Engine.Profiles.Writers
{
    public class LegacyProfileWriter : IProfileWriter
    {
        private readonly ILogger<LegacyProfileWriter> _logger;
        /// <summary>
        /// Settings with these names are left out of the written settings; the default string
        /// comparer makes the match case-sensitive.
        /// </summary>
        private static readonly IReadOnlySet<string> ProfileSettingsToIgnore = new HashSet<string> { "p_fullpathname", "p_profile_fullpathname", "p_profile_path", "p_profile_path_backslash" };

        public LegacyProfileWriter(ILogger<LegacyProfileWriter> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// resolveLinkedTo writes the children of linked composite items inline instead of a
        /// linked_to reference, and makes relative automator module paths absolute; updateResX
        /// turns on resx updates in every writer.
        /// </summary>
        public void SaveProfile(IEngineContainer engine, Profile profile, string file, bool resolveLinkedTo, bool updateResX)
        {
            if (profile.IsEncrypted)
            {
                // The check runs before any XML is built, so no file is touched for an encrypted
                // profile.
                throw new Exception("Cannot save encrypted profiles");
            }

            XDocument profileDocument = new XDocument(new XDeclaration("1.0", "utf-8", "yes"));
            // xml:space="preserve" on the root asks readers to keep whitespace in setting,
            // parameter and comment values as written.
            XElement profileElement = new XElement(
                "profile",
                new XAttribute(XNamespace.Xml + "space", "preserve"),
                new XAttribute("name", profile.Name),
                new XAttribute("format", profile.Format),               
                new XAttribute("version", profile.VersionString),
                new XAttribute("show_in_browser", profile.ShowInBrowserString));
            
            // Optional attributes are left out entirely when null or empty rather than written as
            // empty strings.
            if (!string.IsNullOrEmpty(profile.ProfileId))
            {
                profileElement.Add(new XAttribute("profile_id", profile.ProfileId));
            }
            if (!string.IsNullOrEmpty(profile.Picture))
            {
                profileElement.Add(new XAttribute("picture", profile.Picture));
            }

            profileDocument.Add(profileElement);

            var resourcesFile = System.IO.Path.Combine(engine.Configuration.ResourcesDirectory, "ZALVAVIA.Automator.Template.en-US.resources.resx");
            // The template is read fresh on every save, so the embedded resx always starts from
            // the template and then receives this profile's strings.
            XDocument resourcesDocument = XDocument.Load(engine.Configuration.ConfigFileSystem.OpenStream(resourcesFile));

            // The template's root already belongs to resourcesDocument, so LINQ to XML adds a
            // copy; edits below change only the copy inside the profile.
            XElement resxElement = new XElement("resx", resourcesDocument.Root!);

            profileElement.Add(resxElement);

            // The template root must be named "root"; otherwise this is null, and the first
            // UpdateResxData call throws when updateResX is set.
            XElement resxRootElement = resxElement.Element("root")!;

            // The call order fixes the element order in the file: settings, severities,
            // definitions, then the workflow items after the resx block.
            WriteSettings(profile, profileElement, resxRootElement, updateResX);
            WriteSeverities(profile, profileElement, resxRootElement, updateResX);
            WriteBackboneDefinitions(profile, profileElement);
            
            // Custom data goes inside the resx wrapper, next to the copied template root, not
            // directly under the profile element.
            WriteCustomData(profile, resxElement);

            foreach (var rootItem in profile.GetRootGroups(false))
            {
                WriteItem(engine, profile, rootItem, profileElement, resolveLinkedTo, updateResX, resxRootElement);
            }

            // ensures that empty elements does not contain CDATA nodes - causes issues with some parsers
            var emptyElements = profileDocument.Descendants().Where(element => element.Value == string.Empty && !element.HasElements);
            // Elements that have attributes but an empty value keep their attributes; only their
            // empty child nodes are removed, so they serialize as self-closing tags.
            foreach (XElement element in emptyElements)
            {
                element.RemoveNodes();
            }

            try
            {
                // The file is written only after the whole tree is built, so an exception in any
                // writer above leaves an existing file untouched.
                profileDocument.Save(file);
            }
            catch (Exception exc)
            {
                _logger.LogError(exc, "Error saving profile to '{file}'", file);
                // The bare throw keeps the original stack trace for callers after the path has
                // been logged.
                throw;
            }
        }

        /// <summary>
        /// Settings are sorted by name, so the file order does not depend on the order of the
        /// profile's settings list.
        /// </summary>
        internal static void WriteSettings(Profile profile, XElement rootElement, XElement resxRootElement, bool updateResX)     
        {
            XElement settingsElement = new XElement("settings");
            rootElement.Add(settingsElement);
            foreach (ProfileSetting profileSetting in profile.Settings.Where(setting => !ProfileSettingsToIgnore.Contains(setting.Name)).OrderBy(setting => setting.Name))
            {
                settingsElement.Add(new XElement(
                    "setting",
                    new XAttribute("name", profileSetting.Name),
                    new XAttribute("license_level", profileSetting.LicenseLevel),
                    new XAttribute("regex", profileSetting.Regex),
                    new XAttribute("type", profileSetting.Type),
                    profileSetting.Value.ReplaceNonXmlChars(false)));

                if (updateResX)
                {
                    // The resx entry is keyed by the setting name; when Help is empty the name is
                    // also the value, e.g. a setting "p_timeout" with no help gives data
                    // "p_timeout" = "p_timeout".
                    UpdateResxData(resxRootElement, profileSetting.Name, string.IsNullOrEmpty(profileSetting.Help) ? profileSetting.Name : profileSetting.Help);
                }
            }
        }

        /// <summary>
        /// Writes severity levels in ascending Level order, with the GUID in the name attribute and
        /// the display name moved into the resx.
        /// </summary>
        internal static void WriteSeverities(Profile profile, XElement rootElement, XElement resxRootElement, bool updateResX)     
        {
            XElement severitiesElement = new XElement(
                "severities",
                new XAttribute("default_color", profile.Severities.DefaultColor));
            rootElement.Add(severitiesElement);

            foreach (Severity severity in profile.Severities.Levels.OrderBy(severity => severity.Level))
            {
                // A missing or non-GUID I18N is replaced on the Severity object itself, so the new
                // GUID stays in the model and later saves reuse it.
                if(string.IsNullOrEmpty(severity.I18N) || !Guid.TryParse(severity.I18N, out _))
                {
                    severity.I18N = Guid.NewGuid().ToString();
                }
                severitiesElement.Add(new XElement(
                    "severity",
                    new XAttribute("level", severity.Level.ToString()),
                    new XAttribute("name", severity.I18N),
                    new XAttribute("reportcolor", severity.Color)));

                if (updateResX)
                {
                    // The resx key is "i18n_severity_" plus the GUID, which ties the localized
                    // display name to the name attribute written above.
                    UpdateResxData(resxRootElement, "i18n_severity_" + severity.I18N, severity.Name.ReplaceNonXmlChars(false));
                }
            }
        }

        /// <summary>
        /// Only definitions marked IsAllowed are written, each as a "version" element whose id is
        /// the dictionary key.
        /// </summary>
        internal static void WriteBackboneDefinitions(Profile profile, XElement rootElement)
        {
            XElement backboneDefinitionsElement = new XElement("definitions");
            rootElement.Add(backboneDefinitionsElement);

            foreach (KeyValuePair<string, IBackboneDefinition> backboneDefinition in profile.GetBackboneDefinitions().Where(backboneDefinition => backboneDefinition.Value.IsAllowed))
            {
                XElement backboneDefinitionElement = new(
                    "version", 
                    new XAttribute("id", backboneDefinition.Key),
                    new XAttribute("versionno", backboneDefinition.Value.Version),
                    new XAttribute("description", backboneDefinition.Value.Description.ReplaceNonXmlChars(false)),
                    new XAttribute("naming_mode", backboneDefinition.Value.IsStrictNaming ? "strict" : string.Empty));

                if(!string.IsNullOrEmpty(backboneDefinition.Value.NamingFile))
                {
                    backboneDefinitionElement.Add(new XAttribute("naming_file", backboneDefinition.Value.NamingFile));
                }

                backboneDefinitionsElement.Add(backboneDefinitionElement);
            }
        }

        /// <summary>
        /// The custom element is always written, empty when the profile has no custom data.
        /// </summary>
        private void WriteCustomData(Profile profile, XElement resxElement)
        {
            XElement customElement = new XElement("custom");
            if (!string.IsNullOrEmpty(profile.CustomData))
            {
                // CustomData must be well-formed XML with a single root element; otherwise Parse
                // throws and the save stops before the file is written.
                var profileCustomData = XElement.Parse(profile.CustomData);
                customElement.Add(profileCustomData);
            }
            resxElement.Add(customElement);
        }

        /// <summary>
        /// The first matching case wins, so a type deriving from one listed earlier takes the
        /// earlier case; items of other types are skipped without output. The condition and link
        /// arguments are set only by WriteCondition.
        /// </summary>
        internal static void WriteItem(IEngineContainer engine, Profile profile, IWorkflowItem item, XElement parentElement, bool resolveLinkedTo, bool updateResX, XElement resxRootElement, string? conditionString = null, string? previousItem = null, string? nextItem = null)
        {
            switch (item)
            {
                case WorkflowGroup group:
                    WriteCompositeItem(engine, profile, "group", group, parentElement, resolveLinkedTo, updateResX, resxRootElement, conditionString, previousItem, nextItem);
                    break;
                case WorkflowLoop loop:
                    WriteLoop(engine, profile, loop, parentElement, resolveLinkedTo, updateResX, resxRootElement, conditionString, previousItem, nextItem);
                    break;
                case WorkflowActivity activity:
                    WriteActivity(engine, profile, activity, parentElement, resolveLinkedTo, updateResX, resxRootElement, conditionString, previousItem, nextItem);
                    break;
                case WorkflowAction action:
                    WriteAction(profile, action, parentElement, resolveLinkedTo, updateResX, resxRootElement, conditionString, previousItem, nextItem);
                    break;
                case WorkflowCondition condition:
                    WriteCondition(engine, profile, condition, parentElement, resolveLinkedTo, updateResX, resxRootElement, previousItem);
                    break;
            }
        }

        /// <summary>
        /// Builds the element shared by groups, loops and activities, adds it to the parent, then
        /// recurses into the children and returns the element so callers can add their own
        /// attributes.
        /// </summary>
        private static XElement WriteCompositeItem(IEngineContainer engine, Profile profile, string elementName, WorkflowCompositeItem item, XElement parentElement, bool resolveLinkedTo, bool updateResX, XElement resxRootElement, string? condition = null, string? previousItem = null, string? nextItem = null)
        {
            // The item's own NextItem takes precedence over the link passed in by WriteCondition.
            if(!string.IsNullOrEmpty(item.NextItem))
            {
                nextItem = item.NextItem;
            }

            var itemElement = new XElement(
                elementName,
                new XAttribute("name", item.Name.ReplaceNonXmlChars(false)),
                new XAttribute("depends_on", item.DependsOn),
                new XAttribute("parallel", item.ExecuteInParallel),
                new XAttribute("id", item.Id),
                new XAttribute("visible", item.IsVisible),
                new XAttribute("progress_anchor", item.ProgressAnchor),
                new XAttribute("show_in_summary", item.ShowInSummary),
                new XAttribute("enabled", item.IsEnabled));
            if(item.IsExitPoint){
                itemElement.Add(new XAttribute("is_exit_point", item.IsExitPoint));
            }
            string guid = item.Guid;
            // A generated GUID goes only into the XML and is not stored on the item, so an item
            // without a GUID gets a different one on each save.
            if (string.IsNullOrEmpty(guid))
            {
                guid = Guid.NewGuid().ToString();
            }
            itemElement.Add(new XAttribute("guid", guid));
            // The condition attribute is always present on composites, empty outside a condition's
            // yes branch, unlike actions, which omit it.
            itemElement.Add(new XAttribute("condition", condition ?? string.Empty));
            if(!string.IsNullOrEmpty(item.ConditionHelp))
            {
                itemElement.Add(new XAttribute("condition_help", item.ConditionHelp));
            }
            if (!string.IsNullOrEmpty(previousItem))
            {
                itemElement.Add(new XAttribute("previous_item", previousItem));
            }
            if (!string.IsNullOrEmpty(nextItem))
            {
                itemElement.Add(new XAttribute("next_item", nextItem));
            }
            if (!string.IsNullOrEmpty(item.LinkedTo) && !resolveLinkedTo)
            {
                itemElement.Add(new XElement("linked_to", item.LinkedTo));
            }
            if (item.IsResumePoint)
            {
                itemElement.Add(new XAttribute("is_resume_point", item.IsResumePoint));
            }
            if (item.Size != null)
            {
                itemElement.Add(new XAttribute("size", item.Size.ToString()!));
            }
            if (item.SizeCondition != null)
            {
                itemElement.Add(new XAttribute("condition_size", item.SizeCondition.ToString()!));
            }
            // A comment element is written when it is visible or has text; its visible attribute
            // uses bool.ToString, giving "True" or "False".
            if (item.IsCommentVisible || !string.IsNullOrEmpty(item.Comment))
            {
                var commentElement = new XElement("comment", new XAttribute("visible", item.IsCommentVisible.ToString()), item.Comment);
                if (item.SizeComment != null)
                {
                    commentElement.Add(new XAttribute("size",item.SizeComment.ToString()!));
                }
                itemElement.Add(commentElement);
            }

            parentElement.Add(itemElement);

            if (updateResX)
            {
                // The name's resx entry is written before the children recurse, so a parent's key
                // comes before its descendants' keys in the resx.
                UpdateResxData(resxRootElement, engine.Localization.GetLocalizationKey(item, false), item.Name);
            }

            // LinkedTo is saved and cleared so the emptiness check below writes the children
            // inline, then restored so the model is left as it was.
            var linkedTo = item.LinkedTo;
            if (resolveLinkedTo) 
            {
                item.LinkedTo = string.Empty;
            }
            // Without resolveLinkedTo, a linked item gets only its linked_to element and none of
            // its children.
            if (string.IsNullOrEmpty(item.LinkedTo))
            {
                foreach (var child in item.Children)
                {
                    WriteItem(engine, profile, child, itemElement, resolveLinkedTo, updateResX, resxRootElement);
                }
            }
            item.LinkedTo = linkedTo;

            return itemElement;
        }

        /// <summary>
        /// Loops are written as composites, then given their foreach expression and init activity
        /// attributes.
        /// </summary>
        private static void WriteLoop(IEngineContainer engine, Profile profile, WorkflowLoop loop, XElement parentElement, bool resolveLinkedTo, bool updateResX, XElement resxRootElement, string? condition = null, string? previousItem = null, string? nextItem = null)
        {
            var loopElement = WriteCompositeItem(engine, profile, "loop", loop, parentElement, resolveLinkedTo, updateResX, resxRootElement, condition, previousItem, nextItem);
            loopElement.Add(new XAttribute("foreach", loop.LoopExpression));
            loopElement.Add(new XAttribute("initrule", loop.InitActivity));
        }

        private static void WriteActivity(IEngineContainer engine, Profile profile, WorkflowActivity activity, XElement parentElement, bool resolveLinkedTo, bool updateResX, XElement resxRootElement, string? condition = null, string? previousItem = null, string? nextItem = null)
        {
            // The activity's resx strings are written before its element and children, so they
            // come first in the resx for this activity.
            if (updateResX)
            {
                // The false-key entry also gets item.Name from WriteCompositeItem; UpdateResxData
                // overwrites existing keys, so only one entry remains.
                UpdateResxData(resxRootElement, engine.Localization.GetLocalizationKey(activity, true), activity.ShortText);
                UpdateResxData(resxRootElement, engine.Localization.GetLocalizationKey(activity, false), activity.Name);
                UpdateResxData(resxRootElement, $"i18n_rule_{activity.Guid}_help", activity.Help.ReplaceNonXmlChars(false), $"{activity.Name} help [Id]{activity.Id}");
                UpdateResxData(resxRootElement, $"i18n_rule_{activity.Guid}_shorttext", activity.ShortText.ReplaceNonXmlChars(false), $"{activity.Name} short [Id]{activity.Id}");
                UpdateResxData(resxRootElement, $"i18n_rule_{activity.Guid}_report", activity.ReportTitle.ReplaceNonXmlChars(false), $"{activity.Name} report [Id]{activity.Id}");
                int i = 1;
                // Report columns are numbered from 1 with a double underscore, e.g. two columns
                // for GUID "abc" give keys i18n_rule_abc_report_column__1 and
                // i18n_rule_abc_report_column__2.
                foreach (var column in activity.ReportColumns)
                {
                    UpdateResxData(resxRootElement, $"i18n_rule_{activity.Guid}_report_column__{i}", column.ReplaceNonXmlChars(false), $"{activity.Name} column{i} [Id]{activity.Id}");
                    i++;
                }
            }

            // Activities are written as "rule" elements; the attributes and elements below are
            // added after the children have already been written into it.
            XElement activityElement = WriteCompositeItem(engine, profile, "rule", activity, parentElement, resolveLinkedTo, updateResX, resxRootElement, condition, previousItem, nextItem);

            activityElement.Add(new XAttribute("severity", activity.Severity));
            activityElement.Add(new XAttribute("accumulativecounting", activity.IsAccumulativeCounting));
            activityElement.Add(new XAttribute("loopinit", activity.IsLoopInit));
            foreach (var reference in activity.References)
            {
                activityElement.Add(new XElement("reference", reference.ReplaceNonXmlChars(false)));
            }
            activityElement.Add(new XElement("affected_rules", activity.OtherActivitiesAffected));
            activityElement.Add(new XElement(
                "report",
                new XAttribute("name", activity.ReportName.ReplaceNonXmlChars(false)),
                new XAttribute("style", activity.ReportStyle),
                new XAttribute("title", activity.ReportTitle),
                new XAttribute("columns", string.Join('|', activity.ReportColumns))));
        }

        /// <summary>
        /// Writes an "implementation" element; unlike composites, most attributes appear only when
        /// set, and a missing GUID is not replaced.
        /// </summary>
        private static void WriteAction(Profile profile, WorkflowAction action, XElement parentElement, bool resolveLinkedTo, bool updateResX, XElement resxRootElement, string? condition = null, string? previousItem = null, string? nextItem = null)
        {
            if (!string.IsNullOrEmpty(action.NextItem))
            {
                nextItem = action.NextItem;
            }

            XElement actionElement = new XElement(
                "implementation",
                new XAttribute("report_subject", action.ReportSubject));
            if (!string.IsNullOrEmpty(condition))
            {
                actionElement.Add(new XAttribute("condition", condition));
            }
            if (!string.IsNullOrEmpty(action.ConditionHelp))
            {
                actionElement.Add(new XAttribute("condition_help", action.ConditionHelp));
            }
            if (!string.IsNullOrEmpty(action.Help))
            {
                actionElement.Add(new XAttribute("impl_help", action.Help));
            }
            if(action.IsExitPoint){
                actionElement.Add(new XAttribute("is_exit_point", action.IsExitPoint));
            }
            if (!string.IsNullOrEmpty(action.Guid))
            {
                actionElement.Add(new XAttribute("internal_id", action.Guid));
            }
            if (!string.IsNullOrEmpty(previousItem))
            {
                actionElement.Add(new XAttribute("previous_impl", previousItem));
            }
            if (!string.IsNullOrEmpty(nextItem))
            {
                actionElement.Add(new XAttribute("next_impl", nextItem));
            }
            // enabled is written only when false, so a missing attribute means the action is
            // enabled.
            if (!action.IsEnabled)
            {
                actionElement.Add(new XAttribute("enabled", action.IsEnabled));
            }
            if(action.Size != null)
            {
                actionElement.Add(new XAttribute("size", action.Size.ToString()!));
            }
            
            if(action.SizeCondition != null)
            {
                actionElement.Add(new XAttribute("condition_size", action.SizeCondition.ToString()!));
            }
            
            // The implementation id is stored as a meta element named "id" rather than as an
            // attribute.
            actionElement.Add(new XElement("meta", new XAttribute("name", "id"), action.ImplementationId));

            foreach (var param in action.Parameters)
            {
                string value = param.Value.ReplaceNonXmlChars(false);
                // With resolveLinkedTo, a relative "#automator_module" value is anchored at an
                // AutomatorModules folder beside the profile file; e.g. profile path C:\p\x.xml
                // and "mod.dll" give C:\p\AutomatorModules\mod.dll. Rooted values and profiles
                // without a path are left as they are.
                if(resolveLinkedTo && param.Name.Equals("#automator_module") && profile.Path != null && !System.IO.Path.IsPathRooted(value))
                {
                    value = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(profile.Path)!, "AutomatorModules", value); 
                }
                actionElement.Add(new XElement(
                    "param",
                    new XAttribute("name", param.Name),
                    new XAttribute("enable_user_edit", param.EnableUserEdit),
                    new XAttribute("regex", param.Regex),
                    new XAttribute("type", param.Type),                        
                    value));
            }

            parentElement.Add(actionElement);

            if (updateResX)
            {
                // The subject key uses the owning activity's GUID and the action's Index, so
                // Activity must be set whenever a subject is written with updateResX.
                if (!string.IsNullOrEmpty(action.ReportSubject))
                {
                    UpdateResxData(resxRootElement, $"i18n_rule_{action.Activity!.Guid}_impl_{action.Index}_subject", action.ReportSubject.Trim().ReplaceNonXmlChars(false), $"{action.Activity.Name} subject{action.Index} [Id]{action.Activity.Id}");
                }
            }
        }

        /// <summary>
        /// Writes no element for the condition; its branch items become siblings in the parent,
        /// with the condition and the previous/next links spread across the yes branch.
        /// </summary>
        private static void WriteCondition(IEngineContainer engine, Profile profile, WorkflowCondition condition, XElement parentElement, bool resolveLinkedTo, bool updateResX, XElement resxRootElement, string? previousItem = null)
        {
            string? noBranchNextGuid = null;
            // Only with a no branch does the last yes item need a jump target past the no items;
            // without one, the yes path leaves its final link unset.
            if (condition.NoBranch.Any())
            {
                IWorkflowCompositeItem currentItem = condition;
                IWorkflowCompositeItem? parent = condition.Parent;
                // Climbs through enclosing conditions until one has an item after currentItem in
                // either branch, or a non-condition ancestor is reached.
                while (parent is WorkflowCondition parentCondition)
                {
                    IWorkflowItem? item = parentCondition.YesBranch.SkipWhile(child => child != currentItem).Skip(1).FirstOrDefault(); // find an item after the condition
                    item ??= parentCondition.NoBranch.SkipWhile(child => child != currentItem).Skip(1).FirstOrDefault(); // find an item after the condition after the "No" branch items

                    if (item != null)
                    {
                        break;
                    }

                    currentItem = parent;
                    parent = parent.Parent;
                }

                // The target is the item after currentItem in the stopping ancestor's children, or
                // in the root items at top level, and stays null when nothing follows. E.g. group
                // children [C, X] with C's no branch [N] give X's GUID, so the yes path skips N.
                if (parent != null)
                {
                    noBranchNextGuid = parent.Children.SkipWhile(child => child != currentItem).Skip(1).FirstOrDefault()?.Guid; // find an item after the condition children
                }
                else
                {
                    noBranchNextGuid = profile.RootItems.SkipWhile(child => child != currentItem).Skip(1).FirstOrDefault()?.Guid; // find an item after the condition in root items
                }
            }

            // The second yes item, if any, is the next link of the first; with a single yes item
            // the jump target is used instead.
            var action = condition.YesBranch.Skip(1).FirstOrDefault();

            // YesBranch must not be empty, since First throws otherwise; only this first item gets
            // the condition and the incoming previous link.
            WriteItem(engine, profile, condition.YesBranch.First(), parentElement, resolveLinkedTo, updateResX, resxRootElement, condition.Condition, previousItem, action?.Guid ?? noBranchNextGuid);

            // Each later yes item links back to the one before it and forward to the one after it.
            // E.g. [A, B, C] followed by X: B gets previous A and next C, and C gets previous B
            // and next X.
            for (var i = 1; i < condition.YesBranch.Count; i++)
            {
                var item = condition.YesBranch[i - 1];
                var itemNext = condition.YesBranch[i];
                var nextYesChild = (i + 1 < condition.YesBranch.Count) ? condition.YesBranch[i + 1] : null;
                string? nextYesChildGuid = nextYesChild?.Guid;
                if (nextYesChild == null && condition.NoBranch.Any())
                {
                    nextYesChildGuid = noBranchNextGuid;
                }
                WriteItem(engine, profile, itemNext, parentElement, resolveLinkedTo, updateResX, resxRootElement, null, item.Guid, nextYesChildGuid);
            }

            // No-branch items are written as plain siblings after the yes items, with no condition
            // and no links passed in.
            foreach (var child in condition.NoBranch)
            {
                WriteItem(engine, profile, child, parentElement, resolveLinkedTo, updateResX, resxRootElement);
            }
        }

        /// <summary>
        /// Looks up an entry by exact name with a linear scan; an existing entry gets a new value
        /// but keeps its comment, so on a repeated key the last value written wins.
        /// </summary>
        private static void UpdateResxData(XElement resxRootElement, string name, string value, string? comment = null)
        {
            var dataElement = resxRootElement.Elements("data").FirstOrDefault(element => (string?)element.Attribute("name") == name);
            if (dataElement != null)
            {
                // An existing data element is expected to have a value child; the null-forgiving
                // access throws if it does not.
                dataElement.Element("value")!.Value = value;
                return;
            }
            // New entries keep whitespace in their value and always get a comment element, empty
            // when no comment is given.
            resxRootElement.Add(new XElement("data",
                    new XAttribute("name", name),
                    new XAttribute(XNamespace.Xml + "space", "preserve"),
                    new XElement("value", value),
                    new XElement("comment", comment ?? string.Empty)));
        }
    }
}
