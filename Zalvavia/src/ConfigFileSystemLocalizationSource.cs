/*
 * Serves localization resources stored as resx-style XML files in one folder of a config file
 * system. File names follow prefix + resource name + "." + language + suffix. Find lists the
 * matching files and splits each name into a (resource, language) pair, which GetLanguages and
 * GetResourceNames filter and deduplicate case-insensitively. LoadDictionary rebuilds the same
 * path to read one file's entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Zalvavia.Configuration;

namespace Zalvavia;

public class ConfigFileSystemLocalizationSource : ILocalizationSource
{
    private readonly IConfigFileSystem _cfs;
    private readonly string _filenamePrefix;
    private readonly string _filenameSuffix;
    private readonly string _folder;

    public ConfigFileSystemLocalizationSource(IConfigFileSystem cfs, string folder, string filenamePrefix = "", string filenameSuffix = ".resources.resx")
    {
        _cfs = cfs;
        _folder = folder;
        _filenamePrefix = filenamePrefix;
        _filenameSuffix = filenameSuffix;
    }

    public IEnumerable<string> GetLanguages(string resourceName = null)
    {
        // A null or empty resourceName returns the languages of every resource.
        return Find().Where(kv => string.IsNullOrEmpty(resourceName) || kv.Key.Equals(resourceName, StringComparison.OrdinalIgnoreCase)).Select(kv => kv.Value).Distinct(StringComparer.OrdinalIgnoreCase);
    }

    public IEnumerable<string> GetResourceNames()
    {
        return Find().Select(kv => kv.Key).Distinct(StringComparer.OrdinalIgnoreCase);
    }

    public Dictionary<string, string> LoadDictionary(string resourceName, string language)
    {
        // With an empty prefix and the default suffix, resource "Common" and language "de" give
        // folder/Common.de.resources.resx.
        var path = Path.Combine(_folder, _filenamePrefix + resourceName + "." + language + _filenameSuffix);
        var result = new Dictionary<string, string>();

        // Any exception, such as a missing file, malformed XML or a data element without a value
        // child, ends reading, and the entries collected so far are returned, possibly none.
        try
        {
            using (var stream = _cfs.OpenStream(path))
            {
                // Each data element adds its name attribute as key and its value child's text as
                // value; entries without a name are skipped, and a repeated name keeps the last
                // value.
                foreach (var data in XDocument.Load(stream).Root.Elements("data"))
                {
                    var key = data.Attribute("name")?.Value;
                    var value = data.Element("value").Value;
                    if (!string.IsNullOrEmpty(key)) result[key] = value;
                }
            }
        }
        catch { }

        return result;
    }

    private IEnumerable<KeyValuePair<string, string>> Find()
    {
        foreach (var file in _cfs.FindFiles(_folder, _filenamePrefix + "*" + _filenameSuffix, false))
        {
            var filename = Path.GetFileName(file);
            // Strips the prefix and suffix, then the last dot splits resource name from language,
            // so "App.Menu.fr" yields resource "App.Menu" and language "fr".
            var nameAndLanguage = filename.Substring(_filenamePrefix.Length, filename.Length - _filenamePrefix.Length - _filenameSuffix.Length);
            var lastDotPosition = nameAndLanguage.LastIndexOf('.');
            // Names with no dot, a leading dot or a trailing dot have no usable name or language,
            // so they are skipped.
            if (lastDotPosition <= 0 || lastDotPosition == nameAndLanguage.Length - 1)
                continue;

            yield return new KeyValuePair<string, string>(nameAndLanguage.Substring(0, lastDotPosition), nameAndLanguage.Substring(lastDotPosition + 1));
        }
    }
}
