/*
 * Acts as a workflow engine extension. Initialize builds a dependency-injection container,
 * registers the engine objects and data-access services, and returns the workflow actions found in
 * this assembly; Cleanup and Dispose later use that same container. The IsSolutionContext setting
 * decides which client and connection manager pair is registered. The database submission cache
 * also depends on that choice, because it resolves the connection manager. The static helpers
 * serve the actions: they build XPath filters, load sequence XML over HTTP, match keywords against
 * the submission cache and the CV lookup, build study lookups across submission units in sequence
 * order, and emit study and document XML.
 */
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Connector;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Utilities;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache.Models;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Zalvavia.Workflow.Extension.VALMEMEX
{
    /// <summary>
    /// Holds one ServiceProvider, which Initialize creates. Cleanup and Dispose check it for null,
    /// so calling either before Initialize does nothing.
    /// </summary>
    public sealed class WorkflowExtensionVALMEMEX : IWorkflowExtension, IDisposable
    {
        /// <summary>
        /// Stays null until Initialize runs, and Dispose sets it back to null, so a second Dispose
        /// or a later Cleanup does nothing.
        /// </summary>
        private ServiceProvider? _serviceProvider;

        /// <summary>
        /// The engine, lock provider and logger factory are registered as singleton instances, so
        /// actions and services can receive them through constructor injection.
        /// </summary>
        public IEnumerable<IWorkflowExtensionAction> Initialize(IWorkflowEngine engine, ILockProvider lockProvider, ILoggerFactory loggerFactory)
        {
            var serviceCollection = new ServiceCollection();

            serviceCollection.AddSingleton(engine);
            serviceCollection.AddSingleton(lockProvider);
            serviceCollection.AddSingleton(loggerFactory);

            // Setup ZALVAVIA data access
            serviceCollection.ConfigureZalvaviaConnectorClients();
            serviceCollection.AddSingleton<IBackboneManager, BackboneManager>();

            serviceCollection.AddSingleton<ISubmissionCacheConfiguration, SubmissionCacheConfiguration>();

            // Both interfaces are swapped together. A mixed pair is never registered.
            if (engine.Config.IsSolutionContext)
            {
                serviceCollection.AddSingleton<IZalvaviaServiceClient, ZalvaviaServiceClient>();
                serviceCollection.AddSingleton<IConnectionManager, ConnectionManager>();
            }
            else
            {
                serviceCollection.AddSingleton<IZalvaviaServiceClient, ZalvaviaServiceClientNoFoundation>();
                serviceCollection.AddSingleton<IConnectionManager, ConnectionManagerNoFoundation>();
            }

            serviceCollection.AddSingleton<ICvMappingManager, CvMappingManager>();

            // The cache is created on first use, from configuration (r_submission_cache). Local takes
            // precedence if both types match, and any other type fails that first use with an exception.
            serviceCollection.AddSingleton<ISubmissionCache>(serviceProvider => DeferredSubmissionCache.Create(() =>
            {
                // The factory captures engine and loggerFactory from this Initialize call, and
                // reads the configuration from the built provider only when the cache is first
                // resolved.
                var submissionCacheConfiguration = serviceProvider.GetRequiredService<ISubmissionCacheConfiguration>();
                if (submissionCacheConfiguration.IsSubmissionCacheType(SubmissionCacheType.Local))
                    return new LocalSubmissionCache(submissionCacheConfiguration, engine, loggerFactory.CreateLogger<LocalSubmissionCache>());
                if (submissionCacheConfiguration.IsSubmissionCacheType(SubmissionCacheType.Database))
                    return new DatabaseSubmissionCache(serviceProvider.GetRequiredService<IConnectionManager>(), submissionCacheConfiguration, engine, loggerFactory.CreateLogger<DatabaseSubmissionCache>());
                throw new Exception("No matching submission cache type set.");
            }));

            // Action registrations must come before BuildServiceProvider, because the provider
            // does not see services added after it is built.
            serviceCollection.AddWorkflowActions(typeof(WorkflowExtensionVALMEMEX).Assembly);

            serviceCollection.AddLogging();

            // GetServices constructs each registered action immediately, so any failure in an
            // action's constructor surfaces from Initialize.
            _serviceProvider = serviceCollection.BuildServiceProvider();
            return _serviceProvider.GetServices<IWorkflowExtensionAction>();
        }

        /// <summary>
        /// IConnectionManager is registered in both branches of Initialize, so GetRequiredService
        /// finds it once the provider exists. The ILogger&lt;T&gt; resolved here is available
        /// through AddLogging.
        /// </summary>
        public void Cleanup()
        {
            var connectionManager = _serviceProvider?.GetRequiredService<IConnectionManager>();
            _serviceProvider?.GetRequiredService<ILogger<WorkflowExtensionVALMEMEX>>()?.LogInformation("VALMEMEX: Cleanup invoked");
            connectionManager?.CloseConnections();
        }

        public int GetMaxThreads() => -1;

        /// <summary>
        /// No per-thread state is kept, so this hook and FinalizeThread have no body.
        /// </summary>
        public void InitializeThread(object param)
        {

        }

        public void FinalizeThread(object param)
        {

        }

        /// <summary>
        /// GetService, unlike GetRequiredService, returns null rather than throwing when the cache
        /// is absent.
        /// </summary>
        public void Dispose()
        {
            // The cache is disposed explicitly before the provider; one never used is not made.
            _serviceProvider?.GetService<ISubmissionCache>()?.Dispose();
            _serviceProvider?.Dispose();
            _serviceProvider = null;
        }

        /// <summary>
        /// Builds an XPath predicate from a comma-separated list. For example, "a, b," splits into
        /// "a" and " b" (the empty entry is dropped), and these are trimmed into "[oid='a' or
        /// oid='b']". A null or empty input returns an empty string, so a path built with this
        /// filter is left unfiltered.
        /// </summary>
        internal static string GetXPathCvFilter(string cvObjectIdentifiers)
        {
            string filter = string.Empty;
            if (!string.IsNullOrEmpty(cvObjectIdentifiers))
            {
                filter = $"[{string.Join(" or ", cvObjectIdentifiers.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(oid => $"oid='{oid.Trim()}'"))}]";
            }
            return filter;
        }

        /// <summary>
        /// Returns null when the endpoint variable is unset. It also returns null on any failure:
        /// the request, a non-success status or XML parsing. Each failure is logged as a warning
        /// rather than thrown.
        /// </summary>
        internal static XmlDocument? GetApplicationSequencesFromCustomRepository(IWorkflowEngine engine, ILogger logger, string applicationFolder)
        {
            var endpoint = engine.GetVariable<string>("r_application_sequences_repository_endpoint", "");
            // The placeholder is replaced before the empty check, and Replace on an empty string
            // still yields an empty string.
            endpoint = endpoint.Replace("{{application_folder}}", applicationFolder);
            if (string.IsNullOrEmpty(endpoint))
                return null;

            logger.LogTrace("Loading sequences from: '{endpoint}'", endpoint);

            try
            {
                using var httpClient = new HttpClient();
                var xmlContent = httpClient.GetStringAsync(endpoint).Result;

                // With XmlResolver set to null, external resources that the loaded XML refers to
                // are not fetched.
                var document = new XmlDocument { XmlResolver = null };
                document.LoadXml(xmlContent);
                return document;
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "Error loading sequences from: '{endpoint}'", endpoint);
                return null;
            }
        }

        /// <summary>
        /// Keywords whose CodeSystem is found by OID in the CV lookup pass through unchanged in the
        /// second list. All others are resolved through the submission cache into the first list,
        /// and those the cache cannot resolve are dropped.
        /// </summary>
        internal static Tuple<List<Keyword>, List<ContextOfUseKeyword>> ResolveCoUKeywords(ISubmissionCache submissionCache, ICvMappingManager cvMappingManager, IEnumerable<ContextOfUseKeyword> coUKeywords)
        {
            // replace coU-keywords that should be static with the static keywords from currentview
            var staticKeywords = new List<Keyword>();
            var customKeywords = new List<ContextOfUseKeyword>();
            foreach (var keyword in coUKeywords)
            {
                if (cvMappingManager.CvLookup.GetByOid(keyword.CodeSystem) != null)
                {
                    customKeywords.Add(keyword);
                    continue;
                }

                var resolvedKeyword = submissionCache.GetKeywordFromCurrentSubmissionUnitOrDatabase(keyword.CodeSystem, keyword.Code);
                if (resolvedKeyword != null) staticKeywords.Add(resolvedKeyword);
            }
            return Tuple.Create(staticKeywords, customKeywords);
        }

        /// <summary>
        /// A keyword that is not sender-defined returns its KeywordType unchanged. A sender-defined
        /// keyword returns the CV description of that code instead, which may be null.
        /// </summary>
        internal static string? GetLeafKeywordTypeDescription(ICvMappingManager cvMappingManager, LeafKeyword leafKeyword)
        {
            if (!leafKeyword.IsSenderDefined()) return leafKeyword.KeywordType;
            return cvMappingManager.CvLookup.GetDescriptionFromCode(leafKeyword.KeywordType);
        }

        /// <summary>
        /// keywordIsCustom is set to true whenever the OID lookup gives no short name. In that case
        /// the result is the CV description of the cache-resolved keyword's code, falling back to
        /// the keyword's own code when the cache resolves nothing.
        /// </summary>
        internal static string? GetKeywordTypeShortName(ISubmissionCache submissionCache, ICvMappingManager cvMappingManager, ContextOfUseKeyword couKeyword, out bool keywordIsCustom)
        {
            var result = cvMappingManager.CvLookup.GetByOid(couKeyword.CodeSystem)?.ShortName;
            if (result == null)
            {
                keywordIsCustom = true;
                var staticKeyword = submissionCache.GetKeywordFromCurrentSubmissionUnitOrDatabase(couKeyword.CodeSystem, couKeyword.Code);
                return cvMappingManager.CvLookup.GetDescriptionFromCode(staticKeyword?.Code ?? couKeyword.Code);
            }
            keywordIsCustom = false;
            return result;
        }

        /// <summary>
        /// The return value reports only whether the keyword types match. The code and display-name
        /// results come through the out parameters, which start as true and keep that value on
        /// paths that never test them.
        /// </summary>
        internal static bool IsLeafKeywordMatchingKeyword(ISubmissionCache submissionCache, ICvMappingManager cvMappingManager, LeafKeyword leafKeyword, ContextOfUseKeyword keyword, out bool codeMatch, out bool displayNameMatch, bool fcIgnoreContextGroups, string[] keywordTypesToIgnoreCaseSensitivity, string groupTitleSeparator = "$_")
        {
            displayNameMatch = true;
            codeMatch = true;

            var keywordTypeShortName = GetKeywordTypeShortName(submissionCache, cvMappingManager, keyword, out bool keywordIsCustom);
            // For a sender-defined leaf, codeMatch is never changed and so stays true. Only the
            // type and the display name are compared.
            if (leafKeyword.IsSenderDefined())
            {
                if (!keywordIsCustom)
                {
                    displayNameMatch = false;
                    return false; // sender-defined keywords can't match keywords from core
                }

                var coUKeyword = submissionCache.GetKeywordFromCurrentSubmissionUnitOrDatabase(keyword.CodeSystem, keyword.Code);
                // Spaces in the resolved code become underscores, so "a b" compares as "a_b"
                // against the keyword type names below.
                var coUKeywordCode = coUKeyword?.Code?.Replace(" ", "_");

                if (coUKeywordCode == "ich_keyword_type_11")
                {
                    // When fcIgnoreContextGroups is true, displayNameMatch stays true for this
                    // keyword type.
                    if (!fcIgnoreContextGroups)
                    {
                        // The two sides split differently. The current-view value uses
                        // groupTitleSeparator and keeps empty, untrimmed parts, while the leaf
                        // value uses "$_" and drops empty parts after trimming. For example,
                        // "A$_B" matches a leaf value of " A $_B$_", since both give [A, B]. A
                        // current-view value of "A$_$_B" gives [A, "", B] and does not match.
                        var groupValuesFromCurrentView = coUKeyword?.ValueDisplayNameValue?.Split(groupTitleSeparator, StringSplitOptions.None) ?? [];
                        var groupValuesFromCheckValues = leafKeyword.Value?.Split("$_", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries) ?? [];
                        var comparer = keywordTypesToIgnoreCaseSensitivity.Contains("ich_keyword_type_11") ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal;
                        // SequenceEqual requires the same count and the same order, element by
                        // element.
                        displayNameMatch = groupValuesFromCurrentView.SequenceEqual(groupValuesFromCheckValues, comparer);
                    }
                }
                else if (keywordTypesToIgnoreCaseSensitivity.Contains(coUKeywordCode))
                    displayNameMatch = coUKeyword?.ValueDisplayNameValue?.Equals(leafKeyword.Value, StringComparison.OrdinalIgnoreCase) ?? false;
                else
                    displayNameMatch = coUKeyword?.ValueDisplayNameValue == leafKeyword.Value;

                return coUKeywordCode == leafKeyword.KeywordType;
            }

            // A keyword counts as a code match only if it is not custom and its code equals the
            // leaf's Type. Its display name is not examined on this path.
            codeMatch = !keywordIsCustom && keyword.Code == leafKeyword.Type;
            return keywordTypeShortName == leafKeyword.KeywordType;
        }

        /// <summary>
        /// Differing display names count as a finding only when the update flag is clear. For
        /// example, (false, true, x, true) gives false, while (true, x, true, x) gives true
        /// whatever the flag.
        /// </summary>
        internal static bool IsKeywordUniquenessFinding(bool sameDisplayName, bool isUpdateFlagSet, bool reportSameDisplayName, bool reportDifferentDisplayName)
        {
            var result = false;
            if (sameDisplayName)
            {
                if (reportSameDisplayName)
                {
                    result = true;
                }
            }
            else if (!isUpdateFlagSet && reportDifferentDisplayName)
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Equal values, including two nulls, add nothing and return null. Otherwise an item whose
        /// target_id is, for example, "status|a|b" is appended to xResult, and a localized finding
        /// text is returned.
        /// </summary>
        internal static string? CompareAndReportValueDifference(IWorkflowEngine engine, string name, string oldValue, string newValue, ref XElement xResult)
        {
            if (oldValue == newValue)
                return null;

            xResult.Add(new XElement("item",
                new XAttribute("target_id", $"{name}|{oldValue}|{newValue}"),
                new XAttribute("error_code", "change_in_lifecycle")));

            return engine.Localization.AddWrapper("i18n_txt_rpt_check_values_not_change_lifecycle_changed_finding", [name, oldValue, newValue]);
        }

        /// <summary>
        /// Parses a modified-file reference. For example, "../app/0003/index.xml#L1" trims to the
        /// chunks [app, 0003, index.xml#L1] and yields leafId "L1", sequence "0003" and
        /// applicationFolder "app". When an "m1" chunk is present, the sequence is read four chunks
        /// from the end instead of two.
        /// </summary>
        private static bool GetDataFromModifiedFilePath(string modifiedFilePath, out string? leafId, out string? applicationFolder, out string sequence)
        {
            try
            {
                var chunks = modifiedFilePath.TrimStart('.', '/').Split('/');
                leafId = chunks[^1].Split('#')[1];

                var sectionType = chunks.Contains("m1") ? chunks.Length - 4 : chunks.Length - 2;
                sequence = chunks[sectionType];
                // When the sequence is the first chunk, applicationFolder is null, and callers
                // then use their own parent directory name.
                applicationFolder = sectionType > 0 ? chunks[sectionType - 1] : null;
                return true;
            }
            catch (Exception)
            {
                leafId = null;
                applicationFolder = null;
                sequence = null;
                return false;
            }
        }

        /// <summary>
        /// Walks every submission unit, plus the current one, in ascending sequence number. This
        /// order lets later replace, delete and suspend operations remove entries that earlier
        /// units added. Both out dictionaries are keyed by the study lookup key and built only from
        /// entries that are still present afterwards.
        /// </summary>
        internal static void BuildStudyLookups(ISubmissionCache submissionCache, ISubmissionCacheConfiguration submissionCacheConfiguration, out Dictionary<CurrentViewLookupKey, List<(string, string, ContextOfUse, Keyword?)>> contextOfUseLookup, out Dictionary<CurrentViewLookupKey, List<(string, string, Leaf, int)>> leafLookup, bool useDisplayNameAsIdentifier, bool useLowercase)
        {
            var couLookup = new Dictionary<string, (string, string, ContextOfUse)>();
            // Leaf keys have the form "applicationFolder|sequence|leafId", which matches what
            // GetDataFromModifiedFilePath yields, so a later reference finds the earlier entry
            // regardless of case.
            var leafHistoryLookup = new Dictionary<string, (string, string, Leaf)>(StringComparer.InvariantCultureIgnoreCase);

            var fcAllowed = submissionCacheConfiguration.IsForwardCompatibilityAllowed(submissionCache.CurrentSubmissionUnit);
            foreach (var submissionUnit in submissionCache.GetSubmissionUnits().Append(submissionCache.CurrentSubmissionUnit).OrderBy(submissionUnit => submissionUnit.SequenceNumberInt))
            {
                foreach (var leaf in submissionUnit.Leafs)
                {
                    // The unit's Path is a file, so its directory is the sequence folder and that
                    // directory's parent is the application folder.
                    var sectionDir = new FileInfo(submissionUnit.Path).Directory;
                    var folderName = sectionDir?.Name;
                    var parentDirName = sectionDir?.Parent?.Name;

                    switch (leaf.Operation)
                    {
                        case "replace":
                            // Here continue applies to the enclosing leaf loop. A replace whose
                            // target path cannot be parsed is skipped entirely, and its new leaf
                            // is not added.
                            if (!GetDataFromModifiedFilePath(leaf.ModifiedFile, out var leafId, out var applicationFolder, out var sequenceNumber))
                                continue;
                            // Remove all outdated leaf properties
                            leafHistoryLookup.Remove($"{applicationFolder ?? parentDirName}|{sequenceNumber}|{leafId}");
                            // Dictionary.Add throws if the key is already present, so a leaf ID
                            // must not repeat within one sequence folder.
                            leafHistoryLookup.Add($"{parentDirName}|{folderName}|{leaf.LeafId}", (submissionUnit.SequenceNumber, sectionDir?.FullName, leaf));
                            break;
                        // A delete only removes the referenced entry. The deleting leaf itself is
                        // never stored.
                        case "delete":
                            if (!GetDataFromModifiedFilePath(leaf.ModifiedFile, out leafId, out applicationFolder, out sequenceNumber))
                                continue;
                            leafHistoryLookup.Remove($"{applicationFolder ?? parentDirName}|{sequenceNumber}|{leafId}");
                            break;
                        default:
                            leafHistoryLookup.Add($"{parentDirName}|{folderName}|{leaf.LeafId}", (submissionUnit.SequenceNumber, sectionDir?.FullName, leaf));
                            break;
                    }
                }

                foreach (var cou in submissionUnit.ContextOfUses)
                {
                    // Handle replace element of cou
                    foreach (var replace in cou.Replaces)
                    {
                        // Replaces run before the context of use itself is handled. A replace
                        // without an extension drops the earlier context of use by its root ID,
                        // while one with an extension removes a leaf entry, but only if forward
                        // compatibility is allowed and the legacy reference resolves.
                        if (string.IsNullOrEmpty(replace.ReplaceIdExtension))
                        {
                            if (!string.IsNullOrEmpty(replace.ReplaceIdRoot))
                                couLookup.Remove(replace.ReplaceIdRoot);
                        }
                        else if (fcAllowed && submissionCache.GetDataFromLegacyReference(replace.ReplaceIdExtension, submissionUnit.Path, out var replaceLeafId, out var replaceApplicationFolder, out _, out _, out _, out var replaceSequence, out _, out _))
                        {
                            // For forward compatibility check legacy reference
                            leafHistoryLookup.Remove($"{replaceApplicationFolder}|{replaceSequence}|{replaceLeafId}");
                        }
                    }

                    if (cou.IsSuspended)
                    {
                        // Suspend element found
                        if (string.IsNullOrEmpty(cou.IdExtension))
                        {
                            if (!string.IsNullOrEmpty(cou.IdRoot))
                                couLookup.Remove(cou.IdRoot);
                        }
                        else
                        {
                            // For forward compatibility check legacy reference
                            if (fcAllowed && submissionCache.GetDataFromLegacyReference(cou.IdExtension, submissionUnit.Path, out var couLeafId, out var couApplicationFolder, out _, out _, out _, out var couSequence, out _, out _))
                            {
                                leafHistoryLookup.Remove($"{couApplicationFolder}|{couSequence}|{couLeafId}");
                            }
                        }
                    }
                    else
                    {
                        // Contexts of use from the current unit are never added, though they can
                        // still remove entries through replace or suspend. The first occurrence of
                        // a root ID is kept, and later units with the same root are ignored unless
                        // a replace removed it first.
                        if (submissionCache.CurrentSubmissionUnit.SequenceNumber != submissionUnit.SequenceNumber && !string.IsNullOrEmpty(cou.IdRoot) && !couLookup.ContainsKey(cou.IdRoot))
                            couLookup.Add(cou.IdRoot, (submissionUnit.SequenceNumber, Path.GetDirectoryName(submissionUnit.Path)!, cou));
                    }
                }
            }

            contextOfUseLookup = [];
            // Only active contexts of use are indexed. The first keyword whose database entry has
            // code ich_keyword_type_8 sets the key, and break then stops the search, so each
            // context of use appears at most once.
            foreach (var (sequenceNumber, sectionDir, cou) in couLookup.Values.Where((couElement) => couElement.Item3.IsActive))
            {
                foreach (var keyword in cou.Keywords)
                {
                    var keywordFromDb = submissionCache.GetKeyword(keyword.CodeSystem, keyword.Code);
                    if (keywordFromDb?.Code == "ich_keyword_type_8")
                    {
                        var coulookupKey = new CurrentViewLookupKey(cou.Code, keywordFromDb.ValueDisplayNameValue, useDisplayNameAsIdentifier, useLowercase);
                        if (!contextOfUseLookup.ContainsKey(coulookupKey))
                            contextOfUseLookup[coulookupKey] = [];
                        contextOfUseLookup[coulookupKey].Add((sequenceNumber, sectionDir, cou, keywordFromDb));
                        break;
                    }
                }
            }

            leafLookup = [];
            // A leaf contributes one entry per ich_keyword_type_8 keyword, each carrying that
            // keyword's group ID, so one leaf can appear under several keys.
            foreach (var (sequenceNumber, folderPath, leaf) in leafHistoryLookup.Values.Where((leafElement) => leafElement.Item3.Operation != "delete"))
            {
                foreach (var keyword in leaf.Keywords)
                {
                    if (keyword.KeywordType != "ich_keyword_type_8")
                        continue;

                    var lookupKey = new CurrentViewLookupKey(leaf.Section, keyword.Value, useDisplayNameAsIdentifier, useLowercase);
                    if (!leafLookup.ContainsKey(lookupKey))
                        leafLookup[lookupKey] = [];
                    leafLookup[lookupKey].Add((sequenceNumber, folderPath, leaf, keyword.GroupId));
                }
            }
        }

        /// <summary>
        /// If several keywords fall under the document-type code-system prefix, the last one seen
        /// sets documentType. The study keyword is left out, matched by both value code and code
        /// system.
        /// </summary>
        private static XElement GetKeywords(IEnumerable<ContextOfUseKeyword> keywords, Keyword studyKeyword, out string? documentType)
        {
            var keywordsElement = new XElement("keywords");
            documentType = null;
            foreach (var keyword in keywords)
            {
                if (keyword.CodeSystem.StartsWith("2.16.840.1.113883.3.989.2.2.1.3"))
                {
                    // don't add document_type as a keyword element
                    documentType = keyword.Code;
                    continue;
                }
                if (keyword.Code == studyKeyword.ValueCode && keyword.CodeSystem == studyKeyword.ValueCodeSystem)
                    continue;

                keywordsElement.Add(new XElement("keyword",
                    new XElement("code", keyword.Code),
                    new XElement("codeSystem", keyword.CodeSystem)));
            }
            return keywordsElement;
        }

        /// <summary>
        /// The study keyword is left out by display value, ignoring case when useLowercase is set.
        /// A sender-defined keyword writes its KeywordType as the code, and any other keyword
        /// writes its Type.
        /// </summary>
        private static XElement GetKeywords(IEnumerable<LeafKeyword> keywords, Keyword studyKeyword, out string? documentType, bool useLowercase)
        {
            var keywordsElement = new XElement("keywords");
            documentType = null;
            foreach (var keyword in keywords)
            {
                if (keyword.Type?.StartsWith("ich_document_type_") ?? false)
                {
                    // don't add document_type as a keyword element
                    documentType = keyword.Type;
                    continue;
                }
                if (useLowercase)
                {
                    if (keyword.Value?.Equals(studyKeyword.ValueDisplayNameValue, StringComparison.OrdinalIgnoreCase) ?? false)
                        continue;
                }
                else if (keyword.Value == studyKeyword.ValueDisplayNameValue)
                    continue;

                keywordsElement.Add(new XElement("keyword",
                    new XElement("code", keyword.IsSenderDefined() ? keyword.KeywordType : keyword.Type),
                    new XElement("displayName", keyword.Value)));
            }
            return keywordsElement;
        }

        /// <summary>
        /// An empty list allows every path. Otherwise the extension is compared without its dot, so
        /// "report.pdf" is checked as "pdf", and a path with no extension is rejected. Case
        /// handling depends on the collection passed in.
        /// </summary>
        private static bool IsFileTypeAllowed(string? path, ICollection<string> allowedFileTypes)
        {
            if (!allowedFileTypes.Any()) return true;

            var extension = Path.GetExtension(path);
            if (string.IsNullOrEmpty(extension)) return false;

            return allowedFileTypes.Contains(extension.Remove(0, 1));
        }

        /// <summary>
        /// A document takes precedence over a leaf, and the document path expects contextOfUse to
        /// be non-null. For a leaf, keywords come from contextOfUse when one is given. Otherwise
        /// they come from the leaf's keyword group with the given ID, or from an empty list if that
        /// group is missing.
        /// </summary>
        internal static XElement? CreateStudyElement(string? documentBasePath, Document? document, string sequence, ContextOfUse? contextOfUse, Leaf? leaf, Keyword studyKeyword, bool addCouId, ICollection<string> allowedFileTypes, bool useLowercase, int leafKeywordsGroupId = 0)
        {
            if (document == null && leaf == null)
                return null;

            // Filter unwanted file types
            if (!IsFileTypeAllowed(document?.DocumentTextReferenceValue ?? leaf?.DocumentPath, allowedFileTypes))
                return null;

            string leafId, documentPath;
            XElement? keywordsElement;
            string? documentType;
            if (document != null)
            {
                keywordsElement = GetKeywords(contextOfUse!.Keywords, studyKeyword, out documentType);
                leafId = document.IdRoot!;
                documentPath = document.DocumentTextReferenceValue!;
            }
            else
            {
                keywordsElement = contextOfUse == null ? GetKeywords(leaf!.KeywordGroups.TryGetValue(leafKeywordsGroupId, out var keywordGroups) ? keywordGroups : [], studyKeyword, out documentType, useLowercase) : GetKeywords(contextOfUse.Keywords, studyKeyword, out documentType);
                leafId = leaf!.LeafId!;
                documentPath = leaf.DocumentPath!;
            }

            // The path is left empty when either part is missing. Otherwise it is resolved to an
            // absolute path relative to documentBasePath.
            var path = string.IsNullOrEmpty(documentBasePath) || string.IsNullOrEmpty(documentPath) ? string.Empty : Path.GetFullPath(Path.Combine(documentBasePath, documentPath));
            // LINQ to XML ignores null child content, so cou_id is omitted unless addCouId is set
            // and a context of use is present.
            return new XElement("document",
                new XElement("id", leafId),
                addCouId && contextOfUse != null ? new XElement("cou_id", contextOfUse.IdRoot) : null,
                new XElement("path", path),
                new XElement("filename", Path.GetFileName(documentPath)),
                new XElement("sequence", sequence),
                new XElement("type", documentType),
                keywordsElement
            );
        }

        /// <summary>
        /// The search covers all descendants of xResult, and the three values are quoted with
        /// single quotes inside the XPath expression.
        /// </summary>
        internal static bool TryGetStudy(XElement xResult, ContextOfUse contextOfUse, Keyword keyword, out XElement? existingStudy)
        {
            existingStudy = xResult.XPathSelectElement($"//study[section/text()='{contextOfUse.Code}' and code/text()='{keyword.ValueCode}' and code_system/text()='{keyword.ValueCodeSystem}']");
            return existingStudy != null;
        }

        /// <summary>
        /// The element names here are the ones TryGetStudy queries, so once a container is added to
        /// the result, later lookups for the same section, code and code system find it.
        /// </summary>
        internal static XElement CreateStudyContainer(ContextOfUse contextOfUse, Keyword keyword, CurrentViewLookupKey lookupKey)
        {
            return new XElement("study",
                new XElement("section", contextOfUse.Code),
                new XElement("code", keyword.ValueCode),
                new XElement("code_system", keyword.ValueCodeSystem),
                new XElement("display_name", keyword.ValueDisplayNameValue),
                new XElement("study_id", lookupKey.StudyId),
                new XElement("study_title", lookupKey.Title));
        }
    }
}
