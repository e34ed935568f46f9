// Part of the stand-in for the docuBridge server (see StandInServer): SubmissionService's snapshots
// and views of an imported submission (Use, CreateView, FindItems, AutoAssignObject, SaveChanges,
// Discard).
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;
using Zalvavia.docuBridge.SubmissionService.API.Legacy.v1;

namespace Zalvavia.StandIn.Services;

/// <summary>
/// The node tree of each application (container), read at import from each sequence's index.xml
/// into the part (folder) of that sequence: the root, the sections holding leaves, and the leaves
/// with their XId "{sequence}/{root}/{ID}" (separator: the platform's), their file as
/// "{application}/{sequence}::/{href}" and their code path "{root}#{dtd-version}/{section}/...". A
/// leaf whose file is a study tagging file gets the code path "{section path}/{stf root}#{version}",
/// the study id as attribute 4C4 and one child per document of the study (code path "{stf code
/// path}/{file-tag}"). A snapshot (Use) copies the container's tree; a view of a part shows the parts
/// imported up to it; SaveChanges writes the snapshot back.
/// </summary>
public sealed class SubmissionViewStandIn(DocuBridgeStandIn docuBridge)
{
    private static readonly char Separator = Path.DirectorySeparatorChar;
    private readonly Dictionary<string, List<(string Part, ViewNodeDTO Item)>> _containers = [];
    private readonly Dictionary<string, (string Container, List<(string Part, ViewNodeDTO Item)> Nodes)> _snapshots = [];
    private readonly Dictionary<int, ViewNodeDTO[]> _views = [];
    private int _lastId;

    /// <summary>Reads the index.xml of an imported sequence into the part below the container.</summary>
    internal void AddPart(string containerId, string partId, string indexFile, XElement root, string application, string sequence)
    {
        var nodes = _containers.TryGetValue(containerId, out var list) ? list : _containers[containerId] = [];
        var rootName = Qualified(root);
        void Add(XElement element, string parentId, string codePath)
        {
            var href = Href(element);
            var stf = href == null ? null : Load(Path.Combine(Path.GetDirectoryName(indexFile)!, href));
            if (stf?.Name.LocalName == "study")
                codePath = $"{codePath[..codePath.LastIndexOf('/')]}/{Qualified(stf)}#{stf.Attribute("dtd-version")?.Value}";
            var node = Node(containerId, parentId, (string)element.Element("title") ?? element.Name.LocalName, codePath,
                element.Attribute("ID") is { } id ? string.Join(Separator, sequence, rootName, id.Value) : null,
                href == null ? null : $"{application}{Separator}{sequence}::{Separator}{href.Replace('/', Separator)}");
            nodes.Add((partId, node));
            if (stf != null)
                node.Node.Attributes.Add(new AttributeDTO { Key = "4C4", Value = [(string)stf.Descendants("study-id").FirstOrDefault()] });
            foreach (var content in stf?.Descendants("doc-content") ?? [])
            {
                var target = Href(content)?.Split('#').Last();
                var leaf = root.Descendants().FirstOrDefault(e => (string)e.Attribute("ID") == target);
                nodes.Add((partId, Node(containerId, node.Id, (string)leaf?.Element("title"), $"{codePath}/{content.Element("file-tag")?.Attribute("name")?.Value}",
                    string.Join(Separator, sequence, rootName, target), Href(leaf) is { } file ? $"{application}{Separator}{sequence}::{Separator}{file.Replace('/', Separator)}" : null)));
            }
            foreach (var child in element.Elements().Where(e => e.DescendantsAndSelf().Any(d => Href(d) != null)))
                Add(child, node.Id, $"{codePath}/{child.Name.LocalName}");
        }
        Add(root, null, $"{rootName}#{root.Attribute("dtd-version")?.Value}");
    }

    public void Map(WebApplication app)
    {
        DocuBridgeCall.Map(app, "Submission", "Use", docuBridge.Gate, call =>
        {
            var containerId = call.Arg<string>("containerId");
            var nodes = _containers.GetValueOrDefault(containerId ?? "") ?? throw ServiceError.NotFound("Container", containerId);
            var handle = "S" + ++_lastId;
            _snapshots[handle] = (containerId, nodes.ToList());
            return handle;
        });
        DocuBridgeCall.Map(app, "Submission", "Discard", docuBridge.Gate, call => _snapshots.Remove(call.Arg<string>("snapshotId") ?? "") ? null : throw ServiceError.NotFound("Snapshot", call.Arg<string>("snapshotId")));
        DocuBridgeCall.Map(app, "Submission", "SaveChanges", docuBridge.Gate, call =>
        {
            var snapshot = Snapshot(call);
            _containers[snapshot.Container] = snapshot.Nodes.ToList();
            return null;
        });
        DocuBridgeCall.Map(app, "Submission", "CreateView", docuBridge.Gate, call =>
        {
            var (containerId, nodes) = Snapshot(call);
            var partId = call.Arg<string>("partId");
            var parts = nodes.Select(n => n.Part).Distinct().ToList();
            if (!parts.Contains(partId))
                throw ServiceError.NotFound("Part", partId);
            var viewId = call.Arg<int?>("viewId") ?? ++_lastId;
            _views[viewId] = nodes.Where(n => parts.IndexOf(n.Part) <= parts.IndexOf(partId)).Select(n => n.Item).ToArray();
            return new ViewDTO { ViewId = viewId, ContainerId = containerId, PartId = partId };
        });
        DocuBridgeCall.Map(app, "Submission", "FindItems", docuBridge.Gate, call =>
        {
            var nodes = _views.GetValueOrDefault(call.Arg<int>("viewId")) ?? throw ServiceError.NotFound("View", call.Arg<int>("viewId").ToString());
            var criteria = call.Arg<FindItemCriteriaDTO>("criteria") ?? new FindItemCriteriaDTO();
            IEnumerable<ViewNodeDTO> items = criteria.ResultId != null ? [] : nodes;
            if (criteria.StartId != null)
                items = items.Where(n => Ancestors(nodes, n).Any(a => a.Id == criteria.StartId));
            if (!string.IsNullOrEmpty(criteria.Condition))
            {
                var condition = XElement.Parse(criteria.Condition);
                var (key, value) = ((string)condition.Attribute("key"), (string)condition.Attribute("value"));
                items = items.Where(n => (key == "4XI" ? [n.Node.XId] : n.Node.Attributes.ValuesOf(key).Select(DocuBridgeSearch.Text))
                    .Any(v => string.Equals(v, value, StringComparison.OrdinalIgnoreCase)));
            }
            return new ItemResultDTO { Items = items.ToArray() };
        });
        DocuBridgeCall.Map(app, "Submission", "AutoAssignObject", docuBridge.Gate, call =>
        {
            var (containerId, nodes) = Snapshot(call);
            var objectId = call.Arg<string>("objectId");
            var infoObject = docuBridge.Items.GetValueOrDefault(objectId ?? "") as InfoObjectDTO ?? throw ServiceError.NotFound("Object", objectId);
            var targetId = call.Arg<string>("targetBranchId");
            var target = targetId != null ? nodes.FirstOrDefault(n => n.Item.Id == targetId) : nodes.LastOrDefault(n => n.Item.ParentId == null);
            if (target.Item == null)
                throw ServiceError.NotFound("Node", targetId);
            var refFile = (infoObject as SimpleObjectDTO)?.RefFile;
            var node = Node(containerId, target.Item.Id, Path.GetFileName(refFile) ?? objectId, target.Item.Node.CodePath, null, refFile);
            (node.ObjectId, node.Node.ObjectId) = (objectId, objectId);
            nodes.Add((target.Part, node));
            return new AutoAssignResultDTO
            {
                NodeId = node.Id, ObjectId = objectId, OperationResult = "Assigned",
                IdPath = [string.Join('/', Ancestors(nodes.Select(n => n.Item).ToArray(), node).Reverse().Select(n => n.Id))]
            };
        });
    }

    private (string Container, List<(string Part, ViewNodeDTO Item)> Nodes) Snapshot(DocuBridgeCall call) =>
        _snapshots.TryGetValue(call.Arg<string>("snapshotId") ?? "", out var snapshot) ? snapshot : throw ServiceError.NotFound("Snapshot", call.Arg<string>("snapshotId"));

    private ViewNodeDTO Node(string containerId, string parentId, string title, string codePath, string xId, string referencedFile)
    {
        var id = "N" + ++_lastId;
        return new ViewNodeDTO
        {
            Id = id, ParentId = parentId, Title = title, ReferencedFile = referencedFile,
            Node = new NodeDTO { Id = id, ParentId = parentId, ContainerId = containerId, Description = title, CodePath = codePath, XId = xId, ReferencedFile = referencedFile, Attributes = [] }
        };
    }

    /// <summary>The node and its ancestors, nearest first.</summary>
    private static IEnumerable<ViewNodeDTO> Ancestors(ViewNodeDTO[] nodes, ViewNodeDTO node)
    {
        for (var current = node; current != null; current = nodes.FirstOrDefault(n => n.Id == current.ParentId))
            yield return current;
    }

    /// <summary>The xlink:href of the element (either of the xlink namespaces that eCTD files use).</summary>
    private static string Href(XElement element) => element?.Attributes().FirstOrDefault(a => a.Name.LocalName == "href")?.Value;

    private static string Qualified(XElement element) => element.GetPrefixOfNamespace(element.Name.Namespace) is { Length: > 0 } prefix ? $"{prefix}:{element.Name.LocalName}" : element.Name.LocalName;

    private static XElement Load(string file)
    {
        try
        {
            return file.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) && File.Exists(file) ? XDocument.Load(file).Root : null;
        }
        catch (System.Xml.XmlException)
        {
            return null;
        }
    }
}
