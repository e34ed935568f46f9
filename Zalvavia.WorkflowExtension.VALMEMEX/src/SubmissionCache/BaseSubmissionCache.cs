/*
 * Keeps the submission units of one application, sorted by sequence, together with a merged view
 * (CurrentView). It answers lookups of documents, contexts of use, keywords, leaves and contacts
 * against these. Scope setup, persistence and single-unit queries are abstract, and the current
 * unit can only be set through the protected setter, so each member that reads
 * CurrentSubmissionUnit throws until one is set. The protected helpers work out which earlier or
 * following sequence numbers are needed. They then scan the application folder, an alternative
 * root and sibling folders of a secondary unit for submissionunit.xml or index.xml files, and load
 * the units still missing. Legacy references of the form '...#leafId' are parsed into application,
 * sequence and section, then checked against files on disk and a code-to-folder-prefix table read
 * from a US controlled-vocabulary XML file.
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Xml;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache.Models;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache;

public abstract class BaseSubmissionCache : ISubmissionCache, IDisposable
{
    #region Protected Fields

    protected readonly ISubmissionCacheConfiguration SubmissionCacheConfiguration;
    protected readonly IWorkflowEngine Engine;
    protected readonly ILogger<BaseSubmissionCache> Logger;

    #endregion Protected Fields

    #region Constructors

    /// <summary>
    /// Starts with an empty unit array and a freshly constructed SubmissionUnit as the view, while
    /// the current unit stays null, so reading CurrentSubmissionUnit throws until a unit is set.
    /// </summary>
    protected BaseSubmissionCache(ISubmissionCacheConfiguration submissionCacheConfiguration, IWorkflowEngine engine, ILogger<BaseSubmissionCache> logger)
    {
        SubmissionCacheConfiguration = submissionCacheConfiguration;
        Engine = engine;
        Logger = logger;
        SubmissionUnits = [];
        CurrentView = new SubmissionUnit();
    }

    #endregion Constructors

    #region Public Properties

    public SubmissionUnit CurrentSubmissionUnit
    {
        // Reading before a unit is set throws InvalidOperationException. Its message joins the
        // localized scope-not-set text with ' / ' and the message of SetApplicationScopeException;
        // when that is null, string.Join treats it as empty, so the message ends in ' / '.
        get => _currentSubmissionUnit ?? throw new InvalidOperationException(string.Join(" / ", Engine.Localization.Get("i18n_txt_rpt_application_scope_not_set"), SetApplicationScopeException?.Message));
        protected set => _currentSubmissionUnit = value;
    }

    #endregion Public Properties

    #region Public Methods

    /// <summary>
    /// Only clears the current unit; SubmissionUnits and CurrentView keep their data, but every
    /// read of CurrentSubmissionUnit throws again until a new unit is set.
    /// </summary>
    public void ResetCurrentSubmissionUnit()
    {
        _currentSubmissionUnit = null;
    }

    /// <summary>
    /// Returns the first context of use in the view that has a replace entry whose ReplaceIdRoot
    /// equals the given id, or null; the match is exact and case-sensitive.
    /// </summary>
    public ContextOfUse? GetContextOfUseReplacement(string replacedCouId)
    {
        return CurrentView.ContextOfUses.FirstOrDefault(cou => cou.Replaces.Any(r => r.ReplaceIdRoot == replacedCouId));
    }

    public ContextOfUse[] GetContextOfUses()
    {
        return CurrentView.ContextOfUses.ToArray();
    }

    public Keyword? GetKeyword(string valueCodeSystem, string valueCode)
    {
        // Exact, case-sensitive match on both code system and code; the first match in view order
        // wins.
        return CurrentView.Keywords.FirstOrDefault(keyword => keyword.ValueCodeSystem == valueCodeSystem && keyword.ValueCode == valueCode);
    }

    /// <summary>
    /// The current unit's keywords are searched before the view, so a keyword in the unit being
    /// processed shadows an earlier one with the same code system and code; throws when no current
    /// unit is set.
    /// </summary>
    public Keyword? GetKeywordFromCurrentSubmissionUnitOrDatabase(string codeSystem, string code)
    {
        return CurrentSubmissionUnit.Keywords.FirstOrDefault(kw => kw.ValueCodeSystem == codeSystem && kw.ValueCode == code) ?? GetKeyword(codeSystem, code);
    }

    public Keyword[] GetKeywords(string valueCodeSystem)
    {
        // Exact match on the code system; order follows the view, and an empty array is returned
        // when nothing matches.
        return CurrentView.Keywords.Where(keyword => keyword.ValueCodeSystem == valueCodeSystem).ToArray();
    }

    public Document? GetDocumentFromApplicationScope(string id)
    {
        // Searches only CurrentView by exact IdRoot, unlike the abstract GetDocument.
        return CurrentView.Documents.FirstOrDefault(document => document.IdRoot == id);
    }

    /// <summary>
    /// Resolves what a context of use points at. When forward compatibility is allowed and the
    /// context of use has a DocumentReferenceIdExtension, the legacy leaf path is used and document
    /// is left as passed. Otherwise a document passed in is kept and submissionUnit stays the
    /// current unit; only a null document is looked up by DocumentReferenceIdRoot. On true,
    /// submissionUnit can still be null if GetSubmissionUnit finds nothing.
    /// </summary>
    public bool GetDocumentOrLeaf(ISubmissionCacheConfiguration submissionCacheConfiguration, ContextOfUse contextOfUse, ref Document? document, out Leaf? leaf, out SubmissionUnit? submissionUnit)
    {
        leaf = null;
        submissionUnit = CurrentSubmissionUnit;

        if (submissionCacheConfiguration.IsForwardCompatibilityAllowed(submissionUnit) && !string.IsNullOrEmpty(contextOfUse.DocumentReferenceIdExtension))
        {
            if (!IsReferencedLeafFound(contextOfUse.DocumentReferenceIdExtension, out leaf))
            {
                return false;
            }

            // leaf is non-null here, because IsReferencedLeafFound returns true only when its
            // lookup produced a leaf.
            submissionUnit = GetSubmissionUnit(leaf.SubmissionUnitIdFk);
        }
        else if (document == null)
        {
            if (contextOfUse.DocumentReferenceIdRoot == null)
            {
                return false;
            }

            document = GetDocument(contextOfUse.DocumentReferenceIdRoot);
            if (document == null)
            {
                return false;
            }

            submissionUnit = GetSubmissionUnit(document.SubmissionUnitIdFk);
        }

        return true;
    }

    /// <summary>
    /// Parses the legacy reference against the current unit's path, then looks the leaf up. With an
    /// application id root only the loaded units are searched. Without one, a file must exist first
    /// in the sequence folder F: F/index.xml for the 'ich' section, or F/m1/&lt;first two
    /// letters&gt;/&lt;section&gt;.xml otherwise, e.g. 'eu-regional' needs F/m1/eu/eu-regional.xml.
    /// </summary>
    public bool IsReferencedLeafFound(string couReplaceReplaceIdExtension, out Leaf? leaf)
    {
        leaf = null;
        if (!GetDataFromLegacyReference(couReplaceReplaceIdExtension, CurrentSubmissionUnit.Path, out var leafId, out _, out var applicationType, out var applicationNumber, out var applicationIdRoot, out var sequence, out var section, out var indexXmlPath))
        {
            return false;
        }

        // Exact, case-sensitive compare: only the literal 'ich' passes true to the section-group
        // check, and any other section passes false.
        var shouldBeInIchSection = section.Equals("ich");

        if (!string.IsNullOrEmpty(applicationIdRoot))
        {
            leaf = GetLeafByApplicationIdRoot(applicationIdRoot, sequence, leafId, shouldBeInIchSection);
            return leaf != null;
        }

        // indexXmlPath is the sequence folder built by GetDataFromLegacyReference, so this is
        // <root>/<application folder>/<sequence>/index.xml, the path GetLeaf receives.
        var applicationIndexXmlPath = Path.Combine(indexXmlPath, "index.xml");
        if (shouldBeInIchSection)
        {
            if (!File.Exists(applicationIndexXmlPath))
            {
                return false;
            }
        }
        else if (!File.Exists(Path.Combine(indexXmlPath, "m1", section[..2], section + ".xml")))
        {
            return false;
        }

        leaf = GetLeaf(applicationNumber, applicationType, sequence, leafId, shouldBeInIchSection, applicationIndexXmlPath);
        return leaf != null;
    }

    /// <summary>
    /// Reports whether a legacy leaf was already deleted or replaced, and by what. In delete mode a
    /// leaf whose own operation is 'delete' (any case) is its own problem. Next, it searches for a
    /// context of use that points at the leaf, through its id extension in delete mode or through a
    /// replace entry otherwise. Last, it searches for a legacy leaf whose ModifiedFile targets the
    /// same leaf id in the same sequence. The first hit fills both out values; with none, both are
    /// null and the result is false.
    /// </summary>
    public bool IsLeafAlreadyModified(Leaf leaf, ContextOfUse[] legacyRelevantContextOfUses, Leaf[] legacyRelevantLeaves, out SubmissionUnit? problemSubmissionUnit, out string? problemId, bool checkDeleteNotReplaceOperation)
    {
        var submissionUnit = GetSubmissionUnit(leaf.SubmissionUnitIdFk);

        if (checkDeleteNotReplaceOperation)
        {
            if (leaf.Operation?.Equals("delete", StringComparison.InvariantCultureIgnoreCase) ?? false)
            {
                problemSubmissionUnit = submissionUnit;
                problemId = leaf.LeafId;
                return true;
            }
        }

        // A null section, or one starting with 'ich' in any case, maps to 'ich'; otherwise the
        // first two characters plus '-regional' are used, e.g. 'us-xyz' gives 'us-regional'.
        var section = leaf.Section?.StartsWith("ich", StringComparison.InvariantCultureIgnoreCase) ?? true ? "ich" : leaf.Section[..2] + "-regional";
        // Example: sequence '0002', application extension '123456', leaf 'L1' in section
        // 'eu-regional' give the relative ending '0002.eu-regional#L1' and the full ending
        // '123456.0002.eu-regional#L1'. A null unit leaves those parts empty, e.g. '.ich#L1'.
        var relativeExtensionEnding = $"{submissionUnit?.SequenceNumber}.{section}#{leaf.LeafId}";
        var fullExtensionEnding = $"{submissionUnit?.ApplicationIdExtension}.{relativeExtensionEnding}";

        ContextOfUse? relevantCou;
        if (checkDeleteNotReplaceOperation)
        {
            // The full form is matched as a suffix, so anything before the application extension
            // is accepted, while the relative form must equal the whole id extension. The suffix
            // pass runs over all candidates first, so a suffix match wins over an exact match
            // earlier in the array.
            relevantCou = legacyRelevantContextOfUses.FirstOrDefault(c => c.IdExtension.EndsWith(fullExtensionEnding, StringComparison.InvariantCultureIgnoreCase)) ??
                          legacyRelevantContextOfUses.FirstOrDefault(c => c.IdExtension.Equals(relativeExtensionEnding, StringComparison.InvariantCultureIgnoreCase));
        }
        else
        {
            // Same two passes, applied to the replace entries' id extensions; entries without an
            // id extension never match.
            relevantCou = legacyRelevantContextOfUses.FirstOrDefault(c => c.Replaces.Any(r => r.ReplaceIdExtension?.EndsWith(fullExtensionEnding, StringComparison.InvariantCultureIgnoreCase) ?? false)) ??
                          legacyRelevantContextOfUses.FirstOrDefault(c => c.Replaces.Any(r => r.ReplaceIdExtension?.Equals(relativeExtensionEnding, StringComparison.InvariantCultureIgnoreCase) ?? false));
        }

        if (relevantCou != null)
        {
            problemSubmissionUnit = GetSubmissionUnit(relevantCou.SubmissionUnitIdFk);
            problemId = relevantCou.IdRoot;
            return true;
        }

        // ModifiedFile must end with '.xml#<leaf id>' in any case; the sequence it points into is
        // narrowed below.
        var relevantLeaves = legacyRelevantLeaves
                             .Where(l => l.ModifiedFile?.EndsWith(".xml#" + leaf.LeafId, StringComparison.InvariantCultureIgnoreCase) ?? false)
                             .ToList();

        Leaf? problemLeaf = null;

        // First try exact path matching for US legacy versions
        if (submissionUnit?.Region == "US")
        {
            // The folder name is the old type prefix from the CV mapping plus the application
            // extension, so a leaf path containing '/<prefix><extension>/<sequence>/' is the exact
            // match.
            var applicationFolder = GetApplicationTypeMappingNewToOld()[submissionUnit.ApplicationCode] + submissionUnit.ApplicationIdExtension;
            problemLeaf = relevantLeaves.FirstOrDefault(l => l.ModifiedFile?.Contains($"/{applicationFolder}/{submissionUnit.SequenceNumber}/") ?? false);
        }

        // If not found, try the ../ pattern
        problemLeaf ??= relevantLeaves.FirstOrDefault(l => l.ModifiedFile?.Contains("../" + submissionUnit?.SequenceNumber + "/") ?? false);

        if (problemLeaf != null)
        {
            problemSubmissionUnit = GetSubmissionUnit(problemLeaf.SubmissionUnitIdFk);
            problemId = problemLeaf.LeafId;
            return true;
        }

        problemSubmissionUnit = null;
        problemId = null;
        return false;
    }

    /// <summary>
    /// Builds a combined unit from the view and the current unit with the two-argument
    /// SubmissionUnit constructor. It keeps contacts whose StatusCode is exactly 'active'
    /// (case-sensitive) and throws when no current unit is set.
    /// </summary>
    public Contact[] GetActiveContacts()
    {
        var view = new SubmissionUnit(CurrentView, CurrentSubmissionUnit);
        return view.Contacts.Where(contact => contact.StatusCode == "active").ToArray();
    }

    /// <summary>
    /// Takes the first loaded unit whose SequenceNumber string equals sequenceNumber exactly, so
    /// '3' and '0003' differ. It then takes the first leaf there with the leaf id and a matching
    /// section group, and returns null when either lookup fails.
    /// </summary>
    public virtual Leaf? GetLeaf(string? applicationNumber, string? applicationType, string? sequenceNumber, string leafId, bool shouldBeInIchSection, string indexXmlPath)
    {
        var submissionUnit = SubmissionUnits.FirstOrDefault(s => s.SequenceNumber == sequenceNumber);

        if (submissionUnit == null)
        {
            return null;
        }

        return submissionUnit.Leafs.FirstOrDefault(leaf => leaf.LeafId == leafId && leaf.CheckSectionGroup(shouldBeInIchSection));
    }

    public virtual Leaf? GetLeafByApplicationIdRoot(string applicationIdRoot, string? sequenceNumber, string leafId, bool shouldBeInIchSection)
    {
        // Same as GetLeaf, but the unit must also carry the given ApplicationIdRoot.
        var submissionUnit = SubmissionUnits.FirstOrDefault(s => s.ApplicationIdRoot == applicationIdRoot && s.SequenceNumber == sequenceNumber);

        if (submissionUnit == null)
        {
            return null;
        }

        return submissionUnit.Leafs.FirstOrDefault(leaf => leaf.LeafId == leafId && leaf.CheckSectionGroup(shouldBeInIchSection));
    }

    public Leaf[] GetLeafs()
    {
        return CurrentView.Leafs.ToArray();
    }

    #endregion Public Methods

    #region Public Abstract Methods

    public abstract void SetApplicationScope(string? overwriteSequenceBasedOn, bool isStagingContext, bool enforceAlternativePath, SubmissionUnit? currentSubmissionUnit, string applicationFolder, string? alternativeRootPath, string submissionRootId, string? legacyRegulatoryActivityReference, Dictionary<int, string>? validSequences = null);

    public abstract void DeleteSubmissionUnitTemplate(SubmissionUnit submissionUnitTemplateToDelete, IEnumerable<PropertyInfo> propertiesToUse);

    public abstract void PersistCurrentSubmissionUnit();

    public abstract SubmissionUnit? GetSubmissionUnit(long id);

    public abstract SubmissionUnit? GetSubmissionUnitWithSameSubmissionUnitIdRoot(bool useGlobalScope);

    public abstract SubmissionUnit? GetSubmissionUnitWithSameSubmissionIdRoot();

    public abstract SubmissionUnit? GetSubmissionUnitByApplicationIdRoot();

    public abstract SubmissionUnit? GetSubmissionUnitBySubmissionIdExtension(string submissionIdExtension);

    public abstract SubmissionUnit? GetSameSequenceSubmissionUnit();

    public abstract SubmissionUnit[] GetSubmissionUnits(string? regulatoryActivityId = null, string? legacyRegulatoryActivityId = null, bool includeFollowingSequences = false);

    public abstract ContextOfUse? GetContextOfUse(string id, bool useGlobalScope = false);

    public abstract Document? GetDocument(string id, bool ignoreOtherRegions = false);

    /// <summary>
    /// Every version of the document in the loaded units, in sequence order. All loaded units
    /// are read with the current unit's region, so ignoreOtherRegions only matters for units of
    /// another region.
    /// </summary>
    public virtual Document[] GetDocuments(string documentId, bool includeUpdates = true, bool ignoreOtherRegions = false)
    {
        // CurrentSubmissionUnit is read only when ignoreOtherRegions is true, because ||
        // short-circuits; with the default false this works even when no current unit is set.
        return SubmissionUnits.Where(s => !ignoreOtherRegions || s.Region == CurrentSubmissionUnit.Region)
                              .SelectMany(s => s.Documents)
                              .Where(d => d.IdRoot == documentId && (includeUpdates || !d.IsUpdate))
                              .ToArray();
    }

    public abstract void Dispose();

    #endregion Public Abstract Methods

    #region Private Fields

    /// <summary>
    /// Backing field for CurrentSubmissionUnit; null means no scope, which makes the getter throw.
    /// </summary>
    private SubmissionUnit? _currentSubmissionUnit;

    #endregion Private Fields

    #region Protected Fields

    protected SubmissionUnit[] SubmissionUnits; // All submission units (sorted by sequence)
    protected SubmissionUnit CurrentView; // View containing all applicable data (sorted by sequence)
    /// <summary>
    /// When set, its message is appended to the error thrown by the CurrentSubmissionUnit getter.
    /// </summary>
    protected Exception? SetApplicationScopeException;
    protected RegionSettings? CurrentRegionSettings;
    protected string? ApplicationFolder;
    protected string? AlternativeRootPath;
    /// <summary>
    /// When true, AlternativeRootPath is searched before ApplicationFolder.
    /// </summary>
    protected bool EnforceAlternativePath;
    protected string? SubmissionRootId;
    protected string? LegacyRegulatoryActivityReference;
    /// <summary>
    /// Sequence number of the current unit, used as the bound for the earlier-than and later-than
    /// checks below.
    /// </summary>
    protected int SequenceNumberInt;
    /// <summary>
    /// Maps a sequence number to a path of the form &lt;folder&gt;/&lt;sequence folder&gt;,
    /// resolved against the parent of ApplicationFolder. Entries with an empty path are not
    /// searched; null means every number below the current one is valid.
    /// </summary>
    protected Dictionary<int, string>? ValidSequences;
    /// <summary>
    /// Cache for GetApplicationTypeMappingNewToOld, filled on the first call and kept even when
    /// empty.
    /// </summary>
    private Dictionary<string, string>? _applicationTypeMapping;
    #endregion Protected Fields

    #region Protected Methods

    // Since we get everything from a relevant lowest sequence for the requested submission scope regulatory activity,
    // we only have to load earlier sequences, to check if the data is already there.
    protected HashSet<int> GetSequencesToLoad()
    {
        // With ValidSequences, only its keys below the current number are taken; without it, every
        // number from 0 upward, e.g. SequenceNumberInt 4 gives 0, 1, 2 and 3. The result is a
        // HashSet, which does not guarantee an enumeration order.
        return (ValidSequences?.Keys.Where(s => s < SequenceNumberInt) ?? Enumerable.Range(0, SequenceNumberInt)).OrderByDescending(s => s).ToHashSet();
    }

    protected HashSet<int> GetFollowingSequencesToLoad()
    {
        // Stays null without ValidSequences; that null makes the check below fall back to 'greater
        // than the current number'.
        var validSequences = ValidSequences?.Keys.Where(s => s > SequenceNumberInt).OrderBy(s => s).ToList();

        var followingSequences = new HashSet<int>();

        // Each search root is paired with an offset added to its folder numbers; regular roots use
        // 0.
        var pathsAndAddEachValue = GetAdjustedPaths(CurrentSubmissionUnit.IsPrimary)
                                   .Select(path => (Path: path, AdditionalNumberToAddPerValue: 0))
                                   .ToList();

        // A secondary unit can carry a sequence number that differs from the folder it sits in, so
        // folders inside ApplicationFolder are shifted by the difference. Example: current unit in
        // folder 0003 with SequenceNumberInt 5 gives offset 2, so folder 0004 counts as sequence
        // 6.
        if (!CurrentSubmissionUnit.IsPrimary && GetSequenceNumberFromPath(CurrentSubmissionUnit.Path, out var sequenceFolderNameInt))
        {
            var sequenceOffset = SequenceNumberInt - sequenceFolderNameInt;

            pathsAndAddEachValue.Add((ApplicationFolder!, sequenceOffset));
        }

        foreach (var (path, additionalNumberToAddPerValue) in pathsAndAddEachValue)
        {
            if (Directory.Exists(path))
            {
                foreach (var directory in Directory.GetDirectories(path))
                {
                    // Only folders whose name parses as an integer count, e.g. '0004' gives 4;
                    // other folders are ignored.
                    if (int.TryParse(Path.GetFileName(directory), out var folderNumber))
                    {
                        var sequenceNumber = folderNumber + additionalNumberToAddPerValue;

                        // validSequences holds only keys above the current number, so both
                        // branches accept only following sequences.
                        if (validSequences?.Contains(sequenceNumber) ?? sequenceNumber > SequenceNumberInt)
                        {
                            followingSequences.Add(sequenceNumber);
                        }
                    }
                }
            }
        }

        return followingSequences.OrderBy(s => s).ToHashSet();
    }

    protected void CheckStillMissingSequences(List<SubmissionUnit> relevantSubmissionUnits)
    {
        // Sequence 0 is appended to the loaded numbers, so a missing sequence 0 never warns.
        // Example: to load {0, 1, 2, 3} with {1} loaded leaves 2 and 3, logged as '2, 3'.
        var missingSequencesInView = GetSequencesToLoad().Except(relevantSubmissionUnits.Select(s => s.SequenceNumberInt).Append(0)).ToArray();
        if (missingSequencesInView.Length > 0)
        {
            Logger.LogWarning("Unable to find submission unit(s) for previous sequence(s) '{missingSequencesRanges}'.", IntegerListToRangeString(missingSequencesInView));
        }
    }

    protected SubmissionUnit[] FilterSubmissionUnitsRelevantForRegulatoryActivity(List<SubmissionUnit> submissionUnits, List<SubmissionUnit> followingSubmissionUnits, string? regulatoryActivityId, string? legacyRegulatoryActivityId)
    {
        // With neither id set nothing is filtered, and followingSubmissionUnits is not included in
        // the result.
        if (regulatoryActivityId == null && legacyRegulatoryActivityId == null)
        {
            return submissionUnits.ToArray();
        }

        var relevantSubmissionUnits = new List<SubmissionUnit>();
        // Walks from the highest sequence down, so the first matching unit can supply the legacy
        // activity reference used to match the earlier ones.
        foreach (var submissionUnit in submissionUnits.OrderByDescending(submissionUnit => submissionUnit.SequenceNumberInt))
        {
            if (RelevantForRegulatoryActivity(submissionUnit, regulatoryActivityId, legacyRegulatoryActivityId))
            {
                relevantSubmissionUnits.Add(submissionUnit);

                // Assigned only while still null; if the configuration returns null, the next
                // matching unit gets another try.
                legacyRegulatoryActivityId ??= SubmissionCacheConfiguration.GetLegacyRegulatoryActivityReference(submissionUnit);
            }
        }

        // Following units are matched on regulatoryActivityId alone; the legacy reference is not
        // used for them.
        relevantSubmissionUnits.AddRange(followingSubmissionUnits.Where(submissionUnit => RelevantForRegulatoryActivity(submissionUnit, regulatoryActivityId, null)));

        // Returned in ascending sequence order whatever the input order.
        return relevantSubmissionUnits.OrderBy(submissionUnit => submissionUnit.SequenceNumberInt).ToArray();
    }

    /// <summary>
    /// True when the unit's SubmissionIdRoot equals the activity id or the legacy id, or when the
    /// configuration's legacy reference for the unit equals the legacy id; a null id never matches.
    /// </summary>
    private bool RelevantForRegulatoryActivity(SubmissionUnit submissionUnit, string? regulatoryActivityId, string? legacyRegulatoryActivityId)
    {
        if (regulatoryActivityId != null && regulatoryActivityId == submissionUnit.SubmissionIdRoot)
        {
            return true;
        }

        if (legacyRegulatoryActivityId != null)
        {
            if (legacyRegulatoryActivityId == submissionUnit.SubmissionIdRoot)
            {
                return true;
            }

            if (legacyRegulatoryActivityId == SubmissionCacheConfiguration.GetLegacyRegulatoryActivityReference(submissionUnit))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Reads the name of the folder holding the file, e.g. '.../0003/submissionunit.xml' gives 3;
    /// logs a warning and returns false when that name is not an integer.
    /// </summary>
    private bool GetSequenceNumberFromPath(string xmlPath, out int sequenceFolderNameInt)
    {
        if (int.TryParse(Path.GetFileName(Path.GetDirectoryName(xmlPath)), out sequenceFolderNameInt))
        {
            return true;
        }

        Logger.LogWarning("Unable to get folder sequence number of current submission unit '{xmlPath}'.", xmlPath);
        return false;
    }

    /// <summary>
    /// Without getFollowingPath, returns every number below the folder number, e.g. folder 0003
    /// gives 0, 1 and 2. With it, returns the integer-named subfolders of that path above the
    /// folder number. An unreadable folder number gives an empty set.
    /// </summary>
    private HashSet<int> GetSequenceNumbersToProcess(string xmlPath, string? getFollowingPath)
    {
        if (!GetSequenceNumberFromPath(xmlPath, out var sequenceFolderNameInt))
        {
            return new HashSet<int>();
        }

        if (string.IsNullOrEmpty(getFollowingPath))
        {
            return Enumerable.Range(0, sequenceFolderNameInt).ToHashSet();
        }

        var followingSequences = new List<int>();
        foreach (var directory in Directory.GetDirectories(getFollowingPath))
        {
            if (int.TryParse(Path.GetFileName(directory), out var folderNumber) && folderNumber > sequenceFolderNameInt)
            {
                followingSequences.Add(folderNumber);
            }
        }

        return followingSequences.ToHashSet();
    }

    // A fast way to check with an existing object or directory
    protected static bool SubmissionUnitOrIndexXmlPathExist(int currentSequenceNumber, string rootPath, out string currentSubmissionUnitPath)
    {
        // A non-zero sequence first tries '<root>/<n>/submissionunit.xml' with the plain number,
        // then '<root>/<n as four digits>/index.xml'. For example, 3 tries '3/submissionunit.xml'
        // then '0003/index.xml', while 0 only tries '0000/index.xml'. The out path is the last one
        // tried, also when the result is false.
        if (currentSequenceNumber != 0)
        {
            currentSubmissionUnitPath = Path.Combine(rootPath, currentSequenceNumber.ToString(), "submissionunit.xml");
            if (File.Exists(currentSubmissionUnitPath))
            {
                return true;
            }
        }

        currentSubmissionUnitPath = Path.Combine(rootPath, currentSequenceNumber.ToString("D4"), "index.xml");

        return File.Exists(currentSubmissionUnitPath);
    }

    // Remove all regulatory activities from the list which have sequences relevant for us 
    private void AddSubmissionUnitsFromFolder(ref List<SubmissionUnit> submissionUnits, HashSet<int> sequenceNumbersToProcess, string? rootFolder, ref HashSet<int> missingSequences, bool sequenceShouldMatch = true, bool followingSequencesOnly = false)
    {
        // Numbers collected here are removed from missingSequences at the end and mark what this
        // scan covered.
        var relevantSequences = new List<int>();

        // A missing or null folder leaves both the list and missingSequences unchanged.
        if (!Directory.Exists(rootFolder))
        {
            return;
        }

        // missingSequences is only read during the loop and replaced after it, so enumeration is
        // undisturbed when a caller passes the same set as both arguments.
        foreach (var sequenceNumber in sequenceNumbersToProcess)
        {
            if (SubmissionUnitOrIndexXmlPathExist(sequenceNumber, rootFolder, out var currentSubmissionUnitPath))
            {
                if (sequenceShouldMatch)
                {
                    // With sequenceShouldMatch, the folder number counts as covered as soon as a
                    // file exists, even if the unit is later skipped or fails to load.
                    relevantSequences.Add(sequenceNumber);
                }

                try
                {
                    // Built with the current unit's region settings and application identifiers
                    // plus the file path; a failure here is caught below, and only this sequence
                    // is skipped.
                    var currentSubmissionUnit = new SubmissionUnit(Engine, SubmissionCacheConfiguration.GetRegionSettings(CurrentSubmissionUnit.Region), CurrentSubmissionUnit.ApplicationIdExtension, CurrentSubmissionUnit.ApplicationCode, CurrentSubmissionUnit.ApplicationIdRoot, SubmissionRootId, LegacyRegulatoryActivityReference, currentSubmissionUnitPath);
                    // The first unit loaded while the reference is still null supplies it, and
                    // units built afterwards receive that value.
                    if (LegacyRegulatoryActivityReference == null)
                    {
                        LegacyRegulatoryActivityReference = SubmissionCacheConfiguration.GetLegacyRegulatoryActivityReference(currentSubmissionUnit, SubmissionRootId);
                    }

                    var currentSequence = currentSubmissionUnit.SequenceNumberInt;

                    if (!currentSubmissionUnit.IsPrimary)
                    {
                        // This sequence will be read with the next lower sequence number as primary sequence, because its metadata /mods/metadata/filepath
                        // contains '../<current_sequence>'.
                        relevantSequences.Remove(currentSequence);
                    }

                    if (!followingSequencesOnly && currentSequence >= SequenceNumberInt)
                    {
                        // Ignore sequences after the current sequence
                        continue;
                    }

                    if (followingSequencesOnly && currentSequence <= SequenceNumberInt)
                    {
                        // Ignore sequences before the current sequence
                        continue;
                    }

                    if (!missingSequences.Contains(currentSequence))
                    {
                        // We don't need this submission unit and already have all relevant cache data for it
                        continue;
                    }

                    // Without sequence matching, only a non-primary unit that passed the filters
                    // marks its own sequence as covered. A primary unit adds nothing, and the
                    // ValidSequences caller judges success by the list count instead.
                    if (!sequenceShouldMatch && !currentSubmissionUnit.IsPrimary)
                    {
                        relevantSequences.Add(currentSequence);
                    }

                    // A primary unit is kept only when its own sequence number equals the number
                    // of the folder it was read from; a unit declaring 5 read from folder 0004 is
                    // dropped.
                    if (currentSubmissionUnit.IsPrimary)
                    {
                        if (!GetSequenceNumberFromPath(currentSubmissionUnitPath, out var sequenceFolderNameInt))
                        {
                            continue;
                        }

                        if (currentSequence != sequenceFolderNameInt)
                        {
                            continue;
                        }
                    }

                    // With ValidSequences we can have the same sequence in multiple folders. We consider the most relevant one to be the last one in the list
                    // (i.e. Once first in US1234 and once in US1234/0004 => take US1234/0004 path).
                    var listedAlreadySubmissionUnit = submissionUnits.SingleOrDefault(s => s.SequenceNumber == currentSequence.ToString());
                    // Because a duplicate is removed before the new unit is added, the list holds
                    // at most one unit per sequence string, which keeps SingleOrDefault from
                    // throwing.
                    if (listedAlreadySubmissionUnit != null)
                    {
                        // A listed primary unit is never replaced by a non-primary one; any other
                        // pair is replaced by the unit found later, with a warning naming the
                        // dropped path.
                        if (listedAlreadySubmissionUnit.IsPrimary && !currentSubmissionUnit.IsPrimary)
                        {
                            continue;
                        }

                        // If the sequence is double in the list, we remove the previous one preferably out of the list before the one we found to be more relevant.
                        submissionUnits = submissionUnits.Where(s => s.SequenceNumber != currentSequence.ToString()).ToList();
                        Logger.LogWarning("Overwrite already loaded sequence from '{alreadyLoadedPath}'.", listedAlreadySubmissionUnit.Path);
                    }

                    submissionUnits.Add(currentSubmissionUnit);
                }
                catch (Exception ex)
                {
                    // Any failure while reading or checking this unit is logged, and the loop
                    // continues with the next sequence.
                    Logger.LogWarning(ex, "Unable to get sequence submission unit from '{currentSubmissionUnitPath}'.", currentSubmissionUnitPath);
                }
            }
        }

        // A new set is assigned through ref, which is how callers see what is still missing.
        missingSequences = missingSequences.Except(relevantSequences).ToHashSet();
    }

    /// <summary>
    /// Loads still-missing units in priority order: first the folders named by ValidSequences, then
    /// the adjusted application and alternative roots, and for a secondary current unit finally
    /// ApplicationFolder itself. missingSequences shrinks as units are found, and processedFolders
    /// lists the roots scanned in the last two steps. When nothing is missing, nothing is read.
    /// </summary>
    protected List<SubmissionUnit> GetMissingSubmissionUnitsFromFolders(ref HashSet<int> missingSequences, out List<string> processedFolders, bool followingOnly = false)
    {
        var submissionUnits = new List<SubmissionUnit>();
        processedFolders = new List<string>();
        if (missingSequences.Count == 0)
        {
            return submissionUnits;
        }

        if (ValidSequences != null)
        {
            foreach (var (missingSequence, path) in ValidSequences)
            {
                if (string.IsNullOrEmpty(path))
                {
                    continue;
                }

                // A path 'A1/0004' is split into folder 'A1' under the parent of ApplicationFolder
                // and sequence folder 4; a missing or non-numeric second part gives -1.
                var pathParts = path.Split('\\', '/');
                var alternativeSequence = int.TryParse(pathParts.ElementAtOrDefault(1), out var alternativeSeq) ? alternativeSeq : -1;

                var parentFolder = new DirectoryInfo(ApplicationFolder!).Parent?.FullName ?? string.Empty;
                var alternativeDirectory = Path.Combine(parentFolder, pathParts.ElementAtOrDefault(0) ?? string.Empty);

                var listedSubmissionUnits = submissionUnits.Count;

                AddSubmissionUnitsFromFolder(ref submissionUnits, [alternativeSequence], alternativeDirectory, ref missingSequences, sequenceShouldMatch: false, followingSequencesOnly: followingOnly);
                // Success is judged by list growth, because without sequence matching a primary
                // unit does not mark its sequence as covered; the key removed is the
                // ValidSequences key.
                if (submissionUnits.Count > listedSubmissionUnits)
                {
                    missingSequences.Remove(missingSequence);
                }
            }
        }

        // Roots come from GetAdjustedPaths, so for a secondary current unit these are sibling
        // folders named after the application, not the roots themselves.
        foreach (var path in GetAdjustedPaths(CurrentSubmissionUnit.IsPrimary))
        {
            // The same set is passed as the numbers to scan and as the ref result, which
            // AddSubmissionUnitsFromFolder replaces only after its loop.
            AddSubmissionUnitsFromFolder(ref submissionUnits, missingSequences, path, ref missingSequences, followingSequencesOnly: followingOnly);

            processedFolders.Add(path.TrimEnd(Path.PathSeparator));

            if (missingSequences.Count == 0)
            {
                // All relevant sequences are loaded
                // we can stop the loop here
                break;
            }
        }

        // A secondary unit may keep earlier sequences in its own application folder. The numbers
        // tried come from the folder of the current unit's path, or in following-only mode from
        // the numeric subfolders of ApplicationFolder above it.
        if (!CurrentSubmissionUnit.IsPrimary && missingSequences.Count > 0)
        {
            var currentSubmissionUnitSequenceNumberToProcess = GetSequenceNumbersToProcess(CurrentSubmissionUnit.Path, followingOnly ? ApplicationFolder : null);
            AddSubmissionUnitsFromFolder(ref submissionUnits, currentSubmissionUnitSequenceNumberToProcess, ApplicationFolder, ref missingSequences, sequenceShouldMatch: false, followingSequencesOnly: followingOnly);

            if (ApplicationFolder != null)
            {
                processedFolders.Add(ApplicationFolder.TrimEnd(Path.PathSeparator));
            }
        }

        return submissionUnits.OrderBy(s => s.SequenceNumberInt).ToList();
    }

    protected bool IsSequenceValid(int sequence)
    {
        // Example: with SequenceNumberInt 5 and ValidSequences keys {1, 3}, 3 is valid and 2 is
        // not, and 5 or more never is; without ValidSequences, every number below 5 is valid.
        if (sequence >= SequenceNumberInt)
        {
            return false;
        }

        return ValidSequences?.ContainsKey(sequence) ?? true;
    }

    /// <summary>
    /// Primary units and empty paths come back unchanged. For a secondary unit the result is a
    /// sibling of path: its parent joined with either the mapped type prefix plus the extension or
    /// the plain extension, e.g. '/root/F' gives '/root/&lt;prefix&gt;123456' or '/root/123456'.
    /// Returns null when there is no parent or DirectoryInfo fails.
    /// </summary>
    private string? AdjustPathForChild(string? path, bool isPrimary, bool includeTypeInApplicationFolderName)
    {
        if (isPrimary || string.IsNullOrEmpty(path))
        {
            return path;
        }

        try
        {
            var parentFolder = new DirectoryInfo(path).Parent?.FullName;
            if (string.IsNullOrEmpty(parentFolder))
            {
                return null;
            }

            var applicationIdExtension = CurrentSubmissionUnit.ApplicationIdExtension;
            // The inner call passes the current unit's IsPrimary, so it uses the mapping only when
            // the current unit is secondary; if that fails, the plain extension is kept.
            if (includeTypeInApplicationFolderName && GetApplicationTypeAndNumberFolderName(path, CurrentSubmissionUnit.IsPrimary, CurrentSubmissionUnit.ApplicationCode, CurrentSubmissionUnit.ApplicationIdExtension, out var typeAndNumber))
            {
                applicationIdExtension = typeAndNumber;
            }

            return Path.Combine(parentFolder, applicationIdExtension);
        }
        catch (Exception e)
        {
            Logger.LogWarning(e, "Path '{path}' could not be adjusted for secondary submission.", path);
        }

        return null;
    }

    /// <summary>
    /// For a primary unit this is the name of the path's grandparent folder, e.g.
    /// '/r/A1/0003/submissionunit.xml' gives 'A1'. Otherwise it is the mapped old prefix for the
    /// code, or an empty prefix when the code is null or unmapped, plus the extension. Returns
    /// false when the result is null or empty.
    /// </summary>
    public bool GetApplicationTypeAndNumberFolderName(string? path, bool isPrimary, string? applicationCode, string? applicationIdExtension, out string? applicationFolderName)
    {
        applicationFolderName = null;

        if (string.IsNullOrEmpty(path))
        {
            return false;
        }

        if (isPrimary)
        {
            applicationFolderName = Directory.GetParent(path)?.Parent?.Name;
        }
        else
        {
            var applicationTypeMapping = GetApplicationTypeMappingNewToOld();

            var prefix = applicationCode != null && applicationTypeMapping.TryGetValue(applicationCode, out var value) ? value : string.Empty;
            applicationFolderName = prefix + applicationIdExtension;
        }

        return !string.IsNullOrEmpty(applicationFolderName);
    }

    // Use in a priority upcoming in ApplicationScope as alternative (import) directory.
    // So it should be ordered most important first.
    protected List<string> GetApplicationAndAlternativePathOrdered()
    {
        // The list may contain null entries for roots that are not set; GetAdjustedPaths drops
        // them.
        var path = EnforceAlternativePath ? [AlternativeRootPath, ApplicationFolder] : new[] { ApplicationFolder, AlternativeRootPath };

        return path.ToList();
    }

    /// <summary>
    /// Each root yields two candidates, a typed and a plain folder name, in root priority order.
    /// Null or failed adjustments become empty strings and are dropped. Distinct removes the
    /// duplicates a primary unit produces, since both of its candidates equal the root.
    /// </summary>
    private List<string> GetAdjustedPaths(bool isPrimary)
    {
        var adjustedPaths = new List<string>();

        // String.Empty in between because of a other compare philosophy in the translated Utility.PathCombineWithCompare method of the original code of this class
        foreach (var path in GetApplicationAndAlternativePathOrdered())
        {
            adjustedPaths.Add(AdjustPathForChild(path, isPrimary, includeTypeInApplicationFolderName: true) ?? string.Empty);
            adjustedPaths.Add(AdjustPathForChild(path, isPrimary, includeTypeInApplicationFolderName: false) ?? string.Empty);
        }

        return adjustedPaths.Where(path => !string.IsNullOrEmpty(path)).Distinct().ToList();
    }

    /// <summary>
    /// Reads the code-to-prefix table from the newest 'USFDA
    /// CL1-application-type.gc&lt;number&gt;.xml' under the config's CV folder and caches it. The
    /// version is the digits right before '.xml', and files without them are skipped. When none
    /// yields a version, the file name with 'unknown' is tried instead, which normally does not
    /// exist.
    /// </summary>
    public Dictionary<string, string> GetApplicationTypeMappingNewToOld()
    {
        if (_applicationTypeMapping != null)
        {
            return _applicationTypeMapping;
        }

        // Assigned before the checks, so a missing folder or file is cached too and not retried on
        // later calls.
        _applicationTypeMapping = new Dictionary<string, string>();

        var path = Path.Combine(Engine.Config.ConfigPath, "DTD", "ectd-4.0", "cv", "us", "USFDA_eCTD_v4_0_CV");
        if (!Directory.Exists(path))
        {
            return _applicationTypeMapping;
        }

        int? maxVersion = null;
        var filePattern = "USFDA CL1-application-type.gc*.xml";

        foreach (var file in Directory.GetFiles(path, filePattern))
        {
            if (!int.TryParse(System.Text.RegularExpressions.Regex.Match(file, @"\d+(?=\.xml)").ToString(), out var version))
            {
                continue;
            }

            maxVersion = version > maxVersion.GetValueOrDefault() ? version : maxVersion;
        }

        var fileToOpen = Path.Combine(path, filePattern.Replace("*", maxVersion?.ToString() ?? "unknown"));

        if (!File.Exists(fileToOpen))
        {
            return _applicationTypeMapping;
        }

        var doc = new XmlDocument();
        doc.Load(fileToOpen);

        // Select all 'Row' nodes
        var rows = doc.SelectNodes("//Row");
        if (rows == null)
        {
            return _applicationTypeMapping;
        }

        // Loop through each 'Row' node
        foreach (XmlNode row in rows)
        {
            // Select the 'code' and 'description' values
            var code = row.SelectSingleNode("Value[@ColumnRef='code']/SimpleValue")?.InnerText;

            if (!string.IsNullOrEmpty(code))
            {
                // The prefix is the text between the first '(' and the next ')' of the
                // description, e.g. 'Type (X)' maps the row's code to 'X'. A duplicate code makes
                // Dictionary.Add throw ArgumentException.
                var descriptionParts = row.SelectSingleNode("Value[@ColumnRef='description']/SimpleValue")?.InnerText.Split('(',')');
                _applicationTypeMapping.Add(code, descriptionParts?[1] ?? string.Empty);
            }
        }

        return _applicationTypeMapping;
    }

    /// <summary>
    /// Parses '&lt;parts&gt;#&lt;leaf id&gt;', where parts is 'sequence.type' or
    /// 'application.sequence.type'. Defaults for application folder, code and number come from the
    /// current unit and its folders. Returns true either with an application id root and no file
    /// path, or with code, number, folder and the sequence-folder path.
    /// </summary>
    public bool GetDataFromLegacyReference(string legacyReferenceIdentifier, string submissionUnitPath, out string leafId, out string? applicationFolder, out string? applicationCode,
        out string? applicationNumber, out string? applicationIdRoot, out string? sequence, out string? xmlType, out string? xmlFilePath)
    {
        sequence = null;
        xmlType = null;
        xmlFilePath = null;
        leafId = null!;
        applicationFolder = null;
        applicationCode = null;
        applicationNumber = null;
        applicationIdRoot = null;

        if (!legacyReferenceIdentifier.Contains('#'))
        {
            return false;
        }

        // Splits at the first '#' only, so the leaf id keeps any further '#'.
        var leafIdParts = legacyReferenceIdentifier.Split('#', 2);
        leafId = leafIdParts[1];

        var referenceParts = leafIdParts[0].Split('.');
        // For '/r/A1/0003/submissionunit.xml' this is '/r/A1', and the next line takes its parent
        // '/r', so the default application folder is 'A1'.
        var currentSequenceSubmissionUnitDirectory = new FileInfo(submissionUnitPath).Directory?.Parent;
        var currentSubmissionUnitApplicationDirectory = currentSequenceSubmissionUnitDirectory?.Parent;
        applicationFolder = currentSequenceSubmissionUnitDirectory?.Name;
        applicationCode = CurrentSubmissionUnit.ApplicationCode;
        applicationNumber = CurrentSubmissionUnit.ApplicationIdExtension;

        if (currentSequenceSubmissionUnitDirectory == null || currentSubmissionUnitApplicationDirectory == null)
        {
            return false;
        }

        string? application;

        switch (referenceParts.Length)
        {
            // Two parts give only sequence and type; outside EU no application id root is set, so
            // the folder-based defaults decide.
            case 2:
                sequence = referenceParts.ElementAtOrDefault(0);
                xmlType = referenceParts.ElementAtOrDefault(1);
                if (CurrentSubmissionUnit.Region.Equals("EU", StringComparison.OrdinalIgnoreCase))
                {
                    // eCTD 3: Reference to X.reg#operaId (Message ID) or X.reg#page.x. Document and contextOFUse can't be identified. When the ID is delete they are not inclueded in the submission.
                    applicationIdRoot = CurrentSubmissionUnit.ApplicationIdRoot;
                }

                break;
            case 3:
                // eCTD US
                application = referenceParts.ElementAtOrDefault(0);

                if (CurrentSubmissionUnit.Region.Equals("EU", StringComparison.OrdinalIgnoreCase))
                {
                    // eCTD 4: X.Y.reg#leafId Y is the optional application id root
                    applicationIdRoot = application;
                }
                else
                {
                    // eCTD US or ICH
                    var (code, number) = GetApplicationTypeMappingNewToOld().FirstOrDefault(m => application?.StartsWith(m.Value, StringComparison.InvariantCultureIgnoreCase) ?? false);
                    // No mapping value prefixes the application name, so it cannot be split into
                    // type and number. Otherwise the first entry in dictionary order wins: with
                    // value 'P', 'P1234.0003.ich#L1' gives that entry's code, folder 'P1234',
                    // number '1234', sequence '0003' and type 'ich'.
                    if (number == null)
                    {
                        return false;
                    }

                    applicationCode = code;
                    applicationFolder = application;
                    applicationNumber = application?.Replace(number, "", StringComparison.InvariantCultureIgnoreCase);
                }

                sequence = referenceParts.ElementAtOrDefault(1);
                xmlType = referenceParts.ElementAtOrDefault(2);
                break;
            default:
                return false;
        }

        // An application id root with sequence and type is enough; the file path stays null, and
        // IsReferencedLeafFound then searches only the loaded units.
        if (applicationIdRoot != null && sequence != null && xmlType != null)
        {
            return true;
        }

        if (applicationNumber == null || applicationCode == null || applicationFolder == null || sequence == null || xmlType == null)
        {
            return false;
        }

        // Path of the referenced sequence folder, e.g. '/r' with 'P1234' and '0003' gives
        // '/r/P1234/0003'.
        xmlFilePath = Path.Combine(currentSubmissionUnitApplicationDirectory.FullName, applicationFolder, sequence);

        return true;
    }

    /// <summary>
    /// Sorts the numbers and joins them with ', ', collapsing runs of three or more consecutive
    /// numbers into 'first-last'. [5, 1, 2, 3] gives '1-3, 5', [1, 2] gives '1, 2', and null or
    /// empty gives an empty string.
    /// </summary>
    protected static string IntegerListToRangeString(IReadOnlyList<int>? intList)
    {
        var result = string.Empty;

        if (intList == null || !intList.Any())
        {
            return string.Empty;
        }

        var sortedList = intList.OrderBy(i => i).ToList();

        result += sortedList[0].ToString();

        var inRange = false;
        for (var index = 1; index < sortedList.Count - 1; index++)
        {
            // An inner number is inside a run only when both neighbours are consecutive. The first
            // such number writes the '-', and the run's last number is written when the run stops
            // or by the final step below.
            if (sortedList[index] + 1 == sortedList[index + 1] && sortedList[index] - 1 == sortedList[index - 1])
            {
                if (!inRange)
                {
                    result += "-";
                }

                inRange = true;
            }
            else
            {
                if (!inRange)
                {
                    result += ", ";
                }

                result += sortedList[index].ToString();
                inRange = false;
            }
        }

        if (sortedList.Count > 1)
        {
            if (!inRange)
            {
                result += ", ";
            }

            result += sortedList[^1].ToString();
        }

        return result;
    }

    #endregion Protected Methods
}
