/*
 * Keeps a cache of parsed submission units in a relational database, reached through an ORM
 * ObjectSpace that the constructor opens. SetApplicationScope loads the current application's
 * cached units, drops sequences not listed as valid, and refreshes stale rows from disk. It loads
 * missing sequences from folders, then stores the ordered result in SubmissionUnits and layers it
 * into CurrentView. PersistSubmissionUnit and DeleteSubmissionUnit write through isolated contexts
 * and transactions. The lookups query the database and pass candidates through
 * IsSubmissionUnitRelevantForCurrentValidation. All of these share _lock, _objectSpace and the
 * scope fields, and persisting reads _overwriteSequenceBasedOn, so SetApplicationScope must run
 * before any unit is persisted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.Logging;
using Zalvavia.Workflow.Connector;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Data;
using Zalvavia.Data.ORMapper;
using Zalvavia.Data.Schema;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache.Models;
using Version = System.Version;

namespace Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache
{
    /// <summary>
    /// Stores the units in database rows rather than in memory. The base class supplies the scope
    /// state (current unit, region settings, sequence lists), and this class fills and queries it.
    /// </summary>
    public class DatabaseSubmissionCache : BaseSubmissionCache
    {
        /// <summary>
        /// Passed to the schema version read in Connect. It also names the schema that
        /// CreateSchema's script builds.
        /// </summary>
        public const string SchemaName = "EVALIDATOR_SUBMISSION_CACHE";

        /// <summary>
        /// Set when the configuration reports the Database and ResetApplication types together.
        /// When true, cached rows are not refreshed before the folder scan but are force-reloaded
        /// after it. It also disables the metadata-only update in PersistSubmissionUnit.
        /// </summary>
        private readonly bool _resetApplication;
        /// <summary>
        /// Each inner list is one set of SubmissionUnit properties. A stored row that matches the
        /// unit being persisted on every property in a set counts as the same unit and is
        /// overwritten.
        /// </summary>
        private List<PropertyInfo>[] _overwriteSequenceBasedOn;
        /// <summary>
        /// When true, PersistSubmissionUnit refuses to overwrite a matching row stored under a
        /// different path and throws StagingModeViolationException.
        /// </summary>
        private bool _isStagingContext;

        /// <summary>
        /// Guards the object space and the scope fields. C# lock is reentrant for the same thread,
        /// so the nested calls (SetApplicationScope into PersistSubmissionUnit into
        /// DeleteSubmissionUnit) do not deadlock.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Created once in Connect and released in Dispose. After Dispose it is null and every
        /// database call of this class fails.
        /// </summary>
        private ObjectSpace _objectSpace;

        /// <summary>
        /// The database is the one named by the engine variable
        /// r_submission_cache_db_connection_string_settings (a ConnectionStringSettings) when it is
        /// set, otherwise the Foundation database of the docuBridge connection (service mode). Its
        /// schema EVALIDATOR_SUBMISSION_CACHE must exist (see <see cref="CreateSchema"/>).
        /// </summary>
        public DatabaseSubmissionCache(IConnectionManager connectionManager, ISubmissionCacheConfiguration submissionCacheConfiguration, IWorkflowEngine engine, ILogger<DatabaseSubmissionCache> logger)
            : base(submissionCacheConfiguration, engine, logger)
        {
            // The combined flag value is passed as one argument, so the answer depends on how the
            // configuration tests the pair of flags.
            _resetApplication = submissionCacheConfiguration.IsSubmissionCacheType(SubmissionCacheType.Database | SubmissionCacheType.ResetApplication);
            // Without the engine variable the default null applies, and the next line falls back
            // to the connection manager's database.
            var connectionString = engine.GetVariable<System.Configuration.ConnectionStringSettings>(LocalDef.R_SUBMISSION_CACHE_DB_CONNECTION_STRING_SETTINGS, null);
            // The connection stays with the connection manager, which closes it at cleanup.
            connectionString ??= connectionManager.GetConnection(null, null, false, false, null).GetDbConnectionStringSettings();

            // Opens the object space immediately, so construction fails if the database cannot be
            // reached.
            Connect(connectionString);
        }

        /// <summary>
        /// Reads the embedded resource mappings.xml from the namespace of this type. The caller
        /// (here the ObjectSpace) receives the open stream.
        /// </summary>
        public static Stream GetMappingStream()
        {
            return typeof(DatabaseSubmissionCache).Assembly.GetManifestResourceStream(typeof(DatabaseSubmissionCache), "mappings.xml");
        }

        /// <summary>
        /// Creates the schema EVALIDATOR_SUBMISSION_CACHE (tables and version rows) where it does not
        /// exist yet, from the PostgreSQL script schema.sql beside the mappings.
        /// </summary>
        public static void CreateSchema(System.Configuration.ConnectionStringSettings connectionString)
        {
            // The script is an embedded resource next to mappings.xml, read completely into one
            // string.
            using var reader = new StreamReader(typeof(DatabaseSubmissionCache).Assembly.GetManifestResourceStream(typeof(DatabaseSubmissionCache), "schema.sql")!);
            using var connector = new DbConnector(connectionString);
            // The whole script goes to the database as a single command, so it must run as one
            // batch.
            connector.ExecuteCommand(reader.ReadToEnd());
        }

        private void Connect(System.Configuration.ConnectionStringSettings connectionString)
        {
            // Builds the ORM context from the embedded mappings and the chosen connection.
            _objectSpace = new ObjectSpace(GetMappingStream(), connectionString, 0, 5);
            Logger.LogInformation("Established database connection");

            // The version is only logged; no check stops a schema of another version from being
            // used.
            Version databaseVersion = ZalvaviaSchema.Specifics.ReadVersionFromDb(connectionString, SchemaName);

            Logger.LogInformation("Database is version {databaseVersion}", databaseVersion);
        }

        public override void Dispose()
        {
            // Setting the field to null makes a second Dispose call do nothing.
            _objectSpace?.Dispose();
            _objectSpace = null;
        }

        /// <summary>
        /// Rebuilds the whole application scope for a new current unit. The steps inside the lock
        /// fill the database and SubmissionUnits. CurrentView is then built outside the lock from
        /// the final list.
        /// </summary>
        public override void SetApplicationScope(string overwriteSequenceBasedOn, bool isStagingContext, bool enforceAlternativePath, SubmissionUnit currentSubmissionUnit, string applicationFolder, string alternativeRootPath, string submissionRootId, string legacySubmissionRootId, Dictionary<int, string> validSequences = null)
        {
            lock (_lock)
            {
                // Cleared first so that an exception from a previous scope does not survive a
                // successful reload. RefreshSubmissionUnits sets it again on a staging violation.
                SetApplicationScopeException = null;

                ApplicationFolder = applicationFolder;
                AlternativeRootPath = alternativeRootPath;
                SubmissionRootId = submissionRootId;
                LegacyRegulatoryActivityReference = legacySubmissionRootId;
                // Throws FormatException when the current sequence number is not numeric, before
                // any state below is touched.
                SequenceNumberInt = int.Parse(currentSubmissionUnit.SequenceNumber);
                ValidSequences = validSequences;
                // Reset to an empty unit, which the loop after the lock uses as the base layer.
                CurrentView = new SubmissionUnit();
                CurrentSubmissionUnit = currentSubmissionUnit;
                CurrentRegionSettings = SubmissionCacheConfiguration.GetRegionSettings(CurrentSubmissionUnit.Region);

                // Emptied so that GetSubmissionUnit and RefreshSubmissionUnit, called during
                // loading, do not find units of the previous scope in memory and go to the
                // database instead.
                SubmissionUnits = new SubmissionUnit[] {};

                // Parses the overwrite rule. For example,
                // "ApplicationIdExtension,SequenceNumber|Path" becomes [[ApplicationIdExtension,
                // SequenceNumber], [Path]]. Empty segments are dropped, so "A,,B||" gives the
                // single group [A, B].
                _overwriteSequenceBasedOn = overwriteSequenceBasedOn
                    .Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(part => part.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(property => typeof(SubmissionUnit).GetProperty(property))
                        .ToList())
                    .ToArray();

                _isStagingContext = isStagingContext;
                EnforceAlternativePath = enforceAlternativePath;

                // Initial set of wanted sequence numbers from the base class. ResetLoadAndFillGaps
                // narrows its own copy of this reference as it loads, and the set is asked for
                // again at the end.
                HashSet<int> sequencesToLoad = GetSequencesToLoad();

                // Cached rows of the current application, matched on the region's
                // application-scope properties. This query runs before any refresh, so rows may
                // still be stale.
                List<SubmissionUnit> cachedRelevantSubmissionUnits = GetSubmissionUnits(currentSubmissionUnit, CurrentRegionSettings.ApplicationScopeResolvedProperties).ToList();

                if (validSequences != null)
                {
                    // Rows whose sequence is not a key of validSequences are deleted. Each failed
                    // deletion is swallowed. The list keeps its entries, so they still reach the
                    // loops below.
                    TryDeleteSubmissionUnits(cachedRelevantSubmissionUnits.Where(s => !validSequences.ContainsKey(int.Parse(s.SequenceNumber))));
                }

                foreach (SubmissionUnit cachedRelevantSubmissionUnit in cachedRelevantSubmissionUnits)
                {
                    // The first non-null reference found wins, and later units cannot replace it.
                    // If the caller passed legacySubmissionRootId, that value already wins and the
                    // configuration is never asked.
                    LegacyRegulatoryActivityReference = LegacyRegulatoryActivityReference ?? SubmissionCacheConfiguration.GetLegacyRegulatoryActivityReference(cachedRelevantSubmissionUnit, SubmissionRootId);
                }

                // Picks one row per sequence number string. A row whose SubmissionIdRoot equals
                // the current root or the legacy reference is preferred, else the group's first
                // row. Grouping uses the raw string, so "3" and "0003" form separate groups.
                List<SubmissionUnit> cachedRelevantSubmissionUnitsWithHighestPriority = cachedRelevantSubmissionUnits
                    .Where(s => IsSequenceValid(s.SequenceNumberInt))
                    .GroupBy(s => s.SequenceNumber)
                    .Select(group => group.FirstOrDefault(s =>
                        s.SubmissionIdRoot?.Equals(SubmissionRootId) == true ||
                        s.SubmissionIdRoot?.Equals(LegacyRegulatoryActivityReference) == true) ?? group.FirstOrDefault())
                    .ToList();

                // Refreshes or reloads the chosen rows and persists sequences found only on disk.
                // The complete cached list is passed for the folder fallback.
                ResetLoadAndFillGaps(cachedRelevantSubmissionUnitsWithHighestPriority, 
                    sequencesToLoad, cachedRelevantSubmissionUnits);

                // Queried again because the step above may have inserted, replaced or deleted
                // rows. The list now reflects the database after loading.
                List<SubmissionUnit> allRelatedSubmissionUnits = GetSubmissionUnits(currentSubmissionUnit, CurrentRegionSettings.ApplicationScopeResolvedProperties, false).ToList();

                // Same priority rule as above, but without the IsSequenceValid filter, so every
                // sequence that now exists in the database is considered.
                List<SubmissionUnit> allRelatedSubmissionUnitsWithHighestPriority = allRelatedSubmissionUnits
                    .GroupBy(s => s.SequenceNumber)
                    .Select(group => group.FirstOrDefault(s =>
                        s.SubmissionIdRoot?.Equals(SubmissionRootId) == true ||
                        s.SubmissionIdRoot?.Equals(LegacyRegulatoryActivityReference) == true) ?? group.FirstOrDefault())
                    .ToList();

                // Handled by the base class with the deduplicated, up-to-date list.
                CheckStillMissingSequences(allRelatedSubmissionUnitsWithHighestPriority);

                // Recomputed after loading and checking, so the final filter uses the state those
                // steps left behind.
                HashSet<int> sequencesStillWanted = GetSequencesToLoad();
                // Sorted numerically rather than by string, so "2" comes before "10" and "0009"
                // before "0010". CurrentView layering depends on this order.
                SubmissionUnits = allRelatedSubmissionUnitsWithHighestPriority.Where(s => sequencesStillWanted.Contains(int.Parse(s.SequenceNumber))).OrderBy(s => int.Parse(s.SequenceNumber)).ToArray();
            }

            // Each sequence is layered onto the previous view in ascending order, so later
            // sequences override earlier ones in CurrentView.
            foreach (var submissionUnit in SubmissionUnits)
            {
                // Runs outside the lock and reads only the array assigned just above.
                CurrentView = new SubmissionUnit(CurrentView, submissionUnit);
            }
        }

        /// <summary>
        /// Has three stages. Without reset, cached rows are refreshed first. Missing sequences are
        /// then loaded from the scanned folders, and after that from roots of related units outside
        /// those folders. With reset, cached rows that no stage loaded are force-reloaded at the
        /// end. followingOnly is passed to the folder scan.
        /// </summary>
        private void ResetLoadAndFillGaps(List<SubmissionUnit> cachedRelevantSubmissionUnits, 
            HashSet<int> missingSequences, IReadOnlyCollection<SubmissionUnit> allRelatedSubmissionUnits, bool followingOnly = false)
        {
            // Filled by the folder scan and used to skip roots that were already searched.
            List<string> processedFolders;
            // Sequence number strings that have been refreshed or persisted here. In reset mode it
            // decides which cached rows still need a forced reload.
            HashSet<string> loadedSequences = new HashSet<string>();

            if (!_resetApplication)
            {
                // Each refreshed row's sequence is removed from missingSequences, so the folder
                // scan below does not load it again.
                RefreshSubmissionUnits(cachedRelevantSubmissionUnits, ref loadedSequences, ref missingSequences, false);
            }

            // The base class scans the application folders for the sequences still missing. It
            // updates missingSequences through ref and reports which folders it searched.
            List<SubmissionUnit> missingSubmissionUnitsFromFiles = GetMissingSubmissionUnitsFromFolders(ref missingSequences, out processedFolders, followingOnly);

            foreach (SubmissionUnit missingSubmissionUnit in missingSubmissionUnitsFromFiles)
            {
                try
                {
                    // A unit that fails to persist is logged and skipped. Its sequence is not
                    // marked as loaded, so in reset mode the matching cached row is still
                    // refreshed later.
                    PersistSubmissionUnit(missingSubmissionUnit);
                    loadedSequences.Add(missingSubmissionUnit.SequenceNumber);
                }
                catch (Exception e)
                {
                    Logger.LogWarning(e, "Unable to persist previous sequence submission unit from '{path}'.", missingSubmissionUnit.Path);
                }
            }

            // Fallback for sequences that no folder scan found. It searches the application
            // folders of related cached units that lie elsewhere.
            if (missingSequences.Any())
            {
                // The root is the grandparent of a unit's file, which is its application folder.
                // The offset is the folder number minus the sequence number. For
                // ".../app/0012/index.xml" with sequence "10", this gives (".../app", 2). Distinct
                // keeps each root and offset pair once.
                List<(string rootPath, int offset)> rootPathsOutsideProcessedFolders = allRelatedSubmissionUnits
                    .Where(s => !processedFolders.Contains(Directory.GetParent(s.Path)?.Parent?.FullName.TrimEnd(Path.PathSeparator), StringComparer.InvariantCultureIgnoreCase))
                    .Select(s => (rootPath: Directory.GetParent(s.Path)?.Parent?.FullName.TrimEnd(Path.PathSeparator), offset: GetSequenceOffset(s.Path, s.SequenceNumber)))
                    .Distinct()
                    .ToList();

                foreach (int missingSequence in missingSequences)
                {
                    foreach ((string rootPath, int offset) in rootPathsOutsideProcessedFolders)
                    {
                        // Applies the offset to the folder name. A missing sequence 7 with offset
                        // 2 is looked for in folder 9 under that root.
                        if (SubmissionUnitOrIndexXmlPathExist(missingSequence + offset, rootPath, out string indexXmlFilePath))
                        {
                            try
                            {
                                SubmissionUnit submissionUnit = new SubmissionUnit(Engine, CurrentRegionSettings, CurrentSubmissionUnit.ApplicationIdExtension, CurrentSubmissionUnit.ApplicationCode, CurrentSubmissionUnit.ApplicationIdRoot, SubmissionRootId, LegacyRegulatoryActivityReference, indexXmlFilePath);
                                int sequenceNumber = int.Parse(submissionUnit.SequenceNumber);

                                // The file is accepted only if its own sequence number equals the
                                // missing one. The break stops searching other roots for this
                                // sequence once it has been stored.
                                if (sequenceNumber == missingSequence)
                                {
                                    PersistSubmissionUnit(submissionUnit);
                                    loadedSequences.Add(submissionUnit.SequenceNumber);
                                    break;
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }

            // In reset mode, every cached row not already loaded from files is reloaded from disk
            // with force, replacing its stored content.
            if (_resetApplication)
            {
                List<SubmissionUnit> missingDbSubmissionUnits = cachedRelevantSubmissionUnits.Where(s => !loadedSequences.Contains(s.SequenceNumber)).ToList();
                RefreshSubmissionUnits(missingDbSubmissionUnits, ref loadedSequences, ref missingSequences, true);
            }
        }

        /// <summary>
        /// Refreshes each given row. Rows that fail are removed from the cache. Both sets come by
        /// ref, so their updates land in the caller's variables.
        /// </summary>
        private void RefreshSubmissionUnits(List<SubmissionUnit> missingDbSubmissionUnits, ref HashSet<string> loadedSequences, ref HashSet<int> missingSequences, bool resetAll)
        {
            List<int> refreshedSequences = new List<int>();

            foreach (SubmissionUnit missingDbSubmissionUnit in missingDbSubmissionUnits)
            {
                try
                {
                    // The application scope is not ignored here, so rows of the current scope are
                    // checked against disk as well.
                    RefreshSubmissionUnit(missingDbSubmissionUnit, resetAll, false);
                    loadedSequences.Add(missingDbSubmissionUnit.SequenceNumber);
                    refreshedSequences.Add(int.Parse(missingDbSubmissionUnit.SequenceNumber));
                    // Builds a new set without this sequence and assigns it through ref. For
                    // example, {3, 5, 7} becomes {3, 7} after sequence "5" is refreshed. A padded
                    // string such as "0005" is parsed to the same 5.
                    missingSequences = missingSequences.Where(s => s != int.Parse(missingDbSubmissionUnit.SequenceNumber)).ToHashSet();
                }
                catch (StagingModeViolationException exception)
                {
                    // Records the violation and clears the current unit before rethrowing. This
                    // ends SetApplicationScope and leaves the cause available through the scope
                    // exception.
                    SetApplicationScopeException = exception;
                    CurrentSubmissionUnit = null;
                    throw;
                }
                catch (Exception e)
                {
                    Logger.LogWarning(e, "Unable to get previous sequence submission unit from '{path}'. Removing it from cache.", missingDbSubmissionUnit.Path);
                    // The broken row is deleted so that it is not served again.
                    // DeleteSubmissionUnit rethrows its own failure, which would leave this loop.
                    DeleteSubmissionUnit(missingDbSubmissionUnit);
                }
            }

            if (refreshedSequences.Any())
            {
                Logger.LogDebug("Reloaded submission unit(s) '{sequences}' from cache.", IntegerListToRangeString(refreshedSequences));
            }
        }

        /// <summary>
        /// Parses the unit from the file at path using the settings of the given region. It returns
        /// null without storing anything when the parsed sequence string differs from
        /// expectedSequence, so "0005" and "5" count as different.
        /// </summary>
        private SubmissionUnit ReloadSubmissionUnit(string region, string applicationNumber, string applicationType, string path, string expectedSequence)
        {
            SubmissionUnit submissionUnit = new SubmissionUnit(Engine, SubmissionCacheConfiguration.GetRegionSettings(region), applicationNumber, applicationType, CurrentSubmissionUnit.ApplicationIdRoot, SubmissionRootId, LegacyRegulatoryActivityReference, path);
            if (submissionUnit.SequenceNumber != expectedSequence)
            {
                return null;
            }

            // Stored, or overwritten, under the rules of PersistSubmissionUnit.
            PersistSubmissionUnit(submissionUnit);

            return submissionUnit;
        }

        /// <summary>
        /// Builds candidate locations of the same file under the application folder and the
        /// alternative root. EnforceAlternativePath decides which one comes first.
        /// </summary>
        private string[] GetAllPathsToSearchChecksum(string submissionUnitPath)
        {
            List<string> possiblePaths = EnforceAlternativePath
                ? new List<string> { AlternativeRootPath, ApplicationFolder }
                : new List<string> { ApplicationFolder, AlternativeRootPath };

            // For "E:\x\app1\0003\index.xml" this is "app1\0003\index.xml".
            string relativePath = GetRelativeApplicationSequencePath(submissionUnitPath);

            // Combines the parent of each non-empty root with the relative path. With
            // ApplicationFolder "D:\sub\app1", the candidate is "D:\sub\app1\0003\index.xml".
            return possiblePaths
                .Where(path => !string.IsNullOrEmpty(path))
                .Select(path => new DirectoryInfo(path).Parent?.FullName)
                .Where(path => !string.IsNullOrEmpty(path))
                .Select(path => Path.Combine(path, relativePath)).ToArray();
        }

        /// <summary>
        /// Returns the last two folder names and the file name joined, or null when the file has no
        /// containing folder or no folder above that.
        /// </summary>
        private static string GetRelativeApplicationSequencePath(string submissionUnitPath)
        {
            string fileName = Path.GetFileName(submissionUnitPath);
            string sequenceFolderName = new FileInfo(submissionUnitPath).Directory?.Name;
            string applicationFolderName = new FileInfo(submissionUnitPath).Directory?.Parent?.Name;
            return !string.IsNullOrEmpty(sequenceFolderName) && !string.IsNullOrEmpty(applicationFolderName) ? Path.Combine(applicationFolderName, sequenceFolderName, fileName) : null;
        }

        /// <summary>
        /// Gives how far the folder number is from the sequence number. For example, folder "0012"
        /// holding sequence "10" gives 2. A path with no parent gives 0, and a non-numeric folder
        /// name throws FormatException.
        /// </summary>
        private static int GetSequenceOffset(string path, string sequenceNumber)
        {
            string directory = Directory.GetParent(path)?.Name;
            if (directory == null)
            {
                return 0;
            }

            return int.Parse(directory) - int.Parse(sequenceNumber);
        }

        /// <summary>
        /// Queries rows matching the given unit on each selected property that is not null. Null
        /// properties add no condition, so they widen the match.
        /// </summary>
        public Collection<SubmissionUnit> GetSubmissionUnits(SubmissionUnit submissionUnit,
            IEnumerable<PropertyInfo> selectedProperties,
            bool searchOnlyForApplicationFolderNameInPath = false)
        {
            ObjectQueryBuilder<SubmissionUnit> builder = new ObjectQueryBuilder<SubmissionUnit>(_objectSpace.QueryHelper);

            foreach (PropertyInfo pi in selectedProperties)
            {
                object value = pi.GetValue(submissionUnit, null);

                if (value != null)
                {
                    if (pi.Name.Equals("SequenceNumber"))
                    {
                        // The sequence matches both as stored and in four-digit form, so "7" finds
                        // rows saved as "7" or "0007".
                        builder.AddOrConditions(pi.Name, new[] {value, ((string) value).PadLeft(4, '0')}, "=");
                    }
                    else if (searchOnlyForApplicationFolderNameInPath && pi.Name.Equals("Path"))
                    {
                        // Uses the name of the folder that holds the file. For
                        // ".../app1/0003/index.xml" the pattern is "%0003%", so the path only has
                        // to contain that text.
                        builder.AddCondition(pi.Name, $"%{new DirectoryInfo((string) value).Parent?.Name}%", "LIKE");
                    }
                    else
                    {
                        if (value is string stringValue && string.IsNullOrEmpty(stringValue))
                        {
                            // An empty string also matches rows where the column is null.
                            builder.AddOrConditions(pi.Name, new string[] {null, string.Empty}, "=");
                        }
                        else
                        {
                            builder.AddCondition(pi.Name, value, "=");
                        }
                    }
                }
            }

            ObjectQuery<SubmissionUnit> query = builder.CreateQuery();
            return _objectSpace.GetCollection<SubmissionUnit>(query);
        }

        /// <summary>
        /// Finds rows by the given properties. It then deletes only those whose SubmissionIdRoot
        /// equals the template's, ignoring case. When the template has no SubmissionIdRoot, every
        /// match is deleted.
        /// </summary>
        public override void DeleteSubmissionUnitTemplate(SubmissionUnit submissionUnitTemplateToDelete, IEnumerable<PropertyInfo> propertiesToUse)
        {
            lock (_lock)
            {
                Collection<SubmissionUnit> persistedSubmissionUnits = GetSubmissionUnits(submissionUnitTemplateToDelete, propertiesToUse);

                foreach (SubmissionUnit submissionUnit in persistedSubmissionUnits.Where(
                    s => submissionUnitTemplateToDelete.SubmissionIdRoot?.Equals(s.SubmissionIdRoot, StringComparison.InvariantCultureIgnoreCase) ?? true))
                {
                    DeleteSubmissionUnit(submissionUnit);
                }
            }
        }

        /// <summary>
        /// Deletes each unit and ignores failures. DeleteSubmissionUnit has already logged them,
        /// and the remaining units are still tried.
        /// </summary>
        private void TryDeleteSubmissionUnits(IEnumerable<SubmissionUnit> submissionUnits)
        {
            foreach (SubmissionUnit submissionUnitToDelete in submissionUnits)
            {
                try
                {
                    DeleteSubmissionUnit(submissionUnitToDelete);
                }
                catch
                {
                }
            }
        }

        private void DeleteSubmissionUnit(SubmissionUnit submissionUnit)
        {
            // Takes the lock itself because it is also reached from callers that do not hold it.
            lock (_lock)
            {
                try
                {
                    using (ObjectSpace isolatedContext = _objectSpace.IsolatedContext)
                    {
                        using (Transaction transaction = isolatedContext.BeginTransaction())
                        {
                            try
                            {
                                // Each child set is first attached as unchanged and then marked
                                // for deletion. Keywords and replaces are marked before their
                                // context of use, and leaf keywords before their leaf, and the
                                // unit itself comes last.
                                isolatedContext.StartTracking(submissionUnit.Documents.ToArray(), InitialState.Unchanged);
                                isolatedContext.MarkForDeletion(submissionUnit.Documents.ToArray());
                                isolatedContext.StartTracking(submissionUnit.Keywords.ToArray(), InitialState.Unchanged);
                                isolatedContext.MarkForDeletion(submissionUnit.Keywords.ToArray());
                                foreach (ContextOfUse contextOfUse in submissionUnit.ContextOfUses)
                                {
                                    isolatedContext.StartTracking(contextOfUse.Keywords.ToArray(), InitialState.Unchanged);
                                    isolatedContext.MarkForDeletion(contextOfUse.Keywords.ToArray());
                                    isolatedContext.StartTracking(contextOfUse.Replaces.ToArray(), InitialState.Unchanged);
                                    isolatedContext.MarkForDeletion(contextOfUse.Replaces.ToArray());

                                    isolatedContext.StartTracking(contextOfUse, InitialState.Unchanged);
                                    isolatedContext.MarkForDeletion(contextOfUse);
                                }
                                isolatedContext.StartTracking(submissionUnit.Contacts.ToArray(), InitialState.Unchanged);
                                isolatedContext.MarkForDeletion(submissionUnit.Contacts.ToArray());
                                foreach (Leaf leaf in submissionUnit.Leafs)
                                {
                                    isolatedContext.StartTracking(leaf.Keywords.ToArray(), InitialState.Unchanged);
                                    isolatedContext.MarkForDeletion(leaf.Keywords.ToArray());

                                    isolatedContext.StartTracking(leaf, InitialState.Unchanged);
                                    isolatedContext.MarkForDeletion(leaf);
                                }

                                isolatedContext.StartTracking(submissionUnit, InitialState.Unchanged);
                                isolatedContext.MarkForDeletion(submissionUnit);
                                // Writes every marked deletion within the transaction. Commit
                                // makes them permanent together.
                                transaction.PersistChanges(submissionUnit);
                                transaction.Commit();
                            }
                            catch
                            {
                                // A failure at any step rolls back all deletions of this unit. The
                                // outer catch then logs the application and sequence and rethrows.
                                transaction.Rollback();
                                throw;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.LogError(e, "Error deleting submission unit: {application} / {sequence}", SubmissionCacheConfiguration.GetApplicationIdentifier(submissionUnit), submissionUnit.SequenceNumber);
                    throw;
                }
            }
        }

        public override void PersistCurrentSubmissionUnit()
        {
            // forceUpdate is true, so the current unit's children are always rewritten even when
            // its checksum is unchanged.
            PersistSubmissionUnit(CurrentSubmissionUnit, true);
        }

        /// <summary>
        /// Writes a unit in a single transaction. Stored rows matching any overwrite group are
        /// found and deduplicated, extra copies are deleted, and the first match is overwritten in
        /// place; with no match a new row is inserted. When the checksum is unchanged and neither
        /// force nor reset applies, only the unit row is updated.
        /// </summary>
        private void PersistSubmissionUnit(SubmissionUnit submissionUnit, bool forceUpdate = false)
        {
            lock (_lock)
            {
                try
                {
                    using (ObjectSpace isolatedContext = _objectSpace.IsolatedContext)
                    {
                        using (Transaction loadingTransaction = isolatedContext.BeginTransaction())
                        {
                            try
                            {
                                List<SubmissionUnit> persistedSubmissionUnits = new List<SubmissionUnit>();

                                // One query per overwrite group. A row matching any group counts
                                // as a match. Path conditions here use the containing folder's
                                // name with LIKE.
                                foreach (List<PropertyInfo> propertiesToUse in _overwriteSequenceBasedOn)
                                {
                                    List<SubmissionUnit> persistedSubmissionUnitsToCheck = GetSubmissionUnits(submissionUnit, propertiesToUse, true).ToList();

                                    if (propertiesToUse.Any(p => p.Name == "Path"))
                                    {
                                        // The LIKE condition is loose, so rows of a path group are
                                        // narrowed to the exact spellings of this unit's location,
                                        // ignoring case.
                                        string[] possiblePaths = GeneratePossiblePaths(submissionUnit.Path);

                                        persistedSubmissionUnitsToCheck = persistedSubmissionUnitsToCheck.Where(s => possiblePaths.Contains(s.Path, StringComparer.OrdinalIgnoreCase)).ToList();
                                    }

                                    persistedSubmissionUnits = persistedSubmissionUnits.Concat(persistedSubmissionUnitsToCheck).ToList();
                                }

                                // A row found by several groups appears once, keeping the order of
                                // its first appearance.
                                persistedSubmissionUnits = persistedSubmissionUnits
                                    .GroupBy(s => s.Id)
                                    .Select(group => group.First())
                                    .ToList();

                                if (_isStagingContext)
                                {
                                    // In staging mode, any matching row at a different path stops
                                    // the write. The rollback below and the caller's handling then
                                    // apply.
                                    SubmissionUnit sameButDifferentSubmissionUnit = persistedSubmissionUnits.FirstOrDefault(s => !s.Path.Equals(submissionUnit.Path, StringComparison.OrdinalIgnoreCase));
                                    if (sameButDifferentSubmissionUnit != null)
                                    {
                                        throw new StagingModeViolationException($"Cannot overwrite submission unit at other location '{sameButDifferentSubmissionUnit.Path}' in staging mode.");
                                    }
                                }

                                foreach (SubmissionUnit duplicatedSubmissionUnit in persistedSubmissionUnits)
                                {
                                    // For each matching row, finds other schema version 4.0 rows
                                    // with the same SubmissionUnitIdRoot whose checksum differs
                                    // from the new unit's, and deletes them. These queries run on
                                    // the main object space, not the isolated context.
                                    ObjectQueryBuilder<SubmissionUnit> differenceQueryBuilder = new ObjectQueryBuilder<SubmissionUnit>(_objectSpace.QueryHelper);
                                    differenceQueryBuilder.AddCondition("Id", duplicatedSubmissionUnit.Id, "<>");
                                    differenceQueryBuilder.AddCondition("SchemaVersion", "4.0", "=");
                                    differenceQueryBuilder.AddCondition("SubmissionUnitIdRoot", duplicatedSubmissionUnit.SubmissionUnitIdRoot, "=");
                                    differenceQueryBuilder.AddCondition("Checksum", submissionUnit.Checksum, "<>");

                                    ObjectQuery<SubmissionUnit> differenceQuery = differenceQueryBuilder.CreateQuery();
                                    Collection<SubmissionUnit> prdDuplicatedSubmissionUnits = _objectSpace.GetCollection<SubmissionUnit>(differenceQuery);
                                    // Runs through DeleteSubmissionUnit, which begins and commits
                                    // its own transaction. These deletions stay even if this
                                    // method's transaction rolls back later.
                                    TryDeleteSubmissionUnits(prdDuplicatedSubmissionUnits);
                                }

                                if (persistedSubmissionUnits.Count > 1)
                                {
                                    // Only the first match is kept. With matches whose Ids are 4,
                                    // 9 and 12 in that order, 4 is overwritten and 9 and 12 are
                                    // deleted.
                                    TryDeleteSubmissionUnits(persistedSubmissionUnits.Skip(1));
                                }

                                SubmissionUnit persistedSubmissionUnit = persistedSubmissionUnits.FirstOrDefault();
                                // True only when a stored row exists, its checksum equals the new
                                // one, and neither forceUpdate nor reset mode applies. The stored
                                // children are then left alone and only the unit row is rewritten.
                                bool updateMetadata = !forceUpdate && !_resetApplication && persistedSubmissionUnit != null && persistedSubmissionUnit.Checksum == submissionUnit.Checksum;

                                if (persistedSubmissionUnit != null)
                                {
                                    if (!updateMetadata)
                                    {
                                        // When the content changed, all stored children of the
                                        // kept row are marked for deletion before the fresh
                                        // children are inserted below.
                                        isolatedContext.StartTracking(persistedSubmissionUnit.Documents.ToArray(), InitialState.Unchanged);
                                        isolatedContext.MarkForDeletion(persistedSubmissionUnit.Documents.ToArray());
                                        isolatedContext.StartTracking(persistedSubmissionUnit.Keywords.ToArray(), InitialState.Unchanged);
                                        isolatedContext.MarkForDeletion(persistedSubmissionUnit.Keywords.ToArray());
                                        foreach (ContextOfUse contextOfUse in persistedSubmissionUnit.ContextOfUses)
                                        {
                                            isolatedContext.StartTracking(contextOfUse.Keywords.ToArray(), InitialState.Unchanged);
                                            isolatedContext.MarkForDeletion(contextOfUse.Keywords.ToArray());
                                            isolatedContext.StartTracking(contextOfUse.Replaces.ToArray(), InitialState.Unchanged);
                                            isolatedContext.MarkForDeletion(contextOfUse.Replaces.ToArray());

                                            isolatedContext.StartTracking(contextOfUse, InitialState.Unchanged);
                                            isolatedContext.MarkForDeletion(contextOfUse);
                                        }
                                        isolatedContext.StartTracking(persistedSubmissionUnit.Contacts.ToArray(), InitialState.Unchanged);
                                        isolatedContext.MarkForDeletion(persistedSubmissionUnit.Contacts.ToArray());
                                        foreach (Leaf leaf in persistedSubmissionUnit.Leafs)
                                        {
                                            isolatedContext.StartTracking(leaf.Keywords.ToArray(), InitialState.Unchanged);
                                            isolatedContext.MarkForDeletion(leaf.Keywords.ToArray());

                                            isolatedContext.StartTracking(leaf, InitialState.Unchanged);
                                            isolatedContext.MarkForDeletion(leaf);
                                        }
                                    }

                                    // Writes the deletions marked above. The new unit then takes
                                    // the stored Id and is tracked as updated, so the existing row
                                    // is overwritten rather than duplicated.
                                    isolatedContext.StartTracking(persistedSubmissionUnit, InitialState.Unchanged);
                                    loadingTransaction.PersistChanges(persistedSubmissionUnit);
                                    submissionUnit.Id = persistedSubmissionUnit.Id;
                                    isolatedContext.StartTracking(submissionUnit, InitialState.Updated);
                                }
                                else
                                {
                                    // With no stored match the unit becomes a new row.
                                    isolatedContext.StartTracking(submissionUnit, InitialState.Inserted);
                                }

                                // PersistDepth.SingleObject writes only the submission unit row; children
                                // are written one by one below, because each needs the parent Id
                                // set first.
                                loadingTransaction.PersistChanges(submissionUnit, PersistDepth.SingleObject);
                                // Runs after the unit row is written. This method assigns no
                                // parent key to documents, keywords, contexts, contacts or leaves,
                                // only to context-of-use and leaf keywords and replaces.
                                submissionUnit.SetId(submissionUnit.Id);

                                if (updateMetadata)
                                {
                                    // Metadata-only path: the unit row is committed and the
                                    // unchanged children stay as stored.
                                    loadingTransaction.Commit();
                                    return;
                                }

                                foreach (Document persistedSubmissionUnitDocument in submissionUnit.Documents)
                                {
                                    isolatedContext.StartTracking(persistedSubmissionUnitDocument, InitialState.Inserted);
                                    loadingTransaction.PersistChanges(persistedSubmissionUnitDocument, PersistDepth.SingleObject);
                                }

                                foreach (Keyword persistedSubmissionUnitKeyword in submissionUnit.Keywords)
                                {
                                    isolatedContext.StartTracking(persistedSubmissionUnitKeyword, InitialState.Inserted);
                                    loadingTransaction.PersistChanges(persistedSubmissionUnitKeyword, PersistDepth.SingleObject);
                                }

                                foreach (ContextOfUse contextOfUse in submissionUnit.ContextOfUses)
                                {
                                    isolatedContext.StartTracking(contextOfUse, InitialState.Inserted);
                                    loadingTransaction.PersistChanges(contextOfUse, PersistDepth.SingleObject);

                                    foreach (ContextOfUseKeyword contextOfUseKeyword in contextOfUse.Keywords)
                                    {
                                        // The context's Id is available here because the context
                                        // row was persisted just above. Each keyword and replace
                                        // is then tied to it before being written.
                                        contextOfUseKeyword.ContextOfUseId = contextOfUse.Id;
                                        isolatedContext.StartTracking(contextOfUseKeyword, InitialState.Inserted);
                                        loadingTransaction.PersistChanges(contextOfUseKeyword, PersistDepth.SingleObject);
                                    }

                                    foreach (ContextOfUseReplace contextOfUseReplace in contextOfUse.Replaces)
                                    {
                                        contextOfUseReplace.ContextOfUseId = contextOfUse.Id;
                                        isolatedContext.StartTracking(contextOfUseReplace, InitialState.Inserted);
                                        loadingTransaction.PersistChanges(contextOfUseReplace, PersistDepth.SingleObject);
                                    }
                                }

                                foreach (Contact persistedSubmissionUnitContact in submissionUnit.Contacts)
                                {
                                    isolatedContext.StartTracking(persistedSubmissionUnitContact, InitialState.Inserted);
                                    loadingTransaction.PersistChanges(persistedSubmissionUnitContact, PersistDepth.SingleObject);
                                }

                                foreach (Leaf persistedSubmissionUnitLeaf in submissionUnit.Leafs)
                                {
                                    isolatedContext.StartTracking(persistedSubmissionUnitLeaf, InitialState.Inserted);
                                    loadingTransaction.PersistChanges(persistedSubmissionUnitLeaf, PersistDepth.SingleObject);
                                    foreach (LeafKeyword persistedSubmissionUnitLeafKeyword in persistedSubmissionUnitLeaf.Keywords)
                                    {
                                        // Same pattern for leaves: the leaf row is written first,
                                        // then its keywords receive its Id.
                                        persistedSubmissionUnitLeafKeyword.LeafId = persistedSubmissionUnitLeaf.Id;
                                        isolatedContext.StartTracking(persistedSubmissionUnitLeafKeyword, InitialState.Inserted);
                                        loadingTransaction.PersistChanges(persistedSubmissionUnitLeafKeyword, PersistDepth.SingleObject);
                                    }
                                }

                                loadingTransaction.Commit();
                            }
                            catch
                            {
                                // Any failure, including a staging violation, undoes this
                                // transaction's writes. Deletions already committed by
                                // TryDeleteSubmissionUnits are not undone.
                                loadingTransaction.Rollback();
                                throw;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Logs with application and sequence, then rethrows so callers can react.
                    Logger.LogError(e, "Error persisting submission unit: {application} / {sequence}", SubmissionCacheConfiguration.GetApplicationIdentifier(submissionUnit), submissionUnit.SequenceNumber);
                    throw;
                }
            }
        }

        /// <summary>
        /// Lists the location spellings under which the same sequence may have been stored. The
        /// given path is always included, and the other spellings are added only when the sequence
        /// folder has a parent and a grandparent.
        /// </summary>
        private string[] GeneratePossiblePaths(string path)
        {
            HashSet<string> possiblePaths = new HashSet<string>(new [] { path});

            DirectoryInfo sequenceFolder = Directory.GetParent(path);

            if (sequenceFolder?.Parent?.Parent != null)
            {
                string relativeCurrentSequencePath = sequenceFolder.Name;

                // paddedVersion holds the number without leading zeros and unpaddedVersion the
                // four-digit form. For folder "0003", they are "3" and "0003". A non-numeric
                // folder name throws FormatException.
                string paddedVersion = int.Parse(relativeCurrentSequencePath).ToString();
                string unpaddedVersion = paddedVersion.PadLeft(4, '0');

                // For ".../root/app/0003/index.xml" this adds ".../root/app/3/submissionunit.xml"
                // and ".../root/app/0003/index.xml".
                possiblePaths.Add(Path.Combine(sequenceFolder.Parent.FullName, paddedVersion, "submissionunit.xml"));
                possiblePaths.Add(Path.Combine(sequenceFolder.Parent.FullName, unpaddedVersion, "index.xml"));

                // Without an alternative root only the application folder's spellings are added.
                if (!string.IsNullOrEmpty(AlternativeRootPath))
                {
                    // With AlternativeRootPath "X", this adds "X/3/submissionunit.xml" and
                    // "X/0003/index.xml", then the same two under "X/app".
                    possiblePaths.Add(Path.Combine(AlternativeRootPath, paddedVersion, "submissionunit.xml"));
                    possiblePaths.Add(Path.Combine(AlternativeRootPath, unpaddedVersion, "index.xml"));

                    string relativeCurrentApplicationPath = sequenceFolder.Parent.Name;

                    possiblePaths.Add(Path.Combine(AlternativeRootPath, relativeCurrentApplicationPath, paddedVersion, "submissionunit.xml"));
                    possiblePaths.Add(Path.Combine(AlternativeRootPath, relativeCurrentApplicationPath, unpaddedVersion, "index.xml"));
                }
            }

            return possiblePaths.ToArray();
        }

        public override SubmissionUnit GetSubmissionUnit(long id)
        {
            lock (_lock)
            {
                // Checks the loaded scope first, then reads the row by Id from the database.
                return SubmissionUnits.FirstOrDefault(s => s.Id == id) ?? _objectSpace.GetObject<SubmissionUnit>(id);
            }
        }

        public override SubmissionUnit GetSubmissionUnitWithSameSubmissionUnitIdRoot(bool useGlobalScope)
        {
            if (!useGlobalScope)
            {
                // Local scope searches only the loaded SubmissionUnits, without the lock.
                return SubmissionUnits.FirstOrDefault(submissionUnit => CurrentSubmissionUnit.SubmissionUnitIdRoot == submissionUnit.SubmissionUnitIdRoot);
            }

            lock (_lock)
            {
                ObjectQueryBuilder<SubmissionUnit> builder = new ObjectQueryBuilder<SubmissionUnit>(_objectSpace.QueryHelper);

                builder.AddCondition("SubmissionUnitIdRoot", CurrentSubmissionUnit.SubmissionUnitIdRoot, "=");
                ObjectQuery<SubmissionUnit> query = builder.CreateQuery();
                // Global scope queries all rows sharing the current SubmissionUnitIdRoot. It
                // returns the first one that passes the relevance check, with its file existing at
                // a path other than the current unit's.
                return _objectSpace.GetCollection<SubmissionUnit>(query).FirstOrDefault(s => IsSubmissionUnitRelevantForCurrentValidation(s.Id, null, CurrentSubmissionUnit));
            }
        }

        public override SubmissionUnit GetSubmissionUnitWithSameSubmissionIdRoot()
        {
            lock (_lock)
            {
                ObjectQueryBuilder<SubmissionUnit> builder = new ObjectQueryBuilder<SubmissionUnit>(_objectSpace.QueryHelper);

                builder.AddCondition("SubmissionIdRoot", CurrentSubmissionUnit.SubmissionIdRoot, "=");
                ObjectQuery<SubmissionUnit> query = builder.CreateQuery();
                // Returns the first row with the current SubmissionIdRoot in the same region,
                // ignoring case, but with a different SubmissionIdExtension. A row identical in
                // that field is skipped.
                return _objectSpace.GetCollection<SubmissionUnit>(query).FirstOrDefault(s => s.Region.Equals(CurrentSubmissionUnit.Region, StringComparison.InvariantCultureIgnoreCase) && s.SubmissionIdExtension != CurrentSubmissionUnit.SubmissionIdExtension);
            }
        }

        public override SubmissionUnit GetSubmissionUnitByApplicationIdRoot()
        {
            lock (_lock)
            {
                ObjectQueryBuilder<SubmissionUnit> builder = new ObjectQueryBuilder<SubmissionUnit>(_objectSpace.QueryHelper);

                builder.AddCondition("ApplicationIdRoot", CurrentSubmissionUnit.ApplicationIdRoot, "=");
                ObjectQuery<SubmissionUnit> query = builder.CreateQuery();
                // Same filter as above, but the rows are found by ApplicationIdRoot.
                return _objectSpace.GetCollection<SubmissionUnit>(query).FirstOrDefault(s => s.Region.Equals(CurrentSubmissionUnit.Region, StringComparison.InvariantCultureIgnoreCase) && s.SubmissionIdExtension != CurrentSubmissionUnit.SubmissionIdExtension);
            }
        }

        public override SubmissionUnit GetSubmissionUnitBySubmissionIdExtension(string submissionIdExtension)
        {
            lock (_lock)
            {
                ObjectQueryBuilder<SubmissionUnit> builder = new ObjectQueryBuilder<SubmissionUnit>(_objectSpace.QueryHelper);

                builder.AddCondition("SubmissionIdExtension", submissionIdExtension, "=");
                ObjectQuery<SubmissionUnit> query = builder.CreateQuery();
                // Returns the first row in the current region with the given extension, or null.
                return _objectSpace.GetCollection<SubmissionUnit>(query).FirstOrDefault(s => s.Region.Equals(CurrentSubmissionUnit.Region, StringComparison.InvariantCultureIgnoreCase));
            }
        }

        /// <summary>
        /// Looks for another stored copy of the current sequence. It reads that copy from its file
        /// rather than returning the database row.
        /// </summary>
        public override SubmissionUnit GetSameSequenceSubmissionUnit()
        {
            lock (_lock)
            {
                // Matched on the region's application-scope properties including the sequence.
                Collection<SubmissionUnit> existingSubmissionUnits = GetSubmissionUnits(CurrentSubmissionUnit, CurrentRegionSettings.ApplicationScopeResolvedPropertiesWithSequence);

                if (!existingSubmissionUnits.Any())
                {
                    return null;
                }

                // Keeps only rows whose file exists and is not the current unit's own file.
                foreach (SubmissionUnit submissionUnit in existingSubmissionUnits.Where(s => IsSubmissionUnitPathRelevant(CurrentSubmissionUnit, s.Path)))
                {
                    try
                    {
                        // Parsed from disk with no legacy reference. The result is not persisted.
                        SubmissionUnit loadedSubmissionUnit = new SubmissionUnit(Engine, CurrentRegionSettings, CurrentSubmissionUnit.ApplicationIdExtension, CurrentSubmissionUnit.ApplicationCode, CurrentSubmissionUnit.ApplicationIdRoot, CurrentSubmissionUnit.SubmissionIdRoot, null, submissionUnit.Path);
                        // The parsed sequence must equal the current one as a string. Otherwise
                        // the next candidate is tried.
                        if (loadedSubmissionUnit.SequenceNumber == CurrentSubmissionUnit.SequenceNumber)
                        {
                            return loadedSubmissionUnit;
                        }
                    }
                    catch
                    {
                        // Ignore broken submission units
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// True only when the stored path points to an existing file other than the given unit's
        /// file. Both paths are made absolute first, so relative paths resolve against the
        /// process's current directory.
        /// </summary>
        private bool IsSubmissionUnitPathRelevant(SubmissionUnit submissionUnit, string existingSubmissionUnitPath)
        {
            if (existingSubmissionUnitPath == null)
            {
                return false;
            }

            string existingSubmissionUnitAbsolutePath = Path.GetFullPath(existingSubmissionUnitPath);
            string submissionUnitPath = Path.GetFullPath(submissionUnit.Path);

            if (string.Equals(existingSubmissionUnitAbsolutePath, submissionUnitPath, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return File.Exists(existingSubmissionUnitAbsolutePath);
        }

        /// <summary>
        /// Returns the loaded scope, optionally with sequences after the current one. Those later
        /// sequences are refreshed, loaded from disk and read back from the database before the
        /// base class filters both lists by regulatory activity.
        /// </summary>
        public override SubmissionUnit[] GetSubmissionUnits(string regulatoryActivityId = null,
            string legacyRegulatoryActivityId = null,
            bool includeFollowingSequences = false)
        {
            List<SubmissionUnit> allLoadedSubmissionUnits = SubmissionUnits.ToList();
            List<SubmissionUnit> submissionUnitsFollowingCurrent = new List<SubmissionUnit>();

            if (includeFollowingSequences)
            {
                lock (_lock)
                {
                    HashSet<int> sequencesToLoad = GetFollowingSequencesToLoad();

                    Collection<SubmissionUnit> cachedRelevantSubmissionUnits =
                        GetSubmissionUnits(CurrentSubmissionUnit, CurrentRegionSettings.ApplicationScopeResolvedProperties);
                    // Only cached rows with a sequence above the current one are refreshed. For
                    // current sequence 5, rows 6 and up qualify.
                    List<SubmissionUnit> missingDbSubmissionUnits = cachedRelevantSubmissionUnits
                        .Where(s => int.Parse(s.SequenceNumber) > SequenceNumberInt).ToList();

                    // followingOnly is true, so the folder scan looks only for following
                    // sequences. The whole cached list serves for the root fallback.
                    ResetLoadAndFillGaps(missingDbSubmissionUnits, 
                        sequencesToLoad, cachedRelevantSubmissionUnits, true);

                    // Read again after loading, so newly stored following sequences are included.
                    submissionUnitsFollowingCurrent = GetSubmissionUnits(CurrentSubmissionUnit, CurrentRegionSettings.ApplicationScopeResolvedProperties).Where(s => int.Parse(s.SequenceNumber) > SequenceNumberInt).ToList();
                }
            }

            return FilterSubmissionUnitsRelevantForRegulatoryActivity(allLoadedSubmissionUnits,
                submissionUnitsFollowingCurrent, regulatoryActivityId, legacyRegulatoryActivityId);
        }

        public override ContextOfUse GetContextOfUse(string id, bool useGlobalScope = false)
        {
            if (!useGlobalScope)
            {
                // Local scope searches the layered CurrentView, where later sequences have
                // overridden earlier ones.
                return CurrentView.ContextOfUses.FirstOrDefault(context => context.IdRoot == id);
            }

            lock (_lock)
            {
                try
                {
                    ObjectQueryBuilder<ContextOfUse> builder = new ObjectQueryBuilder<ContextOfUse>(_objectSpace.QueryHelper);

                    builder.AddCondition("IdRoot", id, "=");

                    ObjectQuery<ContextOfUse> query = builder.CreateQuery();
                    Collection<ContextOfUse> persistedContextOfUses = _objectSpace.GetCollection<ContextOfUse>(query);

                    // A single hit is returned if relevant, whatever its IsUpdate value. With
                    // several hits, only entries that are not updates are checked, and the first
                    // relevant one wins.
                    switch (persistedContextOfUses.Count)
                    {
                        case 0:
                            return null;
                        case 1:
                            ContextOfUse contextOfUse = persistedContextOfUses.FirstOrDefault();
                            return IsSubmissionUnitRelevantForCurrentValidation(contextOfUse?.SubmissionUnitIdFk) ? contextOfUse : null;
                        default:
                            foreach (ContextOfUse contextOfUseToCheck in persistedContextOfUses.Where(contextOfUse => !contextOfUse.IsUpdate))
                            {
                                if (IsSubmissionUnitRelevantForCurrentValidation(contextOfUseToCheck.SubmissionUnitIdFk))
                                {
                                    return contextOfUseToCheck;
                                }
                            }
                            return null;
                    }
                }
                catch (Exception e)
                {
                    Logger.LogWarning(e, "Could not get context of use with id '{id}'", id);
                    // Query or relevance failures are logged and reported as not found.
                    return null;
                }
            }
        }

        /// <summary>
        /// Searches all cached applications; units of another region are never relevant, so
        /// ignoreOtherRegions changes nothing here.
        /// </summary>
        public override Document GetDocument(string id, bool ignoreOtherRegions = false)
        {
            lock (_lock)
            {
                try
                {
                    ObjectQueryBuilder<Document> builder = new ObjectQueryBuilder<Document>(_objectSpace.QueryHelper);

                    builder.AddCondition("IdRoot", id, "=");

                    ObjectQuery<Document> query = builder.CreateQuery();
                    Collection<Document> persistedDocuments = _objectSpace.GetCollection<Document>(query);

                    switch (persistedDocuments.Count)
                    {
                        case 0:
                            return null;
                        case 1:
                            Document document = persistedDocuments.FirstOrDefault();
                            // The document is passed along, so for a unit of another application
                            // the relevance check reloads that unit and requires the document to
                            // still be in it.
                            return IsSubmissionUnitRelevantForCurrentValidation(document?.SubmissionUnitIdFk, document) ? document : null;
                        default:
                            foreach (Document documentToCheck in persistedDocuments.Where(document => !document.IsUpdate))
                            {
                                if (IsSubmissionUnitRelevantForCurrentValidation(documentToCheck.SubmissionUnitIdFk, documentToCheck))
                                {
                                    return documentToCheck;
                                }
                            }
                            return null;
                    }
                }
                catch (Exception e)
                {
                    Logger.LogWarning(e, "Could not get document with id '{id}'", id);
                    return null;
                }
            }
        }

        public override Leaf GetLeaf(string applicationNumber, string applicationType, string sequenceNumber, string leafId, bool shouldBeInIchSection, string indexXmlPath)
        {
            lock (_lock)
            {
                try
                {
                    // Only region "US" uses the lookup below. Every other region goes to the base
                    // class.
                    if (CurrentSubmissionUnit.Region != "US")
                    {
                        return base.GetLeaf(applicationNumber, applicationType, sequenceNumber, leafId, shouldBeInIchSection, indexXmlPath);
                    }
                    
                    // The template keeps the current unit's values but takes the requested
                    // application number and type, so the query searches that application.
                    SubmissionUnit template = CurrentSubmissionUnit.CreateTemplate();
                    template.ApplicationIdExtension = applicationNumber;
                    template.ApplicationCode = applicationType;
                    // SingleOrDefault throws when two rows share the sequence. The catch below
                    // then returns null.
                    SubmissionUnit submissionUnit = GetSubmissionUnits(template, CurrentRegionSettings.ApplicationScopeResolvedProperties).SingleOrDefault(s => s.SequenceNumber == sequenceNumber);
                    if (submissionUnit == null)
                    {
                        // A sequence not in the cache is read from indexXmlPath and stored only
                        // for a different application. For the current application the result
                        // stays null.
                        if (applicationNumber != CurrentSubmissionUnit.ApplicationIdExtension || applicationType != CurrentSubmissionUnit.ApplicationCode)
                        {
                            submissionUnit = ReloadSubmissionUnit(CurrentSubmissionUnit.Region, applicationNumber, applicationType, indexXmlPath, sequenceNumber);
                        }
                    }
                    else
                    {
                        // The scope is ignored, so units already loaded, or with the current
                        // checksum, are used as stored.
                        submissionUnit = RefreshSubmissionUnit(submissionUnit, false, true, CurrentSubmissionUnit.Region, applicationNumber, applicationType, indexXmlPath);
                    }

                    // The leaf must match the id and lie in the ICH or regional section as asked;
                    // leaves without a section never match.
                    return submissionUnit?.Leafs.FirstOrDefault(leaf => leaf.LeafId == leafId && leaf.CheckSectionGroup(shouldBeInIchSection));
                }
                catch (Exception)
                {
                    // Any failure, including parse or persistence errors, makes the leaf count as
                    // not found.
                    return null;
                }
            }
        }

        public SubmissionUnit[] GetAllSubmissionUnits()
        {
            lock (_lock)
            {
                // The condition "1=1" is always true, so every stored unit is returned.
                return _objectSpace.GetCollection<SubmissionUnit>("1=1").ToArray();
            }
        }

        /// <summary>
        /// Returns an up-to-date version of a stored unit. It may be returned as is, reloaded from
        /// disk, or re-stored under a changed path. With ignoreApplicationScope, units already in
        /// the scope or carrying the current unit's checksum are returned without any disk check.
        /// </summary>
        private SubmissionUnit RefreshSubmissionUnit(SubmissionUnit submissionUnit, 
            bool force, bool ignoreApplicationScope,
                string region = null, string applicationNumber = null, string applicationType = null, string path = null)
        {
            if (ignoreApplicationScope)
            {
                if ( SubmissionUnits.Any(s => s.Id == submissionUnit.Id) || CurrentSubmissionUnit.Checksum.Equals(submissionUnit.Checksum))
                {
                    return submissionUnit;
                }
            }

            // Candidate locations passed to the refresh check, which can report a new location
            // through changedPath.
            string[] possiblePaths = GetAllPathsToSearchChecksum(submissionUnit.Path);
            if (force || submissionUnit.IsCacheRefreshNeeded(SubmissionCacheConfiguration.IsForwardCompatibilityAllowed(submissionUnit), SubmissionRootId, LegacyRegulatoryActivityReference, possiblePaths, out string changedPath))
            {
                // Missing region, application and path arguments fall back to the current unit and
                // the stored path. The expected sequence is always the stored one.
                SubmissionUnit reloadedSubmissionUnit = ReloadSubmissionUnit(region ?? CurrentSubmissionUnit.Region, 
                    applicationNumber ?? CurrentSubmissionUnit.ApplicationIdExtension,
                    applicationType ?? CurrentSubmissionUnit.ApplicationCode,
                    path ?? submissionUnit.Path, submissionUnit.SequenceNumber);
                if (reloadedSubmissionUnit == null)
                {
                    // ReloadSubmissionUnit returns null when the file's sequence differs. Callers
                    // such as RefreshSubmissionUnits then delete the row.
                    throw new Exception("Reloaded sequence number is not matching the one in the cache database.");
                }
                return reloadedSubmissionUnit;
            }


            // No refresh needed and no new location: the stored unit is returned unchanged.
            if (string.IsNullOrEmpty(changedPath))
            {
                return submissionUnit;
            }

            submissionUnit.Path = changedPath;

            // Only the location changed. The unit is stored again with the new path and read back
            // through GetSubmissionUnit.
            PersistSubmissionUnit(submissionUnit);

            return GetSubmissionUnit(submissionUnit.Id);
        }

        /// <summary>
        /// Decides whether a stored unit may serve as earlier content. It must be in the current
        /// region and must not be the current unit, judged by SubmissionUnitIdRoot or by the path
        /// check. If it is in the current application, its sequence must be lower than the current
        /// one.
        /// </summary>
        private bool IsSubmissionUnitRelevantForCurrentValidation(long? submissionUnitId, Document documentToCheck = null, SubmissionUnit currentSubmissionUnit = null)
        {
            if (!submissionUnitId.HasValue)
            {
                return false;
            }

            SubmissionUnit submissionUnit = _objectSpace.GetObject<SubmissionUnit>(submissionUnitId);
            if (!submissionUnit.Region.Equals(CurrentSubmissionUnit.Region, StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }

            // Without a unit argument, a row sharing the current SubmissionUnitIdRoot counts as
            // the current unit itself. With one, the path must point to another existing file.
            if (currentSubmissionUnit == null)
            {
                if (submissionUnit.SubmissionUnitIdRoot?.Equals(CurrentSubmissionUnit.SubmissionUnitIdRoot, StringComparison.InvariantCultureIgnoreCase) == true)
                {
                    return false;
                }
            }
            else if (!IsSubmissionUnitPathRelevant(currentSubmissionUnit, submissionUnit.Path))
            {
                return false;
            }

            if (IsSubmissionUnitBelongingToCurrentApplication(submissionUnit))
            {
                // For current sequence 5, a unit of the same application with sequence 3 is
                // relevant, while 5 or 7 is not.
                return int.Parse(submissionUnit.SequenceNumber) < SequenceNumberInt;
            }

            if (documentToCheck != null)
            {
                try
                {
                    // For another application, the unit is refreshed from disk and must still
                    // contain the document's IdRoot. Any failure during the reload counts as not
                    // relevant.
                    SubmissionUnit refreshedSubmissionUnit = RefreshSubmissionUnit(submissionUnit, false, true, submissionUnit.Region, submissionUnit.ApplicationIdExtension, submissionUnit.ApplicationCode, submissionUnit.Path);
                    return refreshedSubmissionUnit.Documents.Any(d => d.IdRoot.Equals(documentToCheck.IdRoot));
                }
                catch
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Compares the current unit and the given one on every application-scope property of the
        /// current region. The first difference returns false.
        /// </summary>
        private bool IsSubmissionUnitBelongingToCurrentApplication(SubmissionUnit submissionUnit)
        {
            RegionSettings regionSettings = SubmissionCacheConfiguration.GetRegionSettings(CurrentSubmissionUnit.Region);

            foreach (PropertyInfo pi in regionSettings.ApplicationScopeResolvedProperties)
            {
                object currentValue = pi.GetValue(CurrentSubmissionUnit);
                object existingValue = pi.GetValue(submissionUnit);

                if (currentValue is string currentString && existingValue is string existingString)
                {
                    // Two empty strings match. Otherwise the strings must be equal by ordinal,
                    // case-sensitive comparison.
                    if (string.IsNullOrEmpty(currentString) && string.IsNullOrEmpty(existingString) || currentString.Equals(existingString))
                    {
                        continue;
                    }

                    return false;
                }

                // Null and non-string values reach this operator on object, which compares
                // references.
                if (currentValue != existingValue)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
