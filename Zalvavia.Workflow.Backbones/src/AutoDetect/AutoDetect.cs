/*
 * Works out a submission's format string for a folder, as pipe-joined tokens such as
 * "format_ectd|us|3.3" or "format_nees|EU", or "?" when nothing matches. The mode string selects
 * one or both detectors. The legacy detector first looks for a regional XML file and matches it
 * against XPath definitions from DTD/Definitions.xml. If that fails, it looks for NeeS marker
 * files and folders. The new detector deserializes Profiles/AutoDetectConfig.xml and hands
 * detection to that object, passing this instance and the URI mapping path.
 */
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Common.Extensions;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace Zalvavia.Workflow.Backbones.AutoDetect
{
    public class AutoDetect : IAutoDetect
    {
        /// <summary>
        /// Members take implicit values 0, 1 and 2, so Legacy and New are distinct bits. A mode
        /// such as "Legacy,New" parses to both, and the two detectors then run in turn.
        /// </summary>
        [Flags]
        private enum SelectedAutoDetect
        {
            None,
            Legacy,
            New
        }
        /// <summary>
        /// Sentinel for "not detected". The legacy result is compared against it to decide whether
        /// the new detector should still run.
        /// </summary>
        private const string FormatUnknown = "?";
        private readonly ILogger<AutoDetect> _logger;

        public AutoDetect(ILogger<AutoDetect> logger)
        {
            _logger = logger;
        }

        public string GetSubmissionFormat(string path, string autoDetectionMode, bool useOfflineValidation, string configPath)
        {
            // If a sibling "eValidator" folder exists beside the config folder, it replaces
            // configPath for every later Profiles and DTD lookup.
            var eValidatorPath = Path.GetFullPath(Path.Combine(configPath, "..", "eValidator"));
            if (Directory.Exists(eValidatorPath))
            {
                configPath = eValidatorPath;
            }

            // Parsing ignores case. An empty or unrecognised mode falls back to Legacy. "None"
            // parses, but it selects neither branch, so the result is "?".
            if (string.IsNullOrEmpty(autoDetectionMode) || !Enum.TryParse(autoDetectionMode, true,
                out SelectedAutoDetect detection))
            {
                detection = SelectedAutoDetect.Legacy;
            }

            // Legacy runs first. With both flags set, only a "?" from it lets the new detector
            // run.
            if (detection.HasFlag(SelectedAutoDetect.Legacy))
            {
                string format = GetSubmissionFormatLegacy(path, useOfflineValidation, configPath);
                if (format != FormatUnknown)
                {
                    return format;
                }
            }

            if (detection.HasFlag(SelectedAutoDetect.New))
            {
                // Whatever the new detector returns is passed through unchanged, including "?".
                return GetSubmissionFormatNew(path, useOfflineValidation, configPath);
            }

            return FormatUnknown;
        }

        private string GetSubmissionFormatNew(string path, bool useOfflineValidation, string configPath)
        {
            var xmlSerializer = new XmlSerializer(typeof(AutoDetectConfig));

            AutoDetectConfig autoDetectConfig;
            // There is no catch here, so a missing or malformed AutoDetectConfig.xml surfaces to
            // the caller as an exception.
            using (Stream file = new FileStream(Path.Combine(configPath, "Profiles", "AutoDetectConfig.xml"), FileMode.Open, FileAccess.Read))
            {
                autoDetectConfig = (AutoDetectConfig)xmlSerializer.Deserialize(file);
            }
            return autoDetectConfig.DetectFormat(path, configPath, this, useOfflineValidation, Path.Combine(configPath, "DTD", "UriMappings.xml"), _logger);
        }

        /// <summary>
        /// Returns true only when a regional file was found, parsed, and matched at least one
        /// definition. Every exception is swallowed and reported as false. This includes an empty
        /// match list, where indexing [0] throws, and an id without an underscore.
        /// </summary>
        public bool DetectECtd(string path, bool useOfflineValidation, string configPath, out string formatDetected)
        {
            formatDetected = null;
            var regional = GetRegional(path);
            if (regional != null)
                try
                {
                    var definitions = LoadDefinitions(configPath);
                    var backbonesFound = new List<IdentifiedBackbone>();
                    var xDoc = XmlHelper.LoadXmlFile(regional, DtdProcessing.Ignore, useOfflineValidation, Path.Combine(configPath, "DTD", "UriMappings.xml"));
                    FindBackbones(xDoc, regional, definitions, ref backbonesFound);
                    // Only the first identified backbone is used, and its id is split on '_'. For
                    // example, the id "us_3.3" yields "format_ectd|us|3.3".
                    formatDetected =
                        $"format_ectd|{backbonesFound[0].Id.Split('_')[0]}|{backbonesFound[0].Id.Split('_')[1]}";

                    // For US 3.3 results, the raw start of the regional file is scanned for
                    // "center:cber". If found, "|cber" is appended. Read errors here leave the
                    // format without that suffix.
                    if (formatDetected.Contains("format_ectd|us|3.3"))
                    {
                        try
                        {
                            using (FileStream fileStream =
                                new FileStream(regional, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            using (StreamReader streamReader = new StreamReader(fileStream))
                            {
                                // A single Read call returns at most 200 characters, and possibly
                                // fewer. Text beyond what it returns is never examined.
                                char[] buffer = new char[200];
                                string start = new string(buffer, 0, streamReader.Read(buffer, 0, 200));
                                if (start.Contains("center:cber"))
                                {
                                    formatDetected += "|cber";
                                }
                            }
                        }
                        catch
                        {
                        }
                    }

                    return true;
                }
                catch
                {
                }

            return false;
        }

        /// <summary>
        /// The checks run in a fixed order and the first hit wins: eCTD, then ctd-toc.pdf (NeeS),
        /// gtoc.pdf, the WA envelope, index-sm3.txt, and finally index.xml.
        /// </summary>
        private string GetSubmissionFormatLegacy(string path, bool useOfflineValidation, string configPath)
        {
            if (DetectECtd(path, useOfflineValidation, configPath, out var format))
            {
                return format;
            }

            // ctd-toc in root folder? NeeS?
            if (File.Exists(Path.Combine(path, "ctd-toc.pdf")))
            {
                // Region tokens are appended in a fixed order. For example, m1/au with an
                // envelope*.xml in 1001-cover, plus m1/eu, gives "format_nees|AU|3.1|EU".
                var result = "format_nees";
                if (Directory.Exists(Path.Combine(path, "m1", "au")))
                {
                    result += "|AU";
                    // Check if submission to the TGA is version 3.1.
                    if (Directory.Exists(Path.Combine(path, "m1", "au", "100-correspondence", "1001-cover"))
                        && Directory.GetFiles(Path.Combine(path, "m1", "au", "100-correspondence", "1001-cover"),
                            "envelope*.xml").Length > 0)
                    {
                        result += "|3.1";
                    }
                }

                if (Directory.Exists(Path.Combine(path, "m1", "eu")))
                {
                    result += "|EU";
                }

                if (Directory.Exists(Path.Combine(path, "m1", "gc")))
                {
                    result += "|GC";
                }

                if (Directory.Exists(Path.Combine(path, "m1", "za")))
                {
                    result += "|ZA";
                }

                // Any one of these six administrative subfolders under m1/11-administrative is
                // enough to add "|BA".
                if (Directory.Exists(Path.Combine(path, "m1", "11-administrative", "111-courtregistryentry")) ||
                    Directory.Exists(Path.Combine(path, "m1", "11-administrative", "112-ministrydecission")) ||
                    Directory.Exists(Path.Combine(path, "m1", "11-administrative", "113-representationagreement")) ||
                    Directory.Exists(Path.Combine(path, "m1", "11-administrative", "114-insurancepolicy")) ||
                    Directory.Exists(Path.Combine(path, "m1", "11-administrative", "115-taxesandpayments")) ||
                    Directory.Exists(Path.Combine(path, "m1", "11-administrative", "116-responsiblepersons")))
                {
                    result += "|BA";
                }

                return result;
            }

            if (File.Exists(Path.Combine(path, "gtoc.pdf")))
            {
                return "format_vnees";
            }

            // NeeS-WA
            if (File.Exists(Path.Combine(path, "m1", "wa", "envelope.xml")))
            {
                return "format_nees|wa";
            }

            // NeeS-CN
            if (File.Exists(Path.Combine(path, "index-sm3.txt")))
            {
                return "format_nees|cn";
            }

            // index.xml counts only when it has a submission/catalogs node. Load or parse failures
            // are ignored and the method falls through to "?".
            var indexPath = Path.Combine(path, "index.xml");
            if (File.Exists(indexPath))
            {
                try
                {
                    var xDoc = XmlHelper.LoadXmlFile(indexPath, DtdProcessing.Ignore, useOfflineValidation, Path.Combine(configPath, "DTD", "UriMappings.xml"));
                    if (xDoc.SelectSingleNode("//submission/catalogs") != null)
                    {
                        return "format_nees|cn";
                    }
                }
                catch
                {
                }
            }

            return FormatUnknown;
        }

        /// <summary>
        /// Searches every folder under m1 for a file matching *regional*.xml. If m1 is missing (the
        /// exception is swallowed) or nothing matches, it searches the whole tree for
        /// submissionunit.xml. It returns the first path the search yields, or null.
        /// </summary>
        private static string GetRegional(string path)
        {
            string[] regionals = null;
            try
            {
                regionals = Directory.GetFiles(Path.Combine(path, "m1"), "*regional*.xml",
                    SearchOption.AllDirectories);
            }
            catch
            {
            }
            try
            {
                if (regionals == null || regionals.Length == 0)
                {
                    regionals = Directory.GetFiles(path, "submissionunit.xml", SearchOption.AllDirectories);
                }
            }
            catch
            {
            }

            return regionals?.FirstOrDefault();
        }

        /// <summary>
        /// Adds one entry, with a lowercased id, for each definition whose identifying XPath
        /// selects a node. Definitions with an empty XPath are skipped. An exception stops the loop
        /// but keeps the entries already added. It is logged rather than rethrown.
        /// </summary>
        private void FindBackbones(XmlDocument xDoc, string regional, Dictionary<string, MinimalBackboneDefinition> backbonesDefined, ref List<IdentifiedBackbone> backbonesFound)
        {
            try
            {
                var nsm = new XmlNamespaceManager(xDoc.NameTable);
                // Bindings declared in the document go in first. A definition's prefix is added
                // only when it is still unbound, so existing bindings, including those from
                // earlier definitions, take precedence.
                XmlHelper.SetNamespaces(nsm, xDoc, null);

                foreach (var backboneDefined in backbonesDefined.Values)
                {
                    foreach (var (prefix, uri) in backboneDefined.NameSpaces)
                    {
                        if (!nsm.HasNamespace(prefix))
                        {
                            nsm.AddNamespace(prefix, uri);
                        }
                    }

                    if (string.IsNullOrEmpty(backboneDefined.IdentXPath) ||
                        xDoc.SelectSingleNode(backboneDefined.IdentXPath, nsm) == null) continue;
                    backbonesFound.Add(new IdentifiedBackbone(backboneDefined.Id.ToLower(), regional, string.Empty));
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Could not load Xml file {regional}", regional);
                try
                {
                    // After a failure, a root element whose local name contains "fda-regional" and
                    // whose dtd-version starts with "3." gets an extra log line. Any error while
                    // probing these attributes is ignored.
                    if (xDoc.DocumentElement.Attributes["dtd-version"].Value.StartsWith("3.") && xDoc.DocumentElement
                                                                                                .LocalName
                                                                                                .Contains("fda-regional"))
                    {
                        _logger.LogError("Internet connection required!");
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Reads DTD/Definitions.xml and builds one entry per version element, keyed by its
        /// lowercased id attribute. A missing or empty id is skipped, and for duplicate ids the
        /// first one wins.
        /// </summary>
        private static Dictionary<string, MinimalBackboneDefinition> LoadDefinitions(string configPath)
        {
            var backbonesDefinitions = XDocument.Load(Path.Combine(configPath, "DTD", "Definitions.xml"));

            var result = new Dictionary<string, MinimalBackboneDefinition>();
            foreach (var element in backbonesDefinitions.XPathSelectElements("//definitions/version"))
            {
                var id = element.GetAttributeValueOrDefault("id", "").ToLower();
                if (string.IsNullOrEmpty(id) || result.ContainsKey(id)) continue;
                // NameSpaces maps each namespace element's tag attribute to its text. A tag
                // repeated within one version makes ToDictionary throw, which DetectECtd turns
                // into false.
                MinimalBackboneDefinition backboneDefinition = new MinimalBackboneDefinition()
                {
                    Id = id,
                    IdentXPath = element.Element("xpath_identify").GetElementValueOrDefault(""),
                    NameSpaces = element.XPathSelectElements("namespace").ToDictionary(
                        namespaceElement => namespaceElement.GetAttributeValueOrDefault("tag", ""),
                        namespaceElement => namespaceElement.GetElementValueOrDefault(""))
                };
                result.Add(backboneDefinition.Id, backboneDefinition);
            }

            return result;
        }
    }
}
