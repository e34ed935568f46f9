using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache.Models;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache
{
    /// <summary>
    /// Disposable, so the owner should release it, for example with a using block, once it no
    /// longer needs the cache.
    /// </summary>
    public interface ISubmissionCache : IDisposable
    {
        SubmissionUnit CurrentSubmissionUnit { get; }

        void ResetCurrentSubmissionUnit();

        /// <summary>
        /// validSequences is optional and null when omitted. All other arguments must be passed
        /// explicitly.
        /// </summary>
        void SetApplicationScope(string overwriteSequenceBasedOn, bool isStagingContext, bool enforceAlternativePath, SubmissionUnit currentSubmissionUnit, string applicationFolder, 
            string alternativeRootPath, string submissionRootId, string legacyRegulatoryActivityReference, Dictionary<int, string> validSequences = null);

        void DeleteSubmissionUnitTemplate(SubmissionUnit submissionUnitTemplateToDelete, IEnumerable<PropertyInfo> propertiesToUse);

        void PersistCurrentSubmissionUnit();

        SubmissionUnit GetSubmissionUnit(long id);

        /// <summary>
        /// useGlobalScope has no default here, unlike in GetContextOfUse.
        /// </summary>
        SubmissionUnit GetSubmissionUnitWithSameSubmissionUnitIdRoot(bool useGlobalScope);

        SubmissionUnit GetSubmissionUnitWithSameSubmissionIdRoot();

        SubmissionUnit GetSubmissionUnitByApplicationIdRoot();

        SubmissionUnit GetSubmissionUnitBySubmissionIdExtension(string submissionIdExtension);

        SubmissionUnit GetSameSequenceSubmissionUnit();

        /// <summary>
        /// All three filters are optional: both ids default to null and includeFollowingSequences
        /// defaults to false.
        /// </summary>
        SubmissionUnit[] GetSubmissionUnits(string regulatoryActivityId = null, string legacyRegulatoryActivityId = null, bool includeFollowingSequences = false);

        ContextOfUse GetContextOfUse(string id, bool useGlobalScope = false);

        ContextOfUse GetContextOfUseReplacement(string replacedCouId);

        ContextOfUse[] GetContextOfUses();

        Keyword GetKeyword(string valueCodeSystem, string valueCode);

        Keyword GetKeywordFromCurrentSubmissionUnitOrDatabase(string codeSystem, string code);

        Keyword[] GetKeywords(string valueCodeSystem);

        Document GetDocument(string id, bool ignoreOtherRegions = false);

        Document GetDocumentFromApplicationScope(string id);

        /// <summary>
        /// includeUpdates defaults to true, unlike ignoreOtherRegions and the other optional flags
        /// here, which default to false.
        /// </summary>
        Document[] GetDocuments(string documentId, bool includeUpdates = true, bool ignoreOtherRegions = false);

        /// <summary>
        /// Gets the document or leaf.
        /// </summary>
        /// <param name="submissionCacheConfiguration">The submission cache configuration.</param>
        /// <param name="contextOfUse">The context of use.</param>
        /// <param name="document">The document to create if it does not exist.</param>
        /// <param name="leaf">The leaf to create if it does not exist.</param>
        /// <param name="submissionUnit">The submission unit the document and/or leaf is or will be from.</param>
        /// <returns><c>true</c> if the document already exists; <c>false</c> if the document and leaf had to be created in the submission unit template.</returns>
        bool GetDocumentOrLeaf(ISubmissionCacheConfiguration submissionCacheConfiguration, ContextOfUse contextOfUse, ref Models.Document document, out Leaf leaf, out SubmissionUnit submissionUnit);

        /// <summary>
        /// leaf is an out value, so it is assigned on every return, even a false one; check the
        /// result before using it.
        /// </summary>
        bool IsReferencedLeafFound(string couReplaceReplaceIdExtension, out Leaf leaf);

        /// <summary>
        /// problemSubmissionUnit and problemId are out values, assigned on every return whatever
        /// the result.
        /// </summary>
        bool IsLeafAlreadyModified(Leaf leaf, ContextOfUse[] legacyRelevantContextOfUses, Leaf[] legacyRelevantLeaves, out SubmissionUnit problemSubmissionUnit, out string problemId, bool checkDeleteNotReplaceOperation);

        Contact[] GetActiveContacts();

        Leaf GetLeaf(string applicationNumber, string applicationType, string sequenceNumber, string leafId, bool shouldBeInIchSection, string indexXmlPath);

        Leaf GetLeafByApplicationIdRoot(string applicationIdRoot, string sequenceNumber, string leafId, bool shouldBeInIchSection);

        Leaf[] GetLeafs();

        Dictionary<string, string> GetApplicationTypeMappingNewToOld();

        /// <summary>
        /// Analyse the given legacy reference.
        /// <para>
        ///   The division into the granular data is only based on the path and only this string, not matching anything
        ///   from the database. This can be used to match the current path with a legacy path, but also to provide a
        ///   referenced application even if no submission unit could be found.
        /// </para>
        /// </summary>
        /// <param name="legacyReferenceIdentifier">The legacy reference identifier.</param>
        /// <param name="submissionUnitPath">The submission unit path (used for the declared folder and the offsets).</param>
        /// <param name="leafId">The leaf identifier.</param>
        /// <param name="applicationFolder">The application folder.</param>
        /// <param name="applicationCode">The application code.</param>
        /// <param name="applicationNumber">The application number.</param>
        /// <param name="applicationIdRoot">The application identifier root.</param>
        /// <param name="sequence">The sequence.</param>
        /// <param name="xmlType">Type of the XML.</param>
        /// <param name="xmlFilePath">The XML file path.</param>
        /// <returns>True if the legacy reference is in the correct format.</returns>
        bool GetDataFromLegacyReference(string legacyReferenceIdentifier, string submissionUnitPath, out string leafId, out string applicationFolder, out string applicationCode,
            out string applicationNumber, out string applicationIdRoot, out string sequence, out string xmlType, out string xmlFilePath);

        /// <summary>
        /// applicationFolderName is assigned even when false is returned.
        /// </summary>
        bool GetApplicationTypeAndNumberFolderName(string path, bool isPrimary, string applicationCode, string applicationIdExtension, out string applicationFolderName);
    }
}
