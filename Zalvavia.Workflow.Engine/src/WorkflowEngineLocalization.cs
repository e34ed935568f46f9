/*
 * Merges translations from three sources into one frozen lookup table per language: the global
 * localization, then profile overrides, then custom .resx resources, with later sources overriding
 * earlier ones. Lookups resolve a key in the requested or default language, then in en-US, then
 * fall back to a given default text. Methods that change profile or custom data take the write
 * lock and replace the lazy consolidation, so the next lookup rebuilds the merged tables; lookups
 * take the read lock. Texts can also be wrapped into L10N[[key|params]] markers, which
 * GetFromWrapped later expands into translated, formatted text. Two-letter language codes are
 * mapped to the first available full culture that starts with them.
 */
namespace Zalvavia.Workflow.Engine;

using System.Xml.Linq;
using System.Xml.XPath;
using System.Collections.Frozen;
using System.Text.RegularExpressions;
using Common;
using Common.Configuration;
using Common.Extensions;
using Microsoft.Extensions.Logging;
using Profiles;
using Zalvavia.Configuration;

public class WorkflowEngineLocalization : IWorkflowEngineLocalization
{
    /// <summary>
    /// 0 = activity guid
    /// </summary>
    public const string ActivityHelpKeyPattern = "i18n_rule_{0}_help";

    /// <summary>
    /// 0 = activity guid
    /// </summary>
    public const string ActivityShortTextKeyPattern = "i18n_rule_{0}_shorttext";

    /// <summary>
    /// 0 = activity guid
    /// </summary>
    public const string ActivityReportKeyPattern = "i18n_rule_{0}_report";

    /// <summary>
    /// 0 = activity guid, 1 = column name
    /// </summary>
    public const string ActivityReportColumnKeyPattern = "i18n_rule_{0}_report_column__{1}";

    /// <summary>
    /// 0 = implementation guid, 1 = action parameter name
    /// </summary>
    public const string ActivityImplementationSubjectKeyPattern = "i18n_rule_{0}_impl_{1}_subject";

    /// <summary>
    /// 0 = extension guid
    /// </summary>
    public const string ExtensionKeyPattern = "i18n_extension_{0}";

    /// <summary>
    /// 0 = action guid, 1 = action paramter name
    /// </summary>
    private const string ActionParamKeyPattern = "i18n_extension_{0}_param__{1}";

    /// <summary>
    /// 0 = guid of the composite
    /// </summary>
    public const string ItemNameKeyPattern = "i18n_item_{0}_name";

    public const string SeverityLocalizationPrefix = "i18n_severity_";

    /// <summary>
    /// Together with ResourceXmlPostfix this forms file names such as
    /// "ZALVAVIA.Automator.{name}.{culture}.resources.resx", both in ResourceIdentifier.FileName
    /// and in the file search of AddResourceByKeyToProfileLocalization.
    /// </summary>
    private const string ResourceXmlPrefix = "ZALVAVIA.Automator.";
    private const string ResourceXmlPostfix = ".resources.resx";

    /// <summary>
    /// The second language tried by GetWithDefault, and the culture loaded alongside every other
    /// custom resource culture.
    /// </summary>
    private const string FallbackCulture = "en-US";

    /// <summary>
    /// Guards the profile and custom dictionaries, _defaultLanguage and the lazy consolidation.
    /// ReaderWriterLockSlim does not allow recursion by default, so code that already holds the
    /// lock must call the *Internal helpers rather than the public, locking methods.
    /// </summary>
    private readonly ReaderWriterLockSlim _lock = new();
    private readonly ILocalization _globalLocalization;
    /// <summary>
    /// Outer key is the culture and inner key the localization key; it is filled only by
    /// AddToProfileLocalization and emptied by ClearProfileLocalization.
    /// </summary>
    private readonly Dictionary<string, Dictionary<string, string>> _profileLocalizations = [];

    /// <summary>
    /// Keyed by scope, name and culture, compared without regard to case; each value holds the
    /// name-to-text entries read from one .resx file.
    /// </summary>
    private readonly Dictionary<ResourceIdentifier, Dictionary<string, string>> _customResources = [];
    
    private readonly ILogger _logger;
    private readonly IConfiguration _configuration;
    /// <summary>
    /// Starts as en-US and is replaced in the constructor by the global default language.
    /// </summary>
    private string _defaultLanguage = FallbackCulture;

    /// <summary>
    /// Consolidated localization for all languages stored as FrozenDictionaries for <b>ultra high-speed</b> search.
    /// </summary>
    private Lazy<FrozenDictionary<string, FrozenDictionary<string, string>>> _consolidatedLocalizationLazy;
    /// <summary>
    /// The first access after a reset runs ConsolidateLocalization. The default Lazy mode runs it
    /// only once, even when several readers that hold the read lock reach it together.
    /// </summary>
    private FrozenDictionary<string, FrozenDictionary<string, string>> ConsolidatedLocalization => _consolidatedLocalizationLazy.Value;

    public string DefaultLanguage
    {
        get => _defaultLanguage;
        set
        {
            _lock.EnterWriteLock();
            try
            {
                // Two-letter codes are expanded, so setting "de" stores "de-DE" when such a
                // language is available; other values are stored unchanged.
                _defaultLanguage = MapLanguageToDefaultCulture(value);
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }
    }

    public WorkflowEngineLocalization(ILocalization globalLocalization, ILogger logger, IConfiguration configuration)
    {
        _globalLocalization = globalLocalization;
        _logger = logger;
        _configuration = configuration;

        // At this point profile and custom data are empty, so only global languages take part in
        // mapping the default language.
        DefaultLanguage = globalLocalization.DefaultLanguage;
        // Must run before any lookup, because ConsolidatedLocalization dereferences the lazy
        // field.
        ResetLocalizationConsolidation();
    }

    private void ResetLocalizationConsolidation() =>
        _consolidatedLocalizationLazy = new Lazy<FrozenDictionary<string, FrozenDictionary<string, string>>>(ConsolidateLocalization);

    /// <summary>
    /// Creates a new instance of <see cref="ConsolidatedLocalization"/>.
    /// </summary>
    private FrozenDictionary<string, FrozenDictionary<string, string>> ConsolidateLocalization()
    {
        Dictionary<string, FrozenDictionary<string, string>> dictionary = new(StringComparer.OrdinalIgnoreCase);
        // Each language that appears in any of the three sources gets its own merged table, even
        // when only one source has entries for it.
        foreach (string language in GetAvailableLanguagesInternal())
        {
            Dictionary<string, string> localizationDictionary = new(StringComparer.OrdinalIgnoreCase);

            // global localization
            Dictionary<string, string>? globalDictionary = _globalLocalization.GetDictionary(string.Empty, language);
            if (globalDictionary is not null)
            {
                foreach (KeyValuePair<string, string> globalItem in globalDictionary)
                {
                    localizationDictionary[globalItem.Key] = globalItem.Value;
                }
            }

            // make the profile specific overrides take priority
            if (_profileLocalizations.TryGetValue(language, out Dictionary<string, string>? profileDictionary))
            {
                foreach (KeyValuePair<string, string> profileLocalization in profileDictionary)
                {
                    localizationDictionary[profileLocalization.Key] = profileLocalization.Value;
                }
            }

            // custom resources
            IEnumerable<KeyValuePair<ResourceIdentifier, Dictionary<string, string>>> filteredCustomResources =
                _customResources.Where(customResource => customResource.Key.Culture == language);
            foreach (Dictionary<string, string> customResource in filteredCustomResources.Select(customResource => customResource.Value))
            {
                foreach (KeyValuePair<string, string> customResourceItem in customResource)
                {
                    localizationDictionary[customResourceItem.Key] = customResourceItem.Value;
                }
            }

            // store the consolidated localization
            dictionary[language] = localizationDictionary.ToFrozenDictionary(StringComparer.OrdinalIgnoreCase);
        }

        return dictionary.ToFrozenDictionary();
    }

    public IEnumerable<string> GetAvailableLanguages(string? name = null)
    {
        _lock.EnterReadLock();
        try
        {
            // The helper materializes its result with ToArray, so the caller gets a finished array
            // and no enumeration runs after the read lock is released.
            return GetAvailableLanguagesInternal(name);
        }
        finally
        {
            _lock.ExitReadLock();
        }
    }

    private IEnumerable<string> GetAvailableLanguagesInternal(string? name = null)
    {
        return _globalLocalization.GetAvailableLanguages(name)
            .Union(_profileLocalizations.Keys)
            .Union(_customResources.Keys.Select(key => key.Culture).Distinct())
            .ToArray();
    }

    public string Get(string key, string? language = null)
    {
        // With a null key the default becomes an empty string; for an unknown key "abc", Get
        // returns "abc" itself.
        return GetWithDefault(key, key ?? string.Empty, language);
    }

    public string GetWithDefault(string key, string defaultTranslation, string? language = null)
    {
        // Null or empty keys return the default without taking the lock or touching the
        // consolidated tables.
        if (string.IsNullOrEmpty(key))
        {
            return defaultTranslation;
        }

        _lock.EnterReadLock();
        try
        {
            // A null or empty language means the current DefaultLanguage.
            if (string.IsNullOrEmpty(language))
            {
                language = DefaultLanguage;
            }

            // default from consolidated dictionaries
            if (ConsolidatedLocalization.TryGetValue(language, out FrozenDictionary<string, string>? consolidatedTranslations) &&
                consolidatedTranslations.TryGetValue(key, out string? consolidatedTranslation))
            {
                return consolidatedTranslation;
            }

            // default from fallback language, in case the localization was not found in the consolidated dictionaries
            if (FallbackCulture.Equals(language))
            {
                return defaultTranslation;
            }

            // falling back to english (or another fallback language)
            if (ConsolidatedLocalization.TryGetValue(FallbackCulture, out FrozenDictionary<string, string>? fallbackCultureDictionary) &&
                fallbackCultureDictionary.TryGetValue(key, out string? fallback))
            {
                return fallback;
            }

            return defaultTranslation;
        }
        finally
        {
            _lock.ExitReadLock();
        }
    }

    public Dictionary<string, string>? GetDictionary(string prefix, string? language = null)
    {
        // A null prefix and a language without a merged table both yield null, while an empty
        // prefix returns every entry of the language.
        if (prefix == null)
        {
            return null;
        }

        _lock.EnterReadLock();
        try
        {
            if (string.IsNullOrEmpty(language))
            {
                language = DefaultLanguage;
            }

            if (!ConsolidatedLocalization.TryGetValue(language, out FrozenDictionary<string, string>? localizations))
            {
                return null;
            }

            // Entries of the language whose key starts with the prefix are returned as a mutable
            // copy.
            return localizations
                .Where(localization => localization.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                .ToDictionary();
        }
        finally
        {
            _lock.ExitReadLock();
        }
    }

    public void Load(params string[] names)
    {
        // The global source changes outside this object's dictionaries, so the consolidation is
        // reset to pick up the newly loaded names on the next lookup.
        _globalLocalization.Load(names);
        ResetLocalizationConsolidation();
    }

    /// <summary>
    /// Builds a marker that GetFromWrapped can expand later. Every match of
    /// OuterVariableModParamsReferences in the key's current translation is appended after the
    /// given parameters. For example, AddWrapper("k", "a") with no matches gives "L10N[[k|a]]", and
    /// with no parameters and no matches it gives "L10N[[k]]". A null or empty code is returned
    /// unchanged.
    /// </summary>
    public string AddWrapper(string i18NCode, params string[] parameters)
    {
        if (string.IsNullOrEmpty(i18NCode))
        {
            return i18NCode;
        }

        string inner = Get(i18NCode);
        Regex regex = RegularExpressions.OuterVariableModParamsReferences();
        List<string> localizationParameters = [.. parameters];
        localizationParameters.AddRange(
            regex.Matches(inner)
                .Select(m => m.Value));

        string paramsJoined = string.Empty;
        if (localizationParameters.Any())
        {
            paramsJoined = "|" + string.Join("|", localizationParameters);
        }

        return $"L10N[[{i18NCode}{paramsJoined}]]";
    }

    /// <summary>
    /// The default text travels as the first parameter with a "{def}" prefix, which GetFromWrapped
    /// strips off and uses instead of the key as the fallback text.
    /// </summary>
    public string AddWrapperWithDefault(string i18NCode, string defaultTranslation, params string[] parameters)
        => AddWrapper(i18NCode, parameters.Prepend($"{{def}}{defaultTranslation}").ToArray());

    public string GetFromWrapped(string wrappedI18NCode, string language)
    {
        if (string.IsNullOrEmpty(wrappedI18NCode))
        {
            return wrappedI18NCode;
        }

        string localizedText = wrappedI18NCode;
        try
        {
            // Markers are resolved from the last one backwards, so a marker nested inside another
            // marker's parameters is replaced first. For "L10N[[a|L10N[[b]]]]", "b" is translated
            // first, and "a" then receives its text as a parameter.
            int i = localizedText.LastIndexOf("L10N[[", StringComparison.OrdinalIgnoreCase);
            while (i >= 0)
            {
                string localized = localizedText.Substring(i + 6);
                // The marker body ends at the first "]]" after its start; without one, IndexOf
                // gives -1 and Substring throws, which ends the loop through the catch below.
                localized = localized.Substring(0, localized.IndexOf("]]", StringComparison.Ordinal));
                string localizedFirst = localized;
                string[] parts = localized.Split('|');
                string[] parameters = parts.Skip(1).ToArray();
                string defaultText = parts[0];
                // "{def}" is five characters long, so Substring(5) leaves only the default text,
                // and that parameter is removed before formatting.
                if (parameters.FirstOrDefault()?.StartsWith("{def}") ?? false)
                {
                    defaultText = parameters.First().Substring(5);
                    parameters = parameters.Skip(1).ToArray();
                }
                
                string translation = GetWithDefault(parts[0], defaultText, language);
                Regex regex = RegularExpressions.OuterVariableModParamsReferences();
                int pIndex = 0;
                // Each match in the translation becomes the next free placeholder index, skipping
                // indexes the translation already uses. For example, in "{0} of X", where X
                // matches, index 0 is taken, so X becomes "{1}" and is filled from parameters[1].
                // Replace changes every occurrence of the matched text at once.
                foreach (Match m in regex.Matches(translation))
                {
                    while (true)
                    {
                        if (translation.Contains($"{{{pIndex}}}"))
                        {
                            pIndex++;
                        }
                        else
                        {
                            break;
                        }
                    }

                    string outer = m.Value;
                    translation = translation.Replace(outer, $"{{{pIndex++}}}");
                }

                // string.Format throws if the translation refers to more placeholders than there
                // are parameters; that exception also lands in the catch below.
                localized = string.Format(translation, parameters);
                // Eight characters are removed besides the body: six for "L10N[[" and two for the
                // closing "]]".
                localizedText = localizedText.Remove(i, localizedFirst.Length + 8).Insert(i, localized);
                i = localizedText.LastIndexOf("L10N[[", StringComparison.OrdinalIgnoreCase);
            }
        }
        catch (Exception ex)
        {
            // After an error, the text is returned with the markers resolved so far replaced and
            // the rest left as they were.
            _logger.LogError(ex, "Error localizing string: '{wrappedI18NCode}'.", wrappedI18NCode);
        }

        return localizedText;
    }

    public void ClearProfileLocalization()
    {
        _lock.EnterWriteLock();
        try
        {
            _profileLocalizations.Clear();
            // Reset under the same write lock, so no reader can see merged tables that still
            // contain the cleared overrides.
            ResetLocalizationConsolidation();
        }
        finally
        { _lock.ExitWriteLock(); }
    }

    public void AddToProfileLocalization(Dictionary<string, Dictionary<string, string>> localizations)
    {
        _lock.EnterWriteLock();
        try
        {
            foreach (KeyValuePair<string, Dictionary<string, string>> localization in localizations)
            {
                // A culture not seen before gets a new inner dictionary; existing cultures keep
                // their entries and merge the new ones in.
                if (!_profileLocalizations.TryGetValue(localization.Key, out Dictionary<string, string>? localizationDictionary))
                {
                    localizationDictionary = [];
                    _profileLocalizations[localization.Key] = localizationDictionary;
                }

                foreach (System.Collections.Generic.KeyValuePair<string, string> item in localization.Value)
                {
                    // Blindly overriding existing entries is intended
                    localizationDictionary[item.Key] = item.Value;
                }
            }
            // One reset after all cultures are merged, rather than one per culture.
            ResetLocalizationConsolidation();
        }
        finally
        { _lock.ExitWriteLock(); }
    }

    public void AddResourceByKeyToProfileLocalization(string resourceKey)
    {
        Dictionary<string, Dictionary<string, string>> localizations = [];
        
        // Create search filter for all .resx files with the pattern: ZALVAVIA.Automator.{pluginKey}.{lang}.resources.resx
        string baseFileName = ResourceXmlPrefix + resourceKey + ".";
        // With resourceKey "p", this searches for "ZALVAVIA.Automator.p.*.resources.resx" in the
        // resources directory. The files are read without the lock, which is taken only by
        // AddToProfileLocalization at the end.
        string filePattern = baseFileName + "*" + ResourceXmlPostfix;
        
        IEnumerable<string> resourceFiles = _configuration.ConfigFileSystem.FindFiles(_configuration.ResourcesDirectory, filePattern, true);
        foreach (string resourceFile in resourceFiles)
        {
            try
            {
                string fileName = Path.GetFileName(resourceFile);
                // The language is the part between the base name and the postfix, e.g.
                // "ZALVAVIA.Automator.p.de-DE.resources.resx" with key "p" gives "de-DE".
                string lang = fileName.Substring(baseFileName.Length, fileName.Length - baseFileName.Length - ResourceXmlPostfix.Length);
                // A file that cannot be parsed is logged and skipped, and the other files still
                // load; two files that yield the same language keep the one read last.
                localizations[lang] = LoadResourcesFromFile(resourceFile);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error loading resource file '{resourceFile}'.", resourceFile);
            }
        }

        this.AddToProfileLocalization(localizations);
    }

    /// <summary>
    /// Reads every data element anywhere in the document: the name attribute becomes the key and
    /// the text of its value child becomes the translation. A missing name gives the key "", and a
    /// repeated name keeps its last value.
    /// </summary>
    private Dictionary<string, string> LoadResourcesFromFile(string resourcePath)
    {
        // _configuration.ConfigFileSystem is used because we need the content from the file.
        using Stream stream = _configuration.ConfigFileSystem.OpenStream(resourcePath);
        XDocument doc = XDocument.Load(stream);
        Dictionary<string, string> localization = [];
        foreach (XElement element in doc.XPathSelectElements("//data"))
        {
            localization[element.GetAttributeValueOrDefault("name", "")] =
                XmlHelper.RestoreNonXmlChars(element.Element("value").GetElementValueOrDefault(""));
        }

        return localization;
    }

    public bool LoadCustomResources(string resName, string culture, string resxPath, bool logErrors = true,
        string? scope = null)
    {
        _lock.EnterWriteLock();
        try
        {
            // The internal method calls itself for the fallback culture, so it must not take the
            // lock again.
            return LoadCustomResourcesInternal(resName, culture, resxPath, logErrors, scope);
        }
        finally
        { _lock.ExitWriteLock(); }
    }

    private bool LoadCustomResourcesInternal(string resName, string culture, string resxPath, bool logErrors = true,
        string? scope = null)
    {
        bool result = false;
        try
        {
            // Mapping happens before building the identifier, so "de" and "de-DE" refer to the
            // same stored resource.
            culture = MapLanguageToDefaultCulture(culture);
            ResourceIdentifier resource = new ResourceIdentifier(scope, resName, culture);
            // A resource that is already loaded reports success without rereading the file or
            // resetting the consolidation.
            if (_customResources.ContainsKey(resource))
            {
                return true;
            }

            string resourceDirectory = _configuration.ResourcesDirectory;
            if (!string.IsNullOrEmpty(resxPath))
            {
                // A non-empty resxPath replaces the configured resources directory for this
                // resource and for its fallback culture.
                resourceDirectory = resxPath;
            }

            string resourcePath = Path.Combine(resourceDirectory, resource.FileName);
            // A missing file leaves result false, but the consolidation is still reset.
            if (_configuration.ConfigFileSystem.FileExists(resourcePath))
            {
                _customResources[resource] = this.LoadResourcesFromFile(resourcePath);

                // Every non-en-US load also loads the en-US file of the same resource, so
                // GetWithDefault's fallback step can find its keys. The recursion stops because
                // en-US skips this branch, and an en-US resource already loaded returns early.
                if (!FallbackCulture.Equals(culture))
                {
                    this.LoadCustomResourcesInternal(resName, FallbackCulture, resxPath, logErrors, scope);
                }

                result = _customResources.ContainsKey(resource);
            }

            ResetLocalizationConsolidation();
        }
        catch (Exception ex)
        {
            // Any exception, such as a malformed file, makes the method return false; the logError
            // flag only controls whether the error is logged.
            if (logErrors)
            {
                _logger.LogError(ex, "Error loading resource file!");
            }
        }

        return result;
    }

    public bool PurgeResources(string culture, string resName, string? scope = null)
    {
        _lock.EnterWriteLock();
        try
        {
            // An empty resource name removes all custom resources of every culture and scope, and
            // reports true.
            if (string.IsNullOrEmpty(resName))
            {
                this._customResources.Clear();
                ResetLocalizationConsolidation();
                return true;
            }

            if (string.IsNullOrEmpty(culture))
            {
                culture = this.DefaultLanguage;
            }

            // Culture is resolved the same way as when loading, so the identifier equals the one
            // stored by LoadCustomResources.
            culture = this.MapLanguageToDefaultCulture(culture);
            ResourceIdentifier resource = new ResourceIdentifier(scope, resName, culture);
            bool removed = this._customResources.Remove(resource);
            if (removed)
            {
                // The consolidation is reset only when an entry was actually removed.
                ResetLocalizationConsolidation();
            }

            return removed;
        }
        finally
        { _lock.ExitWriteLock(); }
    }

    /// <summary>
    /// Key type for _customResources. Equality and hashing ignore the case of scope, name and
    /// culture. The file name is derived from name and culture only.
    /// </summary>
    private class ResourceIdentifier
    {
        private string? Scope { get; }
        private string? Name { get; }

        public string? Culture { get; }

        public string? FileName { get; }

        public ResourceIdentifier(string? scope, string? name, string? culture)
        {
            this.Scope = scope;
            this.Name = name;
            this.Culture = culture;

            // For name "p" and culture "de-DE" the file is
            // "ZALVAVIA.Automator.p.de-DE.resources.resx"; scope is not part of the name, so equal
            // names in two scopes read the same file but are stored as separate entries.
            this.FileName = $"{ResourceXmlPrefix}{this.Name}.{this.Culture}{ResourceXmlPostfix}";
        }

        private bool Equals(ResourceIdentifier other)
        {
            return string.Equals(this.Scope, other.Scope, StringComparison.InvariantCultureIgnoreCase) &&
                   string.Equals(this.Name, other.Name, StringComparison.InvariantCultureIgnoreCase) &&
                   string.Equals(this.Culture, other.Culture, StringComparison.InvariantCultureIgnoreCase);
        }

        public override bool Equals(object? obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Only objects of exactly the same runtime type can be equal.
            return obj.GetType() == this.GetType() && this.Equals((ResourceIdentifier)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The hash uses the same case-insensitive comparer as Equals, so identifiers that
                // differ only in case land in the same bucket; a null scope contributes 0.
                int hashCode = this.Scope != null ? StringComparer.InvariantCultureIgnoreCase.GetHashCode(this.Scope) : 0;
                hashCode = (hashCode * 397) ^ StringComparer.InvariantCultureIgnoreCase.GetHashCode(this.Name);
                hashCode = (hashCode * 397) ^ StringComparer.InvariantCultureIgnoreCase.GetHashCode(this.Culture);
                return hashCode;
            }
        }
    }

    /// <summary>
    /// An activity gets the short-text key only when shortText is true. Otherwise it can still
    /// match the composite-item case if it also implements that interface. Action parameters use
    /// the action's implementation id. Any other item yields an empty string.
    /// </summary>
    public string? GetLocalizationKey<T>(T item, bool shortText = true)
    {
        switch (item)
        {
            case IWorkflowActivity workflowActivity when shortText:
                return string.Format(ActivityShortTextKeyPattern, workflowActivity.Guid);
            case IWorkflowCompositeItem workflowCompositeItem:
                return string.Format(ItemNameKeyPattern, workflowCompositeItem.Guid);
            case ActionParameter actionParameter:
                return string.Format(ActionParamKeyPattern, actionParameter.Action.ImplementationId, actionParameter.Name);
        }

        return string.Empty;
    }

    public string MapLanguageToDefaultCulture(string lang)
    {
        // Only codes of exactly two characters are expanded, using a case-sensitive StartsWith in
        // the order of GetAvailableLanguagesInternal: global languages first, then profile, then
        // custom. For example, "de" with ["en-US", "de-DE", "de-AT"] gives "de-DE", and a code
        // with no match is returned unchanged.
        if (lang.Length == 2)
        {
            foreach (string availableLanguage in this.GetAvailableLanguagesInternal())
            {
                if (availableLanguage.StartsWith(lang))
                {
                    return availableLanguage;
                }
            }
        }

        return lang;
    }
}
