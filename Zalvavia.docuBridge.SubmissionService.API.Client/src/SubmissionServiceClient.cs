/*
 * Lets one object stand in wherever a submission, submission I/O or submission admin service is
 * expected, and turns each interface call into a call on one of three generated clients built over
 * a single shared HttpClient. The class keeps no state beyond those three clients, so once it is
 * constructed every member can be called in any order without further setup. Members that take a
 * sequence either copy it into an array or pass it straight on, depending on the member. Several
 * results are reshaped on the way back: array copies, unwrapped streams, and null for an empty
 * item. Where a member has both a blocking and an Async form, both apply the same argument order,
 * null handling and result conversion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;
using Zalvavia.docuBridge.SubmissionService.API.Legacy.v1;

namespace Zalvavia.docuBridge.SubmissionService.API.Client.Legacy.v1
{
    /// <summary>
    /// Implements the three service interfaces by forwarding each call to one of three generated
    /// base clients. The wrapper adds no caching or retries of its own. It only reorders arguments,
    /// wraps some of them into request objects, copies sequences into arrays and unwraps response
    /// streams. Routes: POST {BaseAddress}/{Submission|SubmissionIO|SubmissionAdmin}/{Operation}
    /// with the named arguments as a JSON object (see ApiClientBase).
    /// </summary>
    public class SubmissionServiceClient : ISubmissionService, ISubmissionIOService, ISubmissionAdminService
    {
        /// <summary>
        /// Serves every ISubmissionService member, which is most of the class: snapshots, views,
        /// nodes, annotations, volumes, keywords and note replies all go through this client.
        /// </summary>
        private readonly SubmissionServiceClientBase _client;
        /// <summary>
        /// Serves the pool, folder, import, publish and exchange members of ISubmissionIOService.
        /// No other member touches it.
        /// </summary>
        private readonly SubmissionIOServiceClientBase _io;
        /// <summary>
        /// Serves only the submission-format and node-attribute-type listings, in their blocking
        /// and Async forms.
        /// </summary>
        private readonly SubmissionAdminServiceClientBase _admin;

        /// <summary>
        /// Returns the same fixed identifier on every read. Because it is static, a caller can read
        /// it without creating a client or supplying an HttpClient.
        /// </summary>
        public static string ServiceName
        {
            get
            {
                return "SubmissionService";
            }
        }

        /// <summary>
        /// All three base clients are built over the same HttpClient instance. This class does not
        /// dispose it and does not implement IDisposable, so the caller keeps ownership of the
        /// HttpClient and must keep it usable for as long as this client is in use.
        /// </summary>
        public SubmissionServiceClient(System.Net.Http.HttpClient httpClient)
        {
            _client = new SubmissionServiceClientBase(httpClient);
            _io = new SubmissionIOServiceClientBase(httpClient);
            _admin = new SubmissionAdminServiceClientBase(httpClient);
        }

        /// <summary>
        /// Returns the string produced by the base client unchanged. Many members below take a
        /// snapshotId, and this class does not derive one itself.
        /// </summary>
        public string Use(string containerId)
        {
            return _client.Use(containerId);
        }

        public void Discard(string snapshotId)
        {
            _client.Discard(snapshotId);
        }

        /// <summary>
        /// viewId is moved ahead of descriptor when forwarded, because the base client takes the
        /// optional id before the descriptor. When it is omitted, null is passed on and this class
        /// picks no default.
        /// </summary>
        public ViewDTO CreateView(string snapshotId, string partId, ViewDescriptorDTO descriptor, int? viewId = null)
        {
            return _client.CreateView(snapshotId, partId, viewId, descriptor);
        }

        public void CloseView(int viewId)
        {
            _client.CloseView(viewId);
        }

        /// <summary>
        /// All five values are forwarded in their original order. Whether autoRelease has any
        /// effect is decided by the base client, not here.
        /// </summary>
        public void Lock(string snapshotId, int generation, string id, LockType type, bool autoRelease)
        {
            _client.Lock(snapshotId, generation, id, type, autoRelease);
        }

        public void Release(string snapshotId, int generation, string id)
        {
            _client.Release(snapshotId, generation, id);
        }

        public void ReleaseAll(string snapshotId)
        {
            _client.ReleaseAll(snapshotId);
        }

        public void SaveChanges(string snapshotId)
        {
            _client.SaveChanges(snapshotId);
        }

        public void UpdateNode(string snapshotId, int generation, NodeDTO node)
        {
            _client.UpdateNode(snapshotId, generation, node);
        }

        /// <summary>
        /// ids and update are packed into one UpdateNodesRequestDTO, while mode goes separately and
        /// ahead of it. The Ids property holds the caller's own array reference, so the array is
        /// not copied before sending.
        /// </summary>
        public void UpdateNodes(string snapshotId, int generation, string[] ids, NodeUpdateDTO update, OperationMode mode)
        {
            _client.UpdateNodes(snapshotId, generation, mode, new UpdateNodesRequestDTO { Ids = ids, Update = update });
        }

        public string AddNode(string snapshotId, int generation, string relatedId, NodeRelation relation, NodeDTO node)
        {
            return _client.AddNode(snapshotId, generation, relatedId, relation, node);
        }

        public void MoveItem(string snapshotId, int generation, string id, string relatedId, NodeRelation relation)
        {
            _client.MoveItem(snapshotId, generation, id, relatedId, relation);
        }

        public string CopyItem(string snapshotId, int generation, string relatedId, NodeRelation relation, string sourceItemId, ViewDataDTO sourceViewData)
        {
            return _client.CopyItem(snapshotId, generation, relatedId, relation, sourceItemId, sourceViewData);
        }

        public void DeleteItem(string snapshotId, int generation, string itemId)
        {
            _client.DeleteItem(snapshotId, generation, itemId);
        }

        public void DeleteItems(string snapshotId, int generation, string parentId, ViewItemType itemTypes)
        {
            _client.DeleteItems(snapshotId, generation, parentId, itemTypes);
        }

        public AnnotationResultDTO GetAnnotations(int viewId, AnnotationSearchCriteriaDTO criteria)
        {
            return _client.GetAnnotations(viewId, criteria);
        }

        /// <summary>
        /// A null resultId is forwarded as null. This class neither builds nor checks result ids.
        /// </summary>
        public ItemResultDTO GetSubItems(int viewId, string id, ViewItemType itemTypes, string resultId = null)
        {
            return _client.GetSubItems(viewId, id, itemTypes, resultId);
        }

        /// <summary>
        /// A null generation is passed through unchanged. Choosing a generation when none is given
        /// is left to the base client or server.
        /// </summary>
        public NodeDTO GetNode(int viewId, string nodeId, int? generation = null)
        {
            return _client.GetNode(viewId, nodeId, generation);
        }

        /// <summary>
        /// A 204 reply reaches this method as an ApiException from the base client. Only that
        /// status is turned into a null result, so callers can test the returned item for null
        /// instead of catching.
        /// </summary>
        public ViewItemDTO GetItem(int viewId, string id)
        {
            try
            {
                return _client.GetItem(viewId, id);
            }
            catch (ApiException ex)
            {
                // The bare throw rethrows every other status, such as 404 or 500, with its
                // original stack trace intact. Only 204 is absorbed.
                if (ex.StatusCode == 204)
                    return null;
                else
                    throw;
            }
        }

        /// <summary>
        /// The two optional filters default to null and are forwarded as null when omitted.
        /// GetParts below handles them the same way.
        /// </summary>
        public ContainerDTO GetContainer(string snapshotId, string applicationViewId = null, string sequenceFilterId = null)
        {
            return _client.GetContainer(snapshotId, applicationViewId, sequenceFilterId);
        }

        public ContainerPartsDTO GetParts(string snapshotId, string applicationViewId = null, string sequenceFilterId = null)
        {
            return _client.GetParts(snapshotId, applicationViewId, sequenceFilterId);
        }

        public string AddAnnotation(string snapshotId, int generation, AnnotationDTO annot)
        {
            return _client.AddAnnotation(snapshotId, generation, annot);
        }

        public CreateAnnotationsResultDTO CreateAnnotations(int viewId, CreateAnnotationsDataDTO data)
        {
            return _client.CreateAnnotations(viewId, data);
        }

        /// <summary>
        /// The sequence is copied with ToArray before the request is made, so a lazy query is
        /// enumerated once, here, and later changes to its source do not affect what is sent. A
        /// null sequence stays null and is not replaced with an empty array.
        /// </summary>
        public void UpdateAnnotations(string snapshotId, int generation, IEnumerable<AnnotationDTO> annots)
        {
            _client.UpdateAnnotations(snapshotId, generation, annots != null ? annots.ToArray() : null);
        }

        public void BatchUpdateAnnotations(int viewId, IEnumerable<string> ids, AnnotationUpdateDataDTO data)
        {
            // ids is copied into an array and stored next to Data in a single request object. If
            // the caller passes null ids, the request's Ids is null rather than empty.
            _client.BatchUpdateAnnotations(viewId, new BatchUpdateAnnotationsRequestDTO { Ids = ids != null ? ids.ToArray() : null, Data = data });
        }

        public void DeleteAnnotations(string snapshotId, int generation, IEnumerable<string> ids)
        {
            // Unlike UpdateAnnotations, the ids sequence is handed on as it is, so any enumeration
            // happens inside the base client rather than here.
            _client.DeleteAnnotations(snapshotId, generation, ids);
        }

        public void Synchronize(string snapshotId)
        {
            _client.Synchronize(snapshotId);
        }

        public void RenumberNodes(int viewId, IEnumerable<string> nodeIds)
        {
            // nodeIds is passed through without copying, so the base client receives the caller's
            // own sequence.
            _client.RenumberNodes(viewId, nodeIds);
        }

        public void UpdatePart(string snapshotId, int generation, PartDTO part)
        {
            _client.UpdatePart(snapshotId, generation, part);
        }

        public void UpdateBookmark(string snapshotId, int generation, BookmarkDTO bookmark)
        {
            _client.UpdateBookmark(snapshotId, generation, bookmark);
        }

        public string AddBookmark(string snapshotId, int generation, string relatedId, NodeRelation relation, BookmarkDTO bookmark)
        {
            return _client.AddBookmark(snapshotId, generation, relatedId, relation, bookmark);
        }

        public ItemResultDTO FindItems(int viewId, FindItemCriteriaDTO criteria)
        {
            return _client.FindItems(viewId, criteria);
        }

        public void RevertNode(string snapshotId, int generation, string nodeId)
        {
            _client.RevertNode(snapshotId, generation, nodeId);
        }

        public void AssignObject(string snapshotId, int generation, string nodeId, string objectId, string nodeTitleExpression)
        {
            _client.AssignObject(snapshotId, generation, nodeId, objectId, nodeTitleExpression);
        }

        /// <summary>
        /// A null parameters dictionary is replaced with a new empty one, so the base client always
        /// gets a non-null dictionary. A dictionary supplied by the caller is passed by reference
        /// and is not copied.
        /// </summary>
        public AutoAssignResultDTO AutoAssignObject(string snapshotId, int generation, string objectId, AutoAssignOperation op, string targetBranchId = null, Dictionary<string, object> parameters = null)
        {
            return _client.AutoAssignObject(snapshotId, generation, objectId, op, targetBranchId, parameters == null ? new Dictionary<string, object>() : parameters);
        }

        public bool IsModified(string snapshotId)
        {
            return _client.IsModified(snapshotId);
        }

        public NodeTocSettingsDTO GetNodeTocSettings(int viewId, string nodeId)
        {
            return _client.GetNodeTocSettings(viewId, nodeId);
        }

        public void UpdateNodeTocSettings(string snapshotId, int generation, string nodeId, NodeTocSettingsDTO settings)
        {
            _client.UpdateNodeTocSettings(snapshotId, generation, nodeId, settings);
        }

        public bool CreateToc(int viewId, string nodeId)
        {
            return _client.CreateToc(viewId, nodeId);
        }

        /// <summary>
        /// The base client returns a wrapper, and only its Stream is handed back. The wrapper is
        /// not kept, so the caller receives the stream and is responsible for reading and disposing
        /// it.
        /// </summary>
        public Stream CreateTocAsStream(int viewId, string nodeId, string options)
        {
            return _client.CreateTocAsStream(viewId, nodeId, options).Stream;
        }

        /// <summary>
        /// Arguments are reordered, with recursive and saveImmediately moved ahead of nodeIds in
        /// the base call. saveImmediately is false when omitted.
        /// </summary>
        public int ElevateInternalObjects(int viewId, IEnumerable<string> nodeIds, bool recursive, bool saveImmediately = false)
        {
            return _client.ElevateInternalObjects(viewId, recursive, saveImmediately, nodeIds);
        }

        public IEnumerable<DocumentDTO> FindDocuments(DocumentCriteriaDTO criteria)
        {
            return _client.FindDocuments(criteria);
        }

        /// <summary>
        /// Returns only the Stream from the report response wrapper. parameters is forwarded as
        /// given, and unlike AutoAssignObject, a null dictionary is not replaced.
        /// </summary>
        public Stream CreateReport(int viewId, string name, Dictionary<string, object> parameters)
        {
            return _client.CreateReport(viewId, name, parameters).Stream;
        }

        public void BuildVolumes(int viewId, string nodeId)
        {
            _client.BuildVolumes(viewId, nodeId);
        }

        public IEnumerable<VolumeDTO> GetVolumes(int viewId, IEnumerable<string> volumeIds)
        {
            return _client.GetVolumes(viewId, volumeIds);
        }

        public IEnumerable<string> AddVolumes(int viewId, IEnumerable<PagePointer> pagePointer)
        {
            return _client.AddVolumes(viewId, pagePointer);
        }

        public void DeleteVolumes(int viewId, IEnumerable<string> volumeIds)
        {
            _client.DeleteVolumes(viewId, volumeIds);
        }

        public void UpdateVolumes(int viewId, IEnumerable<VolumeDTO> volumes)
        {
            _client.UpdateVolumes(viewId, volumes);
        }

        public Dictionary<string, StatsDTO> GetStats(int viewId, IEnumerable<string> ids)
        {
            return _client.GetStats(viewId, ids);
        }

        public void ChangeView(int viewId, ViewDescriptorDTO descriptor)
        {
            _client.ChangeView(viewId, descriptor);
        }

        public void Ping(string snapshotId)
        {
            _client.Ping(snapshotId);
        }

        /// <summary>
        /// The query strings are copied into an array first, or stay null. For example, a List of
        /// two queries becomes a two-element array before the call.
        /// </summary>
        public IEnumerable<QueryResultDTO> Query(int viewId, IEnumerable<string> querys)
        {
            return _client.Query(viewId, querys != null ? querys.ToArray() : null);
        }

        public IEnumerable<ProcessingStatusDTO> GetProcessingStatus(IEnumerable<string> itemIDs)
        {
            return _client.GetProcessingStatus(itemIDs);
        }

        /// <summary>
        /// mode, maxResults and viewId move ahead of objectIds in the base call. The default zeros
        /// for maxResults and viewId are not interpreted here and are forwarded like any other
        /// value.
        /// </summary>
        public IEnumerable<ObjectUsageDTO> GetObjectUsage(IEnumerable<string> objectIds, ObjectUsageMode mode, int maxResults = 0, int viewId = 0)
        {
            return _client.GetObjectUsage(mode, maxResults, viewId, objectIds);
        }

        public ObjectUsageDTO GetSingleObjectUsage(string objectId, int viewId = 0)
        {
            return _client.GetSingleObjectUsage(objectId, viewId);
        }

        public IEnumerable<ApplicationViewDTO> GetApplicationViews()
        {
            return _client.GetApplicationViews();
        }

        /// <summary>
        /// filePropertiesOnly is placed ahead of objectIds for the base call. The returned count
        /// comes straight from the base client.
        /// </summary>
        public int UpdateObjectAttributes(string snapshotId, IEnumerable<string> objectIds, bool filePropertiesOnly = false)
        {
            return _client.UpdateObjectAttributes(snapshotId, filePropertiesOnly, objectIds);
        }

        public void MergeItem(string snapshotId, int generation, string itemId, string sourceItemId, ViewDataDTO sourceViewData)
        {
            _client.MergeItem(snapshotId, generation, itemId, sourceItemId, sourceViewData);
        }

        public IEnumerable<HistoryNodeDTO> GetNodeHistory(int viewId, string nodeId, bool full, bool lookAhead = false)
        {
            return _client.GetNodeHistory(viewId, nodeId, full, lookAhead);
        }

        /// <summary>
        /// state and mode are moved ahead of ids in the base call. mode is Synchronous unless the
        /// caller names another value.
        /// </summary>
        public void SetReviewState(string snapshotId, int generation, string[] ids, string state, OperationMode mode = OperationMode.Synchronous)
        {
            _client.SetReviewState(snapshotId, generation, state, mode, ids);
        }

        public Dictionary<string, HyperlinkTargetDTO> GetHyperlinkTargets(int viewId, string sourceNodeId, string[] targetPaths)
        {
            return _client.GetHyperlinkTargets(viewId, sourceNodeId, targetPaths);
        }

        /// <summary>
        /// The base client's sequence result is copied into a new string array. The
        /// null-conditional makes a null result come back as null instead of throwing.
        /// </summary>
        public string[] BranchNode(string snapshotId, int generation, string nodeId, string[] objectIds)
        {
            var result = _client.BranchNode(snapshotId, generation, nodeId, objectIds);
            return result?.ToArray();
        }

        /// <summary>
        /// objectId is placed before nodeIds in the base call, which reverses the public parameter
        /// order.
        /// </summary>
        public string MergeNodes(string snapshotId, int generation, string[] nodeIds, string objectId)
        {
            return _client.MergeNodes(snapshotId, generation, objectId, nodeIds);
        }

        /// <summary>
        /// The same copy-or-null conversion is applied to the envelope result. forEdit defaults to
        /// false.
        /// </summary>
        public EnvelopeDTO[] GetEnvelopes(int viewId, bool forEdit = false)
        {
            var result = _client.GetEnvelopes(viewId, forEdit);
            return result?.ToArray();
        }

        public void UpdateEnvelope(int viewId, EnvelopeUpdateDTO update)
        {
            _client.UpdateEnvelope(viewId, update);
        }

        /// <summary>
        /// setKey is converted with 'as string', so a string key is forwarded and a key of any
        /// other type reaches the base client as null. The result is then copied into an array, or
        /// stays null.
        /// </summary>
        public NodeAttributeValueDTO[] GetAttributeValueHistory(int viewId, string nodeId, string key, string setTypeName = null, object setKey = null)
        {
            var result = _client.GetAttributeValueHistory(viewId, nodeId, key, setTypeName, setKey as string);
            return result?.ToArray();
        }

        public Task<int> UpdateObjectAttributesAsync(string snapshotId, IEnumerable<string> objectIds, bool filePropertiesOnly = false)
        {
            return _client.UpdateObjectAttributesAsync(snapshotId, filePropertiesOnly, objectIds);
        }

        public Task<Dictionary<string, StatsDTO>> GetStatsAsync(int viewId, IEnumerable<string> ids)
        {
            return _client.GetStatsAsync(viewId, ids);
        }

        /// <summary>
        /// The response wrapper is awaited before its Stream is read. Any failure of the request
        /// surfaces through the returned task rather than at the call.
        /// </summary>
        public async Task<Stream> CreateReportAsync(int viewId, string name, Dictionary<string, object> parameters)
        {
            return (await _client.CreateReportAsync(viewId, name, parameters)).Stream;
        }

        public DictionaryResultDTO GetDictionary(int viewId, string key)
        {
            return _client.GetDictionary(viewId, key);
        }

        /// <summary>
        /// The keyword groups are copied into an array, and a null result stays null.
        /// </summary>
        public Ectd4KeywordGroupDto[] GetKeywords(int viewId)
        {
            var result = _client.GetKeywords(viewId);
            return result?.ToArray();
        }

        public void UpdateKeywords(int viewId, Ectd4KeywordUpdateDto[] updates)
        {
            _client.UpdateKeywords(viewId, updates);
        }

        public Ectd4KeywordUsageDto GetKeywordUsage(int viewId, string codeSystem, string code)
        {
            return _client.GetKeywordUsage(viewId, codeSystem, code);
        }

        /// <summary>
        /// Forwards to the base client's AddReply. The public name is different, but the data is
        /// passed on unchanged.
        /// </summary>
        public string AddNoteReply(string snapshotId, int generation, string noteId, NoteReplyUpdateDto data)
        {
            return _client.AddReply(snapshotId, generation, noteId, data);
        }

        /// <summary>
        /// Forwards to the base client's DeleteReply. All four identifiers keep their order.
        /// </summary>
        public void DeleteNoteReply(string snapshotId, int generation, string noteId, string replyId)
        {
            _client.DeleteReply(snapshotId, generation, noteId, replyId);
        }

        public NoteReplyDTO GetReply(string snapshotId, int generation, string noteId, string replyId)
        {
            return _client.GetReply(snapshotId, generation, noteId, replyId);
        }

        /// <summary>
        /// The text is wrapped in a NoteReplyUpdateDto that sets only Text, so any other members of
        /// that DTO stay at their defaults.
        /// </summary>
        public void UpdateReply(string snapshotId, int generation, string noteId, string replyId, string text)
        {
            _client.UpdateReply(snapshotId, generation, noteId, replyId, new NoteReplyUpdateDto { Text = text });
        }

        public void CopyContent(string snapshotId, int generation, string nodeId, CopyContentRequestDTO request)
        {
            _client.CopyContent(snapshotId, generation, nodeId, request);
        }

        public IEnumerable<RegionalInfoDTO> GetRegionalInfo(int viewId)
        {
            return _client.GetRegionalInfo(viewId);
        }

        public NodeContentGraphDTO GetNodeContentGraph(int viewId, string nodeId)
        {
            return _client.GetNodeContentGraph(viewId, nodeId);
        }

        public Task<NodeContentGraphDTO> GetNodeContentGraphAsync(int viewId, string nodeId)
        {
            return _client.GetNodeContentGraphAsync(viewId, nodeId);
        }

        /// <summary>
        /// The async ISubmissionService members from here on return the base client's task directly
        /// without awaiting it. The only exceptions are those that unwrap or convert a result, or
        /// that catch a status.
        /// </summary>
        public Task<string> UseAsync(string containerId)
        {
            return _client.UseAsync(containerId);
        }

        public Task DiscardAsync(string snapshotId)
        {
            return _client.DiscardAsync(snapshotId);
        }

        public Task<ViewDTO> CreateViewAsync(string snapshotId, string partId, ViewDescriptorDTO descriptor, int? viewId = null)
        {
            // viewId is moved ahead of descriptor, matching the blocking CreateView.
            return _client.CreateViewAsync(snapshotId, partId, viewId, descriptor);
        }

        public Task CloseViewAsync(int viewId)
        {
            return _client.CloseViewAsync(viewId);
        }

        public Task LockAsync(string snapshotId, int generation, string id, LockType type, bool autoRelease)
        {
            return _client.LockAsync(snapshotId, generation, id, type, autoRelease);
        }

        public Task ReleaseAsync(string snapshotId, int generation, string id)
        {
            return _client.ReleaseAsync(snapshotId, generation, id);
        }

        public Task ReleaseAllAsync(string snapshotId)
        {
            return _client.ReleaseAllAsync(snapshotId);
        }

        public Task SaveChangesAsync(string snapshotId)
        {
            return _client.SaveChangesAsync(snapshotId);
        }

        public Task UpdateNodeAsync(string snapshotId, int generation, NodeDTO node)
        {
            return _client.UpdateNodeAsync(snapshotId, generation, node);
        }

        public Task UpdateNodesAsync(string snapshotId, int generation, string[] ids, NodeUpdateDTO update, OperationMode mode)
        {
            // The request-object packing and mode placement match the blocking UpdateNodes.
            return _client.UpdateNodesAsync(snapshotId, generation, mode, new UpdateNodesRequestDTO { Ids = ids, Update = update });
        }

        public Task<string> AddNodeAsync(string snapshotId, int generation, string relatedId, NodeRelation relation, NodeDTO node)
        {
            return _client.AddNodeAsync(snapshotId, generation, relatedId, relation, node);
        }

        public Task MoveItemAsync(string snapshotId, int generation, string id, string relatedId, NodeRelation relation)
        {
            return _client.MoveItemAsync(snapshotId, generation, id, relatedId, relation);
        }

        public Task<string> CopyItemAsync(string snapshotId, int generation, string relatedId, NodeRelation relation, string sourceItemId, ViewDataDTO sourceViewData)
        {
            return _client.CopyItemAsync(snapshotId, generation, relatedId, relation, sourceItemId, sourceViewData);
        }

        public Task DeleteItemAsync(string snapshotId, int generation, string itemId)
        {
            return _client.DeleteItemAsync(snapshotId, generation, itemId);
        }

        public Task DeleteItemsAsync(string snapshotId, int generation, string parentId, ViewItemType itemTypes)
        {
            return _client.DeleteItemsAsync(snapshotId, generation, parentId, itemTypes);
        }

        public Task<AnnotationResultDTO> GetAnnotationsAsync(int viewId, AnnotationSearchCriteriaDTO criteria)
        {
            return _client.GetAnnotationsAsync(viewId, criteria);
        }

        public Task<ItemResultDTO> GetSubItemsAsync(int viewId, string id, ViewItemType itemTypes, string resultId = null)
        {
            return _client.GetSubItemsAsync(viewId, id, itemTypes, resultId);
        }

        /// <summary>
        /// This method must be async and await inside the try. Only then does an ApiException
        /// carried by the task get caught here and a 204 turned into a null result. Returning the
        /// task directly would let that exception pass to the caller.
        /// </summary>
        public async Task<ViewItemDTO> GetItemAsync(int viewId, string id)
        {
            try
            {
                return await _client.GetItemAsync(viewId, id);
            }
            catch (ApiException ex)
            {
                // Any status other than 204 is rethrown unchanged through the returned task.
                if (ex.StatusCode == 204)
                    return null;
                else
                    throw;
            }
        }

        public Task<ContainerDTO> GetContainerAsync(string snapshotId, string applicationViewId = null, string sequenceFilterId = null)
        {
            return _client.GetContainerAsync(snapshotId, applicationViewId, sequenceFilterId);
        }

        public Task<ContainerPartsDTO> GetPartsAsync(string snapshotId, string applicationViewId = null, string sequenceFilterId = null)
        {
            return _client.GetPartsAsync(snapshotId, applicationViewId, sequenceFilterId);
        }

        public Task<string> AddAnnotationAsync(string snapshotId, int generation, AnnotationDTO annot)
        {
            return _client.AddAnnotationAsync(snapshotId, generation, annot);
        }

        public Task<CreateAnnotationsResultDTO> CreateAnnotationsAsync(int viewId, CreateAnnotationsDataDTO data)
        {
            return _client.CreateAnnotationsAsync(viewId, data);
        }

        public Task UpdateAnnotationsAsync(string snapshotId, int generation, IEnumerable<AnnotationDTO> annots)
        {
            // Uses the same ToArray-or-null conversion as the blocking UpdateAnnotations, so the
            // sequence is enumerated before the task is created.
            return _client.UpdateAnnotationsAsync(snapshotId, generation, annots != null ? annots.ToArray() : null);
        }

        public Task BatchUpdateAnnotationsAsync(int viewId, IEnumerable<string> ids, AnnotationUpdateDataDTO data)
        {
            // Wraps ids and data in a request object in the same way as the blocking form. A null
            // ids stays null inside the request.
            return _client.BatchUpdateAnnotationsAsync(viewId, new BatchUpdateAnnotationsRequestDTO { Ids = ids != null ? ids.ToArray() : null, Data = data });
        }

        public Task DeleteAnnotationsAsync(string snapshotId, int generation, IEnumerable<string> ids)
        {
            return _client.DeleteAnnotationsAsync(snapshotId, generation, ids);
        }

        public Task SynchronizeAsync(string snapshotId)
        {
            return _client.SynchronizeAsync(snapshotId);
        }

        public Task RenumberNodesAsync(int viewId, IEnumerable<string> nodeIds)
        {
            return _client.RenumberNodesAsync(viewId, nodeIds);
        }

        public Task UpdatePartAsync(string snapshotId, int generation, PartDTO part)
        {
            return _client.UpdatePartAsync(snapshotId, generation, part);
        }

        public Task UpdateBookmarkAsync(string snapshotId, int generation, BookmarkDTO bookmark)
        {
            return _client.UpdateBookmarkAsync(snapshotId, generation, bookmark);
        }

        public Task<string> AddBookmarkAsync(string snapshotId, int generation, string relatedId, NodeRelation relation, BookmarkDTO bookmark)
        {
            return _client.AddBookmarkAsync(snapshotId, generation, relatedId, relation, bookmark);
        }

        public Task<ItemResultDTO> FindItemsAsync(int viewId, FindItemCriteriaDTO criteria)
        {
            return _client.FindItemsAsync(viewId, criteria);
        }

        public Task RevertNodeAsync(string snapshotId, int generation, string nodeId)
        {
            return _client.RevertNodeAsync(snapshotId, generation, nodeId);
        }

        public Task AssignObjectAsync(string snapshotId, int generation, string nodeId, string objectId, string nodeTitleExpression)
        {
            return _client.AssignObjectAsync(snapshotId, generation, nodeId, objectId, nodeTitleExpression);
        }

        public Task<AutoAssignResultDTO> AutoAssignObjectAsync(string snapshotId, int generation, string objectId, AutoAssignOperation op, string targetBranchId = null, Dictionary<string, object> parameters = null)
        {
            // A null parameters dictionary is replaced with an empty one here too, so both forms
            // send a non-null dictionary.
            return _client.AutoAssignObjectAsync(snapshotId, generation, objectId, op, targetBranchId, parameters == null ? new Dictionary<string, object>() : parameters);
        }

        public Task<bool> IsModifiedAsync(string snapshotId)
        {
            return _client.IsModifiedAsync(snapshotId);
        }

        public Task<NodeTocSettingsDTO> GetNodeTocSettingsAsync(int viewId, string nodeId)
        {
            return _client.GetNodeTocSettingsAsync(viewId, nodeId);
        }

        public Task UpdateNodeTocSettingsAsync(string snapshotId, int generation, string nodeId, NodeTocSettingsDTO settings)
        {
            return _client.UpdateNodeTocSettingsAsync(snapshotId, generation, nodeId, settings);
        }

        public Task<bool> CreateTocAsync(int viewId, string nodeId)
        {
            return _client.CreateTocAsync(viewId, nodeId);
        }

        /// <summary>
        /// The wrapper is awaited, and only its Stream is returned to the caller.
        /// </summary>
        public async Task<Stream> CreateTocAsStreamAsync(int viewId, string nodeId, string options)
        {
            return (await _client.CreateTocAsStreamAsync(viewId, nodeId, options)).Stream;
        }

        public Task<int> ElevateInternalObjectsAsync(int viewId, IEnumerable<string> nodeIds, bool recursive, bool saveImmediately = false)
        {
            // The flags are reordered ahead of nodeIds, as in the blocking ElevateInternalObjects.
            return _client.ElevateInternalObjectsAsync(viewId, recursive, saveImmediately, nodeIds);
        }

        public Task<IEnumerable<DocumentDTO>> FindDocumentsAsync(DocumentCriteriaDTO criteria)
        {
            return _client.FindDocumentsAsync(criteria);
        }

        public Task BuildVolumesAsync(int viewId, string nodeId)
        {
            return _client.BuildVolumesAsync(viewId, nodeId);
        }

        public Task<IEnumerable<VolumeDTO>> GetVolumesAsync(int viewId, IEnumerable<string> volumeIds)
        {
            return _client.GetVolumesAsync(viewId, volumeIds);
        }

        public Task<IEnumerable<string>> AddVolumesAsync(int viewId, IEnumerable<PagePointer> pagePointer)
        {
            return _client.AddVolumesAsync(viewId, pagePointer);
        }

        public Task DeleteVolumesAsync(int viewId, IEnumerable<string> volumeIds)
        {
            return _client.DeleteVolumesAsync(viewId, volumeIds);
        }

        public Task UpdateVolumesAsync(int viewId, IEnumerable<VolumeDTO> volumes)
        {
            return _client.UpdateVolumesAsync(viewId, volumes);
        }

        public Task ChangeViewAsync(int viewId, ViewDescriptorDTO descriptor)
        {
            return _client.ChangeViewAsync(viewId, descriptor);
        }

        public Task PingAsync(string snapshotId)
        {
            return _client.PingAsync(snapshotId);
        }

        public Task<IEnumerable<QueryResultDTO>> QueryAsync(int viewId, IEnumerable<string> querys)
        {
            // The queries are copied into an array, or stay null, before the base call starts.
            return _client.QueryAsync(viewId, querys != null ? querys.ToArray() : null);
        }

        public Task<IEnumerable<ProcessingStatusDTO>> GetProcessingStatusAsync(IEnumerable<string> itemIDs)
        {
            return _client.GetProcessingStatusAsync(itemIDs);
        }

        public Task<IEnumerable<ObjectUsageDTO>> GetObjectUsageAsync(IEnumerable<string> objectIds, ObjectUsageMode mode, int maxResults = 0, int viewId = 0)
        {
            // The parameters are reordered in the same way as the blocking GetObjectUsage, with
            // objectIds last.
            return _client.GetObjectUsageAsync(mode, maxResults, viewId, objectIds);
        }

        public Task<ObjectUsageDTO> GetSingleObjectUsageAsync(string objectId, int viewId = 0)
        {
            return _client.GetSingleObjectUsageAsync(objectId, viewId);
        }

        public Task<IEnumerable<ApplicationViewDTO>> GetApplicationViewsAsync()
        {
            return _client.GetApplicationViewsAsync();
        }

        public Task MergeItemAsync(string snapshotId, int generation, string itemId, string sourceItemId, ViewDataDTO sourceViewData)
        {
            return _client.MergeItemAsync(snapshotId, generation, itemId, sourceItemId, sourceViewData);
        }

        public Task<IEnumerable<HistoryNodeDTO>> GetNodeHistoryAsync(int viewId, string nodeId, bool full, bool lookAhead = false)
        {
            return _client.GetNodeHistoryAsync(viewId, nodeId, full, lookAhead);
        }

        public Task SetReviewStateAsync(string snapshotId, int generation, string[] ids, string state, OperationMode mode = OperationMode.Synchronous)
        {
            // state and mode precede ids in the base call, and mode defaults to Synchronous.
            return _client.SetReviewStateAsync(snapshotId, generation, state, mode, ids);
        }

        public Task<Dictionary<string, HyperlinkTargetDTO>> GetHyperlinkTargetsAsync(int viewId, string sourceNodeId, string[] targetPaths)
        {
            return _client.GetHyperlinkTargetsAsync(viewId, sourceNodeId, targetPaths);
        }

        /// <summary>
        /// The result is awaited first and then copied. The conditional null check behaves like the
        /// null-conditional in the blocking BranchNode.
        /// </summary>
        public async Task<string[]> BranchNodeAsync(string snapshotId, int generation, string nodeId, string[] objectIds)
        {
            var result = await _client.BranchNodeAsync(snapshotId, generation, nodeId, objectIds);
            return result == null ? null : result.ToArray();
        }

        public Task<string> MergeNodesAsync(string snapshotId, int generation, string[] nodeIds, string objectId)
        {
            // objectId goes before nodeIds, as in the blocking MergeNodes.
            return _client.MergeNodesAsync(snapshotId, generation, objectId, nodeIds);
        }

        public async Task<EnvelopeDTO[]> GetEnvelopesAsync(int viewId, bool forEdit = false)
        {
            var result = await _client.GetEnvelopesAsync(viewId, forEdit);
            return result == null ? null : result.ToArray();
        }

        public Task UpdateEnvelopeAsync(int viewId, EnvelopeUpdateDTO update)
        {
            return _client.UpdateEnvelopeAsync(viewId, update);
        }

        public async Task<NodeAttributeValueDTO[]> GetAttributeValueHistoryAsync(int viewId, string nodeId, string key, string setTypeName = null, object setKey = null)
        {
            // setKey is converted with 'as string' exactly as in the blocking form, so a
            // non-string key is sent as null.
            var result = await _client.GetAttributeValueHistoryAsync(viewId, nodeId, key, setTypeName, setKey as string);
            return result == null ? null : result.ToArray();
        }

        public Task<DictionaryResultDTO> GetDictionaryAsync(int viewId, string key)
        {
            return _client.GetDictionaryAsync(viewId, key);
        }

        public async Task<Ectd4KeywordGroupDto[]> GetKeywordsAsync(int viewId)
        {
            var result = await _client.GetKeywordsAsync(viewId);
            // A null keyword result stays null. Otherwise it is copied into an array after the
            // await.
            return result == null ? null : result.ToArray();
        }

        public Task UpdateKeywordsAsync(int viewId, Ectd4KeywordUpdateDto[] updates)
        {
            return _client.UpdateKeywordsAsync(viewId, updates);
        }

        /// <summary>
        /// Forwards to the base client's AddReplyAsync under this interface's name.
        /// </summary>
        public Task<string> AddNoteReplyAsync(string snapshotId, int generation, string noteId, NoteReplyUpdateDto data)
        {
            return _client.AddReplyAsync(snapshotId, generation, noteId, data);
        }

        public Task DeleteNoteReplyAsync(string snapshotId, int generation, string noteId, string replyId)
        {
            return _client.DeleteReplyAsync(snapshotId, generation, noteId, replyId);
        }

        public Task<NoteReplyDTO> GetReplyAsync(string snapshotId, int generation, string noteId, string replyId)
        {
            return _client.GetReplyAsync(snapshotId, generation, noteId, replyId);
        }

        public Task UpdateReplyAsync(string snapshotId, int generation, string noteId, string replyId, string text)
        {
            // Only Text is set on the reply DTO, as in the blocking UpdateReply.
            return _client.UpdateReplyAsync(snapshotId, generation, noteId, replyId, new NoteReplyUpdateDto { Text = text });
        }

        public Task CopyContentAsync(string snapshotId, int generation, string nodeId, CopyContentRequestDTO request)
        {
            return _client.CopyContentAsync(snapshotId, generation, nodeId, request);
        }

        public Task<IEnumerable<RegionalInfoDTO>> GetRegionalInfoAsync(int viewId)
        {
            return _client.GetRegionalInfoAsync(viewId);
        }

        /// <summary>
        /// The ISubmissionIOService members start here. Each forwards to the I/O client, and a few
        /// pack arguments into request objects.
        /// </summary>
        public IEnumerable<PoolDTO> GetPools(PoolTypeDto type)
        {
            return _io.GetPools(type);
        }

        public IEnumerable<string> GetFolders(string poolName, string relativePath, string filterPattern)
        {
            return _io.GetFolders(poolName, relativePath, filterPattern);
        }

        public IEnumerable<string> GetFiles(string poolName, string relativePath, string filterPattern)
        {
            return _io.GetFiles(poolName, relativePath, filterPattern);
        }

        public IEnumerable<LocationDTO> GetImportLocations(IEnumerable<string> relativePaths, IEnumerable<string> delimitToPools)
        {
            // Both sequences are copied into arrays inside one request DTO. Each one is null
            // exactly when the caller passed null for it, independently of the other.
            return _io.GetImportLocations(new GetImportLocationsRequestDTO { DelimitToPools = delimitToPools != null ? delimitToPools.ToArray() : null, RelativePaths = relativePaths != null ? relativePaths.ToArray() : null });
        }

        public IEnumerable<IndexFileDTO> GetImportLocationInfo(string poolName, string relativePath, bool calculateMD5)
        {
            return _io.GetImportLocationInfo(poolName, relativePath, calculateMD5);
        }

        /// <summary>
        /// Returns the Stream from the debug-package response. The caller owns that stream once it
        /// is returned.
        /// </summary>
        public Stream GetImportDebugPackage(string poolName, string relativePath)
        {
            return _io.GetImportDebugPackage(poolName, relativePath).Stream;
        }

        public IEnumerable<SubmissionImportPreviewDTO> GetSubmissionImportPreview(string poolName, IEnumerable<string> indexFiles)
        {
            return _io.GetSubmissionImportPreview(poolName, indexFiles);
        }

        public string ImportSubmissions(string poolName, string containerId, IEnumerable<ImportSubmissionDTO> submissions)
        {
            return _io.ImportSubmissions(poolName, containerId, submissions);
        }

        /// <summary>
        /// All six arguments are packed into one PublishRequestDTO. For example, sequence {1, 2}
        /// with a null compareToSequence produces Sequence = [1, 2] and CompareToSequence = null.
        /// </summary>
        public string Publish(string poolName, string applicationName, string containerId, IEnumerable<int> sequence, IEnumerable<int> compareToSequence, PublishingFormatDTO format)
        {
            PublishRequestDTO request = new PublishRequestDTO { ApplicationName = applicationName, CompareToSequence = compareToSequence != null ? compareToSequence.ToArray() : null, ContainerId = containerId, Format = format, PoolName = poolName, Sequence = sequence != null ? sequence.ToArray() : null };
            return _io.Publish(request);
        }

        /// <summary>
        /// mode is moved ahead of regionals in the base call. The regionals array is passed as
        /// given.
        /// </summary>
        public PublishingLicenseResultDTO IsPublishingLicensed(string folderID, string format, string[] regionals, PublisherModeDTO mode)
        {
            return _io.IsPublishingLicensed(folderID, format, mode, regionals);
        }

        public IEnumerable<string> GetExchangePackageNames(string poolName, bool validOnly)
        {
            return _io.GetExchangePackageNames(poolName, validOnly);
        }

        public IEnumerable<ExchangeApplicationInfoDTO> GetExchangeExportPreview(IEnumerable<string> folderIds)
        {
            return _io.GetExchangeExportPreview(folderIds);
        }

        public IEnumerable<ExchangeApplicationInfoDTO> GetExchangeImportPreview(string poolName, string packageName)
        {
            return _io.GetExchangeImportPreview(poolName, packageName);
        }

        public string ExchangeExport(string poolName, string packageName, IEnumerable<string> folderIds, bool recursive, bool forceExcludeContent)
        {
            // recursive and forceExcludeContent precede folderIds in the base call, and folderIds
            // is not copied.
            return _io.ExchangeExport(poolName, packageName, recursive, forceExcludeContent, folderIds);
        }

        public string ExchangeImport(string poolName, string packageName)
        {
            return _io.ExchangeImport(poolName, packageName);
        }

        public Task<IEnumerable<PoolDTO>> GetPoolsAsync(PoolTypeDto type)
        {
            return _io.GetPoolsAsync(type);
        }

        public Task<IEnumerable<string>> GetFoldersAsync(string poolName, string relativePath, string filterPattern)
        {
            return _io.GetFoldersAsync(poolName, relativePath, filterPattern);
        }

        public Task<IEnumerable<string>> GetFilesAsync(string poolName, string relativePath, string filterPattern)
        {
            return _io.GetFilesAsync(poolName, relativePath, filterPattern);
        }

        public Task<IEnumerable<LocationDTO>> GetImportLocationsAsync(IEnumerable<string> relativePaths, IEnumerable<string> delimitToPools)
        {
            // The request is built in the same way as in the blocking GetImportLocations, so null
            // handling matches. Only the property order in the initializer is different.
            GetImportLocationsRequestDTO request = new GetImportLocationsRequestDTO { RelativePaths = relativePaths != null ? relativePaths.ToArray() : null, DelimitToPools = delimitToPools != null ? delimitToPools.ToArray() : null };
            return _io.GetImportLocationsAsync(request);
        }

        public Task<IEnumerable<IndexFileDTO>> GetImportLocationInfoAsync(string poolName, string relativePath, bool calculateMD5)
        {
            return _io.GetImportLocationInfoAsync(poolName, relativePath, calculateMD5);
        }

        public async Task<Stream> GetImportDebugPackageAsync(string poolName, string relativePath)
        {
            // The wrapper is awaited, and only its Stream reaches the caller.
            return (await _io.GetImportDebugPackageAsync(poolName, relativePath)).Stream;
        }

        public Task<IEnumerable<SubmissionImportPreviewDTO>> GetSubmissionImportPreviewAsync(string poolName, IEnumerable<string> indexFiles)
        {
            return _io.GetSubmissionImportPreviewAsync(poolName, indexFiles);
        }

        public Task<string> ImportSubmissionsAsync(string poolName, string containerId, IEnumerable<ImportSubmissionDTO> submissions)
        {
            return _io.ImportSubmissionsAsync(poolName, containerId, submissions);
        }

        public Task<string> PublishAsync(string poolName, string applicationName, string containerId, IEnumerable<int> sequence, IEnumerable<int> compareToSequence, PublishingFormatDTO format)
        {
            // The request packing is identical to the blocking Publish, including the
            // null-or-array conversion for both sequences.
            PublishRequestDTO request = new PublishRequestDTO { ApplicationName = applicationName, CompareToSequence = compareToSequence != null ? compareToSequence.ToArray() : null, ContainerId = containerId, Format = format, PoolName = poolName, Sequence = sequence != null ? sequence.ToArray() : null };
            return _io.PublishAsync(request);
        }

        public Task<IEnumerable<string>> GetExchangePackageNamesAsync(string poolName, bool validOnly)
        {
            return _io.GetExchangePackageNamesAsync(poolName, validOnly);
        }

        public Task<IEnumerable<ExchangeApplicationInfoDTO>> GetExchangeExportPreviewAsync(IEnumerable<string> folderIds)
        {
            return _io.GetExchangeExportPreviewAsync(folderIds);
        }

        public Task<IEnumerable<ExchangeApplicationInfoDTO>> GetExchangeImportPreviewAsync(string poolName, string packageName)
        {
            return _io.GetExchangeImportPreviewAsync(poolName, packageName);
        }

        public Task<string> ExchangeExportAsync(string poolName, string packageName, IEnumerable<string> folderIds, bool recursive, bool forceExcludeContent)
        {
            // The flags precede folderIds in the same way as the blocking ExchangeExport.
            return _io.ExchangeExportAsync(poolName, packageName, recursive, forceExcludeContent, folderIds);
        }

        public Task<string> ExchangeImportAsync(string poolName, string packageName)
        {
            return _io.ExchangeImportAsync(poolName, packageName);
        }

        /// <summary>
        /// The ISubmissionAdminService members start here. These two listings and their Async forms
        /// take no arguments and are the only calls routed through the admin client.
        /// </summary>
        public IEnumerable<SubmissionFormatDTO> GetAllSubmissionFormats()
        {
            return _admin.GetAllSubmissionFormats();
        }

        public IEnumerable<AttributeTypeDTO> GetAllNodeAttributeTypes()
        {
            return _admin.GetAllNodeAttributeTypes();
        }

        /// <summary>
        /// Returns the admin client's task directly, without awaiting or converting it.
        /// </summary>
        public Task<IEnumerable<SubmissionFormatDTO>> GetAllSubmissionFormatsAsync()
        {
            return _admin.GetAllSubmissionFormatsAsync();
        }

        public Task<IEnumerable<AttributeTypeDTO>> GetAllNodeAttributeTypesAsync()
        {
            return _admin.GetAllNodeAttributeTypesAsync();
        }
    }
}
