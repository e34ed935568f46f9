/*
 * Builds and keeps a cached record of one submission unit read from XML: its header identifiers
 * plus lists of documents, keywords, contacts, contexts of use and leaves. The region-aware
 * constructor parses a submissionunit.xml through configurable XPath selectors that contain
 * {placeholder} tokens. When forward compatibility is on and the path is any other file, it
 * instead rebuilds the same fields from a legacy index, its regional XML and study tagging files,
 * using schema-driven property mappings and vocabulary lookups. The two-unit constructor merges a
 * newly parsed unit over a cached one. A checksum file beside the path is read at load time and
 * compared again in IsCacheRefreshNeeded, and SetId pushes the unit's Id into every child's
 * SubmissionUnitIdFk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

using ZALVAVIA.Automator.Globals;

namespace ZALVAVIA.eValidator.SubmissionCache.Models
{
    /// <summary>
    /// Holds one submission unit's header values and child collections; instances come from parsing
    /// XML, from merging two units, or from CreateTemplate.
    /// </summary>
    public class SubmissionUnit
    {
        /// <summary>
        /// Backing store for Path; it only ever holds a lower-cased string or null, so every later
        /// comparison against Path sees lower case.
        /// </summary>
        private string _lowerPath;

        /// <summary>
        /// The merge constructor copies it from the new unit, and SetId copies it into every
        /// child's foreign key; the XML constructor leaves it at zero.
        /// </summary>
        public long Id { get; set; }
        /// <summary>
        /// The setter lower-cases on assignment, so "C:\Sub\0001\SubmissionUnit.xml" is stored as
        /// "c:\sub\0001\submissionunit.xml"; IsLegacy and the checksum lookup both read this
        /// lower-cased value.
        /// </summary>
        public string Path
        {
            get => _lowerPath;
            set => _lowerPath = value?.ToLower();
        }
        /// <summary>
        /// Set to the fixed "4.0" for a submissionunit.xml, or by forward-compatibility schema
        /// properties on the legacy path.
        /// </summary>
        public string SchemaVersion { get; set; }
        public string Region { get; set; }
        public string ApplicationIdRoot { get; set; }
        public string ApplicationCode { get; set; }
        public string ApplicationCodeSystem { get; set; }
        public string ApplicationIdExtension { get; set; }
        public string SubmissionIdRoot { get; set; }
        public string SubmissionIdExtension { get; set; }
        public string SubmissionCode { get; set; }
        public string SequenceNumber { get; set; }
        public string SubmissionUnitCode { get; set; }
        public string SubmissionUnitIdRoot { get; set; }
        /// <summary>
        /// True when the application element has at least one component/document child; legacy
        /// schemas may set it from text through Convert.ToBoolean.
        /// </summary>
        public bool IsPrimary { get; set; }
        /// <summary>
        /// Raw text of the checksum file read at load time, or null when none was found;
        /// IsCacheRefreshNeeded compares it with the file's current text.
        /// </summary>
        public string Checksum { get; set; }

        /// <summary>
        /// The child collections start empty, so a unit whose XML lacks a section still gives
        /// non-null lists to SetId, the merge constructor and callers.
        /// </summary>
        public IList<Document> Documents { get; set; } = new List<Document>();
        public IList<Keyword> Keywords { get; set; } = new List<Keyword>();
        public IList<ContextOfUse> ContextOfUses { get; set; } = new List<ContextOfUse>();
        public IList<Contact> Contacts { get; set; } = new List<Contact>();
        public IList<Leaf> Leafs { get; set; } = new List<Leaf>();

        /// <summary>
        /// Parameterless constructor used by CreateTemplate and object initializers; all
        /// collections stay empty.
        /// </summary>
        public SubmissionUnit() { }
        /// <summary>
        /// Merges a freshly parsed unit over a cached view. A scalar field takes the new value when
        /// it is non-null and otherwise keeps the old one, but Id, Region and IsPrimary always come
        /// from newSubmissionUnit, even when Region is null. Both arguments and their child lists
        /// must be non-null.
        /// </summary>
        public SubmissionUnit(SubmissionUnit oldView, SubmissionUnit newSubmissionUnit)
        {
            Id = newSubmissionUnit.Id;
            Path = newSubmissionUnit.Path ?? oldView.Path;
            SchemaVersion = newSubmissionUnit.SchemaVersion ?? oldView.SchemaVersion;
            Region = newSubmissionUnit.Region;
            ApplicationIdRoot = newSubmissionUnit.ApplicationIdRoot ?? oldView.ApplicationIdRoot;
            ApplicationCode = newSubmissionUnit.ApplicationCode ?? oldView.ApplicationCode;
            ApplicationCodeSystem = newSubmissionUnit.ApplicationCodeSystem ?? oldView.ApplicationCodeSystem;
            ApplicationIdExtension = newSubmissionUnit.ApplicationIdExtension ?? oldView.ApplicationIdExtension;
            SubmissionIdRoot = newSubmissionUnit.SubmissionIdRoot ?? oldView.SubmissionIdRoot;
            SubmissionIdExtension = newSubmissionUnit.SubmissionIdExtension ?? oldView.SubmissionIdExtension;
            SubmissionCode = newSubmissionUnit.SubmissionCode ?? oldView.SubmissionCode;
            SequenceNumber = newSubmissionUnit.SequenceNumber ?? oldView.SequenceNumber;
            SubmissionUnitCode = newSubmissionUnit.SubmissionUnitCode ?? oldView.SubmissionUnitCode;
            SubmissionUnitIdRoot = newSubmissionUnit.SubmissionUnitIdRoot ?? oldView.SubmissionUnitIdRoot;
            IsPrimary = newSubmissionUnit.IsPrimary;
            Checksum = null; // Always force recalculation on next check

            // The new lists hold the same child objects as oldView. Adding or removing here leaves
            // oldView's lists untouched, but the items stay shared until a merged copy replaces
            // them.
            Documents = new List<Document>(oldView.Documents);
            Keywords = new List<Keyword>(oldView.Keywords);
            ContextOfUses = new List<ContextOfUse>(oldView.ContextOfUses);
            Contacts = new List<Contact>(oldView.Contacts);
            Leafs = new List<Leaf>(oldView.Leafs);

            // Documents match on IdRoot, and two null IdRoots count as a match. A match is removed
            // and a merged copy is appended at the end, so matched documents move behind the
            // unmatched old ones. If two new documents share an IdRoot, the second merges with the
            // copy made for the first.
            foreach (var newDocument in newSubmissionUnit.Documents)
            {
                var oldDocument = Documents.FirstOrDefault(document => document.IdRoot == newDocument.IdRoot);
                if (oldDocument == null)
                {
                    Documents.Add(newDocument);
                    continue;
                }

                Documents.Remove(oldDocument);
                // The merged copy has its update flags cleared, and its foreign key comes from the
                // new document with no fallback.
                Documents.Add(new Document
                {
                    IdRoot = newDocument.IdRoot ?? oldDocument.IdRoot,
                    SubmissionUnitIdFk = newDocument.SubmissionUnitIdFk,
                    DocumentTitle = newDocument.DocumentTitle ?? oldDocument.DocumentTitle,
                    DocumentTextLanguage = newDocument.DocumentTextLanguage ?? oldDocument.DocumentTextLanguage,
                    DocumentTextReferenceValue = newDocument.DocumentTextReferenceValue ?? oldDocument.DocumentTextReferenceValue,
                    DocumentTextDescriptionValue = newDocument.DocumentTextDescriptionValue ?? oldDocument.DocumentTextDescriptionValue,
                    IsTextUpdate = false,
                    IsTitleUpdate = false
                });
            }

            // Keywords match on the pair ValueCode and ValueCodeSystem, not on Code. For example,
            // a new keyword with the same value pair but a different StatusCode gives the merged
            // entry the new status and keeps the old entry's other fields where the new ones are
            // null.
            foreach (var newKeyword in newSubmissionUnit.Keywords)
            {
                var oldKeyword = Keywords.FirstOrDefault(keyword => keyword.ValueCode == newKeyword.ValueCode && keyword.ValueCodeSystem == newKeyword.ValueCodeSystem);
                if (oldKeyword == null)
                {
                    Keywords.Add(newKeyword);
                    continue;
                }

                Keywords.Remove(oldKeyword);
                // Unlike documents and contacts, the merged keyword keeps the old foreign key;
                // IsUpdate is reset.
                Keywords.Add(new Keyword
                {
                    SubmissionUnitIdFk = oldKeyword.SubmissionUnitIdFk,
                    Code = newKeyword.Code ?? oldKeyword.Code,
                    CodeSystem = newKeyword.CodeSystem ?? oldKeyword.CodeSystem,
                    ValueCode = newKeyword.ValueCode ?? oldKeyword.ValueCode,
                    ValueCodeSystem = newKeyword.ValueCodeSystem ?? oldKeyword.ValueCodeSystem,
                    ValueDisplayNameValue = newKeyword.ValueDisplayNameValue ?? oldKeyword.ValueDisplayNameValue,
                    StatusCode = newKeyword.StatusCode ?? oldKeyword.StatusCode,
                    IsUpdate = false
                });
            }

            // Contacts match on IdRoot and merge field by field. ContactPersonXml is replaced
            // whole, not merged, when the new one is non-null.
            foreach (var newContact in newSubmissionUnit.Contacts)
            {
                var oldContact = Contacts.FirstOrDefault(contact => contact.IdRoot == newContact.IdRoot);
                if (oldContact == null)
                {
                    Contacts.Add(newContact);
                    continue;
                }

                Contacts.Remove(oldContact);
                Contacts.Add(new Contact
                {
                    SubmissionUnitIdFk = newContact.SubmissionUnitIdFk,
                    IdRoot = newContact.IdRoot ?? oldContact.IdRoot,
                    Code = newContact.Code ?? oldContact.Code,
                    StatusCode = newContact.StatusCode ?? oldContact.StatusCode,
                    ContactPersonXml = newContact.ContactPersonXml ?? oldContact.ContactPersonXml
                });
            }

            foreach (var newContextOfUse in newSubmissionUnit.ContextOfUses)
            {
                // Contexts of use match on the pair IdRoot and IdExtension. The merged item takes
                // the new IdExtension, with a fallback to the old one.
                var oldContextOfUse = ContextOfUses.FirstOrDefault(context => context.IdRoot == newContextOfUse.IdRoot && context.IdExtension == newContextOfUse.IdExtension);
                if (oldContextOfUse == null)
                {
                    ContextOfUses.Add(newContextOfUse);
                    continue;
                }

                // A "suspended" status on the old entry, in any letter case, survives the merge;
                // otherwise the new status wins when non-null. For example, old "suspended" with
                // new "active" gives "suspended", and old "active" with new null gives "active".
                ContextOfUses.Remove(oldContextOfUse);
                var contextOfUse = new ContextOfUse
                {
                    SubmissionUnitIdFk = newContextOfUse.SubmissionUnitIdFk,
                    IdRoot = newContextOfUse.IdRoot ?? oldContextOfUse.IdRoot,
                    IdExtension = newContextOfUse.IdExtension ?? oldContextOfUse.IdExtension,
                    Code = newContextOfUse.Code ?? oldContextOfUse.Code,
                    StatusCode = "suspended".Equals(oldContextOfUse.StatusCode, StringComparison.OrdinalIgnoreCase) ? oldContextOfUse.StatusCode : newContextOfUse.StatusCode ?? oldContextOfUse.StatusCode,
                    DocumentReferenceIdRoot = newContextOfUse.DocumentReferenceIdRoot ?? oldContextOfUse.DocumentReferenceIdRoot,
                    DocumentReferenceIdExtension = newContextOfUse.DocumentReferenceIdExtension ?? oldContextOfUse.DocumentReferenceIdExtension,
                    PriorityNumber = newContextOfUse.PriorityNumber ?? oldContextOfUse.PriorityNumber,
                    IsUpdate = false,
                    Keywords = new List<ContextOfUseKeyword>(oldContextOfUse.Keywords),
                    Replaces = new List<ContextOfUseReplace>(oldContextOfUse.Replaces)
                };
                // The merged lists start from the old entry's items. A keyword reference is added
                // only when none has the same CodeSystem and Code, and a replacement link only
                // when its ReplaceIdRoot is not already present.
                foreach (var newKeywordReference in newContextOfUse.Keywords)
                    if (!contextOfUse.Keywords.Any(reference => reference.CodeSystem == newKeywordReference.CodeSystem && reference.Code == newKeywordReference.Code))
                        contextOfUse.Keywords.Add(newKeywordReference);
                foreach (var newContextOfUseReplace in newContextOfUse.Replaces)
                    if (contextOfUse.Replaces.All(replace => replace.ReplaceIdRoot != newContextOfUseReplace.ReplaceIdRoot))
                        contextOfUse.Replaces.Add(newContextOfUseReplace);
                ContextOfUses.Add(contextOfUse);
            }

            // Leaves are appended without matching, so a leaf present in both units appears twice
            // in the result.
            foreach (var leaf in newSubmissionUnit.Leafs)
            {
                Leafs.Add(leaf);
            }
        }

        /// <summary>
        /// Loads a unit from disk for one region. A path ending in submissionunit.xml is parsed as
        /// a 4.0 message. Any other file goes to LoadLegacy when the region's ForwardCompatibility
        /// is enabled; when it is disabled, such a file still goes through the 4.0 parsing below.
        /// </summary>
        public SubmissionUnit(RegionSettings regionSettings, string applicationNumber, string applicationType, string applicationRootId, string submissionRootId, string legacySubmissionRootId, string submissionUnitPath)
        {
            // The path returned by RemoveLongPathPrefix is the one both stored and loaded. Path
            // must be assigned before IsLegacy and the checksum lookup run, because both read it.
            submissionUnitPath = Automator.Globals.IO.RemoveLongPathPrefix(submissionUnitPath);

            Region = regionSettings.Id;
            Path = submissionUnitPath;

            // Each key matches a {key} token in the region's XPath templates and Requires strings.
            // An argument passed as null or empty causes any selector that requires it to be
            // skipped.
            var placeholder = new Dictionary<string, string> { { "region", regionSettings.Id }, { "application_number", applicationNumber }, { "application_type", applicationType }, { "application_root_id", applicationRootId }, { "submission_root_id", submissionRootId }, { "legacy_submission_root_id", legacySubmissionRootId } };

            // Legacy loading returns early, so none of the 4.0 fields below are read for such a
            // unit.
            if (regionSettings.ForwardCompatibility.Enabled && IsLegacy())
            {
                LoadLegacy(regionSettings, placeholder, submissionUnitPath);
                return;
            }

            var document = LoadXmlAndNamespaceManager(submissionUnitPath, out var namespaceManager);

            // The any: prefix in these paths must be bound on namespaceManager by
            // XmlHelper.SetNamespaces; an unbound prefix makes SelectSingleNode throw an
            // XPathException.
            var rootSubmissionUnit = document.SelectSingleNode("any:PORP_IN000001UV/any:controlActProcess/any:subject/any:submissionUnit", namespaceManager) as XmlElement;

            if (rootSubmissionUnit == null)
            {
                throw new Exception("No submissionUnit found.");
            }

            {
                // Because IsLegacy is false here, this reads sha256.txt beside Path. The out path
                // is discarded because Path is the only candidate.
                Checksum = GetChecksumFromFileSystem(new[] { Path }, out _);
                SchemaVersion = "4.0";
                SubmissionUnitCode = rootSubmissionUnit.SelectSingleNode("any:code/@code", namespaceManager)?.Value;
                SubmissionUnitIdRoot = rootSubmissionUnit.SelectSingleNode("any:id/@root", namespaceManager)?.Value;

                // The submission element is found with the region's ordered selectors, and the
                // submission id root comes from a region XPath template. The sequence number is
                // read from the submission element's parent.
                var submissionElement = GetElementBasedOnXPathSelectors(rootSubmissionUnit, namespaceManager, regionSettings.SubmissionSelectors, placeholder, submissionUnitPath);
                SubmissionIdRoot = submissionElement.SelectSingleNode(ResolveXPathPlaceholders(regionSettings.XPathSubmissionIdRoot, placeholder), namespaceManager)?.Value;
                SubmissionIdExtension = submissionElement.SelectSingleNode("any:id/any:item/@extension", namespaceManager)?.Value;
                SubmissionCode = submissionElement.SelectSingleNode("any:code/@code", namespaceManager)?.Value;
                SequenceNumber = submissionElement.SelectSingleNode("../any:sequenceNumber/@value", namespaceManager)?.Value;


                // Application fields are read only when componentOf/application exists; otherwise
                // Keywords keeps its empty list and IsPrimary stays false.
                if (submissionElement.SelectSingleNode("any:componentOf/any:application", namespaceManager) is XmlElement applicationElement)
                {
                    if (applicationElement.SelectSingleNode("any:id/any:item", namespaceManager) is XmlElement xmlElement)
                    {
                        // The application id root comes from the caller's argument, not the XML,
                        // and is set only when an id/item element exists.
                        ApplicationIdRoot = applicationRootId;
                        ApplicationIdExtension = xmlElement.GetAttribute("extension");
                    }

                    ApplicationCode = applicationElement.SelectSingleNode("any:code/@code", namespaceManager)?.Value;
                    ApplicationCodeSystem = applicationElement.SelectSingleNode("any:code/@codeSystem", namespaceManager)?.Value;
                    IsPrimary = (applicationElement.SelectNodes("any:component/any:document", namespaceManager)?.Count ?? 0) > 0;
                    Keywords = ReadKeyWordDefinitions(applicationElement, namespaceManager);
                }

                // Documents, contacts and contexts of use are searched across the whole document.
                // Contexts need SubmissionIdRoot to be set already, because it is used to filter
                // out negated references.
                Documents = ReadDocuments(document, namespaceManager);
                Contacts = ReadContacts(document, namespaceManager);
                ContextOfUses = ReadContextOfUses(document, namespaceManager, SubmissionIdRoot);
            }
        }

        /// <summary>
        /// Tries the selectors in list order and returns the first node found. A selector is
        /// skipped when its Requires text contains the name of any placeholder whose value is null
        /// or empty. The test is a substring check, so a Requires text naming several keys is
        /// skipped when any one of them is empty. With no match it throws ArgumentException naming
        /// the last XPath tried (empty if every selector was skipped) and the last skipped Requires
        /// text, or "none".
        /// </summary>
        private static XmlNode GetElementBasedOnXPathSelectors(XmlNode elementToSearchIn, XmlNamespaceManager namespaceManager, List<XPathSelector> selectors, Dictionary<string, string> placeholder, string filePath)
        {
            var xPath = string.Empty;
            var missingPlaceholderInfo = string.Empty;
            XmlNode node = null;
            foreach (var submissionSelector in selectors)
            {
                if (!string.IsNullOrEmpty(submissionSelector.Requires) && placeholder.Any(kvp => submissionSelector.Requires.Contains(kvp.Key) && string.IsNullOrEmpty(kvp.Value)))
                {
                    missingPlaceholderInfo = submissionSelector.Requires;
                    continue;
                }
                xPath = ResolveXPathPlaceholders(submissionSelector.XPath, placeholder);
                node = elementToSearchIn.SelectSingleNode(xPath, namespaceManager);
                if (node != null) break;
            }

            if (node == null)
            {
                var missing = "none";
                if (!string.IsNullOrEmpty(missingPlaceholderInfo)) missing = missingPlaceholderInfo;
                throw new ArgumentException($"No element matching '{xPath}' found in '{filePath}'. Required property missing: '{missing}'.");
            }

            return node;
        }

        private static string ResolveXPathPlaceholders(string xPath, Dictionary<string, string> placeholder)
        {
            var resolvedXPath = xPath;
            foreach (var keyValuePair in placeholder)
            {
                resolvedXPath = resolvedXPath.Replace($"{{{keyValuePair.Key}}}", keyValuePair.Value);
            }
            return resolvedXPath;
        }

        /// <summary>
        /// Loads the file and builds a namespace manager over the same NameTable, so callers get
        /// both parts needed for prefixed XPath queries on this document.
        /// </summary>
        private static XmlDocument LoadXmlAndNamespaceManager(string xmlPath, out XmlNamespaceManager namespaceManager)
        {
            var document = new XmlDocument();
            document.Load(xmlPath);
            namespaceManager = new XmlNamespaceManager(document.NameTable);
            XmlHelper.SetNamespaces(namespaceManager, document);
            return document;
        }

        /// <summary>
        /// Reads contacts from any submission unit file without changing this instance; each call
        /// reloads the file.
        /// </summary>
        public Contact[] ReadContacts(string submissionUnitPath)
        {
            var document = LoadXmlAndNamespaceManager(submissionUnitPath, out var namespaceManager);

            return ReadContacts(document, namespaceManager).ToArray();
        }

        /// <summary>
        /// Rebuilds the unit's fields from a legacy layout. indexPath is the index file, and its
        /// directory holds m1/&lt;region&gt;/&lt;region&gt;-regional.xml and any stf-*.xml files
        /// below it. Schema properties, leaves and study keywords are read in that order, and an
        /// exception from the last schema propagates out of the constructor.
        /// </summary>
        private void LoadLegacy(RegionSettings regionSettings, Dictionary<string, string> placeholder, string indexPath)
        {
            var directory = System.IO.Path.GetDirectoryName(indexPath);
            if (directory == null)
                throw new Exception("Could not locate *regional.xml");
            {
                // Because IsLegacy is true here, this reads index-md5.txt beside the index.
                Checksum = GetChecksumFromFileSystem(new[] { Path }, out _);

                // read Envelope Regional XML
                var lowerRegion = regionSettings.LowerId;
                // For example, LowerId "xx" with directory "d:\seq\0003" gives
                // "d:\seq\0003\m1\xx\xx-regional.xml".
                var filepath = System.IO.Path.Combine(directory, "m1", lowerRegion, lowerRegion + "-regional.xml");
                var document = LoadXmlAndNamespaceManager(filepath, out var namespaceManager);

                XmlNode regionalEnvelopeElement = null;

                // Schemas are tried in their configured order until one completes without an
                // exception; the break after the try stops at the first success. Properties set by
                // a failed schema remain on the instance unless a later schema sets them again.
                for (int i = 0; i < regionSettings.ForwardCompatibility.Schemas.Count; i++)
                {
                    var schema = regionSettings.ForwardCompatibility.Schemas[i];
                    try
                    {
                        // Each attempt changes a copy, so one schema's remapped placeholder values
                        // never carry over to the next. A PlaceholderMappings name that is not a
                        // placeholder key makes the indexer throw, which fails that schema.
                        var workingPlaceholder = new Dictionary<string, string>(placeholder);
                        foreach (var mapping in schema.PlaceholderMappings)
                        {
                            workingPlaceholder[mapping.Name] = ResolveValueMapping(workingPlaceholder[mapping.Name], mapping.ValueMappings);
                        }
                        regionalEnvelopeElement = GetElementBasedOnXPathSelectors(document, namespaceManager, schema.EnvelopeSelectors, workingPlaceholder, filepath);

                        // Properties are handled in list order, so a "property" source can read a
                        // value set by an earlier property of the same schema.
                        foreach (var property in schema.Properties)
                        {
                            string value = null;
                            // Value sources are tried in order until one yields a non-null value;
                            // each continue inside the switch moves on to the next source. A Type
                            // not listed in the switch leaves value null, so the next source is
                            // tried.
                            foreach (var propertyValue in property.Values)
                            {
                                switch (propertyValue.Type.ToLower())
                                {
                                    case "xpath":
                                        // XPath sources are evaluated relative to the envelope
                                        // element chosen by this schema's selectors.
                                        var node = regionalEnvelopeElement.SelectSingleNode(propertyValue.Text, namespaceManager);
                                        if (node == null) continue;
                                        value = node.Value;
                                        break;

                                    case "static":
                                        value = propertyValue.Text;
                                        break;

                                    case "parameter":
                                        // Parameter sources read the original placeholder
                                        // dictionary, not the remapped copy.
                                        if (!placeholder.TryGetValue(propertyValue.Text, out var paramValue)) continue;
                                        value = paramValue;
                                        break;

                                    case "property":
                                        // Reflection reads another property of this instance by
                                        // name. A name with no such property makes GetProperty
                                        // return null and the call throw, which fails the schema.
                                        var propObj = typeof(SubmissionUnit).GetProperty(propertyValue.Text).GetValue(this);
                                        if (propObj == null) continue;
                                        value = propObj.ToString();
                                        break;
                                }
                                if (value != null)
                                    break;
                            }

                            // Boolean targets skip the value mappings. Convert.ToBoolean turns
                            // null into false and "true" or "false" in any case into the matching
                            // value; any other text throws and fails the schema.
                            if (property.Property.PropertyType == typeof(bool))
                            {
                                property.Property.SetValue(this, Convert.ToBoolean(value));
                                continue;
                            }

                            // String targets have the property's value mappings applied before
                            // assignment; a null value stays null.
                            value = ResolveValueMapping(value, property.ValueMappings);
                            property.Property.SetValue(this, value);
                        }
                    }
                    catch
                    {
                        // Only the last schema rethrows, keeping its exception; failures of
                        // earlier schemas are dropped.
                        if (i == regionSettings.ForwardCompatibility.Schemas.Count - 1)
                        {
                            throw;
                        }

                        continue;
                    }

                    break;
                }

                // Regional leaves get document paths prefixed with "m1/<region>/", since their
                // hrefs are relative to that folder. Envelope leaves use the same prefix, and the
                // index leaves below get no prefix.
                var regionLeafs = ReadLeafNodes(regionSettings, regionSettings.ForwardCompatibility.LeavesXPaths.Regional, document, namespaceManager, $"m1/{lowerRegion}/");
                if (!string.IsNullOrEmpty(regionSettings.ForwardCompatibility.LeavesXPaths.RegionalEnvelope))
                {
                    var envelopeLeafs = ReadLeafNodes(regionSettings, regionSettings.ForwardCompatibility.LeavesXPaths.RegionalEnvelope, regionalEnvelopeElement, namespaceManager, $"m1/{lowerRegion}/");
                    // Union drops only pairs that are equal in both key and Leaf object, so a leaf
                    // ID must not repeat across sources, or ToDictionary throws on the duplicate
                    // key.
                    regionLeafs = regionLeafs.Union(envelopeLeafs).ToDictionary(pair => pair.Key, pair => pair.Value);
                }

                // read Index XML

                var indexDocument = LoadXmlAndNamespaceManager(indexPath, out var indexNamespaceManager);


                var indexLeafs = ReadLeafNodes(regionSettings, regionSettings.ForwardCompatibility.LeavesXPaths.Index, indexDocument, indexNamespaceManager);
                regionLeafs = regionLeafs.Union(indexLeafs).ToDictionary(pair => pair.Key, pair => pair.Value);

                // read Keywords
                var cvPath = System.IO.Path.Combine(Automator.Globals.Config.ConfigPath, "DTD", "ectd-4.0", "cv", "ich", "eCTD v4.0");

                // Each map turns a vocabulary description into its code, using the
                // highest-numbered version file present.
                var routeOfAdminValueMapping = GetOldToNewValueMappingDictionary(cvPath, @"M8 CL6 ich-route-of-administration.gc_v*.xml");
                var speciesValueMapping = GetOldToNewValueMappingDictionary(cvPath, @"M8 CL7 ich-species-for-non-clinical-study.gc_v*.xml");
                var durationValueMapping = GetOldToNewValueMappingDictionary(cvPath, @"M8 CL4 ich-duration.gc_v*.xml");
                var controlTypeValueMapping = GetOldToNewValueMappingDictionary(cvPath, @"M8 CL10 ich-type-of-control.gc_v*.xml");
                var documentTypeValueMapping = GetOldToNewValueMappingDictionary(cvPath, @"M8 CL3 ich-document.gc_v*.xml");

                // Every stf-*.xml below the sequence directory, at any depth, adds keywords to the
                // leaves it references. Leaves no report names keep only the keywords from their
                // section and attributes.
                foreach (var file in Directory.GetFiles(directory, "stf-*.xml", SearchOption.AllDirectories))
                {
                    var reportDoc = new XmlDocument();
                    reportDoc.Load(file);

                    // read Properties from Report Document
                    var version = reportDoc.DocumentElement!.GetAttribute("dtd-version");
                    XmlNode rootNode;
                    string studyId, studyTitle;
                    // A dtd-version of "2.0" reads the study id and title under
                    // document-identifier; any other value, including a missing attribute, reads
                    // study-identifier. The id is lower-cased.
                    if (version == "2.0")
                    {
                        rootNode = reportDoc.SelectSingleNode("*/document-identifier");
                        studyId = rootNode.SelectSingleNode("doc-id")?.InnerText.ToLower();
                        studyTitle = rootNode.SelectSingleNode("title")?.InnerText;
                    }
                    else
                    {
                        rootNode = reportDoc.SelectSingleNode("*/study-identifier");
                        studyId = rootNode.SelectSingleNode("study-id")?.InnerText.ToLower();
                        studyTitle = rootNode.SelectSingleNode("title")?.InnerText;
                    }
                    // Hyphens in the category text become spaces before lookup, so "oral-use"
                    // becomes "oral use". A missing category looks up "", and text with no match
                    // leaves the out value null.
                    speciesValueMapping.TryGetValue(rootNode.SelectSingleNode("category[@name='species']")?.InnerText.Replace("-", " ") ?? "", out var species);
                    routeOfAdminValueMapping.TryGetValue(rootNode.SelectSingleNode("category[@name='route-of-admin']")?.InnerText.Replace("-", " ") ?? "", out var routeOfAdmin);
                    durationValueMapping.TryGetValue(rootNode.SelectSingleNode("category[@name='duration']")?.InnerText.Replace("-", " ") ?? "", out var duration);
                    controlTypeValueMapping.TryGetValue(rootNode.SelectSingleNode("category[@name='type-of-control']")?.InnerText.Replace("-", " ") ?? "", out var controlType);

                    // Study-level keywords with both Type and Value null are dropped. The same
                    // keyword objects are later added to every leaf this report references.
                    List<LeafKeyword> properties = new List<LeafKeyword>
                    {
                        new LeafKeyword
                        {
                            KeywordType = "ich_keyword_type_8",
                            Value = $"{studyId}_${studyTitle}"
                        },
                        new LeafKeyword
                        {
                            KeywordType = "ich-species-for-non-clinical-study",
                            Type = species,
                        },
                        new LeafKeyword
                        {
                            KeywordType = "ich-route-of-administration-for-non-clinical-study",
                            Type = routeOfAdmin,
                        },
                        new LeafKeyword
                        {
                            KeywordType = "ich-duration",
                            Type = duration,
                        },
                        new LeafKeyword
                        {
                            KeywordType = "ich-type-of-control",
                            Type = controlType,
                        },
                    }.Where(keyword => keyword.Type != null || keyword.Value != null).ToList();

                    // read Keywords from Report Document
                    foreach (XmlElement docNode in reportDoc.SelectNodes("//doc-content")!)
                    {
                        string docId;
                        // Version 2.0 reports name the leaf in a leaf-id property; other versions
                        // put it after the '#' in xlink:href, so "../index.xml#leaf123" gives
                        // "leaf123".
                        if (version == "2.0")
                        {
                            docId = docNode.SelectSingleNode("property[@name='leaf-id']")?.InnerText;
                        }
                        else
                        {
                            var split = docNode.GetAttribute("xlink:href").Split('#');
                            docId = split[1];
                        }

                        // Only leaf IDs collected from the regional, envelope and index files
                        // receive keywords; references to any other ID are ignored.
                        if (regionLeafs.TryGetValue(docId, out var leaf))
                        {
                            var typeName = docNode.SelectSingleNode("file-tag/@name")?.Value;
                            // Two file-tag names map to fixed vocabulary descriptions. Every other
                            // name has its hyphens replaced by spaces, and a missing name becomes
                            // "".
                            switch (typeName)
                            {
                                case "pre-clinical-study-report":
                                    typeName = "preclinical study report";
                                    break;

                                case "inter-laboratory-standardisation-methods-quality-assurance":
                                    typeName = "inter-laboratory standardisation methods quality assurance";
                                    break;

                                default:
                                    typeName = typeName?.Replace("-", " ") ?? "";
                                    break;
                            }

                            // An unknown document type gives a null Type, and the Where below then
                            // drops that keyword unless a site identifier gives the other keyword
                            // a value.
                            documentTypeValueMapping.TryGetValue(typeName, out var type);
                            var siteIdentifier = docNode.SelectSingleNode("property[@name='site-identifier']")?.InnerText;

                            var localProperties = new List<LeafKeyword>
                            {
                                new LeafKeyword
                                {
                                    KeywordType = "ich-document",
                                    Type = type
                                },
                                new LeafKeyword
                                {
                                    KeywordType = "ich_keyword_type_10",
                                    Value = siteIdentifier
                                }
                            }.Where(keyword => keyword.Value != null || keyword.Type != null).ToList();

                            // Study-level keywords are added first, then the document-type and
                            // site keywords for this reference. A leaf named by several reports
                            // collects keywords from each of them.
                            properties.ForEach(keyword => leaf.Keywords.Add(keyword));
                            localProperties.ForEach(keyword => leaf.Keywords.Add(keyword));
                        }
                    }
                }

                // Only the dictionary values become the unit's leaves; their ID keys are discarded
                // because each Leaf already carries its LeafId.
                Leafs = regionLeafs.Values.ToList(); // Set 'Leaf's
            }
        }

        /// <summary>
        /// Finds the highest version number among files matching searchPattern, taking the digits
        /// just before ".xml" as the version. For example, files ending _v1.xml, _v3.xml and
        /// _v2.xml give 3, and the file named by putting 3 in place of "*" is loaded. If no version
        /// is found, the name gets "unknown" and an empty map is returned unless such a file
        /// exists.
        /// </summary>
        private static Dictionary<string, string> GetOldToNewValueMappingDictionary(string cvPath, string searchPattern)
        {
            var valueMappings = new Dictionary<string, string>();
            if (!Directory.Exists(cvPath))
                return valueMappings;
            var latestVersion = default(int?);
            foreach (var path in Directory.GetFiles(cvPath, searchPattern))
            {
                if (!int.TryParse(System.Text.RegularExpressions.Regex.Match(path, @"\d+(?=\.xml)").ToString(), out var version))
                    continue;
                // A missing latest version counts as 0, so files without digits or with version 0
                // are never chosen.
                if (version <= latestVersion.GetValueOrDefault())
                    continue;
                latestVersion = version;
            }
            var path2 = System.IO.Path.Combine(cvPath, searchPattern.Replace("*", latestVersion?.ToString() ?? "unknown"));
            if (!File.Exists(path2))
                return valueMappings;

            var xmlDoc = new XmlDocument();
            xmlDoc.Load(path2);
            var nodes = xmlDoc.SelectNodes("//Row");
            if (nodes == null)
                return valueMappings;
            // Rows without a description are skipped, and a description repeated in the file makes
            // Add throw. The mapped code is null for a row without a code value.
            foreach (XmlElement node in nodes)
            {
                var description = node.SelectSingleNode("Value[@ColumnRef='description']/SimpleValue")?.InnerText;
                if (string.IsNullOrEmpty(description)) continue;
                valueMappings.Add(description, node.SelectSingleNode("Value[@ColumnRef='code']/SimpleValue")?.InnerText);
            }
            return valueMappings;
        }

        /// <summary>
        /// Builds leaves keyed by their ID attribute from the nodes xPath selects under element; a
        /// later node with the same ID replaces the earlier one. Section codes come from the parent
        /// element's name, and named mappings are checked before the code is derived from the name
        /// itself.
        /// </summary>
        private static Dictionary<string, Leaf> ReadLeafNodes(RegionSettings regionSettings, string xPath, XmlNode element, XmlNamespaceManager namespaceManager, string documentPathPrefix = "")
        {
            var leafs = new Dictionary<string, Leaf>();
            var xPathNodes = element.SelectNodes(xPath, namespaceManager);
            if (xPathNodes == null) return leafs;

            var predefinedSections = new List<SectionMapping>
            {
                new SectionMapping {Legacy = "m2-3-introduction", Code = "ich_2.3.i"},
                new SectionMapping {Legacy = "m2-3-a-appendices", Code = "ich_2.3.a.1"},
                new SectionMapping {Legacy = "m3-2-s-1-general-information", Code = "ich_3.2.s.1"},
                new SectionMapping {Legacy = "m3-2-s-1-1-nomenclature", Code = "ich_3.2.s.1"},
                new SectionMapping {Legacy = "m3-2-s-1-2-structure", Code = "ich_3.2.s.1"},
                new SectionMapping {Legacy = "m3-2-s-1-3-general-properties", Code = "ich_3.2.s.1"},
            };
            // Region mappings and the fixed list are combined into one dictionary. A Legacy name
            // present in both makes ToDictionary throw, so region settings must not repeat these
            // names.
            var sectionMappings = regionSettings.ForwardCompatibility.SectionMappings.Concat(predefinedSections).ToDictionary(s => s.Legacy, s => s);

            foreach (XmlElement xmlElement in xPathNodes)
            {
                // A leaf's section is its parent element, or its grandparent when the parent is a
                // node-extension. A leaf directly under m3-2-p-4 and one under
                // m3-2-p-4/node-extension both get the section name "m3-2-p-4".
                var sectionName = xmlElement.ParentNode?.LocalName;

                if (sectionName == "node-extension")
                {
                    sectionName = xmlElement.ParentNode?.ParentNode?.LocalName;
                }

                if (sectionName == null) continue; // skip if no parent element is a node
                // Parents whose local name starts with neither "m" nor "form" are skipped.
                if (!sectionName.StartsWith("m") && !sectionName.StartsWith("form")) continue; // skip nodes that are not in any module

                var keywords = ExtractLeafKeyword(regionSettings.ForwardCompatibility.LeafKeywordMappings, xmlElement, namespaceManager);
                var sectionCode = GetSectionCode(regionSettings.LowerId, sectionMappings, sectionName, ref keywords);
                var operation = xmlElement.GetAttribute("operation");
                // Delete operations get no document path; otherwise the href is prefixed with
                // documentPathPrefix, as in "m1/xx/" plus "cover.pdf". The check ignores case,
                // while Operation keeps the attribute text exactly as written.
                var isDelete = operation.Equals("delete", StringComparison.InvariantCultureIgnoreCase);
                var leaf = new Leaf
                {
                    LeafId = xmlElement.GetAttribute("ID"),
                    Section = sectionCode,
                    LeafTitle = xmlElement.SelectSingleNode("any:title", namespaceManager)?.InnerText,
                    DocumentPath = isDelete ? null : $"{documentPathPrefix}{xmlElement.GetAttribute("xlink:href")}",
                    Operation = xmlElement.GetAttribute("operation"),
                    ModifiedFile = xmlElement.GetAttribute("modified-file"),
                    Keywords = keywords
                };
                leafs[leaf.LeafId] = leaf;
            }

            return leafs;
        }

        /// <summary>
        /// Collects a leaf's keywords from attributes on its ancestors, from the titles of
        /// enclosing node-extension elements and from the configured XPath mappings.
        /// </summary>
        private static List<LeafKeyword> ExtractLeafKeyword(List<LeafKeywordMapping> keywordMappings, XmlNode leafNode, XmlNamespaceManager namespaceManager)
        {
            string productGroup = null;

            // The titles of all enclosing node-extension elements are joined into one value with
            // "|" between them, and a missing title adds an empty part.
            var pgNodes = leafNode.SelectNodes("ancestor::any:node-extension/.", namespaceManager);
            if (pgNodes is { Count: > 0 })
            {
                var titles = new List<string>();
                titles.AddRange(pgNodes.Cast<XmlElement>().Select(nodeExtension => nodeExtension.SelectSingleNode("any:title", namespaceManager)?.InnerText));

                productGroup = string.Join("|", titles);
            }

            // Each attribute keyword takes the value of that attribute on an ancestor of the leaf.
            // Keywords with neither Value nor Type are removed by the Where below, so absent
            // attributes add nothing.
            var leafKeywords = new List<LeafKeyword>()
                {
                    new LeafKeyword
                    {
                        KeywordType = "ich_keyword_type_1",
                        Value = leafNode.SelectSingleNode("ancestor::*/@indication")?.Value,
                    },
                    new LeafKeyword
                    {
                        KeywordType = "ich_keyword_type_2",
                        Value = leafNode.SelectSingleNode("ancestor::*/@substance")?.Value,
                    },
                    new LeafKeyword
                    {
                        KeywordType = "ich_keyword_type_3",
                        Value = leafNode.SelectSingleNode("ancestor::*/@manufacturer")?.Value,
                    },
                    new LeafKeyword
                    {
                        KeywordType = "ich_keyword_type_4",
                        Value = leafNode.SelectSingleNode("ancestor::*/@product-name")?.Value,
                    },
                    new LeafKeyword
                    {
                        KeywordType = "ich_keyword_type_5",
                        Value = leafNode.SelectSingleNode("ancestor::*/@dosageform")?.Value,
                    },
                    new LeafKeyword
                    {
                        KeywordType = "ich_keyword_type_6",
                        Value = leafNode.SelectSingleNode("ancestor::*/@excipient")?.Value,
                    },
                    new LeafKeyword
                    {
                        KeywordType = "ich_keyword_type_11",
                        Value = productGroup,
                    },
                }.Where(keyword => keyword.Value != null || keyword.Type != null).ToList();

            // Configured mappings add further keywords, and a mapping whose XPath selects nothing
            // adds none. Sender-defined results are stored in Value; all others are stored in
            // Type.
            foreach (var keywordMapping in keywordMappings)
            {
                var value = leafNode.SelectSingleNode(keywordMapping.XPath, namespaceManager)?.Value;
                if (value == null) continue;
                value = ResolveValueMapping(value, keywordMapping.ValueMappings);

                if (keywordMapping.IsSenderDefined)
                {
                    leafKeywords.Add(new LeafKeyword
                    {
                        KeywordType = keywordMapping.KeywordType,
                        Value = value,
                    });
                }
                else
                {
                    leafKeywords.Add(new LeafKeyword
                    {
                        KeywordType = keywordMapping.KeywordType,
                        Type = value,
                    });
                }
            }

            return leafKeywords;
        }

        /// <summary>
        /// Applies the mappings in order. Replace-part mappings rewrite every occurrence and let
        /// later mappings run; the first whole-value mapping equal to the current text replaces it
        /// and stops. For example, "a-b" with a part mapping from "-" to " " becomes "a b", and a
        /// following exact mapping from "a b" to "c" then gives "c".
        /// </summary>
        private static string ResolveValueMapping(string value, List<ValueMapping> valueMappings)
        {
            if (value == null) return null;
            foreach (var mapping in valueMappings)
            {
                var stringComparison = mapping.IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
                if (mapping.IsReplacePart)
                    value = value.Replace(mapping.Old, mapping.New, stringComparison);
                else if (value.Equals(mapping.Old, stringComparison))
                {
                    value = mapping.New;
                    break;
                }
            }
            return value;
        }

        /// <summary>
        /// For a mapped sectionName, returns the mapping's code and appends its KeywordsToAdd to
        /// the caller's list; an unmapped name has its code derived from the name itself.
        /// </summary>
        private static string GetSectionCode(string region, IReadOnlyDictionary<string, SectionMapping> sectionMappings, string sectionName, ref List<LeafKeyword> leafKeywords)
        {
            var sectionCode = string.Empty;

            if (sectionMappings.TryGetValue(sectionName, out var sectionMapping))
            {
                sectionCode = sectionMapping.Code;
                foreach (var keyword in sectionMapping.KeywordsToAdd)
                {
                    leafKeywords.Add(new LeafKeyword { KeywordType = keyword.KeywordType, Type = keyword.Type });
                }
            }
            else
            {
                // An unmapped name uses its second character as the module number: module 1 gets
                // the region prefix and other modules get "ich_". The dash-separated parts after
                // the first three characters are then appended while each one is a single
                // character or all digits. With region "xx", "m1-2-form" gives "xx_1.2" and
                // "m3-2-p-4-control" gives "ich_3.2.p.4".
                var moduleChar = sectionName[1];
                if (moduleChar == '1')
                {
                    sectionCode += region + "_1";
                }
                else
                {
                    sectionCode += $"ich_{moduleChar}";
                }

                sectionName = sectionName.Substring(3);
                foreach (var sectionNamePart in sectionName.Split('-'))
                {
                    if (sectionNamePart.Length != 1 && !sectionNamePart.All(char.IsNumber))
                    {
                        break;
                    }
                    sectionCode += "." + sectionNamePart;
                }
            }

            return sectionCode;
        }

        /// <summary>
        /// Reads every document element under the application. The update flags record whether the
        /// title or the text carries updateMode R.
        /// </summary>
        private static IList<Document> ReadDocuments(XmlDocument document, XmlNamespaceManager namespaceManager)
        {
            var documents = new List<Document>();
            var documentNodes = document.SelectNodes("//any:submissionUnit/any:componentOf1/any:submission/any:componentOf/any:application/any:component/any:document", namespaceManager);
            if (documentNodes == null)
            {
                return documents;
            }
            foreach (XmlElement node in documentNodes)
            {
                var documentElement = new Document
                {
                    IdRoot = node.SelectSingleNode("any:id/@root", namespaceManager)?.Value,
                    DocumentTitle = node.SelectSingleNode("any:title/@value", namespaceManager)?.Value,
                    DocumentTextReferenceValue = node.SelectSingleNode("any:text/any:reference/@value", namespaceManager)?.Value,
                    DocumentTextDescriptionValue = node.SelectSingleNode("any:text/any:description/@value", namespaceManager)?.Value,
                    DocumentTextLanguage = node.SelectSingleNode("any:text/@language", namespaceManager)?.Value,
                    IsTitleUpdate = node.SelectSingleNode("any:title[@updateMode='R']", namespaceManager) != null,
                    IsTextUpdate = node.SelectSingleNode("any:text[@updateMode='R']", namespaceManager) != null
                };
                documents.Add(documentElement);
            }
            return documents;
        }

        /// <summary>
        /// Reads the keyword definitions referenced by the application element. IsUpdate is true
        /// when any descendant of a definition carries updateMode R.
        /// </summary>
        private static IList<Keyword> ReadKeyWordDefinitions(XmlElement applicationElement, XmlNamespaceManager namespaceManager)
        {
            var keywords = new List<Keyword>();
            var keywordNodes = applicationElement.SelectNodes("any:referencedBy/any:keywordDefinition", namespaceManager);
            if (keywordNodes == null)
            {
                return keywords;
            }
            foreach (XmlElement node in keywordNodes)
            {
                var keyword = new Keyword
                {
                    Code = node.SelectSingleNode("any:code/@code", namespaceManager)?.Value,
                    CodeSystem = node.SelectSingleNode("any:code/@codeSystem", namespaceManager)?.Value,
                    StatusCode = node.SelectSingleNode("any:statusCode/@code", namespaceManager)?.Value,
                    ValueCode = node.SelectSingleNode("any:value/any:item/@code", namespaceManager)?.Value,
                    ValueCodeSystem = node.SelectSingleNode("any:value/any:item/@codeSystem", namespaceManager)?.Value,
                    ValueDisplayNameValue = node.SelectSingleNode("any:value/any:item/any:displayName/@value", namespaceManager)?.Value,
                    IsUpdate = node.SelectSingleNode("descendant::*[@updateMode='R']", namespaceManager) != null
                };
                keywords.Add(keyword);
            }
            return keywords;
        }

        /// <summary>
        /// Every contactParty anywhere in the document becomes a Contact, and its contact person is
        /// kept as raw outer XML.
        /// </summary>
        private static IList<Contact> ReadContacts(XmlDocument document,
            XmlNamespaceManager namespaceManager)
        {
            var contacts = new List<Contact>();
            var contactNodes =
                document.SelectNodes("//any:contactParty", namespaceManager);
            if (contactNodes == null)
            {
                return contacts;
            }
            foreach (XmlElement node in contactNodes)
            {
                var contact = new Contact
                {
                    IdRoot = node.SelectSingleNode("any:id/@root", namespaceManager)?.Value,
                    Code = node.SelectSingleNode("any:code/@code", namespaceManager)?.Value,
                    StatusCode = node.SelectSingleNode("any:statusCode/@code", namespaceManager)?.Value,
                    ContactPersonXml = node.SelectSingleNode("any:contactPerson", namespaceManager)?.OuterXml
                };
                contacts.Add(contact);
            }
            return contacts;
        }

        /// <summary>
        /// Reads every contextOfUse in the document except those negated for this submission.
        /// Keyword codes and replacement links are gathered into per-context lists.
        /// </summary>
        private static IList<ContextOfUse> ReadContextOfUses(XmlDocument document, XmlNamespaceManager namespaceManager, string submissionIdRoot)
        {
            var contextOfUses = new List<ContextOfUse>();
            var contextOfUseNodes = document.SelectNodes("//any:contextOfUse", namespaceManager);
            if (contextOfUseNodes == null)
            {
                return contextOfUses;
            }
            foreach (XmlElement node in contextOfUseNodes)
            {
                // A context is skipped when a negated subjectOf references a submission whose root
                // equals submissionIdRoot. With a null root, the predicate compares against an
                // empty string.
                var submissionNegation = node.SelectSingleNode($"any:subjectOf[@negationInd='true']/any:submissionReference/any:id/any:item[@root='{submissionIdRoot}']", namespaceManager);
                if (submissionNegation != null)
                {
                    continue;
                }

                // PriorityNumber and the IsUpdate flag are read from the context's parent element,
                // not from the context itself.
                var contextOfUse = new ContextOfUse
                {
                    IdRoot = node.SelectSingleNode("any:id/@root", namespaceManager)?.Value,
                    IdExtension = node.SelectSingleNode("any:id/@extension", namespaceManager)?.Value,
                    Code = node.SelectSingleNode("any:code/@code", namespaceManager)?.Value,
                    StatusCode = node.SelectSingleNode("any:statusCode/@code", namespaceManager)?.Value,
                    DocumentReferenceIdRoot = node.SelectSingleNode("any:derivedFrom/any:documentReference/any:id/@root", namespaceManager)?.Value,
                    DocumentReferenceIdExtension = node.SelectSingleNode("any:derivedFrom/any:documentReference/any:id/@extension", namespaceManager)?.Value,
                    PriorityNumber = node.SelectSingleNode("../any:priorityNumber/@value", namespaceManager)?.Value,
                    IsUpdate = node.SelectSingleNode("../any:priorityNumber[@updateMode='R']", namespaceManager) != null,
                    Keywords = new List<ContextOfUseKeyword>(),
                    Replaces = new List<ContextOfUseReplace>()
                };
                var keywordNodes = node.SelectNodes("any:referencedBy/any:keyword/any:code", namespaceManager);
                if (keywordNodes != null)
                {
                    foreach (XmlElement keywordNode in keywordNodes)
                    {
                        contextOfUse.Keywords.Add(new ContextOfUseKeyword
                        {
                            Code = keywordNode.GetAttribute("code"),
                            CodeSystem = keywordNode.GetAttribute("codeSystem")
                        });
                    }
                }

                var replaceNodes = node.SelectNodes("any:replacementOf/any:relatedContextOfUse", namespaceManager);
                if (replaceNodes != null)
                {
                    foreach (XmlElement replaceNode in replaceNodes)
                    {
                        var idRoot = replaceNode.SelectSingleNode("any:id/@root", namespaceManager)?.Value;
                        // Replacement links without an id root are dropped.
                        if (idRoot == null) continue;

                        contextOfUse.Replaces.Add(new ContextOfUseReplace
                        {
                            ReplaceIdRoot = idRoot,
                            ReplaceIdExtension = replaceNode.SelectSingleNode("any:id/@extension", namespaceManager)?.Value
                        });
                    }
                }

                contextOfUses.Add(contextOfUse);
            }
            return contextOfUses;
        }

        /// <summary>
        /// Sets Id and copies it into every child currently in the lists, so it must run after the
        /// child lists are final; a child added later keeps its old foreign key.
        /// </summary>
        public void SetId(long id)
        {
            Id = id;
            foreach (var document in Documents)
                document.SubmissionUnitIdFk = id;
            foreach (var keyword in Keywords)
                keyword.SubmissionUnitIdFk = id;
            foreach (var contextOfUse in ContextOfUses)
                contextOfUse.SubmissionUnitIdFk = id;
            foreach (var contact in Contacts)
                contact.SubmissionUnitIdFk = id;
            foreach (var leaf in Leafs)
                leaf.SubmissionUnitIdFk = id;
        }

        /// <summary>
        /// Checks each distinct candidate path, plus Path, and returns the text of the first
        /// checksum file found beside one of them, or null if none is found. The file name depends
        /// on this unit's Path, not on the candidate: index-md5.txt for legacy units and sha256.txt
        /// otherwise. newPath is set when the file was found beside a path other than Path,
        /// compared ignoring case, and any error for one candidate moves on to the next.
        /// </summary>
        private string GetChecksumFromFileSystem(IEnumerable<string> fullAlternativePathsToCheck, out string newPath)
        {
            string checksum = null;
            newPath = null;
            foreach (var path in new HashSet<string>(fullAlternativePathsToCheck.Append(Path)))
            {
                try
                {
                    var lowerPath = System.IO.Path.GetDirectoryName(path);
                    if (string.IsNullOrEmpty(lowerPath)) continue;
                    var checksumPath = System.IO.Path.Combine(lowerPath, IsLegacy() ? "index-md5.txt" : "sha256.txt");
                    if (!File.Exists(checksumPath)) continue;
                    // The text is kept exactly as read, including any whitespace, and is later
                    // compared character for character.
                    checksum = File.ReadAllText(checksumPath);
                    if (!path.Equals(Path, StringComparison.InvariantCultureIgnoreCase))
                    {
                        newPath = path;
                    }
                    break;
                }
                catch // road on
                { }
            }
            return checksum;
        }

        /// <summary>
        /// Returns true when the cached checksum is null, when it differs from the file text found
        /// now, or when forward compatibility is being checked and a supplied root id differs from
        /// SubmissionIdRoot, ignoring case. A null root id argument never counts as different.
        /// </summary>
        public bool IsCacheRefreshNeeded(bool checkForwardCompatibility, string submissionRootId, string legacySubmissionRootId, string[] fullAlternativePathsToCheck, out string newPath)
        {
            newPath = null;
            var forwardingNeeded = checkForwardCompatibility &&
                                   (submissionRootId?.Equals(SubmissionIdRoot, StringComparison.InvariantCultureIgnoreCase) == false ||
                                    legacySubmissionRootId?.Equals(SubmissionIdRoot, StringComparison.InvariantCultureIgnoreCase) == false);
            // When Checksum is null, the file system is not read and newPath stays null. Checksum
            // "abc" with file text "abc" gives false unless forwarding is needed, while file text
            // "abd", or no file at all, gives true.
            return !(Checksum?.Equals(GetChecksumFromFileSystem(fullAlternativePathsToCheck, out newPath)) ?? false) || forwardingNeeded;
        }

        /// <summary>
        /// Any path not ending in submissionunit.xml, in any letter case, counts as legacy; Path
        /// must be non-null here.
        /// </summary>
        private bool IsLegacy()
        {
            return !Path.EndsWith("submissionunit.xml", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Copies the header fields into a new unit whose child lists are empty; Id, Checksum,
        /// SequenceNumber and SubmissionUnitIdRoot are not copied.
        /// </summary>
        public SubmissionUnit CreateTemplate()
        {
            return new SubmissionUnit
            {
                Path = Path,
                SchemaVersion = SchemaVersion,
                Region = Region,
                ApplicationIdRoot = ApplicationIdRoot,
                ApplicationCode = ApplicationCode,
                ApplicationCodeSystem = ApplicationCodeSystem,
                ApplicationIdExtension = ApplicationIdExtension,
                SubmissionIdRoot = SubmissionIdRoot,
                SubmissionIdExtension = SubmissionIdExtension,
                SubmissionCode = SubmissionCode,
                SubmissionUnitCode = SubmissionUnitCode,
                IsPrimary = IsPrimary
            };
        }
    }
}
