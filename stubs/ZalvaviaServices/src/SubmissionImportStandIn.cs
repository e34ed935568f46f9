// Part of the stand-in for the docuBridge server (see StandInServer): SubmissionService's import
// (SubmissionIO: pools, index files below a pool, import preview and import).
using System.Security.Cryptography;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;
using Zalvavia.docuBridge.SubmissionService.API.Legacy.v1;

namespace Zalvavia.StandIn.Services;

/// <summary>
/// Pools are local folders the test names. A submission is a sequence folder holding an index.xml
/// below an application folder of the pool ("app/0001/index.xml"). Importing one makes, in the
/// docuBridge store, a version (the sequence) with a folder object below the application's document
/// (attributes XAF = application folder with '\', XSF = sequence) whose nodes the views show, and a finished import job at
/// JobManagementServices whose id is the answer and whose results name the folders.
/// </summary>
public sealed class SubmissionImportStandIn(DocuBridgeStandIn docuBridge, JobManagementStandIn jobManagement, SubmissionViewStandIn views)
{
    public List<PoolDTO> Pools { get; } = [];

    public void Map(WebApplication app)
    {
        DocuBridgeCall.Map(app, "SubmissionIO", "GetPools", docuBridge.Gate, call => Pools.Where(p => p.Type == call.Arg<PoolTypeDto>("type")).ToArray());
        DocuBridgeCall.Map(app, "SubmissionIO", "GetImportLocationInfo", docuBridge.Gate, call =>
        {
            var pool = Pool(call);
            var folder = Path.Combine(pool.Path, call.Arg<string>("relativePath") ?? "");
            return !Directory.Exists(folder) ? [] : Directory.EnumerateFiles(folder, "index.xml", new EnumerationOptions { RecurseSubdirectories = true, MatchCasing = MatchCasing.CaseInsensitive })
                .Select(file => new IndexFileDTO
                {
                    Path = Path.GetRelativePath(pool.Path, file).Replace('\\', '/'), Format = Backbone(file)?.Name.LocalName, Licensed = true,
                    MD5 = call.Arg<bool>("calculateMd5") ? Convert.ToHexString(MD5.HashData(File.ReadAllBytes(file))).ToLowerInvariant() : null
                }).ToArray();
        });
        DocuBridgeCall.Map(app, "SubmissionIO", "GetSubmissionImportPreview", docuBridge.Gate, call =>
        {
            var pool = Pool(call);
            return (call.Arg<string[]>("indexFiles") ?? []).Select(indexFile =>
            {
                var backbone = Backbone(Path.Combine(pool.Path, indexFile));
                var (application, sequence) = Names(indexFile);
                return backbone == null
                    ? new SubmissionImportPreviewDTO { Path = indexFile, ErrorMessage = $"'{indexFile}' is no readable index file." }
                    : new SubmissionImportPreviewDTO
                    {
                        Path = indexFile, EnforceVersionNo = sequence, GeneralFormat = backbone.Name.LocalName, GeneralVersion = backbone.Attribute("dtd-version")?.Value,
                        AttributePresets = [new AttributeDTO { Key = "XAF", Value = [application] }, new AttributeDTO { Key = "XSF", Value = [sequence] }]
                    };
            }).ToArray();
        });
        DocuBridgeCall.Map(app, "SubmissionIO", "ImportSubmissions", docuBridge.Gate, call =>
        {
            var pool = Pool(call);
            var containerId = call.Arg<string>("containerId");
            var folders = new List<string>();
            foreach (var submission in call.Arg<ImportSubmissionDTO[]>("submissions") ?? [])
            {
                var backbone = Backbone(Path.Combine(pool.Path, submission.Path)) ?? throw new ServiceError(400, $"'{submission.Path}' is no readable index file.");
                var (application, sequence) = Names(submission.Path);
                var presets = submission.AttributePresets ?? [new AttributeDTO { Key = "XAF", Value = [application] }];
                var ids = docuBridge.Create(call, submission.SetAsCurrentVersion ? CreateOptions.SetCurrentVersion : CreateOptions.None, new DVOUnitDTO
                {
                    Document = containerId == null ? new DocumentDTO { Description = application, TypeKey = "Submission", Attributes = presets.Where(a => a.Key != "XSF").ToList() } : null,
                    Version = new VersionDTO { DocumentId = containerId, VersionNo = sequence, IsVisible = true, Attributes = [new AttributeDTO { Key = "XSF", Value = [sequence] }] },
                    Object = new FolderDTO { Format = backbone.Name.LocalName, IsImported = true, IsVisible = true, Generation = 1, Attributes = [] }
                });
                containerId = ids[CreateResultEnum.Document];
                ((FolderDTO)docuBridge.Items[ids[CreateResultEnum.Object]]).ContainerId = containerId;
                views.AddPart(containerId, ids[CreateResultEnum.Object], Path.Combine(pool.Path, submission.Path), backbone, application, sequence);
                folders.Add(ids[CreateResultEnum.Object]);
            }
            return jobManagement.AddEndedJob("docuBridge.Import", $"Import into {containerId}", call.UserId,
                new Dictionary<string, ICollection<string>> { ["containerId"] = [containerId], ["folderIds"] = folders });
        });
    }

    private PoolDTO Pool(DocuBridgeCall call) => Pools.FirstOrDefault(p => p.Name == call.Arg<string>("poolName")) ?? throw ServiceError.NotFound("Pool", call.Arg<string>("poolName"));

    /// <summary>"region/app/0001/index.xml" gives application "region\app" and sequence "0001".</summary>
    private static (string Application, string Sequence) Names(string indexFile)
    {
        var parts = indexFile.Replace('\\', '/').Split('/');
        return (string.Join('\\', parts[..^2]), parts.Length > 1 ? parts[^2] : "");
    }

    private static XElement Backbone(string file)
    {
        try
        {
            return XDocument.Load(file).Root;
        }
        catch (Exception e) when (e is IOException or System.Xml.XmlException)
        {
            return null;
        }
    }
}
