/*
 * Reads per-region settings from an XML file once, through XmlSerializer and the attributed
 * classes below, and answers cache-type and region questions from them. Several settings classes
 * take a SubmissionUnit property name from the XML. Their setters resolve it to a PropertyInfo by
 * reflection while deserializing, so later code reads and writes unit values without parsing names
 * again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache.Models;

namespace Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache
{
    /// <summary>
    /// Region settings read once from XML (DTD/eCTD4_settings.xml under the configuration root) in
    /// the constructor and looked up by region id.
    /// </summary>
    public class SubmissionCacheConfiguration : ISubmissionCacheConfiguration
    {
        /// <summary>
        /// Keyed by the id exactly as written in the XML, with the default case-sensitive comparer.
        /// ToDictionary throws if two regions share an id, which makes the constructor fail.
        /// </summary>
        private readonly Dictionary<string, RegionSettings> _regionSettingsDictionary;

        private readonly IWorkflowEngine _engine;

        /// <summary>
        /// Static, so the serializer for Regions is built once and shared by all instances.
        /// </summary>
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(Regions));

        public SubmissionCacheConfiguration(IWorkflowEngine engine)
        {
            _engine = engine;
            var configFilePath = Path.Combine(engine.Config.ConfigPath, "DTD", "eCTD4_settings.xml");
            // FileShare.ReadWrite lets the file be read while another process has it open for
            // writing. A missing file throws from the constructor.
            using (var fileStream = new FileStream(configFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var configuration = (Regions) Serializer.Deserialize(fileStream);
                _regionSettingsDictionary = configuration.RegionSettingsList.ToDictionary(region => region.Id, region => region);
            }
        }

        /// <summary>
        /// The type comes from r_submission_cache (default local); database_reset_application is
        /// Database | ResetApplication. Every flag of typeToCheck must be set.
        /// </summary>
        public bool IsSubmissionCacheType(SubmissionCacheType typeToCheck)
        {
            var cacheType = _engine.GetVariable(LocalDef.R_SUBMISSION_CACHE, LocalDef.SUBMISSION_CACHE_TYPE_LOCAL).ToLowerInvariant() switch
            {
                LocalDef.SUBMISSION_CACHE_TYPE_LOCAL => SubmissionCacheType.Local,
                LocalDef.SUBMISSION_CACHE_TYPE_DATABASE => SubmissionCacheType.Database,
                LocalDef.SUBMISSION_CACHE_TYPE_DATABASE_RESET_APPLICATION => SubmissionCacheType.Database | SubmissionCacheType.ResetApplication,
                _ => (SubmissionCacheType)0
            };
            // For example, the reset variant checked for Database gives
            // (Database|ResetApplication) & Database == Database, which is true. Plain Database
            // checked for Database|ResetApplication is false.
            return (cacheType & typeToCheck) == typeToCheck;
        }

        /// <summary>
        /// Unlike the other lookups, an unknown region throws instead of returning a default.
        /// </summary>
        public RegionSettings GetRegionSettings(string regionCode)
        {
            if (_regionSettingsDictionary.TryGetValue(regionCode, out var regionSettings))
            {
                return regionSettings;
            }

            throw new ArgumentException($"Unknown region code '{regionCode}'.");
        }

        public string GetApplicationIdentifier(SubmissionUnit submissionUnit)
        {
            // An unknown region gives "unknown". A known region gives the property value as a
            // string, or null when the unit's value is null.
            return _regionSettingsDictionary.TryGetValue(submissionUnit.Region, out var regionSettings)
                ? regionSettings.ApplicationIdentifierProperty.GetValue(submissionUnit)?.ToString()
                : "unknown";
        }

        /// <summary>
        /// The legacy (eCTD 3.x) regulatory activity a unit continues is carried in its submission
        /// id extension.
        /// </summary>
        public string GetLegacyRegulatoryActivityReference(SubmissionUnit submissionUnit)
        {
            return submissionUnit.SubmissionIdExtension;
        }

        /// <summary>
        /// Null when the unit belongs to another regulatory activity than submissionRootId; without
        /// a submissionRootId the unit's own reference is returned.
        /// </summary>
        public string GetLegacyRegulatoryActivityReference(SubmissionUnit submissionUnit, string submissionRootId)
        {
            return submissionRootId == null || submissionRootId == submissionUnit.SubmissionIdRoot ? GetLegacyRegulatoryActivityReference(submissionUnit) : null;
        }

        public bool IsForwardCompatibilityAllowed(SubmissionUnit submissionUnit)
        {
            // False for an unknown region and for a region whose forward compatibility is not
            // enabled.
            return _regionSettingsDictionary.TryGetValue(submissionUnit.Region, out var regionSettings) && regionSettings.ForwardCompatibility.Enabled;
        }
    }

    /// <summary>
    /// Root element of the settings file; each region child becomes one RegionSettings.
    /// </summary>
    [XmlRoot("regions")]
    public class Regions
    {
        [XmlElement("region")]
        public List<RegionSettings> RegionSettingsList { get; set; }
    }

    public class RegionSettings
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlIgnore]
        public string LowerId => Id.ToLower();

        [XmlElement("application_identifier")]
        public string ApplicationIdentifier { get => ApplicationIdentifierProperty?.Name; set => ApplicationIdentifierProperty = value == null ? null : typeof(SubmissionUnit).GetProperty(value); }

        [XmlElement("xpath_submission")]
        public List<XPathSelector> SubmissionSelectors { get; set; }

        [XmlElement("xpath_submission_id_root")]
        public string XPathSubmissionIdRoot { get; set; }

        [XmlIgnore]
        public System.Reflection.PropertyInfo ApplicationIdentifierProperty { get; set; }

        [XmlArray("application_match")]
        [XmlArrayItem("submission_unit_property")]
        public List<SubmissionUnitProperty> ApplicationScopeProperties { get; set; }

        [XmlIgnore]
        public IEnumerable<System.Reflection.PropertyInfo> ApplicationScopeResolvedProperties => ApplicationScopeProperties.Select(p => p.Property);

        [XmlIgnore]
        public IEnumerable<System.Reflection.PropertyInfo> ApplicationScopeResolvedPropertiesWithSequence => ApplicationScopeResolvedProperties.Append(typeof(SubmissionUnit).GetProperty(nameof(SubmissionUnit.SequenceNumber)));

        [XmlElement("forward_compatibility")]
        public ForwardCompatibility ForwardCompatibility { get; set; }
    }

    public class XPathSelector
    {
        [XmlAttribute("requires")]
        public string Requires { get; set; }

        [XmlText]
        public string XPath { get; set; }
    }

    public class SubmissionUnitProperty
    {
        [XmlText]
        public string Value { get => Property?.Name; set => Property = value == null ? null : typeof(SubmissionUnit).GetProperty(value); }

        [XmlIgnore]
        public System.Reflection.PropertyInfo Property { get; set; }
    }

    public class ForwardCompatibility
    {
        [XmlAttribute("enabled")]
        public bool Enabled { get; set; }

        [XmlArray("schemas")]
        [XmlArrayItem("schema")]
        public List<Schema> Schemas { get; set; }

        [XmlElement("leaves_xpaths")]
        public LeavesXPaths LeavesXPaths { get; set; }

        [XmlArray("leaf_keywords")]
        [XmlArrayItem("leaf_keyword")]
        public List<LeafKeywordMapping> LeafKeywordMappings { get; set; }

        [XmlArray("sections")]
        [XmlArrayItem("section")]
        public List<SectionMapping> SectionMappings = new List<SectionMapping>();
    }

    public class LeafKeywordMapping
    {
        [XmlAttribute("ectd4_keyword_type")]
        public string KeywordType { get; set; }

        [XmlAttribute("is_sender_defined")]
        public bool IsSenderDefined { get; set; }

        [XmlElement("xpath")]
        public string XPath { get; set; }

        [XmlElement("value_mapping")]
        public List<ValueMapping> ValueMappings { get; set; }
    }

    public class ValueMapping
    {
        /// <summary>
        /// Each boolean attribute that is absent leaves false.
        /// </summary>
        [XmlAttribute("replace_part")]
        public bool IsReplacePart { get; set; }

        [XmlAttribute("old")]
        public string Old { get; set; }

        [XmlAttribute("new")]
        public string New { get; set; }

        [XmlAttribute("ignore_case")]
        public bool IgnoreCase { get; set; }
    }

    public class LeavesXPaths
    {
        [XmlElement("regional_envelope")]
        public string RegionalEnvelope { get; set; }

        [XmlElement("regional")]
        public string Regional { get; set; }

        [XmlElement("index")]
        public string Index { get; set; }
    }

    public class Schema
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlElement("placeholder_mapping")]
        public List<PlaceholderMapping> PlaceholderMappings { get; set; }

        [XmlElement("envelope_xpath")]
        public List<XPathSelector> EnvelopeSelectors { get; set; }

        [XmlElement("property")]
        public List<LegacyProperty> Properties { get; set; }
    }

    public class LegacyProperty
    {
        [XmlAttribute("name")]
        public string Name { get => Property?.Name; set => Property = value == null ? null : typeof(SubmissionUnit).GetProperty(value); }

        [XmlIgnore]
        public System.Reflection.PropertyInfo Property { get; set; }

        [XmlElement("value")]
        public List<Value> Values { get; set; }

        [XmlElement("value_mapping")]
        public List<ValueMapping> ValueMappings { get; set; }
    }

    public class Value
    {
        [XmlText]
        public string Text { get; set; }

        [XmlAttribute("type")]
        public string Type { get; set; } = "xpath";
    }

    public class PlaceholderMapping
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlElement("value_mapping")]
        public List<ValueMapping> ValueMappings { get; set; }
    }
}
