/*
 * Converts between the connector's data types and the DTOs of the docuBridge Submission and
 * Explorer service APIs, all as extension methods. Explorer objects pass through two type-switch
 * dispatchers: a DVOBase DTO goes to the Document, Version or InfoObject mapping, and an
 * InfoObject goes on to SimpleObject, Folder or Search. Each mapping fills its own fields and then
 * applies the shared base-property setters. Nested collections are mapped lazily with Select. Enum
 * conversions list their members explicitly and throw ArgumentOutOfRangeException for anything
 * else.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PoolTypeDto = Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.PoolTypeDto;
using DictionaryItem = Zalvavia.Workflow.Connector.DataTypes.DictionaryItem;
using DVOBase = Zalvavia.Workflow.Connector.DataTypes.DVOBase;
using Document = Zalvavia.Workflow.Connector.DataTypes.Document;
using Folder = Zalvavia.Workflow.Connector.DataTypes.Folder;
using IndexFile = Zalvavia.Workflow.Connector.DataTypes.IndexFile;
using InfoObject = Zalvavia.Workflow.Connector.DataTypes.InfoObject;
using ImportSubmission = Zalvavia.Workflow.Connector.DataTypes.ImportSubmission;
using Permission = Zalvavia.Workflow.Connector.DataTypes.Permission;
using PermissionSubjectType = Zalvavia.Workflow.Connector.DataTypes.PermissionSubjectType;
using Permissions = Zalvavia.Workflow.Connector.DataTypes.Permissions;
using Pool = Zalvavia.Workflow.Connector.DataTypes.Pool;
using PublishingFormat = Zalvavia.Workflow.Connector.DataTypes.PublishingFormat;
using Search = Zalvavia.Workflow.Connector.DataTypes.Search;
using SimpleObject = Zalvavia.Workflow.Connector.DataTypes.SimpleObject;
using SubmissionImportPreview = Zalvavia.Workflow.Connector.DataTypes.SubmissionImportPreview;
using Version = Zalvavia.Workflow.Connector.DataTypes.Version;

namespace Zalvavia.Workflow.Connector;

public static class AssemblerCore
{
    /// <summary>
    /// Copies Key and Value across as they are; a null item throws NullReferenceException.
    /// </summary>
    public static DictionaryItem FromDto(this Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.DictionaryItemDTO item) => new() { Key = item.Key, Value = item.Value };

    #region Submission Service

    /// <summary>
    /// Maps each of the four pool kinds to the Submission Service member of the same name. Any
    /// other value, such as an integer cast to PoolType, throws. The private FromDto below is the
    /// inverse, so a new member needs an arm in both switches.
    /// </summary>
    public static Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.PoolTypeDto ToDto(this PoolType type)
    {
        return type switch
        {
            PoolType.Import => PoolTypeDto.Import,
            PoolType.Publishing => PoolTypeDto.Publishing,
            PoolType.TestPublishing => PoolTypeDto.TestPublishing,
            PoolType.Exchange => PoolTypeDto.Exchange,
            _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
        };
    }

    /// <summary>
    /// Used by the Pool mapping; an unlisted DTO value throws rather than falling back to a default
    /// pool type.
    /// </summary>
    private static PoolType FromDto(this PoolTypeDto type)
    {
        return type switch
        {
            PoolTypeDto.Import => PoolType.Import,
            PoolTypeDto.Publishing => PoolType.Publishing,
            PoolTypeDto.TestPublishing => PoolType.TestPublishing,
            PoolTypeDto.Exchange => PoolType.Exchange,
            _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
        };
    }

    /// <summary>
    /// Parameters is copied into a new dictionary, so later edits to the DTO's dictionary do not
    /// reach the source format; null stays null.
    /// </summary>
    public static Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.PublishingFormatDTO ToDto(this PublishingFormat format)
    {
        return new Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.PublishingFormatDTO
        {
            FormatName = format.FormatName,
            Parameters = format.Parameters != null ? new Dictionary<string, string>(format.Parameters) : null,
        };
    }

    #endregion Submission Service

    #region ExplorerService

    /// <summary>
    /// Chooses the mapping by the runtime type of dto, testing the arms in order. A null dto
    /// matches no type pattern, so like an unknown subtype it reaches the discard arm and throws.
    /// </summary>
    public static DVOBase FromDto(this Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.DVOBaseDTO dto)
    {
        return dto switch
        {
            Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.DocumentDTO document => document.FromDto(),
            Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.VersionDTO version => version.FromDto(),
            Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.InfoObjectDTO obj => obj.FromDto(),
            _ => throw new ArgumentOutOfRangeException(),
        };
    }

    /// <summary>
    /// Copies the fields every DVOBase shares and returns the same instance typed as T, so a caller
    /// can chain it after an object initializer.
    /// </summary>
    private static T SetDvoBaseProperties<T>(this T dvo, Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.DVOBaseDTO dto)
        where T : DVOBase
    {
        dvo.Id = dto.Id;
        dvo.CreatedBy = dto.CreatedBy;
        dvo.CreateDate = dto.CreateDate;
        dvo.IsLocked = dto.IsLocked;
        dvo.IsVisible = dto.IsVisible;
        dvo.LockDate = dto.LockDate;
        dvo.LockedBy = dto.LockedBy;
        dvo.UpdateDate = dto.UpdateDate;
        dvo.UpdatedBy = dto.UpdatedBy;
        // Select is deferred: Attributes and Permissions hold queries that build new objects on
        // each enumeration. A null DTO collection stays null rather than becoming empty.
        dvo.Attributes = dto.Attributes?.Select(a => a.FromDto());
        dvo.Permissions = dto.Permissions?.Select(p => p.FromDto());
        dvo.AccessControlListIds = dto.AccessControlListIds;
        return dvo;
    }

    public static Document FromDto(this Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.DocumentDTO dto)
    {
        var result = new Document
        {
            CurrentVersionId = dto.CurrentVersionId,
            Description = dto.Description,
            Owner = dto.Owner,
            TypeKey = dto.TypeKey,
            Versions = dto.Versions?.Select(v => v.FromDto()),
        };
        
        return result.SetDvoBaseProperties(dto);
    }

    /// <summary>
    /// InfoObjects is mapped lazily through the dispatcher below. An unknown info-object subtype
    /// therefore throws only when that sequence is enumerated, not when this method returns.
    /// </summary>
    private static Version FromDto(this Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.VersionDTO dto)
    {
        var result = new Version
        {
            CurrentObjectId = dto.CurrentObjectId,
            DocumentId = dto.DocumentId,
            VersionNo = dto.VersionNo,
            InfoObjects = dto.InfoObjects?.Select(i=>i.FromDto()),
        };
        return result.SetDvoBaseProperties(dto);
    }

    /// <summary>
    /// Second-level dispatcher; null or any subtype other than the three listed throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    private static InfoObject FromDto(this Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.InfoObjectDTO dto)
    {
        return dto switch
        {
            Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.SimpleObjectDTO simpleObj => simpleObj.FromDto(),
            Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.FolderDTO folder => folder.FromDto(),
            Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.SearchDTO search => search.FromDto(),
            _ => throw new ArgumentOutOfRangeException(),
        };
    }

    /// <summary>
    /// Adds VersionId on top of the DVOBase fields and returns the same instance for chaining.
    /// </summary>
    private static T SetInfoObjectProperties<T>(this T dvo, Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.InfoObjectDTO dto)
        where T : InfoObject
    {
        SetDvoBaseProperties(dvo, dto);
        dvo.VersionId = dto.VersionId;
        return dvo;
    }

    private static SimpleObject FromDto(this Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.SimpleObjectDTO dto)
    {
        return new SimpleObject
        {
            CheckedOutBy = dto.CheckedOutBy,
            CheckedOutDate = dto.CheckedOutDate,
            RefFile = dto.RefFile,
            Pages = dto.Pages,
            MD5 = dto.MD5,
            FormatVersion = dto.FormatVersion,
            Size = dto.Size,
            Protected = dto.Protected,
            FastWebview = dto.FastWebview,
        }.SetInfoObjectProperties(dto);
    }

    /// <summary>
    /// Public, unlike the SimpleObject and Search mappings, so a folder DTO can be converted
    /// without going through the dispatchers.
    /// </summary>
    public static Folder FromDto(this Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.FolderDTO dto)
    {
        return new Folder
        {
            ContainerId = dto.ContainerId,
            Generation = dto.Generation,
            Format = dto.Format,
            Type = dto.Type,
            IsImported = dto.IsImported,
            ExcludeFromSequencing = dto.ExcludeFromSequencing,
            UseNodeExtensions = dto.UseNodeExtensions,
            IsPlan = dto.IsPlan,
            IsActivity = dto.IsActivity,
            ActivityId = dto.ActivityId,
            SubmissionDate = dto.SubmissionDate,
        }.SetInfoObjectProperties(dto);
    }

    private static Search FromDto(this Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.SearchDTO dto)
    {
        return new Search
        {
            Type = dto.Type,
            Criteria = dto.Criteria,
        }.SetInfoObjectProperties(dto);
    }

    /// <summary>
    /// Both enum fields go through the converters below. An unknown SubjectType throws, while
    /// unknown permission flags are dropped silently.
    /// </summary>
    private static Permission FromDto(this Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.PermissionDTO dto)
    {
        return new Permission
        {
            Id = dto.Id,
            SubjectId = dto.SubjectId,
            SubjectType = dto.SubjectType.FromDto(),
            Value = dto.Value.FromDto(),
        };
    }

    private static PermissionSubjectType FromDto(this Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.SubjectType type)
    {
        return type switch
        {
            Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.SubjectType.World => PermissionSubjectType.World,
            Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.SubjectType.User => PermissionSubjectType.User,
            Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.SubjectType.Group => PermissionSubjectType.Group,
            Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.SubjectType.Role => PermissionSubjectType.Role,
            _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
        };
    }

    /// <summary>
    /// Converts flags by member name rather than by number, so the two enums may use different bit
    /// values. Each legacy member whose bits are all set is parsed, ignoring case, as a Permissions
    /// member and OR-ed in. Names with no counterpart are skipped. For set members named A and B,
    /// where only A exists in Permissions, the result is just A. A zero-valued member passes
    /// HasFlag for every input but adds nothing.
    /// </summary>
    private static Permissions FromDto(this Zalvavia.docuBridge.Permissions permissions)
    {
        var result = Permissions.None;
        foreach (var legacyPermission in Enum.GetValues(typeof(Zalvavia.docuBridge.Permissions)).Cast<Zalvavia.docuBridge.Permissions>())
        {
            if (permissions.HasFlag(legacyPermission) && Enum.TryParse<Permissions>(legacyPermission.ToString(), true, out var newPermission))
            {
                result |= newPermission;
            }
        }

        return result;
    }

    /// <summary>
    /// Attribute resolves to the connector's own class, not System.Attribute, because types in the
    /// enclosing namespace are found before using directives.
    /// </summary>
    private static Attribute FromDto(this Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.AttributeDTO dto) => new() { Key = dto.Key, Value = dto.Value };

    /// <summary>
    /// The connector Attribute returns an empty sequence when it has no values, so the DTO gets an
    /// empty list rather than null.
    /// </summary>
    private static Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.AttributeDTO ToDto(this Attribute attribute) => new()
    {
        Key = attribute.Key,
        Value = new List<object>(attribute.Value ?? Enumerable.Empty<object>()),
    };

    /// <summary>
    /// Unlike the DVOBase mapping, a null AttributePresets becomes an empty list here, and each
    /// preset is converted eagerly.
    /// </summary>
    public static SubmissionImportPreview FromDto(this Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.SubmissionImportPreviewDTO dto) => new()
    {
        AttributePresets = new List<Attribute>(dto.AttributePresets?.Select(a=>a.FromDto()) ?? Enumerable.Empty<Attribute>()),
        EnforceVersionNo = dto.EnforceVersionNo,
        ErrorMessage = dto.ErrorMessage,
        GeneralFormat = dto.GeneralFormat,
        GeneralVersion = dto.GeneralVersion,
        Path = dto.Path,
        RegionalFormat = dto.RegionalFormat,
        RegionalVersion = dto.RegionalVersion,
    };

    /// <summary>
    /// An unknown pool type on the DTO throws ArgumentOutOfRangeException through the private Type
    /// conversion.
    /// </summary>
    public static Pool FromDto(this Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.PoolDTO dto) => new()
    {
        MaxApplicationFolderLevel = dto.MaxApplicationFolderLevel,
        MinApplicationFolderLevel = dto.MinApplicationFolderLevel,
        Name = dto.Name,
        Path = dto.Path,
        Type = dto.Type.FromDto(),
    };

    public static IndexFile FromDto(this Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.IndexFileDTO dto) => new()
    {
        Format = dto.Format,
        Licensed = dto.Licensed,
        MD5 = dto.MD5,
        Path = dto.Path,
    };

    /// <summary>
    /// Presets are sent only when GroupedChildApp is null, empty or whitespace, and then null
    /// presets become an empty list. For " " the presets are converted. For any non-blank value
    /// AttributePresets is null, and only AsChildApplication and AsChildSequence carry the
    /// grouping.
    /// </summary>
    public static Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ImportSubmissionDTO ToDto(this ImportSubmission import) => new()
    {
        AttributePresets = string.IsNullOrWhiteSpace(import.GroupedChildApp) ? new List<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.AttributeDTO>(import.AttributePresets?.Select(a => a.ToDto()) ?? Enumerable.Empty<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.AttributeDTO>()) : null,
        Path = import.Path,
        SetAsCurrentVersion = import.SetAsCurrentVersion,
        AsChildApplication = import.GroupedChildApp,
        AsChildSequence = import.GroupedChildSeq,
    };

    #endregion ExplorerService
}
