/*
 * Exposes the engine localization through the v1 extension contract. Almost every member forwards
 * directly to the Localization of the engine container, which is read again on each access, so
 * replacing it on the container takes effect immediately. GetWithDefault is the exception: it
 * looks up the dictionary for the key and language itself and falls back to the given translation.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Engine.Extensions.v1;

/// <inheritdoc cref="ExtensionContracts.v1.IWorkflowEngineLocalization" />
public class WorkflowEngineLocalizationAdapter : ExtensionContracts.v1.IWorkflowEngineLocalization
{
    private IWorkflowEngineLocalization Localization => _engine.Localization;
    private readonly IEngineContainer _engine;

    public string DefaultLanguage
    {
        get => Localization.DefaultLanguage;
        set => Localization.DefaultLanguage = value;
    }

    public WorkflowEngineLocalizationAdapter(IEngineContainer engine)
    {
        _engine = engine;
    }

    public string Get(string key, string language = null) => Localization.Get(key, language);

    public string AddWrapper(string i18NCode, params string[] parameters) =>
        Localization.AddWrapper(i18NCode, parameters);

    public string AddWrapperWithDefault(string i18NCode, string defaultTranslation, params string[] parameters) =>
        Localization.AddWrapperWithDefault(i18NCode, defaultTranslation, parameters);

    public string GetWithDefault(string key, string defaultTranslation, string language = null)
    {
        var dictionary = Localization.GetDictionary(key, language);
        // Returns defaultTranslation both when no dictionary is found for the language and when
        // the dictionary lacks the key.
        return dictionary != null && dictionary.TryGetValue(key, out var translation) ? translation : defaultTranslation;
    }

    public string L10NWrapper(string wrappedI18NCode, string language = null) =>
        _engine.Localization.GetFromWrapped(wrappedI18NCode, language);
}
