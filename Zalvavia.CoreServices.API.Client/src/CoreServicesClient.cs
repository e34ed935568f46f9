using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Zalvavia.ServiceClients;

namespace Zalvavia.CoreServices.API.Client.v8
{
    /// <summary>
    /// HTTP client of CoreServices v8. Routes: each operation Tag_OperationAsync is sent to
    /// "api/v8/Tag/Operation" below the HttpClient's base address, e.g. Users_GetAsync(5) to GET "api/v8/Users/Get?id=5";
    /// the other arguments go in the query string (collections repeat the key, nulls are left out),
    /// the one body argument (a DTO, dictionary, object or required collection) as JSON with POST,
    /// and a call without a body is a GET. Answers are JSON (camelCase names, enums as strings);
    /// a file answer is handed over as a <see cref="FileResponse"/> stream and any status outside
    /// 2xx is thrown as an <see cref="ApiException"/>.
    /// </summary>
    public class CoreServicesClient : ICoreServicesClient
    {
        private readonly HttpClient _httpClient;
        private AuthenticationHeaderValue _authorization;

        public CoreServicesClient(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public void SetAuthorizationHeader(string scheme, string parameter)
        {
            _authorization = new AuthenticationHeaderValue(scheme, parameter);
        }

        private async Task<T> Send<T>(CancellationToken cancellationToken, object query = null, object body = null, [CallerMemberName] string operation = "")
        {
            var response = await ServiceRequest.SendAsync(_httpClient, _authorization, "api/v8/", operation, query, body, ApiException.Create, cancellationToken).ConfigureAwait(false);
            return typeof(T) == typeof(FileResponse) ? (T)(object)new FileResponse(response) : await ServiceRequest.ReadAsync<T>(response, cancellationToken).ConfigureAwait(false);
        }

        public Task<string> Changes_SyncAsync(CancellationToken cancellationToken = default) => Send<string>(cancellationToken);

        public Task<UsmAuditTrailReportDto> Changes_GetAuditTrailAsync(DateTimeOffset? from = null, DateTimeOffset? to = null, int? actingUserId = null, IEnumerable<int> userIds = null, IEnumerable<int> groupIds = null, IEnumerable<int> roleIds = null, IEnumerable<UsmEventOperationDto> operations = null, int? pageSize = null, int? pageNum = null, string orderBy = null, bool? ascending = null, CancellationToken cancellationToken = default) => Send<UsmAuditTrailReportDto>(cancellationToken, new { from, to, actingUserId, userIds, groupIds, roleIds, operations, pageSize, pageNum, orderBy, ascending });

        public Task<ICollection<GroupDto>> Groups_GetAllAsync(string name = null, string description = null, bool? deleted = null, UsmSearchModeDto? mode = null, int? maxResults = null, CancellationToken cancellationToken = default) => Send<ICollection<GroupDto>>(cancellationToken, new { name, description, deleted, mode, maxResults });

        public Task<GroupDto> Groups_PostAsync(GroupUpdateDto groupUpdate, CancellationToken cancellationToken = default) => Send<GroupDto>(cancellationToken, body: groupUpdate);

        public Task<GroupDto> Groups_GetAsync(int id, bool? resolveUsers = null, CancellationToken cancellationToken = default) => Send<GroupDto>(cancellationToken, new { id, resolveUsers });

        public Task<GroupDto> Groups_PutAsync(int id, GroupUpdateDto groupUpdate, CancellationToken cancellationToken = default) => Send<GroupDto>(cancellationToken, new { id }, groupUpdate);

        public Task<GroupDto> Groups_DeleteAsync(int id, bool? revert = null, CancellationToken cancellationToken = default) => Send<GroupDto>(cancellationToken, new { id, revert });

        public Task<ICollection<RoleDto>> Roles_GetAllAsync(string name = null, string description = null, bool? deleted = null, UsmSearchModeDto? mode = null, int? maxResults = null, CancellationToken cancellationToken = default) => Send<ICollection<RoleDto>>(cancellationToken, new { name, description, deleted, mode, maxResults });

        public Task<RoleDto> Roles_PostAsync(RoleUpdateDto roleUpdate, CancellationToken cancellationToken = default) => Send<RoleDto>(cancellationToken, body: roleUpdate);

        public Task<RoleDto> Roles_GetAsync(int id, bool? resolveUsers = null, CancellationToken cancellationToken = default) => Send<RoleDto>(cancellationToken, new { id, resolveUsers });

        public Task<RoleDto> Roles_PutAsync(RoleUpdateDto roleUpdate, int id, CancellationToken cancellationToken = default) => Send<RoleDto>(cancellationToken, new { id }, roleUpdate);

        public Task<RoleDto> Roles_DeleteAsync(int id, bool? revert = null, CancellationToken cancellationToken = default) => Send<RoleDto>(cancellationToken, new { id, revert });

        public Task<ICollection<UserInfoDto>> Users_GetAllAsync(string name = null, string description = null, bool? deleted = null, bool? locked = null, string email = null, string department = null, string provisioningSource = null, IEnumerable<int> groupIds = null, IEnumerable<int> roleIds = null, UsmSearchModeDto? mode = null, int? maxResults = null, CancellationToken cancellationToken = default) => Send<ICollection<UserInfoDto>>(cancellationToken, new { name, description, deleted, locked, email, department, provisioningSource, groupIds, roleIds, mode, maxResults });

        public Task<UserDto> Users_PostAsync(UserUpdateDto userUpdate, CancellationToken cancellationToken = default) => Send<UserDto>(cancellationToken, body: userUpdate);

        public Task<ICollection<UserDto>> Users_GetUsersDetailsAsync(string name = null, string description = null, bool? deleted = null, bool? locked = null, string email = null, string department = null, string provisioningSource = null, IEnumerable<int> groupIds = null, IEnumerable<int> roleIds = null, UsmSearchModeDto? mode = null, int? maxResults = null, CancellationToken cancellationToken = default) => Send<ICollection<UserDto>>(cancellationToken, new { name, description, deleted, locked, email, department, provisioningSource, groupIds, roleIds, mode, maxResults });

        public Task<UserInfoDto> Users_GetAsync(int id, CancellationToken cancellationToken = default) => Send<UserInfoDto>(cancellationToken, new { id });

        public Task<UserDto> Users_PutAsync(int id, UserUpdateDto userUpdate, CancellationToken cancellationToken = default) => Send<UserDto>(cancellationToken, new { id }, userUpdate);

        public Task<UserDto> Users_DeleteAsync(int id, bool? revert = null, CancellationToken cancellationToken = default) => Send<UserDto>(cancellationToken, new { id, revert });

        public Task<UserDto> Users_GetDetailedAsync(int id, CancellationToken cancellationToken = default) => Send<UserDto>(cancellationToken, new { id });

        public Task<ICollection<UsmSubjectIdDto>> Users_GetGroupsAsync(int id, CancellationToken cancellationToken = default) => Send<ICollection<UsmSubjectIdDto>>(cancellationToken, new { id });

        public Task Users_PostGroupsAsync(int id, IEnumerable<int> groupIds, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, new { id }, groupIds);

        public Task<ICollection<UsmSubjectIdDto>> Users_GetRolesAsync(int id, CancellationToken cancellationToken = default) => Send<ICollection<UsmSubjectIdDto>>(cancellationToken, new { id });

        public Task Users_PostRolesAsync(int id, IEnumerable<int> roleIds, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, new { id }, roleIds);

        public Task Users_LockAsync(int id, bool? @lock = null, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, new { id, @lock });

        public Task<int> SendMail_PostAsync(SendMailDto dto, CancellationToken cancellationToken = default) => Send<int>(cancellationToken, body: dto);

        public Task<EventLogWrapperDto> EventLog_GetAllAsync(DateTimeOffset? fromTime = null, DateTimeOffset? toTime = null, bool? bIncludeAcknowledged = null, EventSeverityDto? severity = null, string filterCode = null, string filterParams = null, string filterAckText = null, string filterAckUser = null, string filterHost = null, string filterUser = null, int? pageSize = null, int? pageIndex = null, string orderBy = null, ListSortDirection? direction = null, CancellationToken cancellationToken = default) => Send<EventLogWrapperDto>(cancellationToken, new { fromTime, toTime, bIncludeAcknowledged, severity, filterCode, filterParams, filterAckText, filterAckUser, filterHost, filterUser, pageSize, pageIndex, orderBy, direction });

        public Task EventLog_PostAsync(EventLogCreateDto dto, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, body: dto);

        public Task EventLog_AcknowledgeAsync(int eventId, string text, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, new { eventId, text });

        public Task<ICollection<EventLogAckDto>> EventLog_GetAcknowledgementsAsync(int eventId, CancellationToken cancellationToken = default) => Send<ICollection<EventLogAckDto>>(cancellationToken, new { eventId });

        public Task<ICollection<SubscriptionDto>> Subscriptions_GetAllAsync(CancellationToken cancellationToken = default) => Send<ICollection<SubscriptionDto>>(cancellationToken);

        public Task<SubscriptionDto> Subscriptions_AddAsync(SubscriptionUpdateDto subscriptionDto, CancellationToken cancellationToken = default) => Send<SubscriptionDto>(cancellationToken, body: subscriptionDto);

        public Task<SubscriptionDto> Subscriptions_GetAsync(int id, CancellationToken cancellationToken = default) => Send<SubscriptionDto>(cancellationToken, new { id });

        public Task<SubscriptionDto> Subscriptions_UpdateAsync(int id, SubscriptionUpdateDto subscriptionDto, CancellationToken cancellationToken = default) => Send<SubscriptionDto>(cancellationToken, new { id }, subscriptionDto);

        public Task<SubscriptionDto> Subscriptions_DeleteAsync(int id, CancellationToken cancellationToken = default) => Send<SubscriptionDto>(cancellationToken, new { id });

        public Task<ICollection<LicenseLevelUsageDto>> License_GetConcurrentAsync(CancellationToken cancellationToken = default) => Send<ICollection<LicenseLevelUsageDto>>(cancellationToken);

        public Task<ICollection<LicenseLevelUsageDto>> License_GetNamedAsync(CancellationToken cancellationToken = default) => Send<ICollection<LicenseLevelUsageDto>>(cancellationToken);

        public Task<bool> License_GetNamedValidAsync(CancellationToken cancellationToken = default) => Send<bool>(cancellationToken);

        public Task<ICollection<SessionDto>> Sessions_GetActiveSessionsAsync(int? userId = null, CancellationToken cancellationToken = default) => Send<ICollection<SessionDto>>(cancellationToken, new { userId });

        public Task<FileResponse> Sessions_KillSessionsAsync(string sessionId = null, int? userId = null, CancellationToken cancellationToken = default) => Send<FileResponse>(cancellationToken, new { sessionId, userId });

        public Task<PagedEstablishedSessionsDto> Sessions_GetEstablishedAsync(DateTimeOffset? from = null, DateTimeOffset? to = null, IEnumerable<int> userId = null, string host = null, string address = null, string info = null, int? pageSize = null, int? pageNum = null, string orderBy = null, bool? ascending = null, CancellationToken cancellationToken = default) => Send<PagedEstablishedSessionsDto>(cancellationToken, new { from, to, userId, host, address, info, pageSize, pageNum, orderBy, ascending });

        public Task<PagedRejectedSessionsDto> Sessions_GetRejectedAsync(DateTimeOffset? from = null, DateTimeOffset? to = null, IEnumerable<int> userId = null, string host = null, string address = null, SessionRejectionReasonDto? reason = null, string info = null, int? pageSize = null, int? pageNum = null, string orderBy = null, bool? ascending = null, CancellationToken cancellationToken = default) => Send<PagedRejectedSessionsDto>(cancellationToken, new { from, to, userId, host, address, reason, info, pageSize, pageNum, orderBy, ascending });

        public Task<ICollection<FontInfoDto>> Fonts_GetFontInfosAsync(string fontFamily = null, CancellationToken cancellationToken = default) => Send<ICollection<FontInfoDto>>(cancellationToken, new { fontFamily });

        public Task<ICollection<string>> Fonts_GetFontFamiliesAsync(CancellationToken cancellationToken = default) => Send<ICollection<string>>(cancellationToken);

        public Task<FileResponse> Fonts_GetFontStreamFromFileNameAsync(string fileName = null, CancellationToken cancellationToken = default) => Send<FileResponse>(cancellationToken, new { fileName });

        public Task<string> DatabaseInfo_GetAsync(CancellationToken cancellationToken = default) => Send<string>(cancellationToken);

        public Task<IDictionary<string, string>> LicenseInfo_GetAsync(CancellationToken cancellationToken = default) => Send<IDictionary<string, string>>(cancellationToken);

        public Task<LogConfigDto> LogConfiguration_GetAsync(CancellationToken cancellationToken = default) => Send<LogConfigDto>(cancellationToken);

        public Task<LogConfigDto> LogConfiguration_SetAsync(LogConfigDto dto, CancellationToken cancellationToken = default) => Send<LogConfigDto>(cancellationToken, body: dto);

        public Task<LogConfigDto> LogConfiguration_ResetToDefaultsAsync(CancellationToken cancellationToken = default) => Send<LogConfigDto>(cancellationToken);

        public Task<ICollection<ModuleDto>> ModuleInfo_GetModulesAsync(CancellationToken cancellationToken = default) => Send<ICollection<ModuleDto>>(cancellationToken);

        public Task<ICollection<FunctionDto>> ModuleInfo_GetFunctionsAsync(string code, CancellationToken cancellationToken = default) => Send<ICollection<FunctionDto>>(cancellationToken, new { code });

        public Task<ICollection<UsmAttributeDto2>> ModuleInfo_GetUserAttributesAsync(string code, CancellationToken cancellationToken = default) => Send<ICollection<UsmAttributeDto2>>(cancellationToken, new { code });

        public Task<ICollection<UsmAttributeDto2>> ModuleInfo_GetRoleAttributesAsync(string code, CancellationToken cancellationToken = default) => Send<ICollection<UsmAttributeDto2>>(cancellationToken, new { code });

        public Task<ICollection<UsmAttributeDto2>> ModuleInfo_GetGroupAttributesAsync(string code, CancellationToken cancellationToken = default) => Send<ICollection<UsmAttributeDto2>>(cancellationToken, new { code });

        public Task<ICollection<KeyValuePairOfStringAndString>> ModuleInfo_GetAttributeDictionariesAsync(string code, string dictionaryKey = null, CancellationToken cancellationToken = default) => Send<ICollection<KeyValuePairOfStringAndString>>(cancellationToken, new { code, dictionaryKey });

        public Task<ICollection<ProvisioningSourceDto>> ProvisioningSources_GetAsync(CancellationToken cancellationToken = default) => Send<ICollection<ProvisioningSourceDto>>(cancellationToken);

        public Task<ICollection<string>> Translations_GetResourceNamesAsync(string moduleCode = null, CancellationToken cancellationToken = default) => Send<ICollection<string>>(cancellationToken, new { moduleCode });

        public Task<ICollection<string>> Translations_GetLanguagesAsync(string resourceName, string moduleCode = null, CancellationToken cancellationToken = default) => Send<ICollection<string>>(cancellationToken, new { resourceName, moduleCode });

        public Task<IDictionary<string, string>> Translations_GetDictionaryAsync(string resourceName, string language, string moduleCode = null, CancellationToken cancellationToken = default) => Send<IDictionary<string, string>>(cancellationToken, new { resourceName, language, moduleCode });

        public Task<IDictionary<string, string>> UserSettings_GetAsync(string application, string key = null, int? userId = null, CancellationToken cancellationToken = default) => Send<IDictionary<string, string>>(cancellationToken, new { application, key, userId });

        public Task UserSettings_PutAsync(string application, IDictionary<string, string> settings, int? userId = null, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, new { application, userId }, settings);

        public Task UserSettings_DeleteAsync(string application, string key = null, int? userId = null, CancellationToken cancellationToken = default) => Send<object>(cancellationToken, new { application, key, userId });

        public Task<UserUiSettingsDto> UserUiSettings_GetAsync(int? userId = null, CancellationToken cancellationToken = default) => Send<UserUiSettingsDto>(cancellationToken, new { userId });

        public Task<UserUiSettingsDto> UserUiSettings_SetAsync(UserUiSettingsDto dto, CancellationToken cancellationToken = default) => Send<UserUiSettingsDto>(cancellationToken, body: dto);

        public Task<ICollection<CultureInfoDto>> UserUiSettings_GetUiLanguagesAsync(CancellationToken cancellationToken = default) => Send<ICollection<CultureInfoDto>>(cancellationToken);

        public Task<ICollection<CultureInfoDto>> UserUiSettings_GetRegionalFormatsAsync(CancellationToken cancellationToken = default) => Send<ICollection<CultureInfoDto>>(cancellationToken);
    }
}
