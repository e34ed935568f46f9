/*
 * Contract for language-dependent strings: loading resources by name, looking up a key or a prefix
 * dictionary, and a settable default language.
 */
using System.Collections.Generic;

namespace Zalvavia
{
  public interface ILocalization
  {
    string DefaultLanguage { get; set; }
    Dictionary<string, string> GetDictionary(string prefix, string language = null);
    void Load(params string[] names);
    string Get(string key, string language = null);
    IEnumerable<string> GetAvailableLanguages(string name = null);
  }
}
