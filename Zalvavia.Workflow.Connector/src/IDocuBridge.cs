/*
 * Contract for a repository connection that adds document operations to the URL, authentication
 * and user helpers of IFoundationConnector. It also extends IDisposable, so whoever obtains one
 * owns its lifetime and must dispose it. The operations cover reading objects and setting
 * attributes, exchange import and export, submission import, publishing, job logs and results,
 * user and group lookup, document import, copy, delete, content download and permission
 * assignment.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Zalvavia.Workflow.Connector.DataTypes;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Models;

namespace Zalvavia.Workflow.Connector
{

    public interface IDocuBridge : IFoundationConnector, IDisposable
    {
        void CheckConnection();
        /// <summary>
        /// Takes a batch of ids and returns the base type DVOBase, so callers downcast to concrete
        /// types such as Version.
        /// </summary>
        IEnumerable<DVOBase> Get(IEnumerable<string> dvoIds);
        /// <summary>
        /// The value is a sequence of objects, so one call can set more than one value for an
        /// attribute key.
        /// </summary>
        void SetAttribute(string dvoId, string attKey,
            IEnumerable<object> value, bool automaticallySelectLevel);
        IEnumerable<Document> GetRelatedApplications(string app);
        IEnumerable<Folder> GetRelatedSequences(string app, string seq);
        IEnumerable<DictionaryItem> GetDictionary(string key);
        string ExchangeImport(string poolName, string packageName);
        string ExchangeExport(string poolName, string packageName,
            IEnumerable<string> folderIds, bool recursive);
        IEnumerable<SubmissionImportPreview> GetSubmissionImportPreview(string poolName, IEnumerable<string> indexFiles);
        string ImportSubmissions(string poolName, string containerId, IEnumerable<ImportSubmission> submissions);
        /// <summary>
        /// Filters by a single PoolType member.
        /// </summary>
        IEnumerable<Pool> GetPools(PoolType type);
        IEnumerable<IndexFile> GetImportLocationInfo(string poolName, string relativePath, bool calculateMd5);
        /// <summary>
        /// Parameter values may be null, because the dictionary's value type is the nullable
        /// Object?.
        /// </summary>
        bool ExecuteProcedure(IEnumerable<string> dvoIds, string procedureName, Dictionary<string, Object?> procedureParameters);
        /// <summary>
        /// The skip and take arguments page through the log entries rather than returning the whole
        /// log.
        /// </summary>
        IEnumerable<JobLogEntry> GetJobLog(string jobId, string language, int skip, int take);
        IDictionary<string, ICollection<string>> GetJobResults(string jobId);
        string Publish(string poolName, string applicationName, string containerId,
            IEnumerable<int> sequence, IEnumerable<int> compareToSequence, PublishingFormat format);
        IEnumerable<Document> Search(string criteria);
        UserInfo GetUserInfo(string userName);
        string GetUser(string userName);
        string GetUsers(string search, string searchItem);
        string GetUserName(string userId);
        string GetGroup(string groupName);
        IEnumerable<ComponentVersion> GetVersionInformation();
        List<string> ImportSingleDocument(string path, bool setCurrentVersion, string docType, string version, string description);
        List<string> AddSingleDocumentAsNewVersion(string path, string documentId, string versionId, bool setCurrentVersion, string version);
        List<string> AddSingleDocumentAsNewObjectToExistingVersion(string path, string documentId, string versionId, bool setCurrentVersion);
        List<int> Delete(string id);
        bool GetContent(string objectId, string destFile, bool isAutoType);
        string Copy(string sourceObjectId, string version, string description,
            string documentTypeKey, bool createAsTemplate, bool createAsPlan, bool createAsNewVersion);
        XmlDocument GetCurrentView(string folderId, string sequence, IEnumerable<string> studyStfLeafIDs);
        Tuple<string, string> GetPreviousSequenceAndFolderId(string appNo, string sequence, string searchAttribute);
        XmlDocument GetApplicationSequencesFromRepository(string appFolder);
        /// <summary>
        /// The permission argument is a plain int, not the Permissions flags enum; clearExisting is
        /// optional and defaults to false.
        /// </summary>
        void SetClassicUserPermission(string[] dvoIds, int[] userIds,
            int permission, string userIdType, bool clearExisting = false);
        bool UpdateAttributes(string objectId);
        XmlDocument AutoAssign(
            string folderId, string cmsType, string operation,
            XmlDocument xParamsCms, XmlDocument xParamsDoB);
        IDictionary<string, string> GetLicense();
    }
}
