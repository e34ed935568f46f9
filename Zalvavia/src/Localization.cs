/*
 * Resolves localized strings by key from resources supplied by a localization source, and caches
 * each language's entries in memory. Load registers resource names, and Get or GetDictionary
 * register languages on first use; whichever comes second pulls in the matching dictionaries, so
 * either order fills the cache. Lookups try the requested language, then its two-letter parent
 * language, then the fallback language, and finally return the key itself. A reader-writer lock
 * guards all shared state: lookups run under the read lock, and an unregistered language is loaded
 * under the write lock, after which the lookup is retried.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace Zalvavia;

public class Localization : ILocalization, IDisposable
{
    private readonly ILocalizationSource _source;

    /// <summary>
    /// Maps each language to one merged case-insensitive table holding entries from all loaded
    /// resources, so a key repeated across resources keeps the value loaded last.
    /// </summary>
    private readonly Dictionary<string, Dictionary<string, string>> _resources;
    private readonly ReaderWriterLockSlim _lock = new();
    /// <summary>
    /// Names of resources passed to Load, marked before their languages are read.
    /// </summary>
    private readonly HashSet<string> _loadedResources = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Maps each registered language to its two-letter parent language, or to null when there is
    /// none, as for "de" or a name CultureInfo rejects.
    /// </summary>
    private readonly Dictionary<string, string> _loadedLanguages = new(StringComparer.OrdinalIgnoreCase);
    private readonly string _fallbackLanguage;

    private string _defaultLanguage;

    public Localization(ILocalizationSource source, string fallbackLanguage = "en")
    {
        _source = source;
        _fallbackLanguage = fallbackLanguage;
        _resources = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        DefaultLanguage = fallbackLanguage;
    }

    public string DefaultLanguage
    {
        get => _defaultLanguage;
        set
        {
            // Null or empty values are ignored and the previous default stays.
            if (!string.IsNullOrEmpty(value)) _defaultLanguage = value;
        }
    }

    public IEnumerable<string> GetAvailableLanguages(string name = null)
    {
        return _source.GetLanguages(name);
    }

    public string Get(string key, string language = null)
    {
        if (string.IsNullOrEmpty(key)) return key;

        var languageToSearchIn = !string.IsNullOrEmpty(language) ? language : DefaultLanguage;
        try
        {
            _lock.EnterReadLock();
            // While no resource is loaded, keys come back unchanged and no language gets
            // registered.
            if (_loadedResources.Count == 0) return key;
            if (_resources.ContainsKey(languageToSearchIn) && _resources[languageToSearchIn].ContainsKey(key)) return _resources[languageToSearchIn][key];

            // Only a registered language is resolved through its parent or the fallback; an
            // unregistered one falls through so it can be loaded.
            if (_loadedLanguages.ContainsKey(languageToSearchIn))
            {
                var alternativeLanguage = _loadedLanguages[languageToSearchIn];
                if (alternativeLanguage != null && _resources.ContainsKey(alternativeLanguage) && _resources[alternativeLanguage].ContainsKey(key)) return _resources[_loadedLanguages[languageToSearchIn]][key];
                return _loadedLanguages.ContainsKey(_fallbackLanguage) && _resources.ContainsKey(_fallbackLanguage) && _resources[_fallbackLanguage].ContainsKey(key)
                    ? _resources[_fallbackLanguage][key]
                    : key;
            }
        }
        finally
        {
            _lock.ExitReadLock();
        }

        // The read lock is released before the write lock is taken, since the lock is not entered
        // recursively.
        try
        {
            _lock.EnterWriteLock();
            if (!_loadedLanguages.ContainsKey(_fallbackLanguage)) LoadLanguage(_fallbackLanguage);
            if (!_loadedLanguages.ContainsKey(languageToSearchIn)) LoadLanguage(languageToSearchIn);
        }
        finally
        {
            _lock.ExitWriteLock();
        }

        // The retry ends because the language is now registered; for example "de-CH" maps to "de",
        // so the second pass tries "de-CH", then "de", then the fallback, then returns the key.
        return Get(key, language);
    }

    public Dictionary<string, string> GetDictionary(string prefix, string language = null)
    {
        if (prefix == null) return null;
        var requestedLanguage = !string.IsNullOrEmpty(language) ? language : DefaultLanguage;

        try
        {
            _lock.EnterReadLock();

            // An empty dictionary comes back while nothing is loaded, and null when the fallback
            // language has no table.
            if (_loadedResources.Count == 0) return new Dictionary<string, string>();

            if (_loadedLanguages.ContainsKey(_fallbackLanguage) && _loadedLanguages.ContainsKey(requestedLanguage))
            {
                if (!_resources.ContainsKey(_fallbackLanguage)) return null;

                // The fallback language decides which keys appear, and the parent and then the
                // requested language overwrite their values, so a key the fallback lacks never
                // appears.
                var result = _resources[_fallbackLanguage]
                    .Where(kv => kv.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    .ToDictionary(kv => kv.Key, kv => kv.Value);

                if (requestedLanguage.Equals(_fallbackLanguage, StringComparison.OrdinalIgnoreCase)) return result;

                var alternativeLanguage = _loadedLanguages[requestedLanguage];
                if (alternativeLanguage != null && _resources.ContainsKey(alternativeLanguage))
                    foreach (var key in result.Keys.Where(key => _resources[alternativeLanguage].ContainsKey(key)).ToArray())
                        result[key] = _resources[alternativeLanguage][key];

                if (_resources.ContainsKey(requestedLanguage))
                    foreach (var key in result.Keys.Where(key => _resources[requestedLanguage].ContainsKey(key)).ToArray())
                        result[key] = _resources[requestedLanguage][key];

                return result;
            }
        }
        finally
        {
            _lock.ExitReadLock();
        }

        try
        {
            _lock.EnterWriteLock();

            if (!_loadedLanguages.ContainsKey(_fallbackLanguage)) LoadLanguage(_fallbackLanguage);
            if (!_loadedLanguages.ContainsKey(requestedLanguage)) LoadLanguage(requestedLanguage);
        }
        finally
        {
            _lock.ExitWriteLock();
        }

        return GetDictionary(prefix, language);
    }

    public void Load(params string[] names)
    {
        // A null argument or a single "*" loads every resource the source reports.
        if (names == null || (names.Length == 1 && names[0] == "*"))
            names = _source.GetResourceNames().ToArray();

        if (names.Length == 0) return;

        try
        {
            _lock.EnterWriteLock();

            foreach (var name in names) LoadResource(name);
        }
        finally
        {
            _lock.ExitWriteLock();
        }
    }

    private void LoadResource(string name)
    {
        // Each name is loaded once; it is marked before reading, so if the source throws, the
        // error is swallowed and the name is not retried.
        if (_loadedResources.Contains(name))
            return;

        _loadedResources.Add(name);

        try
        {
            // Only load what is need already
            foreach (var language in _source.GetLanguages(name).Where(l => _loadedLanguages.ContainsKey(l) || _loadedLanguages.Values.Contains(l, StringComparer.OrdinalIgnoreCase))) LoadResourceLanguage(name, language);
        }
        catch { }
    }

    private void LoadLanguage(string language)
    {
        if (_loadedLanguages.ContainsKey(language))
            return;

        string alternativeLanguage = null;
        // Names of two letters or fewer get no parent; longer names are parsed as a culture, so
        // "pt-BR" gives "pt", and an unknown name leaves the parent null.
        if (language.Length > 2)
            try
            {
                var culture = new CultureInfo(language);
                alternativeLanguage = culture.TwoLetterISOLanguageName;
            }
            catch { }

        // Registering before loading sends later Get calls down the read path even if every load
        // below fails.
        _loadedLanguages.Add(language, alternativeLanguage);

        try
        {
            // Load all required resources
            foreach (var name in _loadedResources.Where(r => _source.GetLanguages(r).Any(l => l.Equals(language, StringComparison.OrdinalIgnoreCase)))) LoadResourceLanguage(name, language);
        }
        catch { }

        // The parent's entries are stored under its own key, but the parent is not registered, so
        // a later request for it still goes through LoadLanguage.
        if (alternativeLanguage == null) return;

        try
        {
            // Also load alternative languages
            foreach (var name in _loadedResources.Where(r => _source.GetLanguages(r).Any(l => l.Equals(alternativeLanguage, StringComparison.OrdinalIgnoreCase)))) LoadResourceLanguage(name, alternativeLanguage);
        }
        catch { }
    }

    private void LoadResourceLanguage(string name, string language)
    {
        var dictionary = _source.LoadDictionary(name, language);
        // Empty results add no table, so a registered language can have no entry in _resources.
        if (dictionary.Count == 0) return;

        if (!_resources.ContainsKey(language)) _resources[language] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        foreach (var kv in dictionary) _resources[language][kv.Key] = kv.Value;
    }

    public void Dispose()
    {
        _lock.Dispose();
    }
}
