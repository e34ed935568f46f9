/*
 * Holds one cached submission unit and builds it either from an eCTD v4 submission unit XML file
 * or, when forward compatibility is enabled and Path does not end with submissionunit.xml, from an
 * index file, its regional XML and any STF files found under the same folder. Scalar fields come
 * from region-configured XPath selectors and placeholders, and child collections come from
 * separate reader methods that each scan the loaded document. A second constructor lays a newer
 * unit over an older view, matching child entries by key. SetId later stamps the database id onto
 * every child. IsCacheRefreshNeeded compares the stored Checksum with the checksum file beside
 * Path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Exception = System.Exception;
using HashAlgorithms = Zalvavia.Cryptography.HashAlgorithms;

namespace Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache.Models
{
    /// <summary>
    /// Flat scalar properties plus five child collections. Each child carries a SubmissionUnitIdFk
    /// that is only consistent with Id after SetId has been called.
    /// </summary>
    public class SubmissionUnit
    {
        /// <summary>
        /// The merge constructor always takes this from the new unit, and SetId copies it into
        /// every child's foreign key.
        /// </summary>
        public long Id { get; set; }
        // Kept with the case given, as it opens files; paths are compared ignoring case.
        public string Path { get; set; }

        /// <summary>
        /// Defaults to an empty string rather than null. The merge constructor's "?? old" fallback
        /// therefore only restores the old value when the new unit holds null explicitly, not when
        /// it was simply never set.
        /// </summary>
        public string ApplicationIdRoot { get; set; } = string.Empty;
        /// <summary>
        /// Hard-coded to "4.0" when read from a submission unit XML file. On the index path it is
        /// only set if a forward-compatibility schema property targets it.
        /// </summary>
        public string SchemaVersion { get; set; }
        public string Region { get; set; }
        public string ApplicationCode { get; set; }
        public string ApplicationCodeSystem { get; set; }
        public string ApplicationIdExtension { get; set; }
        public string SubmissionIdRoot { get; set; }
        public string SubmissionIdExtension { get; set; }
        public string SubmissionCode { get; set; }
        public string SequenceNumber { get; set; }
        /// <summary>
        /// Evaluated on every access. int.Parse throws when SequenceNumber is null or not a plain
        /// integer, for example when no sequenceNumber element was found.
        /// </summary>
        public int SequenceNumberInt => int.Parse(SequenceNumber);
        public string SubmissionUnitCode { get; set; }

        public string SubmissionUnitIdRoot { get; set; }
        
        /// <summary>
        /// All collections start empty rather than null, so the merge constructor and SetId can
        /// enumerate them without checks.
        /// </summary>
        public IList<Document> Documents { get; set; } = new List<Document>();
        public IList<Keyword> Keywords { get; set; } = new List<Keyword>();
        public IList<ContextOfUse> ContextOfUses { get; set; } = new List<ContextOfUse>();
        public IList<Contact> Contacts { get; set; } = new List<Contact>();
        public IList<Leaf> Leafs { get; set; } = new List<Leaf>();
        /// <summary>
        /// True when the application element has at least one component/document child. Otherwise
        /// it stays false, including when there is no application element at all.
        /// </summary>
        public bool IsPrimary { get; set; }
        /// <summary>
        /// Raw text of the checksum file beside Path. Null means IsCacheRefreshNeeded will always
        /// report that a refresh is needed.
        /// </summary>
        public string Checksum { get; set; }

        public SubmissionUnit()
        {
        }

        /// <summary>
        /// Overlays newSubmissionUnit on oldView. Scalar fields prefer the new value and fall back
        /// to the old one when the new one is null, except Id, Region and IsPrimary, which always
        /// come from the new unit. The collections are new lists, but they hold the same entry
        /// objects as oldView wherever an old entry is not replaced.
        /// </summary>
        public SubmissionUnit(SubmissionUnit oldView, SubmissionUnit newSubmissionUnit)
        {
            Id = newSubmissionUnit.Id;
            Path = newSubmissionUnit.Path ?? oldView.Path;
            SchemaVersion = newSubmissionUnit.SchemaVersion ?? oldView.SchemaVersion;
            // No fallback here, so a new unit with a null Region produces a merged unit with a
            // null Region.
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
            // Cleared, so IsCacheRefreshNeeded on the merged unit returns true until Checksum is
            // assigned elsewhere.
            Checksum = null;

            // Take the old entries
            Documents = new List<Document>(oldView.Documents);
            Keywords = new List<Keyword>(oldView.Keywords);
            ContextOfUses = new List<ContextOfUse>(oldView.ContextOfUses);
            Contacts = new List<Contact>(oldView.Contacts);
            Leafs = new List<Leaf>(oldView.Leafs);

            // Documents are matched on IdRoot alone. An unmatched new document is appended as is.
            // A matched one is removed and a rebuilt entry is appended, so replaced documents move
            // to the end of the list.
            foreach (var newDocument in newSubmissionUnit.Documents)
            {
                var oldDocument = Documents.FirstOrDefault(document => document.IdRoot == newDocument.IdRoot);
                if (oldDocument == null)
                {
                    Documents.Add(newDocument);
                    continue;
                }

                Documents.Remove(oldDocument);
                // The title only changes when the new document flags a title replace. For example,
                // with IsTitleUpdate false the old title stays even if the new one differs, and
                // with it true a null new title still falls back to the old one.
                var title = newDocument.IsTitleUpdate ? newDocument.DocumentTitle ?? oldDocument.DocumentTitle : oldDocument.DocumentTitle;
                var documentTextLanguage = newDocument.IsTextUpdate ? newDocument.DocumentTextLanguage ?? oldDocument.DocumentTextLanguage : oldDocument.DocumentTextLanguage;
                // Reference and description values keep the old ones when the new document reports
                // IsUpdate. Otherwise they take the new ones, with a fallback to the old ones.
                // ReadDocuments already drops the reference value when either update flag is set.
                var documentTextReferenceValue = newDocument.IsUpdate ? oldDocument.DocumentTextReferenceValue : newDocument.DocumentTextReferenceValue ?? oldDocument.DocumentTextReferenceValue;
                var documentTextDescriptionValue = newDocument.IsUpdate ? oldDocument.DocumentTextDescriptionValue : newDocument.DocumentTextDescriptionValue ?? oldDocument.DocumentTextDescriptionValue;

                // The rebuilt entry takes the new SubmissionUnitIdFk and has both update flags
                // cleared.
                Documents.Add(new Document
                {
                    IdRoot = newDocument.IdRoot ?? oldDocument.IdRoot,
                    SubmissionUnitIdFk = newDocument.SubmissionUnitIdFk,
                    DocumentTitle = title,
                    DocumentTextLanguage = documentTextLanguage,
                    DocumentTextReferenceValue = documentTextReferenceValue,
                    DocumentTextDescriptionValue = documentTextDescriptionValue,
                    IsTextUpdate = false,
                    IsTitleUpdate = false
                });
            }

            // Keywords are matched on ValueCode and ValueCodeSystem together. Two keywords with
            // the same code but different code systems are kept as separate entries.
            foreach (var newKeyword in newSubmissionUnit.Keywords)
            {
                var keyword = Keywords.FirstOrDefault(keyword =>
                    keyword.ValueCode == newKeyword.ValueCode && keyword.ValueCodeSystem == newKeyword.ValueCodeSystem);
                if (keyword == null)
                {
                    Keywords.Add(newKeyword);
                    continue;
                }

                Keywords.Remove(keyword);
                // Unlike documents, the rebuilt keyword keeps the old SubmissionUnitIdFk. Every
                // other field prefers the new value, with a null fallback to the old one.
                Keywords.Add(new Keyword
                {
                    SubmissionUnitIdFk = keyword.SubmissionUnitIdFk,
                    Code = newKeyword.Code ?? keyword.Code,
                    CodeSystem = newKeyword.CodeSystem ?? keyword.CodeSystem,
                    ValueCode = newKeyword.ValueCode ?? keyword.ValueCode,
                    ValueCodeSystem = newKeyword.ValueCodeSystem ?? keyword.ValueCodeSystem,
                    ValueDisplayNameValue = newKeyword.ValueDisplayNameValue ?? keyword.ValueDisplayNameValue,
                    StatusCode = newKeyword.StatusCode ?? keyword.StatusCode,
                    IsUpdate = false,
                });
            }

            // Contacts are matched on IdRoot. A matched pair is combined by Contact.MergeContact,
            // and the result is appended after the old entry is removed.
            foreach (var newContact in newSubmissionUnit.Contacts)
            {
                var contact = Contacts.FirstOrDefault(contact => contact.IdRoot == newContact.IdRoot);
                if (contact == null)
                {
                    Contacts.Add(newContact);
                    continue;
                }

                Contacts.Remove(contact);
                Contacts.Add(contact.MergeContact(newContact));
            }

            foreach (var newContextOfUse in newSubmissionUnit.ContextOfUses)
            {
                // Contexts of use match on both IdRoot and IdExtension. The rebuilt entry takes the
                // new IdExtension and DocumentReferenceIdExtension, with a fallback to the old ones.
                var oldContextOfUse = ContextOfUses.FirstOrDefault(context =>
                    context.IdRoot == newContextOfUse.IdRoot && context.IdExtension == newContextOfUse.IdExtension);
                if (oldContextOfUse == null)
                {
                    ContextOfUses.Add(newContextOfUse);
                    continue;
                }

                ContextOfUses.Remove(oldContextOfUse);

                // A suspended old context keeps its StatusCode whatever the new one says. Keywords
                // and Replaces start as copies of the old lists, and the new entries are then
                // added to them.
                var contextOfUse = new ContextOfUse
                {
                    SubmissionUnitIdFk = newContextOfUse.SubmissionUnitIdFk,
                    IdRoot = newContextOfUse.IdRoot ?? oldContextOfUse.IdRoot,
                    IdExtension = newContextOfUse.IdExtension ?? oldContextOfUse.IdExtension,
                    Code = newContextOfUse.Code ?? oldContextOfUse.Code,
                    StatusCode = oldContextOfUse.IsSuspended ? oldContextOfUse.StatusCode : newContextOfUse.StatusCode ?? oldContextOfUse.StatusCode,
                    DocumentReferenceIdRoot = newContextOfUse.DocumentReferenceIdRoot ?? oldContextOfUse.DocumentReferenceIdRoot,
                    DocumentReferenceIdExtension = newContextOfUse.DocumentReferenceIdExtension ?? oldContextOfUse.DocumentReferenceIdExtension,
                    PriorityNumber = newContextOfUse.PriorityNumber ?? oldContextOfUse.PriorityNumber,
                    IsUpdate = false,
                    Keywords = new List<ContextOfUseKeyword>(oldContextOfUse.Keywords),
                    Replaces = new List<ContextOfUseReplace>(oldContextOfUse.Replaces),
                };
                // A keyword reference is added only when no existing reference has the same
                // CodeSystem and Code, so repeated merges do not duplicate it.
                foreach (var newKeywordReference in newContextOfUse.Keywords)
                {
                    if (contextOfUse.Keywords.Any(reference =>
                            reference.CodeSystem == newKeywordReference.CodeSystem &&
                            reference.Code == newKeywordReference.Code)) continue;
                    contextOfUse.Keywords.Add(newKeywordReference);
                }

                foreach (var newContextOfUseReplace in newContextOfUse.Replaces)
                {
                    // A replacement is skipped when any existing one has the same ReplaceIdRoot.
                    // ReplaceIdExtension is not compared, so a second extension under the same
                    // root is dropped.
                    if (!contextOfUse.Replaces.All(replace =>
                            replace.ReplaceIdRoot != newContextOfUseReplace.ReplaceIdRoot)) continue;
                    contextOfUse.Replaces.Add(newContextOfUseReplace);
                }

                ContextOfUses.Add(contextOfUse);
            }

            // Leaves are appended without any matching, so a leaf ID present in both units appears
            // twice in the merged list.
            foreach (var leaf in newSubmissionUnit.Leafs)
            {
                Leafs.Add(leaf);
            }
        }

        /// <summary>
        /// Reads a unit from a file. The placeholders map the six names to be substituted as {name}
        /// inside configured XPath expressions. The order matters: Path must be assigned before
        /// IsLegacy or the checksum lookup run, because both read it.
        /// </summary>
        public SubmissionUnit(IWorkflowEngine engine, RegionSettings regionSettings, string applicationNumber, string applicationType, string applicationRootId, string submissionRootId, string legacyRegulatoryActivityReference, string submissionUnitPath)
        {
            Region = regionSettings.Id;
            Path = submissionUnitPath;
            var placeholders = new Dictionary<string, string>
            {
                { "region", regionSettings.Id },
                { "application_number", applicationNumber },
                { "application_type", applicationType },
                { "application_root_id", applicationRootId },
                { "submission_root_id", submissionRootId },
                { "legacy_submission_root_id", legacyRegulatoryActivityReference },
            };
            // For the index-based route, LoadLegacy fills every field itself, and this constructor
            // stops there.
            if (regionSettings.ForwardCompatibility.Enabled && IsLegacy())
            {
                LoadLegacy(engine, regionSettings, placeholders, submissionUnitPath);
                return;
            }

            XmlNamespaceManager namespaceManager = null;
            var document = LoadXmlAndNamespaceManager(submissionUnitPath, out namespaceManager);

            // Only the submissionUnit element under the PORP_IN000001UV control act is accepted.
            // Any other root structure throws.
            var submissionUnitElement = document.SelectSingleNode("any:PORP_IN000001UV/any:controlActProcess/any:subject/any:submissionUnit", namespaceManager) as XmlElement;
            if (submissionUnitElement == null)
            {
                throw new Exception("No submissionUnit found.");
            }

            // No alternative paths are passed, so only the folder of Path is checked. Since
            // IsLegacy is false here, the file read is sha256.txt.
            Checksum = GetChecksumFromFileSystem(Array.Empty<string>(), out _);

            SchemaVersion = "4.0";
            SubmissionUnitCode = submissionUnitElement.SelectSingleNode("any:code/@code", namespaceManager)?.Value;
            SubmissionUnitIdRoot = submissionUnitElement.SelectSingleNode("any:id/@root", namespaceManager)?.Value;
            // Throws ArgumentException when none of the region's submission selectors matches.
            // Every value read after this point is therefore relative to an existing element.
            var submissionElement = GetElementBasedOnXPathSelectors(submissionUnitElement, namespaceManager, regionSettings.SubmissionSelectors, placeholders, submissionUnitPath);
            // The root XPath is configurable per region and may contain placeholders. The
            // extension and code use fixed paths.
            SubmissionIdRoot = submissionElement.SelectSingleNode(ResolveXPathPlaceholders(regionSettings.XPathSubmissionIdRoot, placeholders), namespaceManager)?.Value;
            SubmissionIdExtension = submissionElement.SelectSingleNode("any:id/any:item/@extension", namespaceManager)?.Value;
            SubmissionCode = submissionElement.SelectSingleNode("any:code/@code", namespaceManager)?.Value;
            // The sequence number sits on the parent of the submission element, not inside it.
            SequenceNumber = submissionElement.SelectSingleNode("../any:sequenceNumber/@value", namespaceManager)?.Value;

            var applicationElement = submissionElement.SelectSingleNode("any:componentOf/any:application", namespaceManager) as XmlElement;
            if (applicationElement is not null)
            {
                // The id item only decides whether the application id is set. The root comes from
                // the constructor argument, and the extension from the XML. GetAttribute yields an
                // empty string when the extension is missing.
                if (applicationElement.SelectSingleNode("any:id/any:item", namespaceManager) is XmlElement applicationIdItem)
                {
                    ApplicationIdRoot = applicationRootId;
                    ApplicationIdExtension = applicationIdItem.GetAttribute("extension");
                }

                ApplicationCode = applicationElement.SelectSingleNode("any:code/@code", namespaceManager)?.Value;
                ApplicationCodeSystem = applicationElement.SelectSingleNode("any:code/@codeSystem", namespaceManager)?.Value;

                // With ?. and a null count, the comparison is false, so IsPrimary stays false.
                IsPrimary = applicationElement.SelectNodes("any:component/any:document", namespaceManager)?.Count > 0;

                // Keyword definitions are only read when an application element exists. Otherwise
                // Keywords keeps its empty default.
                Keywords = ReadKeyWordDefinitions(applicationElement, namespaceManager);
            }

            // These readers search the whole document rather than the submissionUnit element.
            Documents = ReadDocuments(document, namespaceManager);
            Contacts = ReadContacts(document, namespaceManager);
            // SubmissionIdRoot must already be set, because ReadContextOfUses uses it to skip
            // contexts negated for this submission.
            ContextOfUses = ReadContextOfUses(document, namespaceManager, SubmissionIdRoot);
        }

        /// <summary>
        /// Tries the selectors in order and returns the first node found. A selector is skipped
        /// when its Requires text contains the name of a placeholder whose value is empty. This is
        /// a substring test, so Requires "legacy_submission_root_id" is also skipped when
        /// "submission_root_id" is empty. Throws ArgumentException when nothing matches.
        /// </summary>
        private static XmlNode GetElementBasedOnXPathSelectors(XmlNode elementToSearchIn, XmlNamespaceManager namespaceManager, List<XPathSelector> selectors, Dictionary<string, string> placeholder, string filePath)
        {
            var path = string.Empty;
            var dependencyNotMet = string.Empty;
            XmlNode selectedElement = null;
            foreach (var submissionSelector in selectors)
            {
                if (!string.IsNullOrEmpty(submissionSelector.Requires) && placeholder.Any(kvp => submissionSelector.Requires.Contains(kvp.Key) && string.IsNullOrEmpty(kvp.Value)))
                {
                    dependencyNotMet = submissionSelector.Requires;
                    continue;
                }

                path = ResolveXPathPlaceholders(submissionSelector.XPath, placeholder);
                selectedElement = elementToSearchIn.SelectSingleNode(path, namespaceManager);
                if (selectedElement != null)
                {
                    break;
                }
            }

            // The message shows the last XPath actually tried, which is empty when every selector
            // was skipped. It also names the last unmet requirement, or "none".
            if (selectedElement == null)
            {
                var requiredPlaceholderMissing = "none";
                if (!string.IsNullOrEmpty(dependencyNotMet))
                {
                    requiredPlaceholderMissing = dependencyNotMet;
                }

                throw new ArgumentException($"No element matching '{path}' found in '{filePath}'. Required property missing: '{requiredPlaceholderMissing}'.");
            }

            return selectedElement;
        }

        private static string ResolveXPathPlaceholders(string xPath, Dictionary<string, string> placeholder)
        {
            var tempXPath = xPath;
            foreach (var placeholderValue in placeholder)
            {
                tempXPath = tempXPath.Replace($"{{{placeholderValue.Key}}}", placeholderValue.Value);
            }

            return tempXPath;
        }

        /// <summary>
        /// Every "any:"-prefixed query in this class runs against the manager built here, so it
        /// depends on the prefixes XmlHelper.SetNamespaces registers on it.
        /// </summary>
        private static XmlDocument LoadXmlAndNamespaceManager(string xmlPath, out XmlNamespaceManager namespaceManager)
        {
            var resultXmlDocument = new XmlDocument();
            resultXmlDocument.Load(xmlPath);
            namespaceManager = new XmlNamespaceManager(resultXmlDocument.NameTable);
            XmlHelper.SetNamespaces(namespaceManager, resultXmlDocument);
            return resultXmlDocument;
        }

        /// <summary>
        /// Loads the file again on each call and returns only the contacts, as an array. No field
        /// of this instance is changed.
        /// </summary>
        public Contact[] ReadContacts(string submissionUnitPath)
        {
            XmlNamespaceManager namespaceManager = null;
            return ReadContacts(LoadXmlAndNamespaceManager(submissionUnitPath, out namespaceManager), namespaceManager).ToArray();
        }

        /// <summary>
        /// Fills the unit from the index file at indexPath, the m1 regional XML beside it and the
        /// STF files under its folder. Scalar fields come from the first forward-compatibility
        /// schema that applies without throwing, and Leafs is rebuilt from scratch.
        /// </summary>
        private void LoadLegacy(IWorkflowEngine engine, RegionSettings regionSettings, Dictionary<string, string> placeholder, string indexPath)
        {
            // GetDirectoryName returns null for a root or null path. In that case the regional
            // file cannot be placed, so the method stops early.
            var ectdFolder = System.IO.Path.GetDirectoryName(indexPath);
            if (ectdFolder == null)
            {
                throw new Exception($"Could not locate *regional.xml");
            }

            // IsLegacy is true on this route, so the checksum is read from index-md5.txt beside
            // Path.
            Checksum = GetChecksumFromFileSystem(Array.Empty<string>(), out _);
            // The root is computed from the index path string rather than read from XML.
            SubmissionUnitIdRoot = HashAlgorithms.SHA256.ComputeHashString(indexPath);

            var regionLowerCode = regionSettings.LowerId;
            // For example, with LowerId "xx" this resolves to <folder>/m1/xx/xx-regional.xml.
            var regionPath = System.IO.Path.Combine(ectdFolder, "m1", regionLowerCode, $"{regionLowerCode}-regional.xml");
            var regionDoc = LoadXmlAndNamespaceManager(regionPath, out XmlNamespaceManager regionalXmlNamespaceMgr);

            XmlNode submissionNode = null;
            // Schemas are tried in order. The first one that completes its envelope lookup and all
            // property assignments wins. A failure in any earlier schema moves on to the next one,
            // and only the last schema's failure is rethrown.
            for (int i = 0; i < regionSettings.ForwardCompatibility.Schemas.Count; i++)
            {
                var schema = regionSettings.ForwardCompatibility.Schemas[i];
                try
                {
                    // Each schema gets its own copy, so its value mappings cannot change the
                    // placeholders seen by the next schema. A mapping name that is not among the
                    // six keys throws KeyNotFoundException, and that counts as a failed schema.
                    var placeholders = new Dictionary<string, string>(placeholder);
                    foreach (var mapping in schema.PlaceholderMappings)
                    {
                        placeholders[mapping.Name] = ResolveValueMapping(placeholders[mapping.Name], mapping.ValueMappings);
                    }
                    submissionNode = GetElementBasedOnXPathSelectors(regionDoc, regionalXmlNamespaceMgr, schema.EnvelopeSelectors, placeholders, regionPath);

                    // Each configured property tries its value definitions in order until one
                    // produces a non-null value. Types are compared case-insensitively, and an
                    // unknown type yields nothing.
                    foreach (var property in schema.Properties)
                    {
                        string value = null;
                        foreach (var valueDefinition in property.Values)
                        {
                            switch (valueDefinition.Type.ToLower())
                            {
                                case "xpath":
                                    value = submissionNode.SelectSingleNode(valueDefinition.Text, regionalXmlNamespaceMgr)?.Value;
                                    break;
                                case "static":
                                    value = valueDefinition.Text;
                                    break;
                                case "parameter":
                                    // Uses the original placeholders, not the copy changed by this
                                    // schema's placeholder mappings.
                                    value = placeholder.TryGetValue(valueDefinition.Text, out var placeholderValue) ? placeholderValue : null;
                                    break;
                                case "property":
                                    // Reads another property of this instance by name through
                                    // reflection. A property filled earlier in schema.Properties
                                    // can therefore feed one listed later, so the configured order
                                    // matters.
                                    if (typeof(SubmissionUnit).GetProperty(valueDefinition.Text) is { } targetProperty)
                                    {
                                        value = targetProperty.GetValue(this)?.ToString();
                                    }
                                    break;
                            }

                            if (value != null) break;
                        }
                        // Booleans skip the value mappings. Convert.ToBoolean gives false for
                        // null, accepts "true" or "false" in any case, and throws FormatException
                        // for other text, which fails this schema.
                        if (property.Property.PropertyType == typeof(bool))
                        {
                            property.Property.SetValue(this, Convert.ToBoolean(value));
                        }
                        else
                        {
                            // String values pass through the property's value mappings before
                            // assignment. A null value stays null.
                            value = ResolveValueMapping(value, property.ValueMappings);
                            property.Property.SetValue(this, value);
                        }
                    }
                }
                catch
                {
                    // Don't throw the error as long as there is another schema in the list to be checked against.
                    if (i == regionSettings.ForwardCompatibility.Schemas.Count - 1)
                    {
                        throw;
                    }
                    continue;
                }

                // Reached only after a schema succeeded. Without this break, later schemas would
                // overwrite the values.
                break;
            }

            // Leaf nodes.
            // Reads leaf nodes from m1-xx-regional.xml
            var leafNodes = ReadLeafNodes(
                regionSettings,
                regionSettings.ForwardCompatibility.LeavesXPaths.Regional,
                regionDoc,
                regionalXmlNamespaceMgr,
                "m1/" + regionLowerCode + "/");
            // Reads leaf nodes from the nm1-xx-regional-envelope-* (VALMEMEX)
            if (!string.IsNullOrEmpty(regionSettings.ForwardCompatibility.LeavesXPaths.RegionalEnvelope))
            {
                // The envelope leaves are searched under the selected envelope node only. That
                // node is non-null here, because a schema can only succeed after the envelope
                // lookup has found it.
                var leafNodesRegionalEnvelope = ReadLeafNodes(
                    regionSettings,
                    regionSettings.ForwardCompatibility.LeavesXPaths.RegionalEnvelope,
                    submissionNode,
                    regionalXmlNamespaceMgr,
                    "m1/" + regionLowerCode + "/");

                // Union removes pairs it considers equal, and ToDictionary then throws
                // ArgumentException if the same leaf ID is still present twice.
                leafNodes = leafNodes.Union(leafNodesRegionalEnvelope).ToDictionary(pair => pair.Key, pair => pair.Value);
            }

            // Reads leaf nodes from the index.xml file.
            var indexDoc = LoadXmlAndNamespaceManager(indexPath, out XmlNamespaceManager indexNamespaceMgr);
            // Leaves from the index file get no path prefix, since their hrefs are already
            // relative to the index folder.
            var leafNodesIndexEnvelopes = ReadLeafNodes(
                regionSettings,
                regionSettings.ForwardCompatibility.LeavesXPaths.Index,
                indexDoc,
                indexNamespaceMgr);
            leafNodes = leafNodes.Union(leafNodesIndexEnvelopes).ToDictionary(pair => pair.Key, pair => pair.Value);

            // Controlled vocabulary files are looked up under the engine's configuration path. If
            // the folder is missing, every dictionary below is empty and the related keywords are
            // dropped.
            var cvTempFolder = System.IO.Path.Combine(engine.Config.ConfigPath, "DTD", "ectd-4.0", "cv", "ich", "eCTD v4.0");
            // Each dictionary maps a vocabulary description to its code, taken from the newest
            // numbered version of the matching file.
            var routeCvDictionary = GetOldToNewValueMappingDictionary(cvTempFolder, "M8 CL6 ich-route-of-administration.gc_v*.xml");
            var speciesCvDictionary = GetOldToNewValueMappingDictionary(cvTempFolder, "M8 CL7 ich-species-for-non-clinical-study.gc_v*.xml");
            var durationCvDictionary = GetOldToNewValueMappingDictionary(cvTempFolder, "M8 CL4 ich-duration.gc_v*.xml");
            var controlCvDictionary = GetOldToNewValueMappingDictionary(cvTempFolder, "M8 CL10 ich-type-of-control.gc_v*.xml");
            var docTagCvDictionary = GetOldToNewValueMappingDictionary(cvTempFolder, "M8 CL3 ich-document.gc_v*.xml");
            // Counter for the keyword group of each study report.
            var groupId = 1;

            // Reads the STF files in order to get the title and keywords for the leaf in question.
            foreach (var stfFile in Directory.GetFiles(ectdFolder, "stf-*.xml", SearchOption.AllDirectories))
            {
                var stfDocument = new XmlDocument();
                stfDocument.Load(stfFile);

                string version;
                XmlNode documentNode;
                string documentReferenceId;
                // A dtd-version of "2.0" or a document-identifier element selects the 2.0 layout.
                // Anything else is read as 2.2, with a study-identifier element.
                if (stfDocument.DocumentElement?.GetAttribute("dtd-version") == "2.0" ||
                    stfDocument.SelectSingleNode("*/document-identifier") != null)
                {
                    version = "2.0";
                    documentNode = stfDocument.SelectSingleNode("*/document-identifier");
                    documentReferenceId = documentNode?.SelectSingleNode("doc-id")?.InnerText;
                }
                else
                {
                    version = "2.2";
                    documentNode = stfDocument.SelectSingleNode("*/study-identifier");
                    documentReferenceId = documentNode?.SelectSingleNode("study-id")?.InnerText;
                }

                // Move forward in the loop if any of the required propertys are not in the file. Since this is the STF file it does not need all references.
                if (documentNode == null) continue;

                // A missing title leaves the title part of the study identifier empty.
                var title = documentNode.SelectSingleNode("title")?.InnerText;
                // Categories are normalised by turning hyphens into spaces before lookup, so
                // "single-dose" is looked up as "single dose". A missing category looks up "",
                // which never matches because empty descriptions are not stored, so the result is
                // null.
                speciesCvDictionary.TryGetValue(documentNode.SelectSingleNode("category[@name='species']")?.InnerText.Replace("-", " ") ?? "", out var species);
                routeCvDictionary.TryGetValue(documentNode.SelectSingleNode("category[@name='route-of-admin']")?.InnerText.Replace("-", " ") ?? "", out var route);
                durationCvDictionary.TryGetValue(documentNode.SelectSingleNode("category[@name='duration']")?.InnerText.Replace("-", " ") ?? "", out var duration);
                controlCvDictionary.TryGetValue(documentNode.SelectSingleNode("category[@name='type-of-control']")?.InnerText.Replace("-", " ") ?? "", out var control);

                // Keywords with neither Type nor Value are filtered out. The study report
                // identifier always survives, because the concatenation is never null: id "S1" and
                // title "Tox" give "S1_$Tox", and with both missing it is "_$".
                var leafKeywordsForThisStudyReport = new List<LeafKeyword>
                {
                    new()
                    {
                        GroupId = groupId,
                        KeywordType = "ich_keyword_type_8", // 'Study Report Identifier'
                        Value = documentReferenceId + "_$" + title,
                    },
                    new()
                    {
                        GroupId = groupId,
                        KeywordType = "ich-species-for-non-clinical-study",
                        Type = species
                    },
                    new()
                    {
                        GroupId = groupId,
                        KeywordType = "ich-route-of-administration-for-non-clinical-study",
                        Type = route
                    },
                    new()
                    {
                        GroupId = groupId,
                        KeywordType = "ich-duration",
                        Type = duration
                    },
                    new()
                    {
                        GroupId = groupId,
                        KeywordType = "ich-type-of-control",
                        Type = control
                    }
                }.Where(keyword => keyword.Type != null || keyword.Value != null).ToList();

                // Iterate every document-reference/doc-content (m8-x-x-x) in this study report.
                var docContentNodes = stfDocument.SelectNodes("//doc-content");
                if (docContentNodes != null)
                {
                    foreach (XmlElement docContentNode in docContentNodes)
                    {
                        // Get the id of the corresponding leaf node belonging to this m8 file.
                        // In eCTD v2.0 there is "leaf-id" propertys
                        // In eCTD v2.2 there it is called "xlink:href" ith a link pointing the m5-xx-xxx.xml#leaf-id
                        var leafId = (version == "2.0" ? docContentNode.SelectSingleNode("property[@name='leaf-id']")?.InnerText : docContentNode.GetAttribute("xlink:href"))?.Split('#', StringSplitOptions.RemoveEmptyEntries);
                        if (leafId?.Length == 2)
                        {
                            // Doc-content entries that point to a leaf ID not read from the
                            // regional or index files are ignored.
                            if (leafNodes.TryGetValue(leafId[1], out var matchingLeafNode))
                            {
                                string docTag = docContentNode.SelectSingleNode("file-tag/@name")?.Value;

                                // Two file tags need explicit wording to match the vocabulary
                                // descriptions. Every other tag just has its hyphens turned into
                                // spaces, and a missing tag becomes "".
                                switch (docTag)
                                {
                                    case "pre-clinical-study-report":
                                        docTag = "preclinical study report";
                                        break;
                                    case "inter-laboratory-standardisation-methods-quality-assurance":
                                        docTag = "inter-laboratory standardisation methods quality assurance";
                                        break;
                                    default:
                                        docTag = docTag?.Replace("-", " ") ?? "";
                                        break;
                                }

                                // An unknown tag leaves docTagCode null, and the document type
                                // keyword is then filtered out.
                                docTagCvDictionary.TryGetValue(docTag, out var docTagCode);

                                var leafKeywordsForThisM8File = new List<LeafKeyword>
                                {
                                    new()
                                    {
                                        GroupId = groupId,
                                        KeywordType = "ich-document", // 'Document Type'
                                        Type = docTagCode,
                                    },
                                    new()
                                    {
                                        GroupId = groupId,
                                        KeywordType = "ich_keyword_type_10", // 'Sender-defined'
                                        Value = docContentNode.SelectSingleNode("property[@name='site-identifier']")?.InnerText
                                    }
                                }.Where(keyword => keyword.Value != null || keyword.Type != null).ToList();

                                // Add the keywords to the leaf node.
                                leafKeywordsForThisStudyReport.ForEach(matchingLeafNode.Keywords.Add);
                                leafKeywordsForThisM8File.ForEach(matchingLeafNode.Keywords.Add);
                            }
                        }
                    }

                    // Incremented once for each STF file that has a document node, whether or not
                    // any leaf matched. Keywords from different study reports therefore get
                    // different group IDs.
                    groupId++;
                }
            }

            // Replaces Leafs entirely with the combined regional, envelope and index leaves,
            // including the keywords the STF files added.
            Leafs = leafNodes.Values.ToList();
        }

        /// <summary>
        /// Picks the highest version number among the files matching the pattern, where the version
        /// is the digits just before ".xml". It then rebuilds the name by putting that number in
        /// place of '*'. For example, v2 and v5 files give "...gc_v5.xml". Returns an empty
        /// dictionary when the folder, the rebuilt file or its rows are missing.
        /// </summary>
        private static Dictionary<string, string> GetOldToNewValueMappingDictionary(string cvPath, string searchPattern)
        {
            var dictionary = new Dictionary<string, string>();
            if (!Directory.Exists(cvPath))
            {
                return dictionary;
            }

            int? newestVersion = null;
            foreach (string file in Directory.GetFiles(cvPath, searchPattern))
            {
                var numberString = Regex.Match(file, @"\d+(?=\.xml)");
                // GetValueOrDefault treats "no version yet" as 0, so only versions above 0 are
                // chosen. If none qualify, the name becomes "...unknown.xml", which is then
                // normally not found.
                if (int.TryParse(numberString.ToString(), out var version) && version > newestVersion.GetValueOrDefault())
                {
                    newestVersion = version;
                }
            }

            // The rebuilt name must exist exactly. A file named with leading zeros, such as v05,
            // parses to 5 but is then looked up as v5.
            var fullPath = System.IO.Path.Combine(cvPath, searchPattern.Replace("*", newestVersion.HasValue ? newestVersion.Value.ToString() : "unknown"));
            if (!File.Exists(fullPath))
            {
                return dictionary;
            }

            var routeCv = new XmlDocument();
            routeCv.Load(fullPath);
            var rows = routeCv.SelectNodes("//Row");
            if (rows == null)
            {
                return dictionary;
            }

            foreach (XmlElement row in rows)
            {
                var description = row.SelectSingleNode("Value[@ColumnRef='description']/SimpleValue")?.InnerText;
                if (!string.IsNullOrEmpty(description))
                {
                    // Only rows with a description are stored, keyed by description, and the code
                    // may be null. Dictionary.Add throws if two rows share a description.
                    dictionary.Add(description, row.SelectSingleNode("Value[@ColumnRef='code']/SimpleValue")?.InnerText);
                }
            }

            return dictionary;
        }

        /// <summary>
        /// Returns the leaves matched by xPath under element, keyed by their ID attribute. Each one
        /// gets a derived section code and extracted keywords. A null element or no matches gives
        /// an empty dictionary.
        /// </summary>
        private static Dictionary<string, Leaf> ReadLeafNodes(
            RegionSettings regionSettings,
            string xPath,
            XmlNode element,
            XmlNamespaceManager namespaceManager,
            string documentPathPrefix = "")
        {
            var leafDictionary = new Dictionary<string, Leaf>();
            var leafElements = element?.SelectNodes(xPath, namespaceManager);
            if (leafElements == null)
            {
                return leafDictionary;
            }

            // These fixed mappings are added to the region's configured ones. ToDictionary throws
            // if the configuration already maps any of these legacy names, and entries with an
            // empty Legacy name are dropped first.
            var additionalSectionMappings = new List<SectionMapping>
            {
                new() { Legacy = "m2-3-introduction", Code = "ich_2.3.i" },
                new() { Legacy = "m2-3-a-appendices", Code = "ich_2.3.a.1" },
                new() { Legacy = "m3-2-s-1-general-information", Code = "ich_3.2.s.1" },
                new() { Legacy = "m3-2-s-1-1-nomenclature", Code = "ich_3.2.s.1" },
                new() { Legacy = "m3-2-s-1-2-structure", Code = "ich_3.2.s.1" },
                new() { Legacy = "m3-2-s-1-3-general-properties", Code = "ich_3.2.s.1" },
            };
            var leafToSectionMap = regionSettings.ForwardCompatibility.SectionMappings.Concat(additionalSectionMappings).Where(s => !string.IsNullOrEmpty(s.Legacy)).ToDictionary((s) => s.Legacy, s => s);
            foreach (XmlElement leafNode in leafElements)
            {
                var parent = leafNode.ParentNode;
                // Steps up past wrapper elements, so that the nearest ancestor that is not a
                // wrapper decides the section.
                while (parent?.LocalName is "node-extension" or "specific" or "pi-doc")
                {
                    parent = parent.ParentNode;
                }

                switch (parent?.LocalName)
                {
                    // Only leaves whose section element name starts with 'm' or "form" are kept.
                    // All others are skipped without error.
                    case not null when parent.LocalName.StartsWith('m') || parent.LocalName.StartsWith("form"):
                        var leafKeywords = ExtractLeafKeyword(regionSettings.ForwardCompatibility.LeafKeywordMappings, leafNode, namespaceManager);
                        // Passing the list lets GetSectionCode append the section mapping's extra
                        // keywords to it.
                        var sectionCode = GetSectionCode(regionSettings.LowerId, leafToSectionMap, parent.LocalName, ref leafKeywords);

                        // GetAttribute returns "" when the operation is absent, so this comparison
                        // is false rather than throwing. Deleted leaves keep no document path.
                        var isDeleted = leafNode.GetAttribute("operation").Equals("delete", StringComparison.InvariantCultureIgnoreCase);
                        var leaf = new Leaf
                        {
                            LeafId = leafNode.GetAttribute("ID"),
                            Section = sectionCode,
                            LeafTitle = leafNode.SelectSingleNode("any:title", namespaceManager)?.InnerText,
                            DocumentPath = isDeleted ? null : (documentPathPrefix + leafNode.GetAttribute("xlink:href")),
                            Operation = leafNode.GetAttribute("operation"),
                            ModifiedFile = leafNode.GetAttribute("modified-file"),
                            Keywords = leafKeywords,
                        };

                        // The indexer lets a later leaf with the same ID replace an earlier one
                        // instead of throwing.
                        leafDictionary[leaf.LeafId] = leaf;
                        break;
                }
            }

            return leafDictionary;
        }

        /// <summary>
        /// Builds the keywords a leaf gets from its ancestors, its enclosing node-extension titles
        /// and the configured XPath mappings. All of them are in group 0.
        /// </summary>
        private static List<LeafKeyword> ExtractLeafKeyword(List<LeafKeywordMapping> keywordMappings, XmlNode leafNode, XmlNamespaceManager namespaceManager)
        {
            string envelopeValue = null;
            // Collects every node-extension ancestor of the leaf, so nested envelopes all
            // contribute to the task identifier.
            var envelopeNodes = leafNode.SelectNodes("ancestor::any:node-extension/.", namespaceManager);
            if (envelopeNodes is { Count: > 0 })
            {
                var nodeTexts = new List<string>();
                nodeTexts.AddRange(envelopeNodes.Cast<XmlElement>().Select(nodeExtension => nodeExtension.SelectSingleNode("any:title", namespaceManager)?.InnerText?.Trim()));
                // Titles are trimmed and joined with "$_". For example, "Study A" inside "Part 1"
                // gives "Part 1$_Study A" in document order, and a missing title becomes an empty
                // segment.
                envelopeValue = string.Join("$_", nodeTexts);
            }

            // Each fixed keyword takes the first matching attribute among the leaf's ancestors.
            // Keywords with no value are filtered out.
            var leafKeywords = new List<LeafKeyword>
            {
                new()
                {
                    GroupId = 0,
                    KeywordType = "ich_keyword_type_1", // 'Indication Identifier'
                    Value = leafNode.SelectSingleNode("ancestor::*/@indication")?.Value
                },
                new()
                {
                    GroupId = 0,
                    KeywordType = "ich_keyword_type_2", // 'Substance Identifier'
                    Value = leafNode.SelectSingleNode("ancestor::*/@substance")?.Value
                },
                new()
                {
                    GroupId = 0,
                    KeywordType = "ich_keyword_type_3", // 'Manufacter Identifier'
                    Value = leafNode.SelectSingleNode("ancestor::*/@manufacturer")?.Value
                },
                new()
                {
                    GroupId = 0,
                    KeywordType = "ich_keyword_type_4", // 'Product Name Identifier'
                    Value = leafNode.SelectSingleNode("ancestor::*/@product-name")?.Value
                },
                new()
                {
                    GroupId = 0,
                    KeywordType = "ich_keyword_type_5", // 'Dosage Form Identifier'
                    Value = leafNode.SelectSingleNode("ancestor::*/@dosageform")?.Value
                },
                new()
                {
                    GroupId = 0,
                    KeywordType = "ich_keyword_type_6", // 'Excipient Identifier'
                    Value = leafNode.SelectSingleNode("ancestor::*/@excipient")?.Value
                },
                new()
                {
                    GroupId = 0,
                    KeywordType = "ich_keyword_type_11", // 'Task Identifier'
                    Value = envelopeValue
                }
            }.Where(keyword => keyword.Value != null || keyword.Type != null).ToList();

            // Configured mappings with no XPath, or whose XPath finds nothing, add no keyword.
            // Mapped values are kept even if they become empty.
            foreach (var keywordMapping in keywordMappings)
            {
                if (string.IsNullOrEmpty(keywordMapping.XPath)) continue;

                var value = leafNode.SelectSingleNode(keywordMapping.XPath, namespaceManager)?.Value;
                if (value == null) continue;

                value = ResolveValueMapping(value, keywordMapping.ValueMappings);

                // Sender-defined keywords carry the text in Value. All others carry it in Type, as
                // a code.
                if (keywordMapping.IsSenderDefined)
                {
                    leafKeywords.Add(new LeafKeyword
                    {
                        GroupId = 0,
                        KeywordType = keywordMapping.KeywordType ?? string.Empty,
                        Value = value
                    });
                }
                else
                {
                    leafKeywords.Add(new LeafKeyword
                    {
                        GroupId = 0,
                        KeywordType = keywordMapping.KeywordType ?? string.Empty,
                        Type = value
                    });
                }
            }

            return leafKeywords;
        }

        /// <summary>
        /// Applies the mappings in order. Part replacements change the value and go on to the next
        /// mapping, while the first whole-value match replaces it and stops. For example, replacing
        /// "-" with " " turns "oral-route" into "oral route", and a later whole mapping "oral
        /// route" to "C1" returns "C1". Null input returns null.
        /// </summary>
        private static string ResolveValueMapping(string value, List<ValueMapping> valueMappings)
        {
            if (value == null)
            {
                return null;
            }

            foreach (var valueMapping in valueMappings)
            {
                var type = valueMapping.IgnoreCase ? StringComparison.InvariantCultureIgnoreCase : StringComparison.InvariantCulture;
                // A part mapping with an empty Old value is not applied as a replacement. It falls
                // through to the whole-value comparison instead.
                if (valueMapping.IsReplacePart && !string.IsNullOrEmpty(valueMapping.Old))
                {
                    value = value.Replace(valueMapping.Old, valueMapping.New, type);
                    continue;
                }

                if (value.Equals(valueMapping.Old, type))
                {
                    value = valueMapping.New;
                    break;
                }
            }

            return value;
        }

        /// <summary>
        /// Uses a configured mapping when one exists for the section name. Otherwise the code is
        /// derived from the name, and the derived form assumes the name starts with "m" plus a
        /// module digit and a '-'.
        /// </summary>
        private static string GetSectionCode(string region, IReadOnlyDictionary<string, SectionMapping> sectionMappings, string sectionName, ref List<LeafKeyword> leafKeywords)
        {
            var sectionCode = string.Empty;

            if (sectionMappings.TryGetValue(sectionName, out var sectionMapping))
            {
                sectionCode = sectionMapping.Code;
                // Only mapped sections add extra keywords. Derived codes never do.
                foreach (var additionalKeyword in sectionMapping.KeywordsToAdd)
                {
                    leafKeywords.Add(new LeafKeyword
                    {
                        GroupId = 0,
                        KeywordType = additionalKeyword.KeywordType ?? string.Empty,
                        Type = additionalKeyword.Type
                    });
                }
            }
            else
            {
                // Module 1 is region specific, so "m1-..." with region "xx" starts with "xx_1".
                // Other modules give "ich_" plus the digit, such as "ich_3".
                switch (sectionName[1])
                {
                    case '1':
                        sectionCode += region + "_1";
                        break;
                    default:
                        var mod = sectionName[1];
                        sectionCode += "ich_" + mod;
                        break;
                }

                // The "mX-" prefix is dropped, and parts are appended while they are one character
                // long or all digits. For example, "m2-7-3-summary" gives "ich_2.7.3", and
                // "m3-2-p-4-control" gives "ich_3.2.p.4".
                sectionName = sectionName.Substring(3);
                var subsections = sectionName.Split('-');
                foreach (var subsection in subsections)
                {
                    if (subsection.Length != 1 && !subsection.All(char.IsNumber))
                    {
                        break;
                    }

                    sectionCode += "." + subsection;
                }
            }

            return sectionCode;
        }

        /// <summary>
        /// Reads each application document. A title or text with updateMode 'R' marks the document
        /// as an update. In that case the text reference value is left null, so the merge
        /// constructor keeps the old one.
        /// </summary>
        private static IList<Document> ReadDocuments(XmlDocument document, XmlNamespaceManager namespaceManager)
        {
            var documents = new List<Document>();
            var documentElements = document.SelectNodes("//any:submissionUnit/any:componentOf1/any:submission/any:componentOf/any:application/any:component/any:document", namespaceManager);
            if (documentElements == null)
            {
                return documents;
            }

            foreach (XmlElement documentElement in documentElements)
            {
                var isTitleUpdate = documentElement.SelectSingleNode("any:title[@updateMode='R']", namespaceManager) != null;
                var isTextUpdate = documentElement.SelectSingleNode("any:text[@updateMode='R']", namespaceManager) != null;
                var isUpdate = isTitleUpdate || isTextUpdate;

                var doc = new Document
                {
                    IdRoot = documentElement.SelectSingleNode("any:id/@root", namespaceManager)?.Value,
                    DocumentTitle = documentElement.SelectSingleNode("any:title/@value", namespaceManager)?.Value,
                    DocumentTextReferenceValue = isUpdate ? null : documentElement.SelectSingleNode("any:text/any:reference/@value", namespaceManager)?.Value,
                    DocumentTextDescriptionValue = documentElement.SelectSingleNode("any:text/any:description/@value", namespaceManager)?.Value,
                    DocumentTextLanguage = documentElement.SelectSingleNode("any:text/@language", namespaceManager)?.Value,
                    IsTitleUpdate = isTitleUpdate,
                    IsTextUpdate = isTextUpdate,
                };

                documents.Add(doc);
            }

            return documents;
        }
        
        /// <summary>
        /// Reads the keyword definitions of the application. A keyword is an update when any
        /// descendant carries updateMode 'R'.
        /// </summary>
        private static IList<Keyword> ReadKeyWordDefinitions(XmlElement applicationElement, XmlNamespaceManager namespaceManager)
        {
            var keyWordDefinitions = new List<Keyword>();
            var keyWordDefinitionElements = applicationElement.SelectNodes("any:referencedBy/any:keywordDefinition", namespaceManager);
            if (keyWordDefinitionElements == null)
            {
                return keyWordDefinitions;
            }

            foreach (XmlElement keyWordDefinition in keyWordDefinitionElements)
            {
                var keyword = new Keyword
                {
                    Code = keyWordDefinition.SelectSingleNode("any:code/@code", namespaceManager)?.Value,
                    CodeSystem = keyWordDefinition.SelectSingleNode("any:code/@codeSystem", namespaceManager)?.Value,
                    StatusCode = keyWordDefinition.SelectSingleNode("any:statusCode/@code", namespaceManager)?.Value,
                    ValueCode = keyWordDefinition.SelectSingleNode("any:value/any:item/@code", namespaceManager)?.Value,
                    ValueCodeSystem = keyWordDefinition.SelectSingleNode("any:value/any:item/@codeSystem", namespaceManager)?.Value,
                    ValueDisplayNameValue = keyWordDefinition.SelectSingleNode("any:value/any:item/any:displayName/@value", namespaceManager)?.Value,
                    IsUpdate = keyWordDefinition.SelectSingleNode("descendant::*[@updateMode='R']", namespaceManager) != null,
                };

                keyWordDefinitions.Add(keyword);
            }

            return keyWordDefinitions;
        }

        /// <summary>
        /// Takes every contactParty anywhere in the document. The contact person is kept as raw
        /// outer XML rather than as separate fields.
        /// </summary>
        private static IList<Contact> ReadContacts(XmlDocument document, XmlNamespaceManager namespaceManager)
        {
            var contacts = new List<Contact>();
            var contactPartyElements = document.SelectNodes("//any:contactParty", namespaceManager);
            if (contactPartyElements == null)
            {
                return contacts;
            }

            foreach (XmlElement contactPartyElement in contactPartyElements)
            {
                var contact = new Contact
                {
                    IdRoot = contactPartyElement.SelectSingleNode("any:id/@root", namespaceManager)?.Value,
                    Code = contactPartyElement.SelectSingleNode("any:code/@code", namespaceManager)?.Value,
                    StatusCode = contactPartyElement.SelectSingleNode("any:statusCode/@code", namespaceManager)?.Value,
                    ContactPersonXml = contactPartyElement.SelectSingleNode("any:contactPerson", namespaceManager)?.OuterXml
                };
                contacts.Add(contact);
            }

            return contacts;
        }

        /// <summary>
        /// Reads every contextOfUse in the document, except those carrying a negated subjectOf that
        /// references this submission's id root. With a null root, the filter compares against an
        /// empty root.
        /// </summary>
        private static IList<ContextOfUse> ReadContextOfUses(XmlDocument document, XmlNamespaceManager namespaceManager, string submissionIdRoot)
        {
            var contextOfUses = new List<ContextOfUse>();
            var contextOfUseElements = document.SelectNodes("//any:contextOfUse", namespaceManager);
            if (contextOfUseElements == null)
            {
                return contextOfUses;
            }

            foreach (XmlElement contextOfUseElement in contextOfUseElements)
            {
                var negationIndSubmissionReferenceElement =
                    contextOfUseElement.SelectSingleNode($"any:subjectOf[@negationInd='true']/any:submissionReference/any:id/any:item[@root='{submissionIdRoot}']", namespaceManager);
                if (negationIndSubmissionReferenceElement != null)
                {
                    continue;
                }

                var contextOfUse = new ContextOfUse
                {
                    IdRoot = contextOfUseElement.SelectSingleNode("any:id/@root", namespaceManager)?.Value,
                    IdExtension = contextOfUseElement.SelectSingleNode("any:id/@extension", namespaceManager)?.Value,
                    Code = contextOfUseElement.SelectSingleNode("any:code/@code", namespaceManager)?.Value,
                    StatusCode = contextOfUseElement.SelectSingleNode("any:statusCode/@code", namespaceManager)?.Value,
                    DocumentReferenceIdRoot = contextOfUseElement.SelectSingleNode("any:derivedFrom/any:documentReference/any:id/@root", namespaceManager)?.Value,
                    DocumentReferenceIdExtension = contextOfUseElement.SelectSingleNode("any:derivedFrom/any:documentReference/any:id/@extension", namespaceManager)?.Value,
                    PriorityNumber = contextOfUseElement.SelectSingleNode("../any:priorityNumber/@value", namespaceManager)?.Value,
                    IsUpdate = contextOfUseElement.SelectSingleNode("../any:priorityNumber[@updateMode='R']", namespaceManager) != null,
                    Keywords = new List<ContextOfUseKeyword>(),
                    Replaces = new List<ContextOfUseReplace>()
                };

                // Keyword codes are read with GetAttribute, so a missing code or codeSystem
                // becomes an empty string rather than null.
                var keywordReferenceElements = contextOfUseElement.SelectNodes("any:referencedBy/any:keyword/any:code", namespaceManager);
                if (keywordReferenceElements != null)
                {
                    foreach (XmlElement keywordReferenceElement in keywordReferenceElements)
                    {
                        contextOfUse.Keywords.Add(new ContextOfUseKeyword
                        {
                            Code = keywordReferenceElement.GetAttribute("code"),
                            CodeSystem = keywordReferenceElement.GetAttribute("codeSystem")
                        });
                    }
                }

                var replacementOfElements = contextOfUseElement.SelectNodes("any:replacementOf/any:relatedContextOfUse", namespaceManager);
                if (replacementOfElements != null)
                {
                    foreach (XmlElement replacementOfElement in replacementOfElements)
                    {
                        var replaceIdRoot = replacementOfElement.SelectSingleNode("any:id/@root", namespaceManager)?.Value;
                        // Replacements without an id root are ignored, so every stored replace has
                        // a ReplaceIdRoot for the merge comparison.
                        if (replaceIdRoot != null)
                        {
                            contextOfUse.Replaces.Add(new ContextOfUseReplace
                            {
                                ReplaceIdRoot = replaceIdRoot,
                                ReplaceIdExtension = replacementOfElement.SelectSingleNode("any:id/@extension", namespaceManager)?.Value
                            });
                        }
                    }
                }

                contextOfUses.Add(contextOfUse);
            }

            return contextOfUses;
        }

        /// <summary>
        /// Call after building or merging and before storing. Entries carried over from an old view
        /// by the merge constructor are the same objects, so their foreign keys change in the old
        /// view too.
        /// </summary>
        public void SetId(long id)
        {
            Id = id;
            
            foreach (var document in Documents)
            {
                document.SubmissionUnitIdFk = id;
            }

            foreach (var keyword in Keywords)
            {
                keyword.SubmissionUnitIdFk = id;
            }

            foreach (var contextOfUse in ContextOfUses)
            {
                contextOfUse.SubmissionUnitIdFk = id;
            }

            foreach (var contact in Contacts)
            {
                contact.SubmissionUnitIdFk = id;
            }

            foreach (var leaf in Leafs)
            {
                leaf.SubmissionUnitIdFk = id;
            }
        }

        /// <summary>
        /// Looks for a checksum file beside each candidate path, meaning the alternatives plus
        /// Path, with exact duplicates removed. The first one found is returned. The file name
        /// depends on whether Path itself is legacy, not on the candidate. Returns null when none
        /// is found.
        /// </summary>
        private string GetChecksumFromFileSystem(IEnumerable<string> fullAlternativePathsToCheck, out string newPath)
        {
            string checksum = null;
            newPath = null;
            
            foreach (var path in fullAlternativePathsToCheck.Append(Path).ToHashSet())
            {
                try
                {
                    // A bare file name has no folder and is skipped. Any exception while checking
                    // a candidate is swallowed, and the next one is tried.
                    var folder = System.IO.Path.GetDirectoryName(path);
                    if (string.IsNullOrEmpty(folder))
                    {
                        continue;
                    }

                    var potentialChecksumPath = System.IO.Path.Combine(folder, IsLegacy() ? "index-md5.txt" : "sha256.txt");
                    if (!File.Exists(potentialChecksumPath))
                    {
                        continue;
                    }
                    
                    checksum = File.ReadAllText(potentialChecksumPath);
                    // newPath is only reported when the checksum came from a path that differs
                    // from Path ignoring case. It stays null when Path's own folder supplied it.
                    if (!path.Equals(Path, StringComparison.InvariantCultureIgnoreCase))
                    {
                        newPath = path;
                    }

                    break;
                }
                catch
                {
                    // ignored
                }
            }

            return checksum;
        }

        /// <summary>
        /// Returns true when the stored checksum is null, differs from the file's text in an exact
        /// comparison, or no checksum file is found. Optionally, it also returns true when a given
        /// root id no longer matches. newPath always reflects the checksum lookup.
        /// </summary>
        public bool IsCacheRefreshNeeded(
            bool checkForwardCompatibility,
            string submissionRootId,
            string legacySubmissionRootId,
            string[] fullAlternativePathsToCheck,
            out string newPath)
        {
            newPath = null;
            bool forwardCompatibilityRefreshNeeded = false;
            
            if (checkForwardCompatibility)
            {
                // A null id is ignored because ?. makes the comparison null, not false. For
                // example, submissionRootId "A" with SubmissionIdRoot "a" matches, while "B"
                // triggers a refresh.
                if (submissionRootId?.Equals(SubmissionIdRoot, StringComparison.InvariantCultureIgnoreCase) == false ||
                    legacySubmissionRootId?.Equals(SubmissionIdRoot, StringComparison.InvariantCultureIgnoreCase) == false)
                {
                    forwardCompatibilityRefreshNeeded = true;
                }
            }

            return !(Checksum?.Equals(GetChecksumFromFileSystem(fullAlternativePathsToCheck, out newPath)) ?? false) || forwardCompatibilityRefreshNeeded;
        }

        /// <summary>
        /// Anything not ending in submissionunit.xml, in any case, counts as legacy, including an
        /// index.xml path. The result picks both the build route and the checksum file name.
        /// </summary>
        private bool IsLegacy()
        {
            return !Path.EndsWith("submissionunit.xml", StringComparison.InvariantCultureIgnoreCase);
        }
        
        /**
         * Returns a new SubmissionUnit only containing fields copied from the current SubmissionUnit.
         */
        public SubmissionUnit CreateTemplate()
        {
            // Id, SequenceNumber, SubmissionUnitIdRoot and Checksum are not copied, and the
            // collections start empty. A template therefore reports that a cache refresh is needed
            // until a checksum is set.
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
                IsPrimary = IsPrimary,
            };
        }
    }
}
