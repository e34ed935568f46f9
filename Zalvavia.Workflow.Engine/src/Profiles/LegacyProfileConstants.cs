/*
 * Holds the element names, attribute names, fixed attribute values and XPath strings of the legacy
 * XML profile format, plus two RSA public keys. Several XPaths are built from the same names as
 * the single-name constants: for example, /profile/resx/root/data joins RootElementName,
 * ResxElement, ResxRootElement and a data step. Renaming an element therefore means changing both
 * kinds of constant together. Every member is a const, so its value is copied into each compiled
 * caller, and a change only takes effect in assemblies rebuilt against it.
 */
namespace Zalvavia.Workflow.Engine.Profiles
{
    /// <summary>
    /// Because the class is static and has only const members, it cannot be instantiated, and its
    /// values can be used in switch cases, attribute arguments and other constant expressions.
    /// </summary>
    public static class LegacyProfileConstants
    {
        /// <summary>
        /// Both keys are in the RSAKeyValue XML form that .NET's RSA.FromXmlString reads. They hold
        /// only a modulus and an exponent, so they can verify or encrypt but cannot sign or
        /// decrypt.
        /// </summary>
        public const string PublicKeyZalvavia = "<RSAKeyValue><Modulus>7RnuOz/IPS9ZW+A3OM1whawjABwas81fKokbQHSZPwL52zZXqxkZjPeykjYV/ZcCzF8A2kTGH56L6T0YcAQ5vt4d2nOGUf9JmbAO5IpoF05rrj9g/84r5Hl+B8DSPpy+kKqSIoLm0/pRdxtJrdNJGt7BIUIg+QWEeDn4cgy9IH8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        public const string PublicKeyCustomer = "<RSAKeyValue><Modulus>rnmkE9BYw65NizlE+nZtgE296M9HSLDpjDhZ9lGO7EzQ8tfQQ5LJCWLJZ1BJkAsiSpXqWlTekBxJQMGhODGfXmZeHXWoHkiWNjldAykvWFdubXSUySEcCAKuSdHVJ1Vzf8Rjw8O+KObDBqjjh0POrWfeBt5abz9SBQQxAbtQnW8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        /// <summary>
        /// Most absolute XPaths below begin at /profile to match this element; RootGroupsXPath uses
        /// //profile instead.
        /// </summary>
        public const string RootElementName = "profile";

        public const string ProfileNameAttribute = "name";
        public const string ProfileFormatAttribute = "format";
        public const string ProfileVersionAttribute = "version";
        public const string ProfileShowInBrowserAttribute = "show_in_browser";

        public const string ProfileIdAttribute = "profile_id";
        public const string ProfilePictureAttribute = "picture";
        public const string ProfileAllowedWithLicenseTypeAttribute = "allowed_with_license_type";
        public const string ProfileIsProtectedAttribute = "is_protected";
        public const string ProfileBasedOnAttribute = "based_on";

        public const string ResxElement = "resx";
        public const string ResxRootElement = "root";
        public const string ResourceDataElementXPath = "/profile/resx/root/data";
        public const string ResourceNamingElement = "naming";
        public const string ResourceNamingCodebaseElement = "codebase";
        public const string ResourceNamingCodebaseKeyAttribute = "key";
        public const string ResourceNamingCodebaseXPath = "/profile/resx/naming/codebase";

        public const string CustomDataElement = "custom";
        public const string CustomDataXPath = "/profile/resx/custom";
        public const string CustomEnumElement = "enumeration";
        public const string CustomEnumNameAttribute = "name";
        public const string CustomEnumValueElement = "value";
        /// <summary>
        /// Unlike the paths above, this one is relative. Evaluated from the custom element that
        /// CustomDataXPath selects, it returns every enumeration nested in it at any depth, plus
        /// the context node itself if that node is an enumeration.
        /// </summary>
        public const string CustomEnumXPath = "descendant-or-self::enumeration";

        public const string SettingsElement = "settings";
        public const string SettingElement = "setting";
        public const string SettingNameAttribute = "name";
        public const string SettingLicenseLevelAttribute = "license_level";
        public const string SettingRegexAttribute = "regex";
        public const string SettingTypeAttribute = "type";
        public const string SettingXPath = "/profile/settings/setting";

        public const string SeveritiesElement = "severities";
        public const string SeveritiesElementDefaultColorAttribute = "default_color";
        public const string SeverityElement = "severity";
        public const string SeverityLevelAttribute = "level";
        public const string SeverityNameAttribute = "name";
        public const string SeverityReportColorAttribute = "reportcolor";

        public const string DefinitionsElement = "definitions";
        public const string DefinitionVersionElement = "version";
        public const string DefinitionVersionIdAttribute = "id";
        public const string DefinitionVersionNumberAttribute = "versionno";
        public const string DefinitionVersionDescriptionAttribute = "description";
        public const string DefinitionVersionNamingModeAttribute = "naming_mode";
        /// <summary>
        /// This is a value for the naming_mode attribute, not an attribute name.
        /// </summary>
        public const string DefinitionVersionNamingModeStrict = "strict";
        public const string DefinitionVersionNamingFileAttribute = "naming_file";
        /// <summary>
        /// Version elements are looked for in two places: below resx/definitions here, and below
        /// the root's own definitions child in the next constant. The two paths select disjoint
        /// node sets.
        /// </summary>
        public const string DefinitionVersionInProfileXPath = "/profile/resx/definitions/version";
        public const string DefinitionVersionReferencesInProfileXPath = "/profile/definitions/version";

        public const string GroupElement = "group";
        /// <summary>
        /// The leading // matches group children of a profile element at any depth; with a single
        /// profile root it selects only the top-level groups.
        /// </summary>
        public const string RootGroupsXPath = "//profile/group";

        public const string ItemNameAttribute = "name";
        public const string ItemDependsOnAttribute = "depends_on";
        public const string ItemParallelAttribute = "parallel";
        public const string ItemIdAttribute = "id";
        public const string ItemVisibleAttribute = "visible";
        public const string ItemEnabledAttribute = "enabled";
        public const string ItemProgressAnchorAttribute = "progress_anchor";
        public const string ItemShowInSummaryAttribute = "show_in_summary";
        public const string ItemIsExitPointAttribute = "is_exit_point";
        public const string ItemGuidAttribute = "guid";
        public const string ItemConditionAttribute = "condition";
        public const string ItemConditionHelpAttribute = "condition_help";
        public const string ItemPreviousItemAttribute = "previous_item";
        public const string ItemNextItemAttribute = "next_item";
        /// <summary>
        /// Unlike its neighbours, linked_to is a child element of an item, not an attribute.
        /// </summary>
        public const string ItemLinkedToElement = "linked_to";
        public const string ItemIsResumePointAttribute = "is_resume_point";
        public const string ItemSizeAttribute = "size";
        public const string ItemSizeConditionAttribute = "condition_size";
        /// <summary>
        /// The comment child element uses the same visible and size strings as the item attributes
        /// ItemVisibleAttribute and ItemSizeAttribute.
        /// </summary>
        public const string ItemCommentElement = "comment";
        public const string ItemCommentVisibleAttribute = "visible";
        public const string ItemCommentSizeAttribute = "size";
        public const string ItemByGuidXPathPattern = "//{0}[@guid='{1}']";

        public const string LoopElement = "loop";
        public const string LoopForeachAttribute = "foreach";
        public const string LoopInitruleAttribute = "initrule";

        public const string RuleElement = "rule";
        public const string RuleSeverityAttribute = "severity";
        public const string RuleAccumulativeCountingAttribute = "accumulativecounting";
        public const string RuleIsLoopinitAttribute = "loopinit";
        public const string RuleReferenceElement = "reference";
        public const string RuleAffectedRulesElement = "affected_rules";

        public const string RuleReportElement = "report";
        public const string RuleReportNameAttribute = "name";
        public const string RuleReportStyleAttribute = "style";
        public const string RuleReportTitleAttribute = "title";
        public const string RuleReportColumnsAttribute = "columns";

        public const string ImplementationElement = "implementation";
        public const string ImplementationReportSubjectAttribute = "report_subject";
        public const string ImplementationConditionAttribute = "condition";
        public const string ImplementationConditionHelpAttribute = "condition_help";
        public const string ImplementationConditionSizeAttribute = "condition_size";
        public const string ImplementationHelpAttribute = "impl_help";
        public const string ImplementationIsExitPointAttribute = "is_exit_point";
        public const string ImplementationInternalIdAttribute = "internal_id";
        public const string ImplementationPreviousImplementationAttribute = "previous_impl";
        public const string ImplementationNextImplementationAttribute = "next_impl";
        public const string ImplementationEnabledAttribute = "enabled";
        public const string ImplementationSizeAttribute = "size";

        public const string ImplementationMetaElement = "meta";
        public const string ImplementationMetaNameAttribute = "name";
        /// <summary>
        /// This is a value of the meta element's name attribute, not an attribute name.
        /// </summary>
        public const string ImplementationMetaNameAttributeValueId = "id";

        public const string ActionParameterElement = "param";
        public const string ActionParameterNameAttribute = "name";
        /// <summary>
        /// This is a value of a param's name attribute; the leading # is part of the string.
        /// </summary>
        public const string ActionParameterNameAttributeValueModule = "#automator_module";
        public const string ActionParameterEnableUserEditAttribute = "enable_user_edit";
        public const string ActionParameterRegexAttribute = "regex";
        public const string ActionParameterTypeAttribute = "type";

        /// <summary>
        /// XPath positions start at 1, so group[2] is the root's second group child in document
        /// order. The selection shifts if a group is inserted before it, and it is empty when fewer
        /// than two groups exist.
        /// </summary>
        public const string ModuleImplementationGroupXPath = "/profile/group[2]";
    }
}
