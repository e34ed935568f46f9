/*
 * Forwards the workflow engine's document, user, submission and job requests to remote service
 * clients and returns the results as connector data types or XML strings. Typed service clients
 * come from Get<T>, which asks IZalvaviaServiceClient for the session token when one was given to
 * the constructor and otherwise for the numeric user id. That constructor choice therefore fixes
 * the identity behind those calls. Document imports run in a fixed order: create the records, read
 * back the created object for its stored file reference, upload the file to it, then refresh
 * content properties. Submission-service work opens a handle with Use and ends it with Discard,
 * and Dispose logs out token sessions.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using NaturalSort.Extension;
using Zalvavia.Api.Hosting;
using Zalvavia.Api.Security;
using Zalvavia.CoreServices.API.Client.v8;
using Zalvavia.JobManagementServices.API.Client.v5;
using Zalvavia.SubmissionRepository.API.Client.v7;
using Zalvavia.UserInformation;
using Zalvavia.Workflow.Connector.DataTypes;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Models;
using CMSDocumentDTO = Zalvavia.docuBridge.InfoBroker.API.Legacy.v4.CMSDocumentDTO;
using CMSDragDropInfoDTO = Zalvavia.docuBridge.InfoBroker.API.Legacy.v4.CMSDragDropInfoDTO;
using Document = Zalvavia.Workflow.Connector.DataTypes.Document;
using FileLocationTypeEnumDTO = Zalvavia.docuBridge.InfoBroker.API.Legacy.v4.FileLocationTypeEnumDTO;
using FileTransferMessageDTO = Zalvavia.docuBridge.InfoBroker.API.Legacy.v4.FileTransferMessageDTO;
using Folder = Zalvavia.Workflow.Connector.DataTypes.Folder;
using GetCMSDocumentKeyEnumDTO = Zalvavia.docuBridge.InfoBroker.API.Legacy.v4.GetCMSDocumentKeyEnumDTO;
using IAccess = Zalvavia.docuBridge.InfoBroker.API.Client.Legacy.v4.IAccess;
using IExplore = Zalvavia.docuBridge.ExplorerService.API.Client.Legacy.v1.IExplore;
using IExploreAdmin = Zalvavia.docuBridge.ExplorerService.API.Client.Legacy.v1.IExploreAdmin;
using IFileTransfer = Zalvavia.docuBridge.InfoBroker.API.Client.Legacy.v4.IFileTransfer;
using ISubmissionIOService = Zalvavia.docuBridge.SubmissionService.API.Client.Legacy.v1.ISubmissionIOService;
using ISubmissionService = Zalvavia.docuBridge.SubmissionService.API.Client.Legacy.v1.ISubmissionService;
using JobLogEntry = Zalvavia.Workflow.Engine.ExtensionContracts.v1.Models.JobLogEntry;
using ObjectLevelsEnumDTO = Zalvavia.docuBridge.InfoBroker.API.Legacy.v4.ObjectLevelsEnumDTO;
using RenditionSelectionDTO = Zalvavia.docuBridge.InfoBroker.API.Legacy.v4.RenditionSelectionDTO;

namespace Zalvavia.Workflow.Connector;

// The different parameters for this connction are not optimal, 
// especially the coupling between userId and userToken is not ideal
// It would be better to use either the ZalvaviaServiceClient or the collection of
// other contracts, since they are injected independently.
public class DocuBridgeConnection : IDocuBridge, IFoundationConnector, IDisposable
{
    /// <summary>
    /// Provides tokens, user and group lookups, logout, and the typed clients that Get&lt;T&gt;
    /// returns.
    /// </summary>
    private readonly IZalvaviaServiceClient _zalvaviaClient;
    /// <summary>
    /// Holds the host name from which GetWebBaseUrl and the sign-in challenge URL are built.
    /// </summary>
    private readonly IOptions<ExternalHostNameOptions> _externalHostNameOptions;
    private readonly IOptions<ConnectionStringSettings> _connectionStringSettingsOptions;
    private readonly ILogger<DocuBridgeConnection> _logger;


    /// <summary>
    /// Each constructor sets exactly one of these two fields and leaves the other at its default
    /// (null or 0). A non-empty token wins in Get&lt;T&gt;, GetAuthHeader and Dispose, and the
    /// numeric id is used only when the token is null or empty.
    /// </summary>
    private readonly string _userToken = null;
    private readonly int _userId = 0;



    /// <summary>
    /// Acts for a numeric user id. No token is stored, so Get&lt;T&gt; requests clients by id and
    /// Dispose performs no logout.
    /// </summary>
    public DocuBridgeConnection(
        IZalvaviaServiceClient zalvaviaClient,
        IOptions<ExternalHostNameOptions> externalHostNameOptions,
        IOptions<ConnectionStringSettings> connectionStringSettingsOptions,
        ILogger<DocuBridgeConnection> logger,
        int userId
    )
    {
        _zalvaviaClient = zalvaviaClient;
        _connectionStringSettingsOptions = connectionStringSettingsOptions;
        _externalHostNameOptions = externalHostNameOptions;
        _logger = logger;
        _userId = userId;
    }

    /// <summary>
    /// Acts for an existing session token. _userId stays 0, so any fallback to _userId, such as an
    /// unknown user name in GetUserUiSettings, yields 0.
    /// </summary>
    public DocuBridgeConnection(
        IZalvaviaServiceClient zalvaviaClient,
        IOptions<ExternalHostNameOptions> externalHostNameOptions,
        IOptions<ConnectionStringSettings> connectionStringSettingsOptions,
        ILogger<DocuBridgeConnection> logger,
        string userToken
    )
    {
        _zalvaviaClient = zalvaviaClient;
        _connectionStringSettingsOptions = connectionStringSettingsOptions;
        _externalHostNameOptions = externalHostNameOptions;
        _logger = logger;
        _userToken = userToken;
    }

    /// <summary>
    /// Returns a "name=value" string whose name is the Authorization header name. The stored token
    /// is used when present; otherwise a fresh token is requested for _userId, so a token session
    /// never calls GetToken here.
    /// </summary>
    public string GetAuthHeader()
    {
        string accessToken = _userToken;

        if (string.IsNullOrEmpty(accessToken))
        {
            accessToken = _zalvaviaClient.GetToken(_userId);
        }

        var authHeader = new ZalvaviaAuthHeader(accessToken);

        return $"{HttpRequestHeader.Authorization}={authHeader}";
    }

    /// <summary>
    /// Unlike GetAuthHeader, this ignores the session token and always requests a token for the
    /// given userId. It returns the header name and value as a pair ready to add to a request.
    /// </summary>
    public (string, string) CreateAuthHeader(int userId)
    {
        string accessToken = _zalvaviaClient.GetToken(userId);

        var authHeader = new ZalvaviaAuthHeader(accessToken);

        return (nameof(HttpRequestHeader.Authorization), authHeader.ToString());
    }

    public IAutomatorApiUser ConvertToAutomatorUser(IPrincipal principal)
    {
        return new FoundationApiUser(principal);
    }

    public Uri GetWebBaseUrl()
    {
        return new Uri($"https://{_externalHostNameOptions.Value.HostName}/");
    }

    public ConnectionStringSettings GetDbConnectionStringSettings()
    {
        return _connectionStringSettingsOptions.Value;
    }

    public AuthenticationHeaderValue[] GetAuthenticationChallenges()
    {
        var signInUrl = new Uri(GetWebBaseUrl(), "/auth/signin");

        // A single challenge with scheme "zalvavia" whose parameter carries the quoted sign-in
        // URL.
        return new[] { new AuthenticationHeaderValue("zalvavia", $"url=\"{signInUrl}\"") };
    }

    /// <summary>
    /// Returns the user's regional format, theme and UI language as an &lt;items&gt; XML string
    /// with one named &lt;item&gt; per setting.
    /// </summary>
    public string GetUserUiSettings(string userIdString, string userName)
    {
        var client = Get<ICoreServicesClient>();

        UserUiSettingsDto userUiSettings;

        // Nothing identifies a user here: neither argument is given and the connection has no
        // positive id. A token session called without arguments always lands here, because its
        // _userId is 0.
        if (string.IsNullOrEmpty(userIdString) && string.IsNullOrEmpty(userName) && _userId <= 0)
        {
            // An id session with id 0 or less and no arguments has no user to ask for, so the call
            // is refused.
            if (string.IsNullOrEmpty(_userToken))
            {
                throw new ArgumentException("System sessions have to specify the user to get the settings for.");
            }

            // The parameterless overload returns the settings of the user behind the session
            // token.
            userUiSettings = client.UserUiSettings_GetAsync().GetAwaiter().GetResult();
        }
        else
        {
            int userId;

            // Precedence is the explicit id string, then the user name, then the connection's own
            // id. Example: userIdString null and userName "a" unknown to the client makes GetUser
            // return null, so _userId is used.
            if (!string.IsNullOrEmpty(userIdString))
            {
                // Parsed with the invariant culture. A non-numeric string throws FormatException
                // after the client was obtained but before any settings request.
                userId = int.Parse(userIdString, CultureInfo.InvariantCulture);
            }
            else if (!string.IsNullOrEmpty(userName))
            {
                userId = _zalvaviaClient.GetUser(userName)?.Id ?? _userId;
            }
            else
            {
                userId = _userId;
            }

            userUiSettings = client.UserUiSettings_GetAsync(userId).GetAwaiter().GetResult();
        }

        // Each setting becomes an <item name="..."> element whose text is the DTO value; a null
        // value leaves that element empty.
        var result = new XDocument(new XElement(
                "items",
                new XElement(
                    "item",
                    new XAttribute("name", "RegionalFormat"),
                    userUiSettings.RegionalFormat
                ),
                new XElement(
                    "item",
                    new XAttribute("name", "ThemeName"),
                    userUiSettings.ThemeName
                ),
                new XElement(
                    "item",
                    new XAttribute("name", "UiLanguage"),
                    userUiSettings.UiLanguage
                )
            )
        );

        return result.ToString();
    }

    /// <inheritdoc />
    public void CheckConnection()
    {
        // Requests translation resource names only as a round trip and discards the result. Any
        // exception from the client reaches the caller as a failed connection.
        var client = Get<ICoreServicesClient>();

        client.Translations_GetResourceNamesAsync().GetAwaiter().GetResult();
    }

    public IEnumerable<DVOBase> Get(IEnumerable<string> dvoIds)
    {
        // ToArray makes the service call and the DTO conversion happen here rather than when the
        // caller enumerates.
        return this.Get<IExplore>()
            .Get(dvoIds.ToArray())
            .Select(AssemblerCore.FromDto)
            .ToArray();
    }

    public void SetAttribute(string dvoId, string attKey, IEnumerable<object> value, bool automaticallySelectLevel)
    {
        // Passed straight to the explorer client; automaticallySelectLevel is not interpreted by
        // this class.
        this.Get<IExplore>().SetAttribute(dvoId, attKey, value, automaticallySelectLevel);
    }

    public IEnumerable<Document> GetRelatedApplications(string app)
    {
        // Searches submissions with system permission for those whose "XAF" attribute equals the
        // upper-cased app; e.g. app "abc" searches for "ABC". A null app throws
        // NullReferenceException from ToUpper.
        string searchCriteria = new docuBridge.ExplorerService.API.Legacy.v1.SearchCriteria
        {
            ObjectTypes = docuBridge.ExplorerService.API.Legacy.v1.SearchObjectType.Submission,
            PermissionType = docuBridge.ExplorerService.API.Legacy.v1.SearchPermissionType.System,
            Condition = new docuBridge.ExplorerService.API.Legacy.v1.SearchAttributeCondition
            {
                Key = "XAF",
                Operator = docuBridge.ExplorerService.API.Legacy.v1.SearchAttributeConditionOperator.Equal,
                Value = app.ToUpper()
            }
        }.ToString();
        // Reads only the Items of this one Search response and keeps the document items; other
        // item types are dropped.
        return this.Get<IExplore>()
            .Search(searchCriteria, null)
            .Items
            .OfType<docuBridge.ExplorerService.API.Legacy.v1.DocumentDTO>()
            .Select(dto => AssemblerCore.FromDto(dto))
            .ToArray();
    }

    public IEnumerable<Folder> GetRelatedSequences(string app, string seq)
    {
        // Both conditions must hold: "XAF" equals the upper-cased app and "XSF" equals the
        // upper-cased seq.
        var conditionGroup = new docuBridge.ExplorerService.API.Legacy.v1.SearchConditionGroup
        {
            Operator = docuBridge.ExplorerService.API.Legacy.v1.SearchConditionGroupOperator.And
        };
        conditionGroup.Conditions.Add(new docuBridge.ExplorerService.API.Legacy.v1.SearchAttributeCondition
        {
            Key = "XAF",
            Operator = docuBridge.ExplorerService.API.Legacy.v1.SearchAttributeConditionOperator.Equal,
            Value = app.ToUpper()
        });
        conditionGroup.Conditions.Add(new docuBridge.ExplorerService.API.Legacy.v1.SearchAttributeCondition
        {
            Key = "XSF",
            Operator = docuBridge.ExplorerService.API.Legacy.v1.SearchAttributeConditionOperator.Equal,
            Value = seq.ToUpper()
        });
        string searchCriteria = new docuBridge.ExplorerService.API.Legacy.v1.SearchCriteria
        {
            ObjectTypes = docuBridge.ExplorerService.API.Legacy.v1.SearchObjectType.Submission,
            PermissionType = docuBridge.ExplorerService.API.Legacy.v1.SearchPermissionType.System,
            Condition = conditionGroup
        }.ToString();
        // Flattens the info objects of each matching document and keeps only folders, so one
        // submission with several folders contributes several results.
        return this.Get<IExplore>()
            .Search(searchCriteria, null)
            .Items
            .OfType<docuBridge.ExplorerService.API.Legacy.v1.DocumentDTO>()
            .SelectMany(d => docuBridge.ExplorerService.API.Legacy.v1.ExtensionMethods.InfoObjects(d))
            .OfType<docuBridge.ExplorerService.API.Legacy.v1.FolderDTO>()
            .Select(dto => AssemblerCore.FromDto(dto))
            .ToArray();
    }

    public IEnumerable<DictionaryItem> GetDictionary(string key)
    {
        // Makes one GetDictionary call; the list only collects its items for conversion.
        var client = this.Get<IExploreAdmin>();

        var items = new List<docuBridge.ExplorerService.API.Legacy.v1.DictionaryItemDTO>();

        // issue first search, return items
        var response = client.GetDictionary(key, false, true);

        items.AddRange(response.Items);

        // Select is deferred. The service call has already run, but each FromDto conversion runs
        // only when the caller enumerates, and again on every enumeration.
        return items.Select(item => AssemblerCore.FromDto(item));
    }

    public string ExchangeImport(string poolName, string packageName)
    {
        return Get<ISubmissionIOService>().ExchangeImport(poolName, packageName);
    }


    public string ExchangeExport(string poolName, string packageName, IEnumerable<string> folderIds, bool recursive)
    {
        // The caller's recursive flag is forwarded, while the final argument is always false and
        // cannot be set by callers.
        return this.Get<ISubmissionIOService>().ExchangeExport(poolName, packageName, folderIds, recursive, false);
    }

    public IEnumerable<SubmissionImportPreview> GetSubmissionImportPreview(string poolName, IEnumerable<string> indexFiles)
    {
        // Materialized into an array, so the request and the conversion both finish before
        // returning.
        SubmissionImportPreview[] preview = this.Get<ISubmissionIOService>().GetSubmissionImportPreview(poolName, indexFiles)
            .Select(p => AssemblerCore.FromDto(p))
            .ToArray();

        return preview;
    }

    public string ImportSubmissions(string poolName, string containerId, IEnumerable<ImportSubmission> submissions)
    {
        // Each connector submission is mapped to its DTO form, and the string the service returns
        // is handed back unchanged.
        string importOperationId = Get<ISubmissionIOService>().ImportSubmissions(
            poolName,
            containerId,
            submissions.Select(x => AssemblerCore.ToDto(x)));

        return importOperationId;
    }

    public IEnumerable<Pool> GetPools(PoolType type)
    {
        // The pool type is mapped to its DTO enum before the request, and the results are
        // materialized into an array.
        return this.Get<ISubmissionIOService>().GetPools(AssemblerCore.ToDto(type))
            .Select(dto => AssemblerCore.FromDto(dto))
            .ToArray();
    }

    public IEnumerable<IndexFile> GetImportLocationInfo(string poolName, string relativePath, bool calculateMd5)
    {
        // calculateMd5 is forwarded as given, and the file list is materialized before returning.
        var files = Get<ISubmissionIOService>().GetImportLocationInfo(poolName, relativePath, calculateMd5)
            .Select(dto => AssemblerCore.FromDto(dto))
            .ToArray();

        return files;
    }

    public bool ExecuteProcedure(IEnumerable<string> dvoIds, string procedureName, Dictionary<string, object> procedureParameters)
    {
        // The id sequence is copied into an array; the last two arguments are always null here.
        return this.Get<IExplore>()
            .ExecuteProcedure(dvoIds.ToArray(), procedureName, procedureParameters, null, null);
    }

    public IEnumerable<JobLogEntry> GetJobLog(string jobId, string language, int skip, int take)
    {
        // Two different interfaces share the name IJobManagementServicesClient, so each is written
        // with its full namespace. The extension-contract one serves the log here, and the v5
        // client serves activity results below.
        return this.Get<Zalvavia.Workflow.Engine.ExtensionContracts.v1.IJobManagementServicesClient>().GetJobLog(jobId, language, skip, take);
    }

    public IDictionary<string, ICollection<string>> GetJobResults(string jobId)
    {
        Zalvavia.JobManagementServices.API.Client.v5.IJobManagementServicesClient client = this.Get<Zalvavia.JobManagementServices.API.Client.v5.IJobManagementServicesClient>();
        // Blocks on the asynchronous call and returns the service's dictionary as is.
        return client.Jobs_GetActivityResultsAsync(jobId).GetAwaiter().GetResult();
    }

    public string Publish(string poolName, string applicationName, string containerId, IEnumerable<int> sequence, IEnumerable<int> compareToSequence, PublishingFormat format)
    {
        // Sequence and comparison lists are forwarded as given; only the format is mapped to its
        // DTO.
        return this.Get<ISubmissionIOService>().Publish(
            poolName,
            applicationName,
            containerId,
            sequence,
            compareToSequence,
            AssemblerCore.ToDto(format));
    }

    /// <summary>
    /// As an iterator, this method sends no request until the caller starts enumerating. Each
    /// further page is fetched only after the previous page's documents have been consumed, so
    /// service errors surface during enumeration rather than at the call.
    /// </summary>
    public IEnumerable<Document> Search(string criteria)
    {
        var resultDto = this.Get<IExplore>().Search(criteria);

        foreach (var d in resultDto.Items.OfType<docuBridge.ExplorerService.API.Legacy.v1.DocumentDTO>())
        {
            yield return AssemblerCore.FromDto(d);
        }

        // Partial results are followed with ContinueSearch on the same ResultId until the state is
        // no longer More. Only document items are yielded from any page.
        while (resultDto.State.Equals(docuBridge.ExplorerService.API.Legacy.v1.PartitionedResultState.More))
        {
            // Each follow-up replaces resultDto, so the loop test reads the state of the newest
            // page.
            resultDto = this.Get<IExplore>().ContinueSearch(resultDto.ResultId);

            foreach (var d in resultDto.Items.OfType<docuBridge.ExplorerService.API.Legacy.v1.DocumentDTO>())
            {
                yield return AssemblerCore.FromDto(d);
            }
        }
    }

    public UserInfo GetUserInfo(string userName)
    {
        // An unknown name yields null rather than an exception; a missing email or description
        // becomes an empty string.
        User user = _zalvaviaClient.GetUser(userName);

        if (user == null)
        {
            return null;
        }

        return new UserInfo
        {
            UserName = user.Name,
            UserId = user.Id,
            EMail = user.Email ?? string.Empty,
            Description = user.Description ?? string.Empty
        };
    }

    /// <summary>
    /// Returns the user as a &lt;user&gt; XML string, or null when the name is unknown. The lookup
    /// by name only supplies the id; the full record, including groups, roles and rights, comes
    /// from the core services.
    /// </summary>
    public string GetUser(string userName)
    {
        User user = _zalvaviaClient.GetUser(userName);

        if (user == null)
        {
            return null;
        }

        UserInfoDto fullUser = Get<ICoreServicesClient>().Users_GetAsync(user.Id).GetAwaiter().GetResult();

        var xmlUser = new XmlDocument();
        XmlNode userElement = xmlUser.AppendChild(xmlUser.CreateElement("user"));

        PopulateUser(xmlUser, userElement, fullUser);

        return xmlUser.OuterXml;
    }

    /// <summary>
    /// Appends one &lt;item name="..."&gt; element per property under nUser, followed by one
    /// element per custom attribute. Each element is appended before its value is set. A failure is
    /// caught and traced, but the element stays in place with empty text, so the set of item names
    /// does not depend on which values could be read.
    /// </summary>
    private void PopulateUser(XmlDocument xUser, XmlNode nUser, UserInfoDto user)
    {
        #region Name
        // Element first, then its name attribute, then its text; the same three steps repeat for
        // every property below.
        XmlNode item = nUser.AppendChild(xUser.CreateElement("item"));

        XmlAttribute nAtt = item.Attributes.Append(xUser.CreateAttribute("name"));
        nAtt.Value = "Name";
        try
        {
            item.InnerText = user.Name;
        }
        catch (Exception ex)
        {
            _logger.LogTrace(ex, "Failed to add value of user property '{property}' to the user XML.", "Name");
        }
        #endregion Name

        #region Department
        item = nUser.AppendChild(xUser.CreateElement("item"));

        nAtt = item.Attributes.Append(xUser.CreateAttribute("name"));
        nAtt.Value = "Department";
        try
        {
            item.InnerText = user.Department;
        }
        catch (Exception ex)
        {
            _logger.LogTrace(ex, "Failed to add value of user property '{property}' to the user XML.", "Department");
        }
        #endregion Department

        #region Email
        item = nUser.AppendChild(xUser.CreateElement("item"));

        nAtt = item.Attributes.Append(xUser.CreateAttribute("name"));
        nAtt.Value = "Email";
        try
        {
            item.InnerText = user.Email;
        }
        catch (Exception ex)
        {
            _logger.LogTrace(ex, "Failed to add value of user property '{property}' to the user XML.", "Email");
        }
        #endregion Email

        #region User ID
        item = nUser.AppendChild(xUser.CreateElement("item"));

        nAtt = item.Attributes.Append(xUser.CreateAttribute("name"));
        nAtt.Value = "UserId";
        try
        {
            item.InnerText = user.Id.ToString();
        }
        catch (Exception ex)
        {
            _logger.LogTrace(ex, "Failed to add value of user property '{property}' to the user XML.", "UserId");
        }
        #endregion User ID

        #region Description
        item = nUser.AppendChild(xUser.CreateElement("item"));

        nAtt = item.Attributes.Append(xUser.CreateAttribute("name"));
        nAtt.Value = "Description";
        try
        {
            item.InnerText = user.Description;
        }
        catch (Exception ex)
        {
            _logger.LogTrace(ex, "Failed to add value of user property '{property}' to the user XML.", "Description");
        }
        #endregion Description

        #region Groups
        item = nUser.AppendChild(xUser.CreateElement("item"));

        nAtt = item.Attributes.Append(xUser.CreateAttribute("name"));
        nAtt.Value = "Groups";
        // Starts empty so the appends below build a '|'-separated list; with no groups the element
        // stays empty.
        item.InnerText = "";
        try
        {
            if (user.Groups != null)
            {
                foreach (UsmSubjectIdDto group in user.Groups)
                {
                    try
                    {
                        // Each name is followed by '|'; e.g. groups A and B give "A|B|", which the
                        // trim below turns into "A|B".
                        item.InnerText += group.Name + "|";
                    }
                    catch (Exception ex)
                    {
                        _logger.LogTrace(ex, "Failed to add value of user property '{property}' to the user XML.", "Group");
                    }
                }
                try
                {
                    // Removes only the single trailing separator left by the loop; nothing is
                    // removed when the text is empty.
                    if (item.InnerText.EndsWith('|'))
                    {
                        item.InnerText = item.InnerText.Substring(0, item.InnerText.Length - 1);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogTrace(ex, "Failed to add value of user property '{property}' to the user XML.", "Group");
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogTrace(ex, "Failed to add value of user property '{property}' to the user XML.", "Groups");
        }
        #endregion Groups

        #region Roles
        item = nUser.AppendChild(xUser.CreateElement("item"));

        nAtt = item.Attributes.Append(xUser.CreateAttribute("name"));
        nAtt.Value = "Roles";
        // Roles use the same '|'-joined format as groups, with the same trailing-separator trim.
        item.InnerText = "";
        try
        {
            if (user.Roles != null)
            {
                foreach (UsmSubjectIdDto role in user.Roles)
                {
                    try
                    {
                        item.InnerText += role.Name + "|";
                    }
                    catch (Exception ex)
                    {
                        _logger.LogTrace(ex, "Failed to add value of user property '{property}' to the user XML.", "Role");
                    }
                }
                try
                {
                    if (item.InnerText.EndsWith('|'))
                    {
                        item.InnerText = item.InnerText.Substring(0, item.InnerText.Length - 1);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogTrace(ex, "Failed to add value of user property '{property}' to the user XML.", "Role");
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogTrace(ex, "Failed to add value of user property '{property}' to the user XML.", "Roles");
        }
        #endregion Roles

        #region Rights
        item = nUser.AppendChild(xUser.CreateElement("item"));

        nAtt = item.Attributes.Append(xUser.CreateAttribute("name"));
        nAtt.Value = "FunctionKeys";
        // Rights are written as "ModuleCode:FunctionCode" pairs joined by '|'.
        item.InnerText = "";
        try
        {
            if (user.FunctionKeys != null)
            {
                foreach (FunctionKeyDto function in user.FunctionKeys)
                {
                    try
                    {
                        // A pair is skipped when its text already occurs anywhere in the
                        // accumulated string, so a repeated key is written once. Example: keys
                        // M:A, M:A, M:B give "M:A|M:B|", trimmed to "M:A|M:B".
                        if (!item.InnerText.Contains(function.ModuleCode + ":" + function.FunctionCode))
                        {
                            item.InnerText += function.ModuleCode + ":" + function.FunctionCode + "|";
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogTrace(ex, "Failed to add value of user property '{property}' to the user XML.", "FunctionKey");
                    }
                }
                try
                {
                    if (item.InnerText.EndsWith('|'))
                    {
                        item.InnerText = item.InnerText.Substring(0, item.InnerText.Length - 1);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogTrace(ex, "Failed to add value of user property '{property}' to the user XML.", "FunctionKey");
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogTrace(ex, "Failed to add value of user property '{property}' to the user XML.", "FunctionKeys");
        }
        #endregion Rights

        #region Attributes
        try
        {
            if (user.Attributes != null)
            {
                foreach (UsmAttributeDto att in user.Attributes)
                {
                    // Each custom attribute gets its own element named by its key. If reading the
                    // key fails, the element remains with an empty name attribute.
                    item = nUser.AppendChild(xUser.CreateElement("item"));

                    nAtt = item.Attributes.Append(xUser.CreateAttribute("name"));
                    try
                    {
                        nAtt.Value = att.Key;
                        item.InnerText = att.Value;
                    }
                    catch (Exception ex)
                    {
                        _logger.LogTrace(ex, "Failed to add value of user property '{property}' to the user XML.", "Attribute");
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogTrace(ex, "Failed to add value of user property '{property}' to the user XML.", "Attributes");
        }
        #endregion Attributes
    }

    /// <summary>
    /// Gets a list of users in an XML format for the given search string.
    /// </summary>
    /// <param name="search">The search text used to filter the list of users.</param>
    /// <param name="searchItem">The search mode used to filter the list of users.</param>
    /// <returns>Returns an XML result set.</returns>
    public string GetUsers(string search, string searchItem = "name")
    {
        ICoreServicesClient client = this.Get<ICoreServicesClient>();

        // The text filter reaches the server only in "name" mode. In every other mode the server
        // returns the unfiltered list, and "email" mode then filters it here.
        string wildcardSearch = searchItem == "name" ? search : null;
        var users = client.Users_GetAllAsync(wildcardSearch, null, null, null, null, null, null, null, null, UsmSearchModeDto.Filter).GetAwaiter().GetResult().AsEnumerable();

        var xmlUsers = new XmlDocument();
        XmlNode nUsers = xmlUsers.AppendChild(xmlUsers.CreateElement("users"));

        foreach (UserInfoDto user in users)
        {
            try
            {
                // Email mode treats search as a case-insensitive regular expression and skips
                // users without an email; any other mode keeps every user. With searchItem null,
                // Equals throws inside this try, so every user is skipped and an empty <users>
                // element is returned.
                if (searchItem.Equals("email"))
                {
                    if (string.IsNullOrEmpty(user.Email) || !Regex.IsMatch(user.Email, search, RegexOptions.IgnoreCase))
                    {
                        continue;
                    }
                }
            }
            catch
            {
                // In case matching the e-mail fails, try the next user
                continue;
            }

            XmlNode nUser = nUsers.AppendChild(xmlUsers.CreateElement("user"));

            // Each kept user gets its own <user> element, filled by the same routine GetUser uses,
            // but from the list DTO rather than a separate per-user fetch.
            PopulateUser(xmlUsers, nUser, user);
        }

        return xmlUsers.OuterXml;
    }


    public string GetUserName(string userId)
    {
        // Convert.ToInt32 returns 0 for a null string and throws FormatException for non-numeric
        // text; an unknown id gives null.
        return _zalvaviaClient.GetUser(Convert.ToInt32(userId))?.Name;

    }


    public string GetGroup(string groupName)
    {
        // The name lookup only yields the id; the attributes come from the core-services group
        // record.
        Zalvavia.UserInformation.Group group = _zalvaviaClient.GetGroup(groupName);

        if (group == null)
        {
            return null;
        }

        GroupDto fullGroup = Get<ICoreServicesClient>().Groups_GetAsync(group.Id, false).GetAwaiter().GetResult();

        var xmlGroup = new XmlDocument();
        xmlGroup.AppendChild(xmlGroup.CreateElement("group"));

        try
        {
            // Items are named "ModuleCode:Key". Any failure, including a null Attributes
            // collection, is swallowed, so the result still contains at least the GroupId item.
            foreach (UsmAttributeDto att in fullGroup.Attributes)
            {
                XmlNode node = xmlGroup.DocumentElement.AppendChild(xmlGroup.CreateElement("item"));

                XmlAttribute a = node.Attributes.Append(xmlGroup.CreateAttribute("name"));

                try
                {
                    a.Value = att.ModuleCode + ":" + att.Key;
                    node.InnerText = att.Value;
                }
                catch { }
            }
        }
        catch
        {
        }
        // Appended after all attributes, so GroupId is always the last item.
        XmlNode idNode = xmlGroup.DocumentElement.AppendChild(xmlGroup.CreateElement("item"));
        idNode.Attributes.Append(xmlGroup.CreateAttribute("name")).Value = "GroupId";
        idNode.InnerText = group.Id.ToString();

        return xmlGroup.OuterXml;
    }

    public IEnumerable<ComponentVersion> GetVersionInformation()
    {
        // One ComponentVersion per module reported by the core services, carrying only name and
        // version.
        return Get<ICoreServicesClient>()
            .ModuleInfo_GetModulesAsync().GetAwaiter().GetResult()
            .Select(module => new ComponentVersion
            {
                ComponentName = module.Name,
                VersionActual = module.Version,
            })
            .ToArray();
    }

    /// <summary>
    /// Creates a new document with one version and one object for the local file, uploads the
    /// content, and returns the ids in the order document, version, object.
    /// </summary>
    public List<string> ImportSingleDocument(string path, bool setCurrentVersion, string docType, string version, string description)
    {
        docuBridge.ExplorerService.API.Legacy.v1.DocumentDTO document = new docuBridge.ExplorerService.API.Legacy.v1.DocumentDTO
        {
            Attributes = new List<docuBridge.ExplorerService.API.Legacy.v1.AttributeDTO>(),
            Description = description,
        };

        docuBridge.ExplorerService.API.Legacy.v1.SimpleObjectDTO infoObject = new docuBridge.ExplorerService.API.Legacy.v1.SimpleObjectDTO
        {
            Attributes = new List<docuBridge.ExplorerService.API.Legacy.v1.AttributeDTO>(),
            RefFile = path,
            IsVisible = true,
            IsLocked = false,
        };

        docuBridge.ExplorerService.API.Legacy.v1.VersionDTO versionDto = new docuBridge.ExplorerService.API.Legacy.v1.VersionDTO
        {
            Attributes = new List<docuBridge.ExplorerService.API.Legacy.v1.AttributeDTO>(),
            IsVisible = true,
            IsLocked = false,
        };

        // A null or empty docType or version leaves the DTO default, so the service determines
        // type and version number.
        if (!string.IsNullOrEmpty(docType))
        {
            document.TypeKey = docType;
        }
        if (!string.IsNullOrEmpty(version))
        {
            versionDto.VersionNo = version;
        }

        // SetCurrentVersion also marks the new version as current; None adds it without changing the current
        // version.
        Dictionary<docuBridge.ExplorerService.API.Legacy.v1.CreateResultEnum, string> result = Get<IExplore>().Create(
            setCurrentVersion ? docuBridge.ExplorerService.API.Legacy.v1.CreateOptions.SetCurrentVersion
                : docuBridge.ExplorerService.API.Legacy.v1.CreateOptions.None,
            document, versionDto, infoObject);

        // The upload targets the RefFile stored on the created object, which is read back here,
        // rather than the local path passed in.
        docuBridge.ExplorerService.API.Legacy.v1.SimpleObjectDTO obj = (docuBridge.ExplorerService.API.Legacy.v1.SimpleObjectDTO)Get<IExplore>().Get(result[docuBridge.ExplorerService.API.Legacy.v1.CreateResultEnum.Object]).First();

        // The content is uploaded only after the records exist. UpdateContentProperties runs after
        // the upload, on the same object id.
        UploadFile(FileLocationTypeEnumDTO.MainStorage, obj.RefFile, path);

        Get<IAccess>().UpdateContentProperties(result[docuBridge.ExplorerService.API.Legacy.v1.CreateResultEnum.Object]);

        // All three keys must be present in the create result; a missing key throws
        // KeyNotFoundException.
        List<string> createResult = new List<string>
        {
            result[docuBridge.ExplorerService.API.Legacy.v1.CreateResultEnum.Document],
            result[docuBridge.ExplorerService.API.Legacy.v1.CreateResultEnum.Version],
            result[docuBridge.ExplorerService.API.Legacy.v1.CreateResultEnum.Object]
        };

        return createResult;
    }

    /// <summary>
    /// Streams the local file to the file-transfer service under the given stored reference. The
    /// using block closes the stream even if the upload throws.
    /// </summary>
    private void UploadFile(FileLocationTypeEnumDTO location, string referencedFile, string filename)
    {
        using (Stream stream = File.OpenRead(filename))
        {
            Get<IFileTransfer>()
                .UploadFile(new FileTransferMessageDTO
                {
                    FileLocation = location,
                    ReferencedFile = referencedFile,
                    unZip = false,
                    UserId = "0",
                    FileByteStream = stream
                });
            stream.Close();
        }
    }

    /// <summary>
    /// Adds a new version holding one object. documentId is used only for the "auto" version
    /// suggestion, and Create receives no document DTO.
    /// </summary>
    public List<string> AddSingleDocumentAsNewVersion(string path, string documentId, string versionId, bool setCurrentVersion, string version)
    {
        docuBridge.ExplorerService.API.Legacy.v1.VersionDTO versionDto = new docuBridge.ExplorerService.API.Legacy.v1.VersionDTO
        {
            Attributes = new List<docuBridge.ExplorerService.API.Legacy.v1.AttributeDTO>(),
            IsVisible = true,
            IsLocked = false,
        };

        docuBridge.ExplorerService.API.Legacy.v1.SimpleObjectDTO infoObject = new docuBridge.ExplorerService.API.Legacy.v1.SimpleObjectDTO
        {
            Attributes = new List<docuBridge.ExplorerService.API.Legacy.v1.AttributeDTO>(),
            IsVisible = true,
            IsLocked = false,
            RefFile = path,
        };

        // With a versionId, the fetched existing version replaces the blank DTO, so its data is
        // what Create receives; an unknown id throws.
        if (!string.IsNullOrEmpty(versionId))
        {
            versionDto = Get<IExplore>().GetVersion(versionId, false);
            if (versionDto == null)
            {
                throw new Exception("Could not get VersionDTO for version '" + versionId + "'");
            }
        }

        // "auto", compared case-insensitively in the current culture, asks the service for a
        // number only when documentId is given. Example: version "auto" with documentId null falls
        // to the next branch and sets VersionNo to the literal "auto".
        if (string.Equals(version, "auto", StringComparison.CurrentCultureIgnoreCase) && !string.IsNullOrEmpty(documentId))
        {
            versionDto.VersionNo = Get<IExplore>().SuggestVersion(new[] { documentId }).VersionNo;
        }
        else if (!string.IsNullOrEmpty(version))
        {
            versionDto.VersionNo = version;
        }

        // The document id returned below is read from the service's result, since no document DTO
        // is sent.
        Dictionary<docuBridge.ExplorerService.API.Legacy.v1.CreateResultEnum, string> result = Get<IExplore>().Create(
            setCurrentVersion ? docuBridge.ExplorerService.API.Legacy.v1.CreateOptions.SetCurrentVersion
                : docuBridge.ExplorerService.API.Legacy.v1.CreateOptions.None,
            null, versionDto, infoObject);

        docuBridge.ExplorerService.API.Legacy.v1.SimpleObjectDTO obj = (docuBridge.ExplorerService.API.Legacy.v1.SimpleObjectDTO)Get<IExplore>().Get(result[docuBridge.ExplorerService.API.Legacy.v1.CreateResultEnum.Object]).First();

        UploadFile(FileLocationTypeEnumDTO.MainStorage, obj.RefFile, path);

        Get<IAccess>().UpdateContentProperties(result[docuBridge.ExplorerService.API.Legacy.v1.CreateResultEnum.Object]);

        List<string> createResult = new List<string>
        {
            result[docuBridge.ExplorerService.API.Legacy.v1.CreateResultEnum.Document],
            result[docuBridge.ExplorerService.API.Legacy.v1.CreateResultEnum.Version],
            result[docuBridge.ExplorerService.API.Legacy.v1.CreateResultEnum.Object]
        };

        return createResult;
    }
    /// <summary>
    /// Creates only an object, attached to versionId, by passing null for both the document and the
    /// version DTO. documentId is not used by this method.
    /// </summary>
    public List<string> AddSingleDocumentAsNewObjectToExistingVersion(string path, string documentId, string versionId, bool setCurrentVersion)
    {
        docuBridge.ExplorerService.API.Legacy.v1.SimpleObjectDTO infoObject = new docuBridge.ExplorerService.API.Legacy.v1.SimpleObjectDTO
        {
            Attributes = new List<docuBridge.ExplorerService.API.Legacy.v1.AttributeDTO>(),
            IsVisible = true,
            IsLocked = false,
            RefFile = path,
            VersionId = versionId
        };

        Dictionary<docuBridge.ExplorerService.API.Legacy.v1.CreateResultEnum, string> result = Get<IExplore>().Create(
            setCurrentVersion ? docuBridge.ExplorerService.API.Legacy.v1.CreateOptions.SetCurrentVersion
                : docuBridge.ExplorerService.API.Legacy.v1.CreateOptions.None,
            null, null, infoObject);

        docuBridge.ExplorerService.API.Legacy.v1.SimpleObjectDTO obj = (docuBridge.ExplorerService.API.Legacy.v1.SimpleObjectDTO)Get<IExplore>().Get(result[docuBridge.ExplorerService.API.Legacy.v1.CreateResultEnum.Object]).First();

        UploadFile(FileLocationTypeEnumDTO.MainStorage, obj.RefFile, path);

        Get<IAccess>().UpdateContentProperties(result[docuBridge.ExplorerService.API.Legacy.v1.CreateResultEnum.Object]);

        List<string> createResult = new List<string>
        {
            result[docuBridge.ExplorerService.API.Legacy.v1.CreateResultEnum.Document],
            result[docuBridge.ExplorerService.API.Legacy.v1.CreateResultEnum.Version],
            result[docuBridge.ExplorerService.API.Legacy.v1.CreateResultEnum.Object]
        };

        return createResult;
    }
    public List<int> Delete(string id)
    {
        // Deletes one id and reads only the first FunctionResultDTO, giving counts in the order
        // documents, versions, objects. An empty result array throws IndexOutOfRangeException.
        docuBridge.ExplorerService.API.Legacy.v1.FunctionResultDTO[] result = Get<IExplore>().Delete(new string[] { id }, false);

        List<int> deleteResult = new List<int>
        {
            result[0].DocumentCount,
            result[0].VersionCount,
            result[0].ObjectCount
        };

        return deleteResult;
    }


    /// <summary>
    /// Downloads the object's content to destFile and returns true; failures surface as exceptions,
    /// never as false.
    /// </summary>
    public bool GetContent(string objectId, string destFile, bool isAutoType)
    {
        using (MemoryStream memoryStream = GetContent(objectId, out string extension))
        {
            // Example: destFile "out\report" with extension ".pdf" and isAutoType true writes
            // "out\report.pdf"; without an extension, or with isAutoType false, the name is used
            // as given.
            if (!string.IsNullOrEmpty(extension) & isAutoType)
            {
                destFile += extension;
            }
            // File.Create overwrites an existing file at that path.
            using (FileStream fileStream = File.Create(destFile))
            {
                memoryStream.Seek(0, SeekOrigin.Begin);
                memoryStream.CopyTo(fileStream);

                return true;
            }
        }
    }
    /// <summary>
    /// Loads the whole content into memory, and the caller owns the returned stream. The extension
    /// comes from the service's file reference: ".pdf" for a reference ending in ".pdf", or "" when
    /// it has none.
    /// </summary>
    private MemoryStream GetContent(string objectId, out string fileExtension)
    {
        // get parameters of view - main storage into memory stream
        IAccess infoBroker = Get<IAccess>();
        IFileTransfer fileTransfer = Get<IFileTransfer>();
        string refFile = infoBroker.GetDocumentContent(objectId, true, false, false);
        fileExtension = Path.GetExtension(refFile);
        // return file
        MemoryStream viewStream = new MemoryStream();

        Stream documentStream = fileTransfer.DownloadFile(refFile);
        documentStream.CopyTo(viewStream);
        documentStream.Close();

        // Rewound so the caller reads from the start.
        viewStream.Seek(0, SeekOrigin.Begin);

        return viewStream;
    }

    /// <summary>
    /// Copies the source either as a new document or as a new version of it. In version mode the
    /// document DTO is not sent, so description and documentTypeKey are not passed.
    /// </summary>
    public string Copy(string sourceObjectId, string version, string description, string documentTypeKey, bool createAsTemplate, bool createAsPlan, bool createAsNewVersion)
    {
        docuBridge.ExplorerService.API.Legacy.v1.VersionDTO versionDto = new docuBridge.ExplorerService.API.Legacy.v1.VersionDTO
        {
            Attributes = new List<docuBridge.ExplorerService.API.Legacy.v1.AttributeDTO>(),
            VersionNo = version,
        };

        docuBridge.ExplorerService.API.Legacy.v1.DocumentDTO document = new docuBridge.ExplorerService.API.Legacy.v1.DocumentDTO
        {
            Attributes = new List<docuBridge.ExplorerService.API.Legacy.v1.AttributeDTO>(),
            Description = description,
            TypeKey = documentTypeKey,
        };

        string id = Get<IExplore>().Copy(
            sourceObjectId,
            createAsNewVersion ? docuBridge.ExplorerService.API.Legacy.v1.CreateMethod.AsNewVersion : docuBridge.ExplorerService.API.Legacy.v1.CreateMethod.AsNewDocument,
            createAsTemplate ? docuBridge.ExplorerService.API.Legacy.v1.CreateOptions.Template : docuBridge.ExplorerService.API.Legacy.v1.CreateOptions.None,
            createAsNewVersion ? null : document,
            versionDto,
            null
        );

        // The plan flag takes effect only when the new id resolves to a folder; for any other
        // object type nothing is updated.
        if (createAsPlan && !string.IsNullOrEmpty(id))
        {
            docuBridge.ExplorerService.API.Legacy.v1.FolderDTO folderDTO = Get<IExplore>().Get(id).FirstOrDefault() as docuBridge.ExplorerService.API.Legacy.v1.FolderDTO;
            if (folderDTO != null)
            {
                folderDTO.IsPlan = true;
                Get<IExplore>().Update(new docuBridge.ExplorerService.API.Legacy.v1.DVOBaseDTO[] { folderDTO });
            }
        }

        return id;
    }

    public XmlDocument GetCurrentView(string folderId, string sequence, IEnumerable<string> studyStfLeafIDs)
    {
        XmlDocument xDoc = new XmlDocument();
        XmlNode viewNode = xDoc.AppendChild(Child(xDoc, "root", ""));
        viewNode.Attributes.Append(Attr(xDoc, "sequence", sequence));

        docuBridge.ExplorerService.API.Legacy.v1.FolderDTO folderInfo = Get<IExplore>()
            .Get(folderId)
            .OfType<docuBridge.ExplorerService.API.Legacy.v1.FolderDTO>()
            .FirstOrDefault();

        // A folderId that does not resolve to a folder gives a null container id, which is passed
        // to Use unchanged.
        string containerid = folderInfo?.ContainerId;

        ISubmissionService submission = Get<ISubmissionService>();
        // The view and searches below run inside this handle, which must be released with Discard.
        string handle = submission.Use(containerid);

        try
        {
            // Create view
            docuBridge.SubmissionService.API.Legacy.v1.ViewDescriptorDTO descriptor = new docuBridge.SubmissionService.API.Legacy.v1.ViewDescriptorDTO();
            // An empty descriptor is used, and every search below runs against this one view id.
            docuBridge.SubmissionService.API.Legacy.v1.ViewDTO view = submission.CreateView(handle, folderId, descriptor);

            // Leaf ids are processed in order, and their documents accumulate in one result.
            foreach (string studyStfLeafId in studyStfLeafIDs)
            {
                // The leaf id is XML-escaped before it is placed into the condition's value
                // attribute, so quotes or angle brackets in it do not alter the markup.
                docuBridge.SubmissionService.API.Legacy.v1.FindItemCriteriaDTO search = new docuBridge.SubmissionService.API.Legacy.v1.FindItemCriteriaDTO
                {
                    Condition = "<condition key='4XI' op='IN' value='" + System.Security.SecurityElement.Escape(studyStfLeafId) + "' />"
                };

                // Get Study STFs
                docuBridge.SubmissionService.API.Legacy.v1.ViewNodeDTO rootOfStudySTF = submission.FindItems(view.ViewId, search).Items.OfType<docuBridge.SubmissionService.API.Legacy.v1.ViewNodeDTO>().ToArray().FirstOrDefault();

                // If a leaf has no root node, the method returns at once with the documents
                // gathered so far. Later leaves are skipped, the finally block still discards the
                // handle, and the trace log at the end is not written.
                if (rootOfStudySTF is null)
                {
                    return xDoc;
                }

                // Keeps the text after the last directory separator: with '\' as separator,
                // "0003\m5\stf-a" gives "stf-a". An id without a separator is kept whole, because
                // LastIndexOf returns -1.
                string stfLeafName = studyStfLeafId.Substring(studyStfLeafId.LastIndexOf(Path.DirectorySeparatorChar) + 1);

                search = new docuBridge.SubmissionService.API.Legacy.v1.FindItemCriteriaDTO
                {
                    StartId = rootOfStudySTF.Id
                };

                // Get all children
                List<docuBridge.SubmissionService.API.Legacy.v1.ViewNodeDTO> descendantNodes = new List<docuBridge.SubmissionService.API.Legacy.v1.ViewNodeDTO>();

                // Pages through the descendants. The first request starts at the STF root, and
                // later requests continue with the returned ResultId.
                while (true)
                {
                    docuBridge.SubmissionService.API.Legacy.v1.ItemResultDTO findItems = submission.FindItems(view.ViewId, search);
                    descendantNodes.AddRange(findItems.Items.OfType<docuBridge.SubmissionService.API.Legacy.v1.ViewNodeDTO>());

                    // An empty ResultId means the last page has been received.
                    if (string.IsNullOrEmpty(findItems.ResultId))
                    {
                        break;
                    }

                    search = new docuBridge.SubmissionService.API.Legacy.v1.FindItemCriteriaDTO
                    {
                        ResultId = findItems.ResultId
                    };
                }

                // These values carry across iterations, so nodes listed before the matching STF
                // node get empty values and later nodes get the values found.
                string studyNumber = "";
                string sectionTag = "";

                foreach (docuBridge.SubmissionService.API.Legacy.v1.ViewNodeDTO node in descendantNodes)
                {
                    // Applies the same last-segment rule as stfLeafName; a node without XId gets
                    // "".
                    string nodeId = node.Node.XId != null ? node.Node.XId.Substring(node.Node.XId.LastIndexOf(Path.DirectorySeparatorChar) + 1) : "";

                    if (nodeId.Equals(stfLeafName))
                    {
                        try
                        {
                            // If reading the "4C4" value fails, studyNumber keeps its previous
                            // value.
                            studyNumber = docuBridge.ExplorerService.API.Legacy.v1.ExtensionMethods.ValueOf(node.Node.Attributes, "4C4").ToString();
                        }
                        catch { }

                        sectionTag = node.Node.CodePath;
                    }

                    if (node.ReferencedFile != null)
                    {
                        // Only referenced files ending in .xml or .xpt, compared
                        // case-insensitively, produce entries.
                        if (node.ReferencedFile.EndsWith(".xml", StringComparison.CurrentCultureIgnoreCase) ||
                            node.ReferencedFile.EndsWith(".xpt", StringComparison.CurrentCultureIgnoreCase))
                        {
                            try
                            {
                                XmlNode docElement = viewNode.AppendChild(Child(xDoc, "document", ""));

                                docElement.AppendChild(Child(xDoc, "file_path", node.ReferencedFile));
                                // Keeps the file name after the last separator, lower-cased.
                                docElement.AppendChild(Child(xDoc, "file", node.ReferencedFile.Substring(node.ReferencedFile.LastIndexOf(Path.DirectorySeparatorChar) + 1).ToLower()));
                                docElement.AppendChild(Child(xDoc, "title", node.Node.Description));
                                // Takes the text before the first separator of XId. If XId has
                                // none, IndexOf returns -1, Substring throws, and this entry stays
                                // partly filled.
                                docElement.AppendChild(Child(xDoc, "sequence", node.Node.XId?.Substring(0, node.Node.XId.IndexOf(Path.DirectorySeparatorChar))));
                                docElement.AppendChild(Child(xDoc, "id", nodeId));

                                XmlNode studyElement = docElement.AppendChild(Child(xDoc, "study", ""));
                                studyElement.AppendChild(Child(xDoc, "study-id", studyNumber));
                                studyElement.AppendChild(Child(xDoc, "section", sectionTag));
                                // file-tag is this node's code path, while section holds the code
                                // path of the matching STF node.
                                studyElement.AppendChild(Child(xDoc, "file-tag", node.Node.CodePath));
                                studyElement.AppendChild(Child(xDoc, "stf", stfLeafName));
                            }
                            catch (Exception ex)
                            {
                                _logger.LogError(ex, "Error getting current view (creating XML result)");
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting current view");
        }
        finally
        {
            // Also runs on the early return inside the loop.
            submission.Discard(handle);
        }

        try
        {
            _logger.LogTrace("Retrieved CurrentView from docuBridge with {count} document nodes", xDoc.SelectNodes("//document")?.Count ?? 0);
        }
        catch { }

        return xDoc;
    }

    /// <summary>
    /// Searches submissions whose searchAttribute equals appNo and whose "2VN" value IsLess than
    /// sequence, and takes the first document. From it, it picks the version with the highest
    /// natural-sort number and that version's last info object. Returns that folder's id, or null,
    /// and its version number, or "".
    /// </summary>
    public Tuple<string, string> GetPreviousSequenceAndFolderId(string appNo, string sequence, string searchAttribute)
    {
        docuBridge.ExplorerService.API.Legacy.v1.SearchBuilderGroup criteria =
            docuBridge.ExplorerService.API.Legacy.v1.SearchCriteria.For(docuBridge.ExplorerService.API.Legacy.v1.SearchObjectType.Submission)
            .WithAnyPermission()
            .Where(searchAttribute).Is(appNo)
            .And("2VN").IsLess(sequence);

        IExplore explore = Get<IExplore>();

        var results = explore.Search(criteria.ToString());

        var application = results.Items.OfType<docuBridge.ExplorerService.API.Legacy.v1.DocumentDTO>().FirstOrDefault();

        // Natural sort places "10" after "9", where ordinal order would put "9" last, so "10" is
        // picked. The last info object counts only if it is a folder; otherwise folder is null.
        var folder = application?.Versions
            .OrderBy(v => v.VersionNo, StringComparer.Ordinal.WithNaturalSort())
            .LastOrDefault()?.InfoObjects
            .LastOrDefault() as docuBridge.ExplorerService.API.Legacy.v1.FolderDTO;

        // The input parameter is reused to hold the result.
        sequence = "";

        try
        {
            // When folder is null, the dereference throws and is swallowed, leaving sequence "".
            sequence = ((docuBridge.ExplorerService.API.Legacy.v1.VersionDTO)explore.Get(folder.VersionId).FirstOrDefault())?.VersionNo ?? "";
        }
        catch { }

        return Tuple.Create(folder?.Id, sequence);
    }

    /// <summary>
    /// Lists the sequences of the first repository application matching appFolder as
    /// &lt;sequence&gt; elements under &lt;root&gt;; no match gives an empty &lt;root&gt;.
    /// </summary>
    public XmlDocument GetApplicationSequencesFromRepository(string appFolder)
    {
        XmlDocument xDoc = new XmlDocument();
        XmlNode viewNode = xDoc.AppendChild(Child(xDoc, "root", ""));

        ISubmissionRepositoryClient submissionRepository = Get<ISubmissionRepositoryClient>();

        var result = submissionRepository.Application_GetAsync(new ApplicationSearchRequestDto { ApplicationFolder = appFolder }).GetAwaiter().GetResult();

        ICollection<ApplicationDto> application = result?.Applications;

        if (application is { Count: > 0 })
        {
            // Only the first application is used, even when several match.
            string applicationId = result.Applications.First().Id;

            SequenceResultDto sequenceResult = submissionRepository.Application_GetSequencesAsync(applicationId).GetAwaiter().GetResult();

            foreach (SequenceDto seq in sequenceResult.Sequences)
            {
                // A null folder or parent location becomes "". An empty folder leaves the element
                // without text, because Child skips empty values.
                string sequenceName = seq.Folder ?? "";
                string groupedFolder = seq.ParentLocation ?? "";

                XmlNode el = viewNode.AppendChild(Child(xDoc, "sequence", sequenceName));
                // bool.ToString writes "True" or "False".
                el.Attributes.Append(Attr(xDoc, "is_master", seq.IsMaster.ToString()));
                el.Attributes.Append(Attr(xDoc, "grouped_folder", groupedFolder));

                // The import attribute is added only when the actions summary has an "IMPORT"
                // state; a null summary or state map counts as absent.
                if (seq.ActionsSummary?.ActionStates?.TryGetValue("IMPORT", out ActionStateDto importState) == true)
                {
                    el.Attributes.Append(Attr(xDoc, "import", importState.ToString()));
                }
            }
        }

        return xDoc;
    }

    /// <summary>
    /// Builds one property update for all dvoIds: an optional clear action, then one set action per
    /// subject id, all with the same subject type and permission. A null userIdType throws at the
    /// first comparison.
    /// </summary>
    public void SetClassicUserPermission(string[] dvoIds, int[] userIds, int permission, string userIdType, bool clearExisting = false)
    {
        List<docuBridge.ExplorerService.API.Legacy.v1.PropertyUpdateActionDTO> actions = new List<docuBridge.ExplorerService.API.Legacy.v1.PropertyUpdateActionDTO>();

        if (clearExisting)
        {
            // Placed ahead of every set action in the action list.
            actions.Add(new docuBridge.ExplorerService.API.Legacy.v1.ClearPermissionActionDTO());
        }

        docuBridge.ExplorerService.API.Legacy.v1.SubjectType subjectType = docuBridge.ExplorerService.API.Legacy.v1.SubjectType.User;

        // These checks run in order without else, and "public" and "world" both map to World. Any
        // other value, including "user", keeps the User subject type.
        if (userIdType.Equals("group", StringComparison.InvariantCultureIgnoreCase))
        {
            subjectType = docuBridge.ExplorerService.API.Legacy.v1.SubjectType.Group;
        }

        if (userIdType.Equals("public", StringComparison.InvariantCultureIgnoreCase))
        {
            subjectType = docuBridge.ExplorerService.API.Legacy.v1.SubjectType.World;
        }
        
        if (userIdType.Equals("world", StringComparison.InvariantCultureIgnoreCase))
        {
            subjectType = docuBridge.ExplorerService.API.Legacy.v1.SubjectType.World;
        }

        // permission is cast directly to the Permissions enum. An empty userIds array leaves only
        // the optional clear action.
        actions.AddRange(userIds.Select(id => new docuBridge.ExplorerService.API.Legacy.v1.SetPermissionActionDTO
        {
            SubjectType = subjectType,
            SubjectId = id,
            Value = (docuBridge.Permissions)permission
        }));

        docuBridge.ExplorerService.API.Legacy.v1.PropertyUpdateDTO updateAttribute = new docuBridge.ExplorerService.API.Legacy.v1.PropertyUpdateDTO
        {
            Ids = dvoIds,
            Actions = actions.ToArray()
        };

        this.Get<IExplore>().Update(new docuBridge.ExplorerService.API.Legacy.v1.PropertyUpdateDTO[] { updateAttribute });
    }

    public bool UpdateAttributes(string objectId)
    {
        return Get<IAccess>().UpdateAttributes(objectId);
    }

    public IDictionary<string, string> GetLicense()
    {
        return Get<ICoreServicesClient>().LicenseInfo_GetAsync().GetAwaiter().GetResult();
    }

    /// <summary>
    /// Collects the objects to place from the CMS parameters and reads extra parameters from
    /// xParamsDoB. It then hands both to the private overload for the folder's container and
    /// generation.
    /// </summary>
    public XmlDocument AutoAssign(string folderId, string cmsType, string operation, XmlDocument xParamsCms, XmlDocument xParamsDoB)
    {
        Dictionary<string, string> objectIds = new Dictionary<string, string>();

        // A missing or non-folder id is rejected before any parameters are read.
        docuBridge.ExplorerService.API.Legacy.v1.FolderDTO folderInfo = Get<IExplore>().Get(folderId).FirstOrDefault() as docuBridge.ExplorerService.API.Legacy.v1.FolderDTO;
        if (folderInfo == null)
        {
            throw new Exception("i18n_txt_rpt_docubridge_error_in_assistedcomp_unknown_folder");
        }

        string containerId = folderInfo.ContainerId;
        int generation = folderInfo.Generation;

        Dictionary<string, object> parameters = new Dictionary<string, object>();
        // Every <item> anywhere in xParamsDoB that has a key attribute becomes a parameter whose
        // value is the item's text. A repeated key makes Add throw ArgumentException, which is not
        // caught here.
        XmlNodeList allParameterNodes = xParamsDoB?.SelectNodes("//item");
        if (allParameterNodes != null)
        {
            foreach (XmlNode item in allParameterNodes)
            {
                string key = item.Attributes?["key"]?.Value;
                if (key != null)
                {
                    parameters.Add(key, item.InnerText);
                }
            }
        }

        // cmsType is compared case-insensitively, and a null cmsType throws. A value matching
        // neither branch leaves objectIds empty, so the overload opens and saves a handle with no
        // assignments.
        if (cmsType.Equals("dctm", StringComparison.CurrentCultureIgnoreCase) ||
            cmsType.Equals("documentum", StringComparison.CurrentCultureIgnoreCase))
        {
            // retrieve CMS ID
            string cmsId = (xParamsCms.SelectSingleNode("//item[@key='cms_id']") ?? throw new Exception("i18n_txt_rpt_docubridge_error_in_assistedcomp_no_cmsparams")).InnerText;

            // validation
            if (string.IsNullOrEmpty(cmsId))
            {
                // An item that is present but empty is rejected the same way as a missing one.
                throw new Exception("i18n_txt_rpt_docubridge_error_in_assistedcomp_no_cmsparams");
            }

            // retrieve cms object IDs
            XmlNodeList objects = xParamsCms.SelectNodes("//item[@key='r_object_id']");
            // At least one r_object_id item is required.
            if (objects == null || objects.Count == 0)
            {
                throw new Exception("i18n_txt_rpt_docubridge_error_in_assistedcomp_no_cmsparams");
            }

            // register objects
            foreach (XmlNode item in objects)
            {
                // Registration covers child documents recursively, and each registered object id
                // maps to its CMS id. A duplicate object id makes Add throw, which is swallowed,
                // so the first mapping wins.
                foreach (Dictionary<string, string> dictIds in RegisterDocumentumDocument(cmsId, item.InnerText, true))
                {
                    try
                    {
                        objectIds.Add(dictIds["O"], dictIds["C"]);
                    }
                    catch { }
                }
            }
        }
        else if (
            cmsType.Equals("dob", StringComparison.CurrentCultureIgnoreCase) ||
            cmsType.Equals("docubridge", StringComparison.CurrentCultureIgnoreCase)
            )
        {
            // retrieve objects
            XmlNodeList objects = xParamsCms.SelectNodes("//item[@key='objectid']");
            if (objects != null)
            {
                foreach (XmlNode item in objects)
                {
                    try
                    {
                        // Native objects map to themselves, so the result key and the submitted id
                        // are the same value; duplicates are ignored.
                        objectIds.Add(item.InnerText, item.InnerText);
                    }
                    catch { }
                }
            }
        }
        return AutoAssign(containerId, generation, operation, objectIds, parameters);
    }

    /// <summary>
    /// Assigns each object inside one submission handle and saves once. It returns one
    /// &lt;result&gt; element per object, keyed by the id stored as the dictionary value.
    /// </summary>
    private XmlDocument AutoAssign(string containerId, int generation, string operation, Dictionary<string, string> objectIds, Dictionary<string, object> parameters)
    {
        // try operation conversion
        docuBridge.AutoAssignOperation operationConverted;
        // Enum.TryParse without ignoreCase is case-sensitive, so a name not spelled exactly falls
        // back to Combined. A numeric string is accepted as a number.
        if (!Enum.TryParse(operation, out operationConverted))
        {
            operationConverted = docuBridge.AutoAssignOperation.Combined;
        }

        // auto assign objects
        Dictionary<string, docuBridge.SubmissionService.API.Legacy.v1.AutoAssignResultDTO> results = new Dictionary<string, docuBridge.SubmissionService.API.Legacy.v1.AutoAssignResultDTO>();

        ISubmissionService submission = Get<ISubmissionService>();
        string handle = submission.Use(containerId);

        // Every object uses the same generation and parameters. Changes are saved once after this
        // loop, before any XML is built.
        foreach (KeyValuePair<string, string> pair in objectIds)
        {
            // call auto assign per objects
            docuBridge.SubmissionService.API.Legacy.v1.AutoAssignResultDTO result = submission.AutoAssignObject(handle, generation, pair.Key, operationConverted, null, parameters);
            // Keyed by the dictionary value; Add throws if two objects share that value.
            results.Add(pair.Value, result);
        }

        // save results
        submission.SaveChanges(handle);

        // convert results to XML
        XmlDocument xDoc = new XmlDocument();
        xDoc.AppendChild(xDoc.CreateElement("results"));

        foreach (KeyValuePair<string, docuBridge.SubmissionService.API.Legacy.v1.AutoAssignResultDTO> pair in results)
        {
            // Each attribute is set in its own try, so one unreadable value leaves the others
            // intact. Append runs before the right-hand value is evaluated, so a failing value,
            // such as an empty IdPath, leaves that attribute present but empty.
            XmlNode resultElement = xDoc.DocumentElement.AppendChild(xDoc.CreateElement("result"));

            try
            {
                resultElement.Attributes.Append(xDoc.CreateAttribute("cms_objectid")).Value = pair.Key;
            }
            catch (Exception ex)
            {
                _logger.LogTrace(ex, "Failed to add '{attribute}' to the Auto Compilation result.", "cms_objectid");
            }

            try
            {
                resultElement.Attributes.Append(xDoc.CreateAttribute("nodeid")).Value = pair.Value.NodeId;
            }
            catch (Exception ex)
            {
                _logger.LogTrace(ex, "Failed to add '{attribute}' to the Auto Compilation result.", "nodeid");
            }

            try
            {
                resultElement.Attributes.Append(xDoc.CreateAttribute("operation_result")).Value = pair.Value.OperationResult.ToString();
            }
            catch (Exception ex)
            {
                _logger.LogTrace(ex, "Failed to add '{attribute}' to the Auto Compilation result.", "operation_result");
            }

            try
            {
                resultElement.Attributes.Append(xDoc.CreateAttribute("objectid")).Value = pair.Value.ObjectId;
            }
            catch (Exception ex)
            {
                _logger.LogTrace(ex, "Failed to add '{attribute}' to the Auto Compilation result.", "objectid");
            }

            try
            {
                resultElement.Attributes.Append(xDoc.CreateAttribute("rule_applied")).Value = pair.Value.RuleApplied;
            }
            catch (Exception ex)
            {
                _logger.LogTrace(ex, "Failed to add '{attribute}' to the Auto Compilation result.", "rule_applied");
            }

            try
            {
                // Only the first IdPath entry is written.
                resultElement.Attributes.Append(xDoc.CreateAttribute("id_path")).Value = pair.Value.IdPath[0];
            }
            catch (Exception ex)
            {
                _logger.LogTrace(ex, "Failed to add '{attribute}' to the Auto Compilation result.", "id_path");
            }
        }

        // The handle is discarded after saving and converting.
        submission.Discard(handle);

        return xDoc;
    }

    /// <summary>
    /// A lazy, recursive iterator that requests nothing until enumerated. It registers the document
    /// when it has content, then walks its children depth-first. Each registered object yields one
    /// dictionary with keys D, V and O for the registered ids and C for the CMS id.
    /// </summary>
    private IEnumerable<Dictionary<string, string>> RegisterDocumentumDocument(string cmsId, string documentumObjectId, bool getPdf = true)
    {
        IAccess infoBroker = this.Get<Zalvavia.docuBridge.InfoBroker.API.Client.Legacy.v4.IAccess>();

        CMSDocumentDTO document = infoBroker.GetCMSDocumentByKeys(cmsId, new Dictionary<GetCMSDocumentKeyEnumDTO, string> { { GetCMSDocumentKeyEnumDTO.CMSSpecificId, documentumObjectId } }, getPdf);

        // A document without a content type is not registered, but its children are still visited.
        if (!string.IsNullOrEmpty(document?.ContentType))
        {
            Dictionary<ObjectLevelsEnumDTO, string> registered = infoBroker.RegisterCMSDocument(document, false);

            yield return new Dictionary<string, string>()
            {
                { "D", registered[ObjectLevelsEnumDTO.DocumentId]},
                { "V", registered[ObjectLevelsEnumDTO.VersionId]},
                { "O", registered[ObjectLevelsEnumDTO.ObjectId]},
                { "C", documentumObjectId}
            };
        }

        // A null document, or one without children, ends the walk for this branch.
        if (document == null || !document.HasChildren)
        {
            yield break;
        }

        // getPdf selects PDF renditions, otherwise soft copies, and the same flag is passed to
        // every deeper level.
        IEnumerable<CMSDocumentDTO> childDocuments =
            infoBroker.GetChildDocuments(null, document, getPdf ?
                RenditionSelectionDTO.PDFRendition : RenditionSelectionDTO.SoftCopy);

        foreach (CMSDocumentDTO childDocument in childDocuments)
        {
            foreach (Dictionary<string, string> childDocumentRegister in RegisterDocumentumDocument(cmsId, childDocument.CMSSpecificID, getPdf))
            {
                yield return childDocumentRegister;
            }
        }
    }

    /// <summary>
    /// Strips '@' from the name before creating the element. A null or empty value leaves it
    /// without text, so it serializes as an empty element.
    /// </summary>
    private static XmlElement Child(XmlDocument xDoc, string name, string value)
    {
        //Remove characters not accepted by nodes tags...
        name = name.Replace("@", string.Empty);

        XmlElement e = xDoc.CreateElement(name);
        if (!string.IsNullOrEmpty(value))
        {
            e.InnerText = value;
        }

        return e;
    }
    private static XmlAttribute Attr(XmlDocument xDoc, string name, string value)
    {
        //Remove characters not accepted by nodes tags...
        name = name.Replace("@", string.Empty);

        // Strips '@' the same way as Child, but the value is assigned even when empty.
        XmlAttribute a = xDoc.CreateAttribute(name);
        a.Value = value;
        return a;
    }

    #region IDisposable
    /// <summary>
    /// Logs out only a token session; an id-based connection releases nothing here.
    /// </summary>
    public void Dispose()
    {
        if (!string.IsNullOrEmpty(_userToken))
        {
            _zalvaviaClient.Logout(_userToken);
        }
    }

    /// <summary>
    /// Gets service to communicate with a Zalvavia API endpoint.
    /// </summary>
    /// <typeparam name="T">Type of client.</typeparam>
    public T Get<T>()
    {
        // Picks the identity for each client: the session token when set, otherwise the numeric
        // user id, which is 0 for token-constructed connections. Callers invoke this anew for each
        // client they need.
        if (!string.IsNullOrEmpty(_userToken))
        {
            return _zalvaviaClient.Get<T>(_userToken);
        }
        return _zalvaviaClient.Get<T>(_userId);
    }
    #endregion IDisposable
}
