/*
 * Supplies localization data: resource names, their languages, and a key-to-text dictionary for
 * each resource and language.
 */
using System.Collections.Generic;

namespace Zalvavia
{
  public interface ILocalizationSource
  {
    IEnumerable<string> GetLanguages(string resourceName = null);
    IEnumerable<string> GetResourceNames();
    Dictionary<string, string> LoadDictionary(string resourceName, string language);
  }
}
