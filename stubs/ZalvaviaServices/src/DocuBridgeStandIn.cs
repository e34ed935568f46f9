// Part of the stand-in for the docuBridge server (see StandInServer): ExplorerService (Explore,
// ExploreAdmin) and InfoBroker (file transfer and content properties).
using System.Collections.ObjectModel;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using Zalvavia.docuBridge;
using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;

namespace Zalvavia.StandIn.Services;

/// <summary>
/// Documents ("D…"), their versions ("V…") and info objects ("O…") in memory, each kept flat with
/// the id of its parent; the files the objects reference lie in a temporary folder under the
/// object's id. Searches answer the matching documents with the matching versions and objects
/// below them.
/// </summary>
public sealed class DocuBridgeStandIn : IDisposable
{
    private readonly object _gate = new();
    private readonly Dictionary<string, DVOBaseDTO> _items = [];

    /// <summary>The lock that the docuBridge routes take one at a time.</summary>
    internal object Gate => _gate;

    /// <summary>The stored items by id.</summary>
    internal IReadOnlyDictionary<string, DVOBaseDTO> Items => _items;
    private readonly string _files = Directory.CreateTempSubdirectory("zalvavia-docubridge-").FullName;
    private int _lastId;

    /// <summary>Dictionary key → its entries.</summary>
    public Dictionary<string, List<DictionaryItemDTO>> Dictionaries { get; } = [];

    public void Dispose() => Directory.Delete(_files, true);

    public void Map(WebApplication app)
    {
        DocuBridgeCall.Map(app, "Explore", "Get", _gate, call => (call.Arg<string[]>("ids") ?? []).Where(_items.ContainsKey).Select(id => View(_items[id])).ToArray());
        DocuBridgeCall.Map(app, "Explore", "Create", _gate, call => Create(call, call.Arg<CreateOptions>("options"), call.Arg<DVOUnitDTO>("unit")));
        DocuBridgeCall.Map(app, "Explore", "Copy", _gate, call =>
        {
            var source = Item<InfoObjectDTO>(call.Arg<string>("sourceObjectId"));
            var unit = call.Arg<DVOUnitDTO>("unit") ?? new DVOUnitDTO();
            var copy = Clone(source);
            switch (call.Arg<CreateMethod>("method"))
            {
                case CreateMethod.AsNewVersion:
                    unit.Document = null;
                    unit.Version ??= new VersionDTO();
                    unit.Version.DocumentId = Item<VersionDTO>(source.VersionId).DocumentId;
                    break;
                case CreateMethod.AsNewObject:
                    (unit.Document, unit.Version, copy.VersionId) = (null, null, source.VersionId);
                    break;
            }
            unit.Object = copy;
            var objectId = Create(call, call.Arg<CreateOptions>("options"), unit)[CreateResultEnum.Object];
            if (source is SimpleObjectDTO { RefFile: { } refFile } && File.Exists(FilePath(refFile)))
                File.Copy(FilePath(refFile), FilePath(Item<SimpleObjectDTO>(objectId).RefFile));
            return objectId;
        });
        DocuBridgeCall.Map(app, "Explore", "Delete", _gate, call => (call.Arg<string[]>("ids") ?? []).Select(Delete).ToArray());
        DocuBridgeCall.Map(app, "Explore", "Update", _gate, call =>
        {
            foreach (var dto in call.Arg<DVOBaseDTO[]>("dtos") ?? [])
            {
                var stored = Item<DVOBaseDTO>(dto.Id);
                (dto.CreatedBy, dto.CreateDate, dto.UpdatedBy, dto.UpdateDate) = (stored.CreatedBy, stored.CreateDate, call.UserId ?? 0, DateTime.UtcNow);
                switch (dto)
                {
                    case DocumentDTO document:
                        document.Versions = null;
                        break;
                    case VersionDTO version:
                        (version.DocumentId, version.InfoObjects) = (((VersionDTO)stored).DocumentId, null);
                        break;
                    case InfoObjectDTO infoObject:
                        infoObject.VersionId = ((InfoObjectDTO)stored).VersionId;
                        break;
                }
                _items[dto.Id] = dto;
            }
            return null;
        });
        DocuBridgeCall.Map(app, "Explore", "UpdateSelective", _gate, call =>
        {
            foreach (var update in call.Arg<PropertyUpdateDTO[]>("updates") ?? [])
            foreach (var id in update.Ids)
            foreach (var action in update.Actions)
                Apply(call, Item<DVOBaseDTO>(id), action);
            return null;
        });
        DocuBridgeCall.Map(app, "Explore", "Search", _gate, call =>
        {
            var request = call.Arg<SearchRequestDTO>("request");
            var condition = string.IsNullOrEmpty(request?.CriteriaString) ? null : SearchCriteria.Parse(request.CriteriaString).Condition;
            var documents = _items.Values.OfType<DocumentDTO>().Select(d => Tree(d, condition)).Where(d => d != null);
            return new SearchResultDTO { Items = documents.Take(request?.DocumentLimit ?? int.MaxValue).ToArray(), ResultId = Guid.NewGuid().ToString(), State = PartitionedResultState.Completed };
        });
        DocuBridgeCall.Map(app, "Explore", "ContinueSearch", _gate, call => new SearchResultDTO { Items = [], ResultId = call.Arg<string>("resultId"), State = PartitionedResultState.Completed });
        DocuBridgeCall.Map(app, "Explore", "SuggestVersion", _gate, call =>
        {
            var numbers = (call.Arg<string[]>("documentIds") ?? []).SelectMany(Versions).Select(v => v.VersionNo).ToArray();
            var highest = numbers.Select(n => double.TryParse(n, System.Globalization.CultureInfo.InvariantCulture, out var value) ? value : 0).DefaultIfEmpty(0).Max();
            return new SuggestedVersionDTO { VersionNo = (Math.Floor(highest) + 1).ToString(numbers.Any(n => n?.Contains('.') == true) ? "0.0" : "0", System.Globalization.CultureInfo.InvariantCulture) };
        });
        DocuBridgeCall.Map(app, "ExploreAdmin", "GetDictionary", _gate, call =>
            new DictionaryResultDTO { Items = Dictionaries.GetValueOrDefault(call.Arg<string>("key") ?? "") ?? throw ServiceError.NotFound("Dictionary", call.Arg<string>("key")) });

        app.MapPost("/InfoBroker/UploadFile", async context =>
        {
            var path = FilePath(context.Request.Query["referencedFile"].ToString());
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            await using var file = File.Create(path);
            await context.Request.Body.CopyToAsync(file);
        });
        DocuBridgeCall.Map(app, "InfoBroker", "DownloadFile", _gate, call =>
            File.Exists(FilePath(call.Arg<string>("referencedFile"))) ? File.ReadAllBytes(FilePath(call.Arg<string>("referencedFile"))) : throw ServiceError.NotFound("File", call.Arg<string>("referencedFile")));
        DocuBridgeCall.Map(app, "InfoBroker", "UpdateContentProperties", _gate, call =>
        {
            UpdateContentProperties(call);
            return null;
        });
        DocuBridgeCall.Map(app, "InfoBroker", "UpdateAttributes", _gate, call => UpdateContentProperties(call) != null);
        DocuBridgeCall.Map(app, "InfoBroker", "GetDocumentContent", _gate, call =>
        {
            var content = Content(call.Arg<string>("objectId"));
            if (call.Arg<bool>("asPdf") && !string.Equals(Path.GetExtension(content.RefFile), ".pdf", StringComparison.OrdinalIgnoreCase))
                throw new ServiceError(400, $"Object '{content.Id}' has no PDF rendition.");
            return content.RefFile;
        });
    }

    internal Dictionary<CreateResultEnum, string> Create(DocuBridgeCall call, CreateOptions options, DVOUnitDTO unit)
    {
        string documentId = null, versionId = null, objectId = null;
        if (unit.Document != null)
        {
            unit.Document.Versions = null;
            documentId = Add(call, unit.Document, "D");
        }
        if (unit.Version != null || documentId != null)
        {
            var version = unit.Version ?? new VersionDTO();
            var document = Item<DocumentDTO>(documentId ?? version.DocumentId ?? throw new ServiceError(400, "A new version needs its document."));
            (version.DocumentId, version.InfoObjects, version.CurrentObjectId) = (document.Id, null, null);
            versionId = Add(call, version, "V");
            if (options.HasFlag(CreateOptions.SetCurrentVersion) || document.CurrentVersionId == null)
                document.CurrentVersionId = versionId;
        }
        if (unit.Object != null)
        {
            var version = Item<VersionDTO>(versionId ?? unit.Object.VersionId ?? throw new ServiceError(400, "A new object needs its version."));
            unit.Object.VersionId = version.Id;
            objectId = Add(call, unit.Object, "O");
            if (unit.Object is SimpleObjectDTO simple)
                (simple.RefFile, simple.Size, simple.MD5) = (objectId + Path.GetExtension(simple.RefFile), null, null);
            if (options.HasFlag(CreateOptions.SetCurrentVersion) || version.CurrentObjectId == null)
                version.CurrentObjectId = objectId;
            versionId = version.Id;
        }
        return new Dictionary<CreateResultEnum, string>
        {
            [CreateResultEnum.Document] = documentId ?? (versionId == null ? null : Item<VersionDTO>(versionId).DocumentId),
            [CreateResultEnum.Version] = versionId,
            [CreateResultEnum.Object] = objectId
        };
    }

    private string Add(DocuBridgeCall call, DVOBaseDTO item, string prefix)
    {
        (item.Id, item.CreatedBy, item.CreateDate, item.UpdatedBy, item.UpdateDate) = (prefix + ++_lastId, call.UserId ?? 0, DateTime.UtcNow, null, null);
        item.Attributes ??= [];
        _items[item.Id] = item;
        return item.Id;
    }

    private FunctionResultDTO Delete(string id)
    {
        if (!_items.TryGetValue(id, out var item))
            return new FunctionResultDTO { ItemId = id, CanExecute = false };
        var versions = item switch { DocumentDTO document => Versions(document.Id).ToArray(), VersionDTO version => [version], _ => [] };
        var objects = item is InfoObjectDTO infoObject ? [infoObject] : versions.SelectMany(v => Objects(v.Id)).ToArray();
        foreach (var removed in objects.Concat<DVOBaseDTO>(versions).Append(item))
        {
            _items.Remove(removed.Id);
            if (removed is SimpleObjectDTO { RefFile: { } refFile })
                File.Delete(FilePath(refFile));
        }
        foreach (var document in _items.Values.OfType<DocumentDTO>().Where(d => d.CurrentVersionId != null && !_items.ContainsKey(d.CurrentVersionId)))
            document.CurrentVersionId = Versions(document.Id).LastOrDefault()?.Id;
        foreach (var version in _items.Values.OfType<VersionDTO>().Where(v => v.CurrentObjectId != null && !_items.ContainsKey(v.CurrentObjectId)))
            version.CurrentObjectId = Objects(version.Id).LastOrDefault()?.Id;
        return new FunctionResultDTO
        {
            ItemId = id, CanExecute = true, DocumentCount = item is DocumentDTO ? 1 : 0, VersionCount = versions.Length, ObjectCount = objects.Length
        };
    }

    /// <summary>
    /// One action of a selective update. With the "auto level" option an attribute whose key starts
    /// with its level (1 document, 2 version, 3 object) goes to the item's ancestor on that level.
    /// </summary>
    private void Apply(DocuBridgeCall call, DVOBaseDTO item, PropertyUpdateActionDTO action)
    {
        if (action is AttributeUpdateActionDTO { Options: AttributeUpdateActionOptionsDTO.AutoLevel } auto && auto.Key[0] is '1' or '2')
            item = auto.Key[0] == '1' ? Document(item) : Version(item) ?? item;
        (item.UpdatedBy, item.UpdateDate) = (call.UserId ?? 0, DateTime.UtcNow);
        var permissions = (item.Permissions ?? []).ToList();
        switch (action)
        {
            case SetAttributeActionDTO set when (set.Key, item) is ("1DS", DocumentDTO document):
                document.Description = set.Value?.FirstOrDefault()?.ToString();
                break;
            case SetAttributeActionDTO set when (set.Key, item) is ("2VN", VersionDTO version):
                version.VersionNo = set.Value?.FirstOrDefault()?.ToString();
                break;
            case SetAttributeActionDTO set:
                item.Attributes = item.Attributes.Where(a => a.Key != set.Key).ToList();
                if (set.Value is { Length: > 0 })
                    item.Attributes.Add(new AttributeDTO { Key = set.Key, Value = set.Value.ToList() });
                break;
            case ChangeAttributeActionDTO change:
                var attribute = item.Attributes.FirstOrDefault(a => a.Key == change.Key);
                if (attribute == null)
                    item.Attributes.Add(attribute = new AttributeDTO { Key = change.Key });
                var remove = (change.RemoveValue ?? []).Select(DocuBridgeSearch.Text).ToHashSet(StringComparer.OrdinalIgnoreCase);
                attribute.Value = attribute.Value.Where(v => !remove.Contains(DocuBridgeSearch.Text(v)))
                    .Concat((change.AddValue ?? []).Where(v => attribute.Value.All(old => DocuBridgeSearch.Text(old) != DocuBridgeSearch.Text(v)))).ToList();
                break;
            case ClearPermissionActionDTO:
                permissions.Clear();
                break;
            case SetPermissionActionDTO set:
                permissions.RemoveAll(p => p.SubjectType == set.SubjectType && p.SubjectId == set.SubjectId);
                permissions.Add(new PermissionDTO { SubjectType = set.SubjectType, SubjectId = set.SubjectId, Value = set.Value });
                break;
            case ChangePermissionActionDTO change:
                var old = permissions.FirstOrDefault(p => p.SubjectType == change.SubjectType && p.SubjectId == change.SubjectId);
                permissions.Remove(old);
                permissions.Add(new PermissionDTO { SubjectType = change.SubjectType, SubjectId = change.SubjectId, Value = ((old?.Value ?? 0) | change.AddRights) & ~change.RemoveRights });
                break;
            case SetACLActionDTO acl:
                item.AccessControlListIds = acl.Ids.ToList();
                break;
            case ChangeACLActionDTO acl:
                item.AccessControlListIds = (item.AccessControlListIds ?? []).Except(acl.RemoveIds ?? []).Union(acl.AddIds ?? []).ToList();
                break;
        }
        item.Permissions = permissions.ToArray();
    }

    /// <summary>The document with the versions and objects that match the condition, or null.</summary>
    private DocumentDTO Tree(DocumentDTO document, SearchCondition condition)
    {
        var rows = Versions(document.Id).SelectMany(v => Objects(v.Id).DefaultIfEmpty().Select(o => (Version: v, Object: o)))
            .DefaultIfEmpty().Where(row => DocuBridgeSearch.Matches(condition, document, row.Version, row.Object)).ToArray();
        if (rows.Length == 0)
            return null;
        var tree = (DocumentDTO)View(document);
        tree.Versions = new Collection<VersionDTO>(rows.Where(r => r.Version != null).GroupBy(r => r.Version).Select(group =>
        {
            var version = (VersionDTO)View(group.Key);
            version.InfoObjects = new Collection<InfoObjectDTO>(group.Where(r => r.Object != null).Select(r => (InfoObjectDTO)View(r.Object)).ToList());
            return version;
        }).ToList());
        return tree;
    }

    private SimpleObjectDTO UpdateContentProperties(DocuBridgeCall call)
    {
        var content = Item<SimpleObjectDTO>(call.Arg<string>("objectId"));
        var file = new FileInfo(FilePath(content.RefFile ?? ""));
        if (!file.Exists)
            throw ServiceError.NotFound("Content of object", content.Id);
        using var stream = file.OpenRead();
        (content.Size, content.MD5, content.FileExtension) = (file.Length, Convert.ToHexString(MD5.HashData(stream)).ToLowerInvariant(), file.Extension.TrimStart('.'));
        (content.UpdatedBy, content.UpdateDate) = (call.UserId ?? 0, DateTime.UtcNow);
        return content;
    }

    /// <summary>The object with content that an id stands for: a document's or version's current object.</summary>
    private SimpleObjectDTO Content(string id)
    {
        var item = Item<DVOBaseDTO>(id);
        if (item is DocumentDTO document)
            item = Item<VersionDTO>(document.CurrentVersionId ?? throw ServiceError.NotFound("Current version of", id));
        if (item is VersionDTO version)
            item = Item<DVOBaseDTO>(version.CurrentObjectId ?? throw ServiceError.NotFound("Current object of", id));
        return item is SimpleObjectDTO { RefFile: { } refFile } simple && File.Exists(FilePath(refFile)) ? simple : throw ServiceError.NotFound("Content of object", item.Id);
    }

    private T Item<T>(string id) where T : DVOBaseDTO =>
        id != null && _items.TryGetValue(id, out var item) && item is T typed ? typed : throw ServiceError.NotFound(typeof(T).Name.Replace("DTO", ""), id);

    private IEnumerable<VersionDTO> Versions(string documentId) => _items.Values.OfType<VersionDTO>().Where(v => v.DocumentId == documentId);

    private IEnumerable<InfoObjectDTO> Objects(string versionId) => _items.Values.OfType<InfoObjectDTO>().Where(o => o.VersionId == versionId);

    private VersionDTO Version(DVOBaseDTO item) => item is InfoObjectDTO infoObject ? Item<VersionDTO>(infoObject.VersionId) : item as VersionDTO;

    private DocumentDTO Document(DVOBaseDTO item) => item as DocumentDTO ?? Item<DocumentDTO>(Version(item).DocumentId);

    /// <summary>A copy as the service sends it, a version marked whether it is its document's current one.</summary>
    private DVOBaseDTO View(DVOBaseDTO item)
    {
        var view = Clone(item);
        if (view is VersionDTO version)
            version.IsCurrentVersion = Item<DocumentDTO>(version.DocumentId).CurrentVersionId == version.Id;
        return view;
    }

    private static T Clone<T>(T item) where T : DVOBaseDTO => (T)JsonConvert.DeserializeObject<DVOBaseDTO>(JsonConvert.SerializeObject(item));

    private string FilePath(string referencedFile)
    {
        var path = Path.GetFullPath(Path.Combine(_files, referencedFile.Replace('\\', '/').TrimStart('/')));
        return path.StartsWith(_files + Path.DirectorySeparatorChar) ? path : throw new ServiceError(400, $"'{referencedFile}' lies outside the file store.");
    }
}
