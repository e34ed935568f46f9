/*
 * Extends ILocalization with wrapped i18n codes, lookups with default translations, a
 * profile-specific localization layer that can be cleared and filled, custom resource loading and
 * purging, and mapping of a language to a default culture.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Zalvavia.Workflow.Engine;

public interface IWorkflowEngineLocalization : ILocalization
{
    string AddWrapper(string i18NCode, params string[] parameters);

    string AddWrapperWithDefault(string i18NCode, string defaultTranslation, params string[] parameters);

    /// <summary>
    /// Per NotNullIfNotNull, the result is non-null whenever wrappedI18NCode is non-null.
    /// </summary>
    [return: NotNullIfNotNull(nameof(wrappedI18NCode))]
    string GetFromWrapped(string wrappedI18NCode, string? language = null);

    string GetWithDefault(string key, string defaultTranslation, string? language = null);

    void ClearProfileLocalization();

    void AddToProfileLocalization(Dictionary<string, Dictionary<string, string>> localizations);

    void AddResourceByKeyToProfileLocalization(string resourceKey);

    bool LoadCustomResources(string resName, string culture, string resxPath, bool logErrors = true, string? scope = null);

    bool PurgeResources(string culture, string resName, string? scope = null);

    string GetLocalizationKey<T>(T item, bool shortText = true);

    string MapLanguageToDefaultCulture(string language);
}
