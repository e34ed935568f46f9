/*
 * Submission cache that reads submission units from folders and keeps them only in memory.
 * SetApplicationScope must run first. It records the scope, loads the units, numbers them from a
 * shared counter and layers them into CurrentView, and the lookup methods then read that state.
 * Deleting and persisting only log a warning, and several lookups always return null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.Logging;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache.Models;

namespace Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache
{
    public class LocalSubmissionCache : BaseSubmissionCache
    {
        /// <summary>
        /// Static, so every instance in the process draws ids from the same counter. Ids keep
        /// rising across calls and are never reused.
        /// </summary>
        private static int _currentId = 1;

        public LocalSubmissionCache(ISubmissionCacheConfiguration submissionCacheConfiguration, IWorkflowEngine engine, ILogger<LocalSubmissionCache> logger)
            : base(submissionCacheConfiguration, engine, logger)
        {
        }

        public override void SetApplicationScope(
            string overwriteSequenceBasedOn,
            bool isStagingContext,
            bool enforceAlternativePath,
            SubmissionUnit currentSubmissionUnit,
            string applicationFolder,
            string alternativeRootPath,
            string submissionRootId,
            string legacyRegulatoryActivityReference,
            Dictionary<int, string> validSequences = null)
        {
            SetApplicationScopeException = null;
            ApplicationFolder = applicationFolder;
            AlternativeRootPath = alternativeRootPath;
            SubmissionRootId = submissionRootId;
            LegacyRegulatoryActivityReference = legacyRegulatoryActivityReference;
            // Throws FormatException when the sequence number is not an integer; for example,
            // "0003" parses to 3.
            SequenceNumberInt = int.Parse(currentSubmissionUnit.SequenceNumber);
            ValidSequences = validSequences;

            // The view is reset to an empty unit before layering, so nothing from an earlier scope
            // carries over.
            CurrentView = new SubmissionUnit();
            CurrentSubmissionUnit = currentSubmissionUnit;
            // With the SubmissionCacheConfiguration class, an unknown region throws
            // ArgumentException here, before any folder is read.
            CurrentRegionSettings = SubmissionCacheConfiguration.GetRegionSettings(CurrentSubmissionUnit.Region);
            EnforceAlternativePath = enforceAlternativePath;

            var sequencesToLoad = GetSequencesToLoad();
            // sequencesToLoad is passed by ref, so this call may change the list it was given.
            var missingSubmissionUnits = GetMissingSubmissionUnitsFromFolders(ref sequencesToLoad, out var currentErrors, false);
            foreach (var submissionUnit in missingSubmissionUnits)
            {
                // Ids are handed out in the order the units come back from the folder scan.
                submissionUnit.SetId(_currentId++);
            }

            CheckStillMissingSequences(missingSubmissionUnits);

            SubmissionUnits = missingSubmissionUnits.ToArray();

            // Each unit is layered onto the view built so far, so the order of SubmissionUnits
            // decides which unit's data comes out on top.
            foreach (var submissionUnit in SubmissionUnits)
            {
                CurrentView = new SubmissionUnit(CurrentView, submissionUnit);
            }
        }

        public override void DeleteSubmissionUnitTemplate(SubmissionUnit submissionUnitTemplateToDelete, IEnumerable<PropertyInfo> propertiesToUse)
        {
            Logger.LogWarning("Local submission cache does not support deleting");
        }

        public override void PersistCurrentSubmissionUnit()
        {
            Logger.LogWarning("Local submission cache does not support persisting");
        }

        public override SubmissionUnit GetSubmissionUnit(long id)
        {
            // Linear search over the loaded units; returns null when no unit has the id.
            return SubmissionUnits.FirstOrDefault(submissionUnit => id == submissionUnit.Id);
        }

        /// <summary>
        /// useGlobalScope has no effect here. The first loaded unit whose SubmissionUnitIdRoot
        /// equals the current unit's is returned, or null.
        /// </summary>
        public override SubmissionUnit GetSubmissionUnitWithSameSubmissionUnitIdRoot(bool useGlobalScope)
        {
            return SubmissionUnits.FirstOrDefault(submissionUnit => CurrentSubmissionUnit.SubmissionUnitIdRoot == submissionUnit.SubmissionUnitIdRoot);
        }

        /// <summary>
        /// This lookup and the next three have no data behind them in this cache and always return
        /// null.
        /// </summary>
        public override SubmissionUnit GetSubmissionUnitWithSameSubmissionIdRoot()
        {
            return null;
        }

        public override SubmissionUnit GetSubmissionUnitByApplicationIdRoot()
        {
            return null;
        }

        public override SubmissionUnit GetSubmissionUnitBySubmissionIdExtension(string submissionIdExtension)
        {
            return null;
        }

        public override SubmissionUnit GetSameSequenceSubmissionUnit()
        {
            return null;
        }

        /// <summary>
        /// When includeFollowingSequences is set, the following sequences are read from folders
        /// again on every call. Those extra units get no id from _currentId.
        /// </summary>
        public override SubmissionUnit[] GetSubmissionUnits(string regulatoryActivityId = null, string legacyRegulatoryActivityId = null, bool includeFollowingSequences = false)
        {
            var submissionUnits = SubmissionUnits.ToList();
            List<SubmissionUnit> missingSubmissionUnits = new List<SubmissionUnit>();
            if (includeFollowingSequences)
            {
                var sequencesToLoadAll = GetFollowingSequencesToLoad();
                missingSubmissionUnits = GetMissingSubmissionUnitsFromFolders(ref sequencesToLoadAll, out _, true);
            }

            return FilterSubmissionUnitsRelevantForRegulatoryActivity(submissionUnits, missingSubmissionUnits, regulatoryActivityId, legacyRegulatoryActivityId);
        }

        public override ContextOfUse GetContextOfUse(string id, bool useGlobalScope = false)
        {
            // Searches the merged view, not the single units, by exact IdRoot; useGlobalScope is
            // ignored.
            return CurrentView.ContextOfUses.FirstOrDefault(context => context.IdRoot == id);
        }

        public override Document GetDocument(string id, bool ignoreOtherRegions = false)
        {
            var documents = GetDocuments(id, true, ignoreOtherRegions);
            // One match is returned as is, even if it is an update. Otherwise the first non-update
            // match is chosen, or null: with no matches, or when every match is an update.
            return documents.Length != 1 ? documents.FirstOrDefault(d => !d.IsUpdate) : documents[0];
        }

        public override void Dispose()
        {
            // Nothing to release: the cache holds only objects read from files.
        }
    }
}
