/*
 * Builds per-study lookups of active contexts of use and leaves by replaying every submission
 * unit, including the current one, in numeric sequence order. Parsed reference strings and
 * modified-file paths become folder|sequence|leaf-id keys, so later replace, delete and suspend
 * operations can remove earlier entries. Other helpers fetch application sequences XML from a
 * configured HTTP endpoint and get database settings through the connector. They also locate a
 * legacy-referenced leaf on disk and in the cache, classify keyword uniqueness findings, and
 * decide whether a leaf was already deleted or replaced. All of them read shared state from
 * _submissionCache, mostly its CurrentSubmissionUnit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Xml;
using System.Xml.Linq;
using ZALVAVIA.Automator;
using ZALVAVIA.Automator.docuBridge;
using ZALVAVIA.Automator.Globals;
using ZALVAVIA.eValidator.SubmissionCache;
using ZALVAVIA.eValidator.SubmissionCache.Models;
using Common.Logging;
using CurrentValueLookup = System.ValueTuple<string, string, ZALVAVIA.eValidator.SubmissionCache.Models.ContextOfUse, ZALVAVIA.eValidator.SubmissionCache.Models.Keyword>;
using LeafLookup = System.ValueTuple<string, string, ZALVAVIA.eValidator.SubmissionCache.Models.Leaf>;

namespace ZALVAVIA.eValidator
{
    public partial class eVExtension_VALMEMEX
    {
        /// <summary>
        /// Created on first access rather than when the type is initialized.
        /// </summary>
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<eVExtension_VALMEMEX>);

        /// <summary>
        /// Builds the study lookups through data in all submission units in history.
        /// If legacy application types are found, in which cous and leafs exist in <paramref name="contextOfUseLookup" /> as well as in <paramref name="leafLookup" />, thereby rule out double checks.
        /// </summary>
        /// <param name="contextOfUseLookup">The study lookup.</param>
        /// <param name="leafLookup">The +leaf lookup.</param>
        /// <param name="useDisplayNameAsIdentifier">if set to <c>true</c> [use display name as identifier].</param>
        /// <param name="useLowercase">if set to <c>true</c> [use lowercase].</param>
        private void BuildStudyLookups(out Dictionary<CurrentViewLookupKey, List<CurrentValueLookup>> contextOfUseLookup, out Dictionary<CurrentViewLookupKey, List<LeafLookup>> leafLookup, bool useDisplayNameAsIdentifier, bool useLowercase)
        {

            // Keyed by context-of-use IdRoot with the default case-sensitive comparer, unlike
            // leafMap. Together with the ContainsKey check below, the first non-suspended
            // occurrence of a root is the one kept.
            Dictionary<string, (string SequenceId, string FilePath, ContextOfUse ContextOfUse)> contextOfUseMap = new Dictionary<string, (string SequenceId, string FilePath, ContextOfUse ContextOfUse)>();

            // Keys have the form application folder|sequence folder|leaf id, compared
            // case-insensitively, e.g. "abc123|0002|ID5". The delete, replace and legacy-reference
            // branches must build keys in exactly this form or their Remove calls find nothing.
            var leafMap = new Dictionary<string, (string SequenceId, string FilePath, Leaf Leaf)>(StringComparer.InvariantCultureIgnoreCase);

            // When false, extension-based legacy references in context-of-use replaces and
            // suspensions are ignored, so they never remove leaves.
            bool forwardReferencingAllowed = _submissionCacheConfiguration.IsForwardCompatibilityAllowed(_submissionCache.CurrentSubmissionUnit);
            // int.Parse orders sequences numerically and throws on a non-numeric SequenceNumber.
            // Replaying in this order lets a later unit's operations remove entries that earlier
            // units added.
            foreach (var submissionUnit in _submissionCache.GetSubmissionUnits().Append(_submissionCache.CurrentSubmissionUnit).OrderBy(submissionUnit => int.Parse(submissionUnit.SequenceNumber)))
            {
                foreach (var leaf in submissionUnit.Leafs)
                {
                    // The folder holding the submission unit file is the sequence folder, and its
                    // parent is the application folder; both become parts of the leaf key.
                    var sequenceFolder = new FileInfo(submissionUnit.Path).Directory;
                    var sequenceFolderName = sequenceFolder?.Name;
                    var applicationFolderName = sequenceFolder?.Parent?.Name;

                    // Only "replace" falls out of the switch to the code below; "delete" only
                    // removes, and any other operation adds the leaf. Dictionary.Add throws if the
                    // same key was already added.
                    switch (leaf.Operation)
                    {
                        case "replace":
                            break;
                        case "delete":
                            // If the modified path cannot be parsed, the delete is skipped and the
                            // earlier leaf stays in the map.
                            if (!GetDataFromModifiedFilePath(leaf.ModifiedFile, out var deletedLeafId, out var deletedApplicationFolder, out var deletedSequenceFolder))
                            {
                                continue;
                            }

                            // A modified path without an application segment refers to the current
                            // application, e.g. "../0002/index.xml#ID5" gives sequence "0002",
                            // leaf "ID5" and a null folder, so applicationFolderName is used.
                            leafMap.Remove((deletedApplicationFolder ?? applicationFolderName) + "|" + deletedSequenceFolder + "|" + deletedLeafId);
                            continue;
                        default:
                            leafMap.Add(applicationFolderName + "|" + sequenceFolderName + "|" + leaf.LeafId, (submissionUnit.SequenceNumber, sequenceFolder?.FullName, leaf));
                            continue;
                    }

                    // For a replace, the old leaf is removed before the replacing leaf is added
                    // under its own key. If parsing fails, the replacing leaf is not added either.
                    if (!GetDataFromModifiedFilePath(leaf.ModifiedFile, out var modifiedLeafId, out var modifiedApplicationFolder, out var modifiedSequenceFolder))
                    {
                        continue;
                    }

                    leafMap.Remove((modifiedApplicationFolder ?? applicationFolderName) + "|" + modifiedSequenceFolder + "|" + modifiedLeafId);
                    leafMap.Add(applicationFolderName + "|" + sequenceFolderName + "|" + leaf.LeafId, (submissionUnit.SequenceNumber, sequenceFolder?.FullName, leaf));
                }

                // Contexts of use are applied after all leaves of the same unit, so their legacy
                // references can remove leaves added earlier in that same unit.
                foreach (var contextOfUse in submissionUnit.ContextOfUses)
                {
                    foreach (var contextOfUseReplace in contextOfUse.Replaces)
                    {
                        // A replace without an extension targets another context of use by root. A
                        // replace with an extension is a legacy reference to a leaf, and that leaf
                        // is removed from leafMap instead.
                        if (string.IsNullOrEmpty(contextOfUseReplace.ReplaceIdExtension))
                        {
                            contextOfUseMap.Remove(contextOfUseReplace.ReplaceIdRoot);
                            continue;
                        }

                        if (!forwardReferencingAllowed || !GetDataFromLegacyReference(contextOfUseReplace.ReplaceIdExtension, submissionUnit.Path, out var replaceOldLeafId, out var replaceOldApplicationFolder, out _, out _, out var replaceOldSequence, out var replaceOldXmlType, out _))
                        {
                            continue;
                        }

                        leafMap.Remove(replaceOldApplicationFolder + "|" + replaceOldSequence + "|" + replaceOldLeafId);
                    }


                    // A suspended context of use removes its target: by IdRoot when it has no
                    // extension, otherwise the legacy leaf its extension resolves to. It is never
                    // added itself.
                    if (contextOfUse.StatusCode == COU_STATUS_SUSPENDED)
                    {
                        if (string.IsNullOrEmpty(contextOfUse.IdExtension))
                        {
                            if (!string.IsNullOrEmpty(contextOfUse.IdRoot))
                            {
                                contextOfUseMap.Remove(contextOfUse.IdRoot);
                            }
                        }
                        else
                        {
                            if (forwardReferencingAllowed && GetDataFromLegacyReference(contextOfUse.IdExtension, submissionUnit.Path, out var suspendedLeafId, out var suspendedApplicationFolder, out var suspendedApplicationCode, out var suspendedApplicationNumber, out var suspendedSequence, out var suspendedXmlType, out var suspendedXmlFilePath))
                            {
                                leafMap.Remove(suspendedApplicationFolder + "|" + suspendedSequence + "|" + suspendedLeafId);
                            }
                        }
                    }
                    else
                    {
                        // Contexts of use from the current sequence are never added, so the lookup
                        // holds only history. A root already present keeps its first entry.
                        if (_submissionCache.CurrentSubmissionUnit.SequenceNumber != submissionUnit.SequenceNumber && !string.IsNullOrEmpty(contextOfUse.IdRoot) && !contextOfUseMap.ContainsKey(contextOfUse.IdRoot))
                        {
                            contextOfUseMap.Add(contextOfUse.IdRoot, (submissionUnit.SequenceNumber, Path.GetDirectoryName(submissionUnit.Path), contextOfUse));
                        }
                    }
                }
            }

            contextOfUseLookup = new Dictionary<CurrentViewLookupKey, List<CurrentValueLookup>>();
            // Only active entries are used; entries with any other non-suspended status stay in
            // the map but are filtered out here.
            foreach (var couElement in contextOfUseMap.Values.Where(couElement => couElement.Item3.StatusCode == COU_STATUS_ACTIVE))
            {
                string seKey = couElement.Item1;
                string sequenceFolder = couElement.Item2;
                var contextOfUse = couElement.ContextOfUse;

                foreach (var keyword in contextOfUse.Keywords)
                {
                    var code = _submissionCache.GetKeyword(keyword.CodeSystem, keyword.Code);
                    // Only keywords that the cache resolves to type "ich_keyword_type_8" count.
                    // The break after the first match puts each context of use under at most one
                    // key.
                    if (code?.Code != "ich_keyword_type_8") continue;
                    var key = new CurrentViewLookupKey(contextOfUse.Code, code.ValueDisplayNameValue, useDisplayNameAsIdentifier, useLowercase);
                    if (!contextOfUseLookup.ContainsKey(key))
                    {
                        contextOfUseLookup[key] = new List<CurrentValueLookup>();
                    }

                    contextOfUseLookup[key].Add(new CurrentValueLookup(seKey, sequenceFolder, contextOfUse, code));
                    break;
                }
            }

            // remove deleted leafs
            leafLookup = new Dictionary<CurrentViewLookupKey, List<LeafLookup>>();
            // Unlike contexts of use, a leaf is added under every matching keyword, and its
            // keyword value is used directly without a cache lookup.
            foreach (var leafElement in leafMap.Values.Where(leafElement => leafElement.Item3.Operation != "delete"))
            {
                string sequenceNumber = leafElement.Item1;
                var folderPath = leafElement.Item2;
                var leaf = leafElement.Item3;
                foreach (var keyword in leaf.Keywords)
                {
                    if (keyword?.KeywordType != "ich_keyword_type_8") continue;
                    var key = new CurrentViewLookupKey(leaf.Section, keyword.Value, useDisplayNameAsIdentifier, useLowercase);
                    if (!leafLookup.ContainsKey(key))
                    {
                        leafLookup[key] = new List<LeafLookup>();
                    }

                    leafLookup[key].Add(new LeafLookup(sequenceNumber, folderPath, leaf));
                }
            }
        }

        /// <summary>
        /// Creates the study container.
        /// </summary>
        /// <param name="contextOfUse">The context of use.</param>
        /// <param name="keyword">The keyword.</param>
        /// <param name="lookupKey">The lookup key.</param>
        /// <returns></returns>
        private static XElement CreateStudyContainer(ContextOfUse contextOfUse, Keyword keyword, CurrentViewLookupKey lookupKey)
        {
            // Produces one "study" element whose child elements hold the section, the keyword's
            // code, code system and display name, and the study id and title taken from the lookup
            // key.
            return new XElement("study",
                new XElement("section", contextOfUse.Code),
                new XElement(P_CODE, keyword.ValueCode),
                new XElement(P_CODE_SYSTEM, keyword.ValueCodeSystem),
                new XElement("display_name", keyword.ValueDisplayNameValue),
                new XElement("study_id", lookupKey.StudyId),
                new XElement("study_title", lookupKey.Title));
        }

        /// <summary>
        /// Connects to the document management system.
        /// </summary>
        /// <returns></returns>
        private IDocuBridge Connect()
        {
            // Direct mode is requested on every call; each call opens a new connection that the
            // caller owns and must dispose.
            var connectionSettings = new ConnectionSettings { Mode = ConnectMode.Direct };
            return _connector.Connect(connectionSettings);
        }

        /// <summary>
        /// Gets the database connection.
        /// </summary>
        /// <returns></returns>
        private ConnectionStringSettings GetDbConnection()
        {
            // The bridge is disposed as soon as the settings are read, so the returned settings
            // must not depend on an open connection.
            using (var bridge = Connect())
            {
                return bridge.GetDbConnectionStringSettings();
            }
        }

        /// <summary>
        /// Gets the application sequences from repository.
        /// </summary>
        /// <returns></returns>
        private XmlDocument GetApplicationSequencesFromCustomRepository(string applicationFolder)
        {
            // The configured endpoint may contain "{{application_folder}}", which is filled in
            // with the given folder. An unset variable yields an empty string and a null result
            // without any request.
            string applicationSequencesRepositoryEndpoint = Extension.GetVariable(R_APPLICATION_SEQUENCES_REPOSITORY_ENDPOINT, "");
            applicationSequencesRepositoryEndpoint = applicationSequencesRepositoryEndpoint.Replace("{{application_folder}}", applicationFolder);
            if (string.IsNullOrEmpty(applicationSequencesRepositoryEndpoint))
            {
                return null;
            }

            Logger.Trace(h => h("Loading sequences from: " + applicationSequencesRepositoryEndpoint));
            try
            {
                using (var httpClient = new HttpClient())
                {
                    // .Result blocks until the download finishes. HTTP, timeout and XML parse
                    // errors all end in the catch, so null means either "not configured" or
                    // "failed". Setting XmlResolver to null stops external entities from being
                    // resolved.
                    var response = httpClient.GetStringAsync(applicationSequencesRepositoryEndpoint).Result;
                    var xmlDocument = new XmlDocument { XmlResolver = null };
                    xmlDocument.LoadXml(response);
                    return xmlDocument;
                }
            }
            catch (Exception e)
            {
                Logger.Warn(h => h("Error loading sequences from: " + applicationSequencesRepositoryEndpoint), e);
                return null;
            }
        }

        /// <summary>
        /// Determines whether [is referenced leaf found].
        /// </summary>
        /// <param name="couReplaceReplaceIdExtension"></param>
        /// <param name="leaf"></param>
        /// <returns>
        ///   <c>true</c> if [is referenced leaf found] [the specified leaf]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsReferencedLeafFound(string couReplaceReplaceIdExtension, out Leaf leaf)
        {
            leaf = null;

            // The reference is resolved against the current submission unit's path; an unparsable
            // reference means no leaf.
            if (!GetDataFromLegacyReference(couReplaceReplaceIdExtension, _submissionCache.CurrentSubmissionUnit.Path, out var replaceOldLeafId, out var replaceOldApplicationFolder, out var replaceOldApplicationCode, out var replaceOldApplicationNumber, out var replaceOldSequence, out var replaceOldXmlType, out var replaceOldXmlFilePath))
            {
                return false;
            }

            // For type "ich" the referenced sequence must contain index.xml. For other types the
            // module is the first two characters, e.g. "us-regional" gives m1/us/us-regional.xml,
            // so xmlType needs at least two characters.
            var indexPath = Path.Combine(replaceOldXmlFilePath, "index.xml");
            var replaceOldModule = "ich";
            if (replaceOldXmlType.Equals("ich"))
            {
                if (!File.Exists(indexPath))
                {
                    return false;
                }
            }
            else
            {
                replaceOldModule = replaceOldXmlType.Substring(0, 2);
                var leafPath = Path.Combine(replaceOldXmlFilePath, "m1", replaceOldModule, replaceOldXmlType + ".xml");
                if (!File.Exists(leafPath))
                {
                    return false;
                }
            }

            // indexPath is passed for both module kinds; the cache decides the lookup from the
            // application, sequence, leaf id and module.
            leaf = _submissionCache.GetLeaf(replaceOldApplicationNumber, replaceOldApplicationCode, replaceOldSequence, replaceOldLeafId, replaceOldModule, indexPath);
            return leaf != null;
        }

        /// <summary>
        /// Determines whether legacy keyword is classified to be [keyword uniqueness] error.
        /// considering <paramref name="reportDifferentDisplayName"/> and <paramref name="reportSameDisplayName"/> settings in extension configuration
        /// </summary>
        /// <param name="sameDisplayName">if set to <c>true</c> [same display name].</param>
        /// <param name="isUpdateFlagSet">if set to <c>true</c> [is update flag set].</param>
        /// <param name="reportSameDisplayName">if set to <c>true</c> [report same display name].</param>
        /// <param name="reportDifferentDisplayName">if set to <c>true</c> [report different display name].</param>
        /// <returns>
        ///   <c>true</c> if [is keyword uniqueness finding] [the specified same display name]; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsKeywordUniquenessFinding(bool sameDisplayName, bool isUpdateFlagSet, bool reportSameDisplayName, bool reportDifferentDisplayName)
        {
            // A same display name is a finding only if reportSameDisplayName is set. A different
            // display name is a finding only if reportDifferentDisplayName is set and the update
            // flag is not.
            bool isFinding = false;
            if (sameDisplayName)
            {
                if (reportSameDisplayName)
                {
                    isFinding = true;
                }
            }
            else
            {
                if (!isUpdateFlagSet && reportDifferentDisplayName)
                {
                    isFinding = true;
                }
            }

            return isFinding;
        }

        /// <summary>
        /// Gets the type of the submission unit application.
        /// </summary>
        /// <param name="legacyReferenceIdentifier">The legacy reference identifier.</param>
        /// <param name="submissionUnitPath">The submission unit path.</param>
        /// <returns></returns>
        private bool GetDataFromLegacyReference(string legacyReferenceIdentifier, string submissionUnitPath, out string leafId, out string applicationFolder, out string applicationCode, out string applicationNumber, out string sequence, out string xmlType, out string xmlFilePath)
        {
            // Every out value starts as null. On some false paths, leafId and the application
            // values are already assigned, so callers should only trust outputs when true is
            // returned.
            sequence = null;
            xmlType = null;
            xmlFilePath = null;
            leafId = null;
            applicationFolder = null;
            applicationCode = null;
            applicationNumber = null;

            // Accepts "<sequence>.<xmlType>#<leafId>" or
            // "<application>.<sequence>.<xmlType>#<leafId>". Splitting into at most two parts
            // keeps any later '#' in the leaf id. A null identifier throws here.
            if (!legacyReferenceIdentifier.Contains("#"))
            {
                return false;
            }

            var idSplit = legacyReferenceIdentifier.Split(new[] { '#' }, 2);
            leafId = idSplit[1];

            var idExtensionSplit = idSplit[0].Split(new[] { '.' });

            // applicationFolder defaults to the name of the folder two levels above the given
            // file, and applicationRootFolder is the folder above that. Application code and
            // number default to the current unit's.
            var sequenceFolder = new FileInfo(submissionUnitPath).Directory?.Parent;
            var applicationRootFolder = sequenceFolder?.Parent; // application no. w/ applicationCode
            applicationFolder = sequenceFolder?.Name;
            applicationCode = _submissionCache.CurrentSubmissionUnit.ApplicationCode;
            applicationNumber = _submissionCache.CurrentSubmissionUnit.ApplicationIdExtension;
            if (sequenceFolder == null || applicationRootFolder == null)
            {
                return false;
            }

            string application;
            switch (idExtensionSplit.Length)
            {
                // Two parts stay in the default application, e.g. "0003.us-regional#ID9" gives
                // sequence "0003", type "us-regional", leaf "ID9".
                case 2:
                    sequence = idExtensionSplit.ElementAtOrDefault(0);
                    xmlType = idExtensionSplit.ElementAtOrDefault(1);
                    break;
                case 3:
                    application = idExtensionSplit.ElementAtOrDefault(0);
                    // Three parts name another application by its old folder prefix, matched
                    // case-insensitively at the start. If no mapping matches, the default entry
                    // has a null Value and the reference is rejected.
                    var mapping = _submissionCache.GetApplicationTypeMappingNewToOld().FirstOrDefault(m => application?.StartsWith(m.Value, StringComparison.InvariantCultureIgnoreCase) ?? false);
                    if (mapping.Value == null)
                    {
                        return false;
                    }

                    applicationCode = mapping.Key;
                    applicationFolder = application;
                    // Removes every case-insensitive occurrence of the matched prefix, so with
                    // prefix "abc" the folder "abc123" gives number "123".
                    applicationNumber = application?.Replace(mapping.Value, "", StringComparison.InvariantCultureIgnoreCase);
                    sequence = idExtensionSplit.ElementAtOrDefault(1);
                    xmlType = idExtensionSplit.ElementAtOrDefault(2);
                    break;
                default:
                    return false;
            }

            if (applicationNumber == null || applicationCode == null || applicationFolder == null || sequence == null || xmlType == null)
            {
                return false;
            }

            // Points at the referenced sequence folder: root / application folder / sequence.
            xmlFilePath = Path.Combine(applicationRootFolder.FullName, applicationFolder, sequence);
            return true;
        }

        /// <summary>
        /// Gets the data from modified file path.
        /// </summary>
        /// <param name="modifiedFilePath">The modified file path.</param>
        /// <param name="leafId">The leaf identifier.</param>
        /// <param name="applicationFolder">The application folder.</param>
        /// <param name="sequence">The sequence.</param>
        /// <returns></returns>
        private static bool GetDataFromModifiedFilePath(string modifiedFilePath, out string leafId, out string applicationFolder, out string sequence)
        {
            try
            {
                // Leading dots and slashes are trimmed, then the path is split on '/'.
                // "../../abc123/0002/m1/us/us-regional.xml#ID7" gives leaf "ID7"; because "m1" is
                // present the sequence is four from the end ("0002") and the application is just
                // before it ("abc123").
                var pathParts = modifiedFilePath.TrimStart('.', '/').Split('/');

                leafId = pathParts[pathParts.Length - 1].Split('#')[1];

                int sequenceSectionIndex = pathParts.Contains("m1")
                    ? pathParts.Length - 4
                    : pathParts.Length - 2;
                sequence = pathParts[sequenceSectionIndex];
                applicationFolder = sequenceSectionIndex > 0 ? pathParts[sequenceSectionIndex - 1] : null;
                return true;
            }
            catch (Exception)
            {
                // Any parse failure, such as a null path, no '#', or too few segments for the
                // chosen index, ends here with all outputs null.
                leafId = null;
                applicationFolder = null;
                sequence = null;
                return false;
            }

        }

        /// <summary>
        /// Determines whether an executed leaf operation matches the problem reported.
        /// Characteristics of the problem report:
        ///   - there is another leaf in the same sequence with the same hash value
        /// Before calling this function a list of legacy cous and legacy leaves is generated once in order to improve performance.
        /// </summary>
        /// <param name="leaf">The modified leaf.</param>
        /// <param name="legacyRelevantContextOfUses">The legacy cou that reference relevant ids.</param>
        /// <param name="legacyRelevantLeaves">The legacy files that reference relevant ids.</param>
        /// <param name="problemSubmissionUnit">The problem submission unit.</param>
        /// <param name="problemId">The problem id.</param>
        /// <returns>
        ///   <c>true</c> if [is leaf already modified] [the specified leaf]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsLeafAlreadyModified(Leaf leaf, ContextOfUse[] legacyRelevantContextOfUses, Leaf[] legacyRelevantLeaves, out SubmissionUnit problemSubmissionUnit, out string problemId, bool checkDeleteNotReplaceOperation)
        {
            // When checking deletes, a leaf whose own operation is delete is reported against its
            // own submission unit and leaf id.
            var submissionUnit = _submissionCache.GetSubmissionUnit(leaf.SubmissionUnitIdFk);
            if (checkDeleteNotReplaceOperation)
            {
                if (leaf.Operation?.Equals("delete", StringComparison.InvariantCultureIgnoreCase) ?? false)
                {
                    problemSubmissionUnit = submissionUnit;
                    problemId = leaf.LeafId;
                    return true;
                }
            }

            // A null Section or one starting with "ich" maps to module "ich"; otherwise the first
            // two characters plus "-regional", e.g. "us..." gives "us-regional". The endings then
            // take the same shapes GetDataFromLegacyReference parses, e.g. "0003.us-regional#ID9"
            // and "<applicationIdExtension>.0003.us-regional#ID9".
            var module = leaf.Section?.StartsWith("ich", StringComparison.InvariantCultureIgnoreCase) ?? true ? "ich" : leaf.Section.Substring(0, 2) + "-regional";
            var relativeExtensionEnding = submissionUnit.SequenceNumber + "." + module + "#" + leaf.LeafId;
            var fullExtensionEnding = submissionUnit.ApplicationIdExtension + "." + relativeExtensionEnding;

            ContextOfUse affectingContextOfUse;
            if (checkDeleteNotReplaceOperation)
            {
                // Delete mode looks at each context of use's own IdExtension, as in a suspension.
                // The full form is matched with EndsWith so a leading application prefix is
                // allowed; the relative form must match exactly.
                affectingContextOfUse = legacyRelevantContextOfUses.FirstOrDefault(c => c.IdExtension.EndsWith(fullExtensionEnding, StringComparison.InvariantCultureIgnoreCase))
                                        ?? legacyRelevantContextOfUses.FirstOrDefault(c => c.IdExtension.Equals(relativeExtensionEnding, StringComparison.InvariantCultureIgnoreCase));
            }
            else
            {
                // Replace mode looks at the extensions inside each context of use's Replaces. A
                // null extension never matches.
                affectingContextOfUse = legacyRelevantContextOfUses.FirstOrDefault(c => c.Replaces.Any(r => r.ReplaceIdExtension?.EndsWith(fullExtensionEnding, StringComparison.InvariantCultureIgnoreCase) ?? false))
                                        ?? legacyRelevantContextOfUses.FirstOrDefault(c => c.Replaces.Any(r => r.ReplaceIdExtension?.Equals(relativeExtensionEnding, StringComparison.InvariantCultureIgnoreCase) ?? false));
            }

            // A matching context of use is reported with its own submission unit and IdRoot.
            if (affectingContextOfUse != null)
            {
                problemSubmissionUnit = _submissionCache.GetSubmissionUnit(affectingContextOfUse.SubmissionUnitIdFk);
                problemId = affectingContextOfUse.IdRoot;
                return true;
            }

            // Candidates are leaves whose modified-file reference ends with this leaf's id after
            // an .xml file name, in any sequence; the checks below narrow them to this leaf's
            // sequence.
            var affectingLeavesCandidates = legacyRelevantLeaves.Where(l => l.ModifiedFile?.EndsWith(".xml#" + leaf.LeafId, StringComparison.InvariantCultureIgnoreCase) ?? false).ToList();

            Leaf affectingLeaf = null;
            // For US units the folder is the old prefix for the application code plus the
            // application number. The indexer throws if the code has no mapping.
            if (submissionUnit.Region == "US")
            {
                var applicationFolder = _submissionCache.GetApplicationTypeMappingNewToOld()[submissionUnit.ApplicationCode] + submissionUnit.ApplicationIdExtension;
                affectingLeaf = affectingLeavesCandidates.FirstOrDefault(l => l.ModifiedFile?.Contains("/" + applicationFolder + "/" + submissionUnit.SequenceNumber + "/") ?? false);
            }

            // Otherwise, or if nothing matched, a relative "../<sequence>/" reference within the
            // same application is accepted.
            affectingLeaf = affectingLeaf
                            ?? affectingLeavesCandidates.FirstOrDefault(l => l.ModifiedFile?.Contains("../" + submissionUnit.SequenceNumber + "/") ?? false);
            if (affectingLeaf != null)
            {
                problemSubmissionUnit = _submissionCache.GetSubmissionUnit(affectingLeaf.SubmissionUnitIdFk);
                problemId = affectingLeaf.LeafId;
                return true;
            }

            // No context of use or leaf affects the given leaf.
            problemSubmissionUnit = null;
            problemId = null;
            return false;

        }

        /// <summary>
        /// Maps telecom use codes to readable labels. Lookups use the default case-sensitive
        /// comparer, so keys must match in upper case.
        /// </summary>
        private readonly Dictionary<string, string> _telecomUses = new Dictionary<string, string>
        {
            { "AS", "Answering Service" },
            { "BAD", "Bad Address" },
            { "DIR", "Direct" },
            { "EC", "Emergency Contact" },
            { "H", "Home Address" },
            { "HP", "Primary Home" },
            { "HV", "Vacation Home" },
            { "MC", "Mobile Contact" },
            { "PG", "Pager" },
            { "PUB", "Public" },
            { "TMP", "Temporary Address" },
            { "WP", "Workplace" }
        };

        /// <summary>
        /// Relative path built with the platform's separator; it is computed for each instance.
        /// </summary>
        private string PATH_TO_CV_FOLDER = Path.Combine("DTD", "ectd-4.0", "cv");
    }
}
