/*
 * Builds a Profile object graph from a profile XML stream. The document is decrypted in place if
 * needed, validated against a schema when it has a path, and checked against two embedded RSA
 * public keys. Localization is loaded first; settings, backbone definitions, enums, naming files
 * and severities are then read, and group, loop and rule elements are turned into workflow items
 * recursively. Items with a linked_to element are read from another file and get fresh GUIDs, and
 * their previous/next, depends_on, parameter and loop-init references are remapped once their
 * composite is built. A final pass wraps items that carry a condition into WorkflowCondition nodes
 * with yes and no branches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Zalvavia.Configuration;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Common.Extensions;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Engine.Utils;
using IConfiguration = Zalvavia.Workflow.Engine.ExtensionContracts.v1.Configuration.IConfiguration;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Engine.Profiles.Readers;

/// <summary>
/// Implements IProfileReader for the legacy XML format. The reader keeps no per-profile state in
/// its fields: everything it reads goes into the returned Profile or item, the engine's
/// localization, or objects the engine hands out.
/// </summary>
public class LegacyProfileReader : IProfileReader
{
   /// <summary>
   /// Creates a typed logger for each Profile, group, loop, activity, action and condition built
   /// here.
   /// </summary>
   private readonly ILoggerFactory _loggerFactory;
   /// <summary>
   /// Used only by LoadModule, and only for paths that are not rooted.
   /// </summary>
   private readonly IConfigFileSystem _configFileSystem;
   private readonly ILogger<LegacyProfileReader> _logger;

   public LegacyProfileReader(ILogger<LegacyProfileReader> logger, ILoggerFactory loggerFactory, IConfigFileSystem configFileSystem)
   {
      _loggerFactory = loggerFactory;
      _configFileSystem = configFileSystem;
      _logger = logger;
   }

   /// <summary>
   /// The path may be null; schema validation and file-based localization are then skipped. The
   /// whole stream is read into a string because the same text feeds XDocument.Parse and both
   /// signature checks.
   /// </summary>
   public Profile LoadProfile(string path, Stream stream, IEngineContainer engine)
   {
      // Must come first because ReadLocalization and ResolveLinkedTo add to the profile
      // localization and do not replace it, so strings from a previous profile would otherwise
      // remain.
      engine.Localization.ClearProfileLocalization();

      string xml;
      // Disposing the StreamReader also closes the caller's stream.
      using (var reader = new StreamReader(stream))
         xml = reader.ReadToEnd();

      var document = XDocument.Parse(xml);
      // Decryption changes the parsed tree only. The xml string keeps the received text, and the
      // signature checks below run on that text.
      bool encrypted = DecryptProfile(engine, document);

      var rootElement = document.Root;
      // Only the local name is compared, so a namespace on the root element does not cause this
      // exception.
      if (rootElement == null || rootElement.Name.LocalName != "profile")
      {
         throw new ArgumentException("The document contains no valid root element");
      }
      
      // Validate the profile schema unless the profile is encrypted, has no path
      // or validation is disabled in the configuration.
      if (!encrypted && path != null && !engine.Configuration.SkipProfileValidation)
      {
         // Set from the callback, so every reported schema error is logged before the single
         // localized exception is thrown.
         bool validationFailed = false;
         // The offline-validation variable defaults to false. The schema path from the
         // configuration is resolved against the configuration folder.
         XmlHelper.ValidateXmlFile_Schema(_logger,
            engine.GetVariable("r_offline_validation", false),
            engine.Configuration.ConfigPath,
            path,
            (o, n, validationErrorMessage) =>
            {
               validationFailed = true;
               _logger.LogError(validationErrorMessage);
            },
            Path.Combine(ZalvaviaConfigFolder.Path, engine.Configuration.ProfileSchemaPath));

         if (validationFailed)
         {
            throw new Exception(engine.Localization.Get("i18n_profile_not_valid"));
         }
      }


      // Check whether the profile is signed with the main Zalvavia certificate
      // or, failing that, with the customer certificate
      bool isProtectedByZalvavia = rootElement.GetAttributeValueOrDefault("is_protected", bool.TrueString).ToBool()
         && XmlHelper.VerifyXmlFile(xml, "<RSAKeyValue><Modulus>7RnuOz/IPS9ZW+A3OM1whawjABwas81fKokbQHSZPwL52zZXqxkZjPeykjYV/ZcCzF8A2kTGH56L6T0YcAQ5vt4d2nOGUf9JmbAO5IpoF05rrj9g/84r5Hl+B8DSPpy+kKqSIoLm0/pRdxtJrdNJGt7BIUIg+QWEeDn4cgy9IH8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>",
            true, false);
      // IsProtectedByZalvavia needs is_protected to be true (an absent attribute counts as true)
      // and the text to verify against the first key. The second key is tried only when that
      // fails, so at most one of the two flags ends up true.
      bool isProtectedByCustomer = false;
      if (!isProtectedByZalvavia)
      {
         // This check ignores is_protected. A profile with is_protected="false" is therefore
         // always tested against the second key.
         isProtectedByCustomer = XmlHelper.VerifyXmlFile(xml,
               "<RSAKeyValue><Modulus>rnmkE9BYw65NizlE+nZtgE296M9HSLDpjDhZ9lGO7EzQ8tfQQ5LJCWLJZ1BJkAsiSpXqWlTekBxJQMGhODGfXmZeHXWoHkiWNjldAykvWFdubXSUySEcCAKuSdHVJ1Vzf8Rjw8O+KObDBqjjh0POrWfeBt5abz9SBQQxAbtQnW8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>",
               true, false);
      }

      // read localization...then settings...and define afterwards localized variables!!
      string derivationBase = rootElement.Attribute("based_on")?.Value;
      // When based_on is present, its value rather than the file name is used as the resource key.
      // Localization must be loaded here because ReadSettings looks up each setting's help text in
      // it.
      ReadLocalization(path, document, engine, derivationBase);
      var settings = ReadSettings(document, engine);

      // Comes after localization because BackboneDefinition.Load receives a localization lookup
      // for its texts.
      var backboneDefinitions = ReadBackboneDefinitions(document, engine);

      // Used twice: its inner XML becomes CustomData (empty string when absent), and its
      // enumeration elements become the custom enums.
      var customDataElement = document.XPathSelectElement("/profile/resx/custom");

      // allowed_with_license_type falls back to "NOTSPECIFIED" when absent. The other attributes
      // use the helper's own default.
      var profile = new Profile(_loggerFactory.CreateLogger<Profile>(), engine, path, settings, backboneDefinitions)
      {
         Name = rootElement.GetAttributeValueOrDefault("name"),
         Format = rootElement.GetAttributeValueOrDefault("format"),
         VersionString = rootElement.GetAttributeValueOrDefault("version"),
         ShowInBrowser = rootElement.GetAttributeValueOrDefault("show_in_browser").ToBool(),
         ProfileId = rootElement.GetAttributeValueOrDefault("profile_id"),
         Picture = rootElement.GetAttributeValueOrDefault("picture"),
         CustomData = customDataElement?.InnerXml() ?? string.Empty,
         IsEncrypted = encrypted,
         IsProtectedByZalvavia = isProtectedByZalvavia,
         IsProtectedByCustomer = isProtectedByCustomer,
         AllowedWithLicenseType = rootElement.GetAttributeValueOrDefault("allowed_with_license_type", "NOTSPECIFIED")
      };

      // Needs the Profile instance because the enums are stored in profile.CustomEnums.
      ReadCustomEnums(customDataElement, profile);

      ReadEmbeddedNamingFiles(document, profile);

      ReadSeverities(document, profile.Severities, engine);

      // Runs before any item is read, because item reading resolves engine variables in linked_to
      // references.
      engine.SetVariablesForProfile(profile, true, true);
      // The root element is read like a group body at loop level 0. The linked-element output is
      // discarded.
      ReadCompositeItems(rootElement, profile.RootItems, engine, 0, out _);

      // Root items live in profile.RootItems and not in a composite item. So a null composite is
      // passed together with the profile's own remove, replace and lookup delegates.
      ConvertConditions(engine, null, profile.RootItems, profile.RemoveRootItem, profile.ReplaceRootItem, profile.GetItem);

      // The lookup key is the file name with its extension, for example "audit.xml". When no text
      // is found, the empty default makes the profile fall back to its name attribute.
      profile.LocalizedName = engine.Localization.GetWithDefault(Path.GetFileName(path), string.Empty);
      if (string.IsNullOrEmpty(profile.LocalizedName))
      {
         profile.LocalizedName = profile.Name;
      }

      return profile;
   }

   /// <summary>
   /// Reads the second top-level group of a module file as its implementation, and converts its
   /// conditions under that group. Returns null if the file or the group is missing. A rooted path
   /// is read from the file system as it stands (the config file system would make it relative
   /// to the config root on Linux).
   /// </summary>
   public IWorkflowCompositeItem LoadModule(IEngineContainer engine, string path, bool isLoopContext)
   {
      var isRooted = Path.IsPathRooted(path);
      if (isRooted ? !File.Exists(path) : !_configFileSystem.FileExists(path))
      {
         _logger.LogWarning("Unable to find module at '{path}'.", path);
         return null;
      }

      using var stream = isRooted ? File.OpenRead(path) : _configFileSystem.OpenStream(path);
      var document = XDocument.Load(stream);
      var group = document.XPathSelectElement("/profile/group[2]");
      if (group == null)
      {
         _logger.LogWarning("Unable to load module from '{path}' because the implementation group was not found.", path);
         return null;
      }

      // In loop context the group is read at level 1, so it and all its descendants get a
      // loop-context flag of true.
      var item = ReadGroup(group, engine, isLoopContext ? 1 : 0);
      // The group itself is the composite, so its own RemoveChild, ReplaceChild and GetDescendant
      // are used while conditions are converted below it.
      ConvertConditions(engine, (WorkflowCompositeItem)item, item.Children, null, null, null);
      return item;
   }

   /// <summary>
   /// Returns false and leaves the document unchanged when it is not encrypted. Otherwise it
   /// decrypts in place and returns true, or throws ProfileNotLicensedException. Every exception
   /// raised inside the second try, including the two "no key" exceptions thrown there, is caught
   /// and rethrown with the wrong-key message and the original as inner exception.
   /// </summary>
   private bool DecryptProfile(IEngineContainer engine, XDocument document)
   {
      // Check if the profile is encrypted
      if (!document.IsEncrypted())
      {
         return false;
      }

      // Decrypt the profile and re-read it's content
      // Algorithm
      SecureString algorithm;
      try
      {
         // Any exception while reading the license value falls back to AES. A null result with no
         // exception reaches the else branch below instead.
         algorithm = engine.License.GetLicenseValueSecured("lickey_secured_alg");
      }
      catch (Exception e)
      {
         _logger.LogDebug(e, "Unable to get algorithm from license. Falling back to AES.");
         algorithm = "aes".ToSecureString();
      }

      // Try to decrypt the document
      try
      {
         // Decrypt the document (default: AES)
         if (algorithm != null)
         {
            string algorithmString = algorithm.ToNormalString();
            // The key container is fetched whatever the algorithm is. The comparisons ignore case,
            // so "AES" and "Rsa" both match.
            var keyValue = engine.License.GetLicenseValueSecured("lickey_secured_key_container");
            if (algorithmString.Equals("aes", StringComparison.InvariantCultureIgnoreCase))
            {
               document.DecryptAes(keyValue);
            }
            else if (algorithmString.Equals("rsa", StringComparison.InvariantCultureIgnoreCase))
            {
               document.DecryptRsa(keyValue);
            }
            else
            {
               throw new ProfileNotLicensedException(
                  engine.Localization.Get("i18n_encrypted_profile_not_licensed_no_key"),
                  ProfileNotLicensedReason.EncryptionKey);
            }
         }
         else
         {
            throw new ProfileNotLicensedException(
               engine.Localization.Get("i18n_encrypted_profile_not_licensed_no_key"),
               ProfileNotLicensedReason.EncryptionKey);
         }
      }
      catch (Exception ex)
      {
         throw new ProfileNotLicensedException(
            engine.Localization.Get("i18n_encrypted_profile_not_licensed_wrong_key"),
            ProfileNotLicensedReason.EncryptionKey,
            ex);
      }

      return true;
   }

   private void ReadCustomEnums(XElement customDataElement, Profile profile)
   {
      // Enumeration elements are found at any depth below the custom element. Without a custom
      // element the method returns early.
      var enumElements = customDataElement?.XPathSelectElements("descendant-or-self::enumeration");
      if (enumElements == null)
      {
         return;
      }

      foreach (var enumDefinition in enumElements)
      {
         try
         {
            string enumName = enumDefinition.GetAttributeValueOrDefault("name");
            // The first definition of a name wins, and later duplicates are skipped silently.
            if (profile.CustomEnums.ContainsKey(enumName))
            {
               continue;
            }

            // The value list holds the text of each direct value child, in document order.
            profile.CustomEnums[enumName] = enumDefinition.Elements("value")
               .Select(valueElement => valueElement.Value)
               .ToList();
         }
         catch (Exception e)
         {
            // A failure affects only this enumeration. The loop continues with the next one.
            _logger.LogTrace(e, "Unable to read custom enum.");
         }
      }
   }

   private void ReadEmbeddedNamingFiles(XDocument document, Profile profile)
   {
      // Each codebase element is stored as its own XmlDocument under its key attribute.
      var customNamingFiles = document.XPathSelectElements("/profile/resx/naming/codebase");
      foreach (var customNamingFile in customNamingFiles)
      {
         // Create a XmlDocument which only contains the naming element
         var serializedNamingFile = new XmlDocument();
         // Serializing the element and reparsing it gives a standalone document that contains only
         // this naming element.
         serializedNamingFile.LoadXml(customNamingFile.ToString());
         try
         {
            string key = customNamingFile.GetAttributeValueOrDefault("key");
            // If the add fails, the error is logged and the next element is still processed.
            profile.NamingFilesEmbedded.Add(key, serializedNamingFile);
         }
         catch (Exception e)
         {
            _logger.LogError(e, "Error loading embedded naming config.");
         }
      }
   }

   /// <summary>
   /// Merges three sources in order: the profile's own resx definitions, then the global
   /// configuration (whose entries replace profile entries with the same id), then the profile's
   /// definitions/version references. The references mark entries as allowed and adjust their
   /// naming settings. Unreferenced entries stay in the dictionary as loaded.
   /// </summary>
   private Dictionary<string, IBackboneDefinition> ReadBackboneDefinitions(XDocument document, IEngineContainer engine)
   {
      var backboneDefinitions = new Dictionary<string, IBackboneDefinition>();
      BackboneDefinition.Load(document, "/profile/resx/definitions/version", backboneDefinitions, key => engine.Localization.Get(key));

      // Also merge in the ones from the global configuration. These do not have to be repeated in every profile.
      foreach (var pair in engine.Configuration.BackboneDefinitions)
      {
         backboneDefinitions[pair.Key] = new BackboneDefinition(pair.Value);
      }

      // Read the backbone references from the '/definitions'-section of the profile
      var backboneReferences = document.XPathSelectElements("/profile/definitions/version");
      foreach (var definition in backboneReferences)
      {
         // References to ids that are in neither source are logged and skipped.
         string referencedBackboneId = definition.GetAttributeValueOrDefault("id");

         if (!backboneDefinitions.TryGetValue(referencedBackboneId, out var existingBackboneDefinition))
         {
            _logger.LogWarning("Profile referenced unknown backbone id '{referencedBackboneId}'.", referencedBackboneId);
            continue;
         }

         existingBackboneDefinition.IsAllowed = true;
         // naming_file falls back to the definition's current naming file when absent.
         existingBackboneDefinition.NamingFile = definition.GetAttributeValueOrDefault("naming_file", existingBackboneDefinition.NamingFile);
         // Strict naming is on only when naming_mode equals "strict" in any letter case.
         existingBackboneDefinition.IsStrictNaming = definition.GetAttributeValueOrDefault("naming_mode").Equals("strict", StringComparison.InvariantCultureIgnoreCase);
      }

      return backboneDefinitions;
   }

   /// <summary>
   /// Builds a name-to-value table for the default language only; a repeated name overwrites the
   /// earlier value. Values pass through RestoreNonXmlChars. Without a path the method stops after
   /// adding this table. Otherwise it also adds the resource named by basedOnProfile or by the file
   /// name.
   /// </summary>
   private void ReadLocalization(string profilePath, XDocument document, IEngineContainer engine, string basedOnProfile = null)
   {
      var localizedProfile = new Dictionary<string, Dictionary<string, string>>();
      var localizationDict = new Dictionary<string, string>();
      foreach (var data in document.XPathSelectElements("/profile/resx/root/data"))
      {
         localizationDict[data.GetAttributeValueOrDefault("name")] = XmlHelper.RestoreNonXmlChars(data.Element("value").GetElementValueOrDefault());
      }

      localizedProfile[engine.Localization.DefaultLanguage] = localizationDict;
      engine.Localization.AddToProfileLocalization(localizedProfile);

      if (profilePath == null)
      {
         return;
      }

      string filenameWithoutExtension = basedOnProfile;
      if (string.IsNullOrEmpty(filenameWithoutExtension))
      {
         // For "/cfg/profiles/audit.v2.xml" the key becomes "audit.v2", because only the last
         // extension is removed.
         var fileInfo = new FileInfo(profilePath);
         filenameWithoutExtension = fileInfo.Name;
         filenameWithoutExtension = Path.GetFileNameWithoutExtension(filenameWithoutExtension);
      }
      engine.Localization.AddResourceByKeyToProfileLocalization(filenameWithoutExtension);
   }

   /// <summary>
   /// Yields one ProfileSetting per settings/setting element, in document order. Value is the
   /// element's full text content. Help is the localized text under the setting's name, or empty.
   /// </summary>
   private static ProfileSetting[] ReadSettings(XDocument document, IEngineContainer engine)
   {
      return document.XPathSelectElements("/profile/settings/setting")
         .Select(element =>
         {
            var profileSetting = new ProfileSetting
            {
               Name = element.GetAttributeValueOrDefault("name"),
               LicenseLevel = element.GetAttributeValueOrDefault("license_level"),
               Regex = element.GetAttributeValueOrDefault("regex"),
               Type = element.GetAttributeValueOrDefault("type"),
               Value = element.Value
            };
            profileSetting.Help = engine.Localization.GetWithDefault(profileSetting.Name, string.Empty);

            return profileSetting;
         })
         .ToArray();
   }

   private static void ReadSeverities(XDocument document, Severities severities, IEngineContainer engine)
   {
      // Without a severities element the Severities object is left untouched, including its
      // default color.
      var element = document.XPathSelectElement("/profile/severities");
      if (element == null)
      {
         return;
      }

      // Falls back to "Green" only when a severities element exists but has no default_color.
      severities.DefaultColor = element.Attribute("default_color")?.Value ?? "Green";
      // Levels are appended to the existing list. A severity with a missing or non-numeric level
      // makes int.Parse throw and aborts the load. The display text comes from a key such as
      // "i18n_severity_warning" for name="warning".
      severities.Levels.AddRange(element.XPathSelectElements("severity")
         .Select(x =>
         {
            string name = x.GetAttributeValueOrDefault("name");
            return new Reporting.Severity(
               int.Parse(x.Attribute("level")?.Value ?? string.Empty),
               name,
               engine.Localization.Get($"i18n_severity_{name}"),
               x.GetAttributeValueOrDefault("reportcolor"));
         }));
   }

   /// <summary>
   /// Reads the group, loop and rule children of an element into childItems. Other child elements
   /// such as comment or linked_to are ignored. When the element links to another file, every item
   /// read gets new GUIDs. The old-to-new map is returned so the caller can rewrite references once
   /// its composite exists.
   /// </summary>
   private Dictionary<string, string> ReadCompositeItems(XElement parentElement, List<IWorkflowCompositeItem> childItems,
      IEngineContainer engine, int loopLevelCounter, out XElement linkedElement)
   {
      linkedElement = null;
      // Passed by ref: afterwards parentElement may point into the other document, or may have had
      // that file's groups appended to it.
      bool hasLinked = ResolveLinkedTo(ref parentElement, engine);
      var guidReplacements = new Dictionary<string, string>();

      foreach (var itemElement in parentElement.Elements())
      {
         IWorkflowCompositeItem item = null;
         switch (itemElement.Name.LocalName)
         {
            case "group":
               item = ReadGroup(itemElement, engine, loopLevelCounter);
               break;
            case "loop":
               item = ReadLoop(itemElement, engine, loopLevelCounter);
               break;
            case "rule":
               item = ReadRule(itemElement, engine, loopLevelCounter);
               break;
         }
         if (item != null)
         {
            childItems.Add(item);
            if (hasLinked)
            {
               // Lets ReadLoop take initrule and foreach from the linked element instead of the
               // placeholder. It stays null when the linked content yields no items.
               linkedElement = parentElement;
               // Gives each linked inclusion its own GUIDs. The whole subtree is renumbered into
               // one shared map.
               ReGuid((WorkflowItem)item, guidReplacements);
            }
         }
      }

      return guidReplacements;
   }

   /// <summary>
   /// Children are read before the group exists, then attributes are read from the referring
   /// element, even when the children came from a linked file. The GUID remapping runs last because
   /// it needs the finished child tree.
   /// </summary>
   private IWorkflowCompositeItem ReadGroup(XElement groupElement, IEngineContainer engine, int loopLevelCounter)
   {
      var children = new List<IWorkflowCompositeItem>();
      var guidReplacements = ReadCompositeItems(groupElement, children, engine, loopLevelCounter, out var linkedElement);

      // The loop-context flag is true for any group below a loop, because the level counter is
      // above zero there.
      var newGroup = new WorkflowGroup(_loggerFactory.CreateLogger<WorkflowGroup>(), engine, children, loopLevelCounter > 0);
      newGroup.SetAsParentOfChildren();

      var item = ReadWorkflowCompositeItem(engine, groupElement, newGroup);

      if (guidReplacements.Any())
      {
         foreach (IWorkflowItem child in newGroup.Children)
         {
            ReGuidFinalize((WorkflowItem)child, guidReplacements);
         }
      }

      return item;
   }

   private IWorkflowCompositeItem ReadLoop(XElement loopElement, IEngineContainer engine, int loopLevelCounter)
   {
      var children = new List<IWorkflowCompositeItem>();
      // Children are read one level deeper, so everything inside counts as loop context. The loop
      // itself does so only when it is nested in another loop.
      var guidReplacements = ReadCompositeItems(loopElement, children, engine, loopLevelCounter + 1, out var linkedElement);

      var newLoop = new WorkflowLoop(_loggerFactory.CreateLogger<WorkflowLoop>(), engine, children, loopLevelCounter > 0);
      newLoop.SetAsParentOfChildren();
      // Example: a linked loop with initrule "A", whose rule was renumbered to "B", ends up with
      // InitActivity "B".
      newLoop.InitActivity = (linkedElement ?? loopElement).GetAttributeValueOrDefault("initrule");
      if (!string.IsNullOrEmpty(newLoop.InitActivity) && guidReplacements.TryGetValue(newLoop.InitActivity, out var newInitGuid))
      {
         newLoop.InitActivity = newInitGuid;
      }
      // foreach is also taken from the linked element when there is one, so the placeholder's own
      // value is ignored.
      newLoop.LoopExpression = (linkedElement ?? loopElement).GetAttributeValueOrDefault("foreach");

      var item = ReadWorkflowCompositeItem(engine, loopElement, newLoop);

      if (guidReplacements.Any())
      {
         foreach (IWorkflowItem child in newLoop.Children)
         {
            ReGuidFinalize((WorkflowItem)child, guidReplacements);
         }
      }

      return item;
   }

   /// <summary>
   /// Implementations come from the linked element when linked_to resolves, but severity,
   /// references, report settings and the guid passed to each implementation always come from the
   /// referring rule element.
   /// </summary>
   private IWorkflowCompositeItem ReadRule(XElement ruleElement, IEngineContainer engine, int loopLevelCounter)
   {
      var newActivity = new WorkflowActivity(_loggerFactory.CreateLogger<WorkflowActivity>(), engine, loopLevelCounter > 0);

      var element = ruleElement;
      bool hasLinked = ResolveLinkedTo(ref element, engine);
      var guidReplacements = new Dictionary<string, string>();

      int implementationIndex = 0;
      foreach (var implementationElement in element.XPathSelectElements("implementation"))
      {
         // The 0-based index forms part of the implementation's subject key.
         var action = ReadImplementation(implementationElement, ruleElement.GetAttributeValueOrDefault("guid"), engine, loopLevelCounter, implementationIndex);
         newActivity.AddChild(action);
         if (hasLinked)
         {
            ReGuid((WorkflowItem)action, guidReplacements);
         }
         implementationIndex++;
      }

      // Set all children's parent properties to this new rule
      newActivity.SetAsParentOfChildren();

      // Defaults to 1. A non-numeric value makes int.Parse throw and aborts the load.
      newActivity.Severity = int.Parse(ruleElement.GetAttributeValueOrDefault("severity", "1"));
      // accumulativecounting counts as true when the attribute is absent.
      newActivity.IsAccumulativeCounting = ruleElement.GetAttributeValueOrDefault("accumulativecounting", bool.TrueString).ToBool();
      newActivity.IsLoopInit = ruleElement.GetAttributeValueOrDefault("loopinit").ToBool();
      newActivity.References.AddRange(ruleElement.XPathSelectElements("reference")
         .Select(referenceElement => referenceElement.Value));
      newActivity.OtherActivitiesAffected = ruleElement.XPathSelectElement("affected_rules")?.Value ?? string.Empty;

      // Sets Guid from the rule element. This must happen before the lookups below, because every
      // report, short-text and help key contains that GUID.
      var item = ReadWorkflowCompositeItem(engine, ruleElement, newActivity);
      // Read the report settings (new style) and columns from element
      var reportElement = ruleElement.XPathSelectElement("report");
      if (reportElement != null)
      {
         newActivity.ReportName = reportElement.GetAttributeValueOrDefault("name");
         newActivity.ReportTitle = reportElement.GetAttributeValueOrDefault("title");
         newActivity.ReportStyle = reportElement.GetAttributeValueOrDefault("style");

         // Retrieve the text resource with the specified key and prefer a specific activity report title which may be defined in local resources
         string lmtReportOriginalRuleTitle = engine.Localization.Get(newActivity.ReportTitle).Replace("\n", string.Empty).Trim();
         string lmtReportLocalizedRuleTitle = engine.Localization.Get($"i18n_rule_{newActivity.Guid}_report").Replace("\n", string.Empty).Trim();
         newActivity.ReportTitle = string.IsNullOrEmpty(lmtReportLocalizedRuleTitle) ? lmtReportOriginalRuleTitle : lmtReportLocalizedRuleTitle;

         // Convert the individual column headers if defined...
         string lmtReportColumns = reportElement.GetAttributeValueOrDefault("columns");
         if (!string.IsNullOrEmpty(lmtReportColumns))
         {
            // The columns attribute only sets how many headers there are; the text of each header
            // comes from localization. Example: "A|B|C" yields the keys
            // i18n_rule_{guid}_report_column__1 to __3, and "A", "B", "C" are discarded.
            string[] lmtReportColumnHeaders = lmtReportColumns.Split('|');
            for (int i = 0; i < lmtReportColumnHeaders.Length; ++i)
            {
               lmtReportColumnHeaders[i] = engine.Localization.Get($"i18n_rule_{newActivity.Guid}_report_column__{i + 1}").Trim();
            }
            newActivity.AddReportColumns(lmtReportColumnHeaders);
         }
      }

      newActivity.ShortText = engine.Localization.Get(engine.Localization.GetLocalizationKey<WorkflowActivity>(newActivity, true));
      // Help is read from i18n_rule_{guid}_help, so it belongs to the referring rule and not to a
      // linked one.
      newActivity.Help = engine.Localization.Get($"i18n_rule_{newActivity.Guid}_help");

      // Rewrites previous, next and parameter references among this rule's renumbered
      // implementations.
      if (hasLinked)
      {
         foreach (IWorkflowItem child in newActivity.Children)
         {
            ReGuidFinalize((WorkflowItem)child, guidReplacements);
         }
      }

      return item;
   }

   private IWorkflowItem ReadImplementation(XElement implementationElement, string ruleGuid, IEngineContainer engine,
      int loopLevelCounter, int implementationIndex)
   {
      bool isLoopContext = loopLevelCounter > 0;

      // Parameter values pass through RestoreNonXmlChars, like the localization values.
      var parameters = implementationElement.XPathSelectElements("param").Select(paramElement =>
         new ActionParameter(
            paramElement.GetAttributeValueOrDefault("name"),
            paramElement.GetAttributeValueOrDefault("enable_user_edit").ToBool(),
            paramElement.GetAttributeValueOrDefault("regex"),
            paramElement.GetAttributeValueOrDefault("type"),
            XmlHelper.RestoreNonXmlChars(paramElement.Value)));

      // The implementation id is the text of the meta element named id, or empty.
      var newAction = new WorkflowAction(
         _loggerFactory.CreateLogger<WorkflowAction>(),
         engine,
         implementationElement.XPathSelectElement("meta[@name='id']")?.Value ?? string.Empty,
         parameters,
         isLoopContext)
      {
         Guid = implementationElement.GetAttributeValueOrDefault("internal_id", System.Guid.NewGuid().ToString()),
         Id = implementationElement.GetAttributeValueOrDefault("internal_id", System.Guid.NewGuid().ToString()),
         Help = implementationElement.GetAttributeValueOrDefault("impl_help"),
         IsEnabled = implementationElement.GetAttributeValueOrDefault("enabled", bool.TrueString).ToBool(),
         IsExitPoint = implementationElement.GetAttributeValueOrDefault("is_exit_point").ToBool(),
         PreviousItem = implementationElement.GetAttributeValueOrDefault("previous_impl"),
         NextItem = implementationElement.GetAttributeValueOrDefault("next_impl"),
         ReportSubject = implementationElement.GetAttributeValueOrDefault("report_subject"),
         Condition = implementationElement.GetAttributeValueOrDefault("condition"),
         ConditionHelp = implementationElement.GetAttributeValueOrDefault("condition_help"),
         Index = implementationIndex
      };

      string actionSizeString = implementationElement.GetAttributeValueOrDefault("size");
      if (!string.IsNullOrEmpty(actionSizeString))
      {
         newAction.Size = Rectangle.FromString(actionSizeString);
      }

      string actionCondSizeString = implementationElement.GetAttributeValueOrDefault("condition_size");
      if (!string.IsNullOrEmpty(actionCondSizeString))
      {
         newAction.SizeCondition = Rectangle.FromString(actionCondSizeString);
      }

      // Read report subject from profile localization
      string localizationKeyImpl = $"i18n_rule_{ruleGuid}_impl_{implementationIndex}_subject";
      // Example: rule guid "R1" with index 2 gives the key "i18n_rule_R1_impl_2_subject".
      string reportSubjectVal = engine.Localization.Get(localizationKeyImpl);
      // If no profile specific text was found, fall back to the subject from the implementation element
      string reportSubjectValWrapped;
      // A result equal to the key itself, or an empty one, counts as not found, and the
      // report_subject attribute is used instead.
      if (reportSubjectVal.Equals(localizationKeyImpl) || string.IsNullOrEmpty(reportSubjectVal))
      {
         reportSubjectVal = newAction.ReportSubject;
         reportSubjectValWrapped = !string.IsNullOrEmpty(newAction.ReportSubject)
            ? engine.Localization.AddWrapperWithDefault(localizationKeyImpl, newAction.ReportSubject)
            : string.Empty;
      }
      // If the subject starts with 'i18n_' we just wrap the subject
      else if (reportSubjectVal.StartsWith("i18n_"))
      {
         reportSubjectValWrapped = engine.Localization.AddWrapper(reportSubjectVal);
      }
      // If the subject starts with 'L10N[[' it is already wrapped and is used as it is
      else if (reportSubjectVal.StartsWith("L10N[[", StringComparison.OrdinalIgnoreCase))
      {
         reportSubjectValWrapped = reportSubjectVal;
      }
      // Otherwise wrap the localization key of the implementation
      else
      {
         reportSubjectValWrapped = engine.Localization.AddWrapper(localizationKeyImpl);
      }

      // Remove newlines and whitespace and set subject
      reportSubjectVal = reportSubjectVal.Replace("\n", string.Empty).Trim();
      // ReportSubject receives the cleaned text, while ReportSubjectWrapped keeps the wrapped form
      // chosen above.
      newAction.ReportSubject = reportSubjectVal;
      newAction.ReportSubjectWrapped = reportSubjectValWrapped;
      // The name is looked up under i18n_extension_ followed by the implementation id.
      newAction.Name = engine.Localization.Get($"i18n_extension_{newAction.ImplementationId}");

      // Set actions as parent of parameters
      foreach (var param in newAction.Parameters)
      {
         // Gives each parameter a back-reference to its owning action.
         param.Action = newAction;
      }

      return newAction;
   }

   /// <summary>
   /// Copies the attributes shared by groups, loops and rules from the element onto the item and
   /// returns the same instance.
   /// </summary>
   private WorkflowCompositeItem ReadWorkflowCompositeItem(IEngineContainer engine, XElement element, WorkflowCompositeItem item)
   {
      WorkflowCompositeItem ret = item;

      // Read attributes
      item.Id = element.GetAttributeValueOrDefault("id");
      item.Guid = element.GetAttributeValueOrDefault("guid");
      // OriginalGuid keeps the GUID from the file, because renumbering for linked items happens
      // later, in the parent's ReadCompositeItems.
      item.OriginalGuid = item.Guid;
      item.Name = element.GetAttributeValueOrDefault("name");
      item.IsEnabled = element.GetAttributeValueOrDefault("enabled").ToBool();
      item.IsExitPoint = element.GetAttributeValueOrDefault("is_exit_point").ToBool();
      item.PreviousItem = element.GetAttributeValueOrDefault("previous_item");
      item.NextItem = element.GetAttributeValueOrDefault("next_item");
      item.IsResumePoint = element.GetAttributeValueOrDefault("is_resume_point").ToBool();
      item.DependsOn = element.GetAttributeValueOrDefault("depends_on");
      item.ExecuteInParallel = element.GetAttributeValueOrDefault("parallel").ToBool();
      item.IsVisible = element.GetAttributeValueOrDefault("visible").ToBool();
      // progress_anchor must hold an integer. Otherwise int.Parse throws and the profile fails to
      // load.
      item.ProgressAnchor = int.Parse(element.GetAttributeValueOrDefault("progress_anchor"));
      item.ShowInSummary = element.GetAttributeValueOrDefault("show_in_summary").ToBool();
      item.LinkedTo = element.Element("linked_to").GetElementValueOrDefault();
      item.Condition = element.GetAttributeValueOrDefault("condition");
      item.ConditionHelp = element.GetAttributeValueOrDefault("condition_help");

      // Read comment node
      var commentNode = element.Element("comment");
      if (commentNode != null)
      {
         // The visibility flag and size are read from the comment element's attributes only when
         // that element exists.
         item.Comment = commentNode.GetElementValueOrDefault();
         item.IsCommentVisible = commentNode.GetAttributeValueOrDefault("visible").ToBool();

         string commentSizeString = commentNode.GetAttributeValueOrDefault("size");
         if (!string.IsNullOrEmpty(commentSizeString))
         {
            item.SizeComment = Rectangle.FromString(commentSizeString);
         }
      }

      // Set localized name
      item.Name = engine.Localization.GetWithDefault(engine.Localization.GetLocalizationKey<WorkflowCompositeItem>(item, false), item.Name);

      // Read size
      string sizeString = element.GetAttributeValueOrDefault("size");
      if (!string.IsNullOrEmpty(sizeString))
      {
         item.Size = Rectangle.FromString(sizeString);
      }

      // Read size of condition (if available)
      string sizeConditionString = element.GetAttributeValueOrDefault("condition_size");
      if (!string.IsNullOrEmpty(sizeConditionString))
      {
         item.SizeCondition = Rectangle.FromString(sizeConditionString);
      }

      return ret;
   }

   /// <summary>
   /// Handles two linked_to forms after resolving variables. "file" alone is allowed only on a
   /// group: every profile/group of that file is appended to this element. "file|guid" replaces the
   /// element with the first element of the same name whose guid matches. The linked file's
   /// localization is added either way. Any failure is logged and returns false, and the caller
   /// then reads the placeholder's own children.
   /// </summary>
   private bool ResolveLinkedTo(ref XElement element, IEngineContainer engine)
   {
      string fileAndReference = element.Element("linked_to").GetElementValueOrDefault();
      if (string.IsNullOrEmpty(fileAndReference))
      {
         return false;
      }
      fileAndReference = engine.ResolveVariables(fileAndReference, false);

      // Splits at the first bar only. For example, "lib/common.xml|abc" gives two parts, and
      // "lib/common.xml" gives one.
      var linkedToParts = fileAndReference.Split('|', 2);
      string filename = linkedToParts[0];
      if (!Path.IsPathRooted(filename))
         filename = Path.Combine(engine.GetVariable<string>("p_profile_path", string.Empty), filename);

      try
      {
         if (linkedToParts.Length == 1)
         {
            // A missing file or a non-group element with the file-only form ends up in the catch
            // block below.
            if (element.Name.LocalName != "group" || !File.Exists(filename))
               throw new Exception("Could not find linked item.");

            var document = XDocument.Load(filename);
            ReadLocalization(filename, document, engine);

            var topLevelGroups = document.XPathSelectElements("//profile/group");
            foreach (XElement group in topLevelGroups)
            {
               // The groups still belong to the loaded document, so LINQ to XML adds copies of
               // them. The caller then iterates them as children of this element.
               element.Add(group);
            }

            return true;
         }
         else
         {
            var document = XDocument.Load(filename);
            ReadLocalization(filename, document, engine);

            string linkPath = linkedToParts[1];
            string elementName = element.Name.LocalName;
            var linkedElement = document.Descendants(elementName)
               .FirstOrDefault(candidate => (string)candidate.Attribute("guid") == linkPath);
            if (linkedElement == null)
               throw new Exception("External item not found.");

            // The element now belongs to the other document, so the caller reads its children and
            // attributes from there.
            element = linkedElement;
         }

      }
      catch (Exception e)
      {
         _logger.LogError(e, "Could not load item referenced in '{linkedTo}'", fileAndReference);
         return false;
      }

      return true;
   }

   /// <summary>
   /// Gives the item and its whole subtree new random GUIDs and records old to new in the shared
   /// map. A duplicate old GUID keeps the mapping from its last occurrence. A renumbered loop-init
   /// activity also updates the InitActivity of its nearest loop parent, skipping conditions.
   /// </summary>
   private void ReGuid(WorkflowItem item, Dictionary<string, string> guidReplacements)
   {
      var newGuid = System.Guid.NewGuid().ToString();
      if (!string.IsNullOrEmpty(item.Guid))
         guidReplacements[item.Guid] = newGuid;
      item.Guid = newGuid;

      var workflowActivity = item as WorkflowActivity;
      if (workflowActivity?.IsLoopInit == true)
      {
         if (item.ParentExcludingConditions is WorkflowLoop parentLoop)
         {
            parentLoop.InitActivity = item.Guid;
         }
      }

      if (item is IWorkflowCompositeItem asComposite)
      {
         foreach (IWorkflowItem child in asComposite.Children)
         {
            ReGuid((WorkflowItem)child, guidReplacements);
         }
      }
   }

   /// <summary>
   /// Uses the finished map to rewrite references in the subtree: previous and next links,
   /// depends_on values starting with "[*]", and action parameter values that match an old GUID
   /// exactly.
   /// </summary>
   private void ReGuidFinalize(WorkflowItem item, Dictionary<string, string> guidReplacements)
   {
      if (!string.IsNullOrEmpty(item.PreviousItem) &&
         guidReplacements.TryGetValue(item.PreviousItem, out string previousRef))
      {
         item.PreviousItem = previousRef;
      }

      if (!string.IsNullOrEmpty(item.NextItem) &&
         guidReplacements.TryGetValue(item.NextItem, out string nextRef))
      {
         item.NextItem = nextRef;
      }

      if (item is WorkflowCompositeItem asComposite)
      {
         if (asComposite.DependsOn.StartsWith("[*]"))
         {
            // Takes the text between "[*]" and "[text]". For example, "[*]abc[text]Done" gives
            // "abc", which is then replaced everywhere in the string.
            string depId = asComposite.DependsOn.Substring("[*]".Length, asComposite.DependsOn.IndexOf("[text]", StringComparison.InvariantCulture) - "[*]".Length);
            if (guidReplacements.TryGetValue(depId, out var replacementGuid))
            {
               asComposite.DependsOn = asComposite.DependsOn.Replace(depId, replacementGuid);
            }
         }

         foreach (IWorkflowItem child in asComposite.Children)
         {
            ReGuidFinalize((WorkflowItem)child, guidReplacements);
         }
      }

      if (item is WorkflowAction asAction)
      {
         foreach (var param in asAction.Parameters)
         {
            if (guidReplacements.TryGetValue(param.Value, out string newVal))
            {
               param.Value = newVal;
            }
         }
      }
   }

   /// <summary>
   /// Rebuilds a flat sibling list into conditional nodes. Example: A has a condition and next=B, B
   /// has prev=A and next=D, C is a plain item, and D's prev is not B. A is wrapped and B joins its
   /// yes branch. B's jump to D closes that branch, so C goes into the no branch until D is
   /// reached. The result is Condition{yes:[A,B], no:[C]}, followed by D.
   /// </summary>
   private void ConvertConditions(IEngineContainer engine,
      [MaybeNull] WorkflowCompositeItem compositeItem,
      IEnumerable<IWorkflowItem> childrenParameter,
      Action<IWorkflowItem> removeChildAction = null,
      Action<IWorkflowItem, IWorkflowItem> replaceChildAction = null,
      Func<string, IWorkflowItem> getDescendantAction = null)
   {
      removeChildAction ??= compositeItem.RemoveChild;
      replaceChildAction ??= compositeItem.ReplaceChild;
      getDescendantAction ??= compositeItem.GetDescendant;

      // Iterates a snapshot because the loop removes and replaces items in the live list. Items
      // that are not WorkflowItem are skipped.
      var children = childrenParameter.OfType<WorkflowItem>().ToArray();

      // Helper to track the last condition (The rule stack is implicit, since we directly insert into its children...)
      var conditionStack = new Stack<ConditionStackFrame>();

      foreach (var child in children)
      {
         ConditionStackFrame lastStackFrame = null;
         if (conditionStack.Any())
         {
            lastStackFrame = conditionStack.Peek();

            // Add it to the yes branch of this condition, if the previous item I'm referencing is the last child of this rule (which is in the rule-stack):
            if (lastStackFrame.LastItemInYesBranch.NextItem == child.Guid && lastStackFrame.LastItemInYesBranch.Guid == child.PreviousItem)
            {
               // An item counts as part of the yes branch only when the links match both ways: the
               // tail's next is this item and this item's previous is the tail.
               removeChildAction(child);
               child.Parent = lastStackFrame.Condition;
               lastStackFrame.Condition.YesBranch.Add(child);

               // Clear the "next/prev" items, because after the conversion, the item is no longer next/previous to the last item
               lastStackFrame.LastItemInYesBranch.NextItem = string.Empty;
               child.PreviousItem = string.Empty;

               lastStackFrame.LastItemInYesBranch = child;
            }
            // Add to no branch if I'm an item after the condition
            else if (conditionStack.Any(condition => !string.IsNullOrEmpty(condition.AddToNoBranchUntilGuid)))
            {
               // We need to pop all frames which
               //     1) have been alredy completely added to the NO-branch and
               //     2) whos destinationg "conditionName" I reached and discard them
               if (conditionStack.Any(condition => condition.AddToNoBranchUntilGuid == child.Guid) ||
                  lastStackFrame.AddToNoBranchUntilGuid == null && lastStackFrame.YesBranchCompleted)
               {
                  do
                  {
                     // Closes every frame whose no-branch target is this item, together with any
                     // frame whose yes branch ended without a target. Popping stops when the stack
                     // is empty.
                     conditionStack.Pop();
                     lastStackFrame = conditionStack.Any() ? conditionStack.Peek() : null;
                     if (lastStackFrame == null)
                     {
                        break;
                     }
                  } while (conditionStack.Any(condition => condition.AddToNoBranchUntilGuid == child.Guid) ||
                           lastStackFrame.AddToNoBranchUntilGuid == null && lastStackFrame.YesBranchCompleted);
               }

               // With no open frame left, the item stays at its place in the list.
               if (lastStackFrame != null)
               {
                  removeChildAction(child);
                  child.Parent = lastStackFrame.Condition;
                  lastStackFrame.Condition.NoBranch.Add(child);
               }
            }
            // Currently we do not have any fixed target after yes-branch but we found the next statement (no-branch)
            // For this case, no target should be set, just ignore...
            else
            {
               // No frame is collecting, so the item stays in place. The frames remain on the
               // stack, and a condition on this item is wrapped at list level.
               lastStackFrame = null;
            }
         }

         if (!string.IsNullOrEmpty(child.Condition))
         {
            // We have found a condition, wrap the workflow item at current position with a condition item instead
            var lastWorkflowCondition = new WorkflowCondition(_loggerFactory.CreateLogger<WorkflowCondition>(), engine, child.IsLoopContext)
            {
               // If there's already a conditional item in processing, insert into its children
               Parent = lastStackFrame?.Condition ?? compositeItem,
               Name = child.Name,
               Id = child.Id,
               Guid = System.Guid.NewGuid().ToString(),
               Condition = child.Condition,
               ConditionHelp = child.ConditionHelp,
               IsEnabled = child.IsEnabled
            };

            if (lastStackFrame != null)
            {
               // The item may already have been moved into this condition's yes or no branch
               // above, so it is replaced there, which nests the new condition.
               lastStackFrame.Condition.ReplaceChild(child, lastWorkflowCondition);
            }
            else
            {
               replaceChildAction(child, lastWorkflowCondition);
            }

            lastWorkflowCondition.YesBranch.Add(child);
            child.Parent = lastWorkflowCondition;
            // The test now lives on the wrapper, and the item itself runs unconditionally inside
            // the yes branch.
            child.Condition = string.Empty;


            lastStackFrame = new ConditionStackFrame(lastWorkflowCondition, child);
            conditionStack.Push(lastStackFrame);
         }

         if (lastStackFrame != null)
         {
            // A yes branch ends either at an item with no next link or at a jump. A jump is a next
            // item whose previous link does not point back. After a jump, items go to the no
            // branch until the jump target is reached.
            if (!lastStackFrame.YesBranchCompleted && string.IsNullOrEmpty(child.NextItem))
            {
               lastStackFrame.YesBranchCompleted = true;
            }
            else if (!string.IsNullOrEmpty(child.NextItem))
            {
               var nextChild = getDescendantAction(child.NextItem) as WorkflowItem;
               if (nextChild != null && nextChild.PreviousItem != child.Guid)
               {
                  lastStackFrame.YesBranchCompleted = true;
                  lastStackFrame.AddToNoBranchUntilGuid = child.NextItem;
               }
            }
         }

         if (child is WorkflowCompositeItem childComposite)
         {
            // Nested composites are converted with their own delegates, because null arguments
            // fall back to the child's methods.
            ConvertConditions(engine, childComposite, childComposite.Children, null, null, null);
         }

      }
   }

   /// <summary>
   /// Tracks one open condition: its wrapper, the tail of its yes branch, whether that branch is
   /// closed, and the GUID at which no-branch collection stops (null means there is no such
   /// target).
   /// </summary>
   private class ConditionStackFrame
   {
      public WorkflowCondition Condition { get; }
      public WorkflowItem LastItemInYesBranch { get; set; }
      public bool YesBranchCompleted { get; set; }
      public string AddToNoBranchUntilGuid { get; set; }

      public ConditionStackFrame(WorkflowCondition condition, WorkflowItem lastItemInYesBranch)
      {
         Condition = condition;
         LastItemInYesBranch = lastItemInYesBranch;
      }
   }
}
