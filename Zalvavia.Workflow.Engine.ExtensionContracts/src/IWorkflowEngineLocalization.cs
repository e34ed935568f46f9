namespace Zalvavia.Workflow.Engine.ExtensionContracts.v1
{
    /// <summary>
    /// Translations for engine texts; a null language uses DefaultLanguage.
    /// </summary>
    public interface IWorkflowEngineLocalization
    {
        string DefaultLanguage { get; set; }

        string Get(string key, string language = null);


        /// <summary>
        /// Wraps provided ID in a <![CDATA[#i18n-decrypt{i18nId#}]]> group
        /// We have log messages are acrually translated in the WFE, but...:
        /// The HTML/PDF reports generation does not go through the WFE, hence some tranlatable texts in the reports
        /// and some are translated in the C# generation application. 
        /// </summary>
        /// <param name="parameters">parameters to inline after "|"</param>
        string AddWrapper(string i18NCode, params string[] parameters);

        /// <summary>
        /// defaultTranslation is used when the code has no translation.
        /// </summary>
        string AddWrapperWithDefault(string i18NCode, string defaultTranslation, params string[] parameters);
        string GetWithDefault(string key, string defaultTranslation, string language = null);

        /// <summary>
        /// Resolves text wrapped by AddWrapper into the given language.
        /// </summary>
        string L10NWrapper(string wrappedI18NCode, string language = null);
    }
}
