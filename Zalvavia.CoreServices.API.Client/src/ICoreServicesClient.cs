#pragma warning disable 1591

namespace Zalvavia.CoreServices.API.Client.v8
{
    [System.CodeDom.Compiler.GeneratedCode("NSwag", "14.4.0.0 (NJsonSchema v11.3.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public interface ICoreServicesClient
    {
        void SetAuthorizationHeader(string scheme, string parameter);

        /// <summary>
        /// Forces remote computers to reload their configurations without waiting for the periodic refresh.
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<string> Changes_SyncAsync(System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the audit trail of USM object changes.
        /// </summary>
        /// <remarks>
        /// Read-only kind of events can optionally be excluded from the report.
        /// </remarks>
        /// <param name="from">Report only events on or after this point in time (HMI).</param>
        /// <param name="to">Report only events on or before this point in time (HMI).</param>
        /// <param name="actingUserId">A user ID to filter events by.</param>
        /// <param name="userIds">Zero or more user IDs to include events for. If left empty, no users are filtered.</param>
        /// <param name="groupIds">Zero or more group IDs to include events for. If left empty, no groups are filtered.</param>
        /// <param name="roleIds">Zero or more role IDs to include events for. If left empty, no roles are filtered.</param>
        /// <param name="operations">Zero or more operations to include events for. If left empty, no operations are filtered.</param>
        /// <param name="pageSize">The page size of the returned data, or 0 to get all results.</param>
        /// <param name="pageNum">The 1-based page number of the returned data.</param>
        /// <param name="orderBy">How to order the returned (and sorted) data.</param>
        /// <param name="ascending">True if sort order is ascending, false if descending.</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<UsmAuditTrailReportDto> Changes_GetAuditTrailAsync(System.DateTimeOffset? from = null, System.DateTimeOffset? to = null, int? actingUserId = null, System.Collections.Generic.IEnumerable<int> userIds = null, System.Collections.Generic.IEnumerable<int> groupIds = null, System.Collections.Generic.IEnumerable<int> roleIds = null, System.Collections.Generic.IEnumerable<UsmEventOperationDto> operations = null, int? pageSize = null, int? pageNum = null, string orderBy = null, bool? ascending = null, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets all user groups in the system.
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<GroupDto>> Groups_GetAllAsync(string name = null, string description = null, bool? deleted = null, UsmSearchModeDto? mode = null, int? maxResults = null, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Adds a new group.
        /// </summary>
        /// <param name="groupUpdate">An object containing the properties of the group.</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<GroupDto> Groups_PostAsync(GroupUpdateDto groupUpdate, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets a single group.
        /// </summary>
        /// <param name="id">The ID of the group</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<GroupDto> Groups_GetAsync(int id, bool? resolveUsers = null, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Updates an existing group.
        /// </summary>
        /// <param name="id">The ID of the group</param>
        /// <param name="groupUpdate">An object containing the properties of the group.</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<GroupDto> Groups_PutAsync(int id, GroupUpdateDto groupUpdate, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Marks the specified group as deleted or purges it.
        /// </summary>
        /// <remarks>
        /// Note that the group is not really deleted, but just marked deleted so that it can be recovered at any time
        /// as long as there are no group-attachments. To purge an already deleted group, call "Revert=false" on a group
        /// that has already been marked deleted.
        /// </remarks>
        /// <param name="id">The ID of the group</param>
        /// <param name="revert">If true, the group is marked not deleted; otherwise it is purged from the database permanently.</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<GroupDto> Groups_DeleteAsync(int id, bool? revert = null, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets all user roles in the system.
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<RoleDto>> Roles_GetAllAsync(string name = null, string description = null, bool? deleted = null, UsmSearchModeDto? mode = null, int? maxResults = null, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Adds a new role.
        /// </summary>
        /// <param name="roleUpdate">An object containing the properties of the role.</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<RoleDto> Roles_PostAsync(RoleUpdateDto roleUpdate, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets a single role.
        /// </summary>
        /// <param name="id">The ID of the role.</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<RoleDto> Roles_GetAsync(int id, bool? resolveUsers = null, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Updates an existing role.
        /// </summary>
        /// <param name="roleUpdate">An object containing the properties of the role.</param>
        /// <param name="id">The ID of the role.</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<RoleDto> Roles_PutAsync(RoleUpdateDto roleUpdate, int id, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Marks the specified role as deleted or purges it.
        /// </summary>
        /// <param name="id">The ID of the role.</param>
        /// <param name="revert">If true, the role is marked not deleted; otherwise it is purged from the database permanently.</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<RoleDto> Roles_DeleteAsync(int id, bool? revert = null, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets user information for all users in the system.
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<UserInfoDto>> Users_GetAllAsync(string name = null, string description = null, bool? deleted = null, bool? locked = null, string email = null, string department = null, string provisioningSource = null, System.Collections.Generic.IEnumerable<int> groupIds = null, System.Collections.Generic.IEnumerable<int> roleIds = null, UsmSearchModeDto? mode = null, int? maxResults = null, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Adds a new user.
        /// </summary>
        /// <param name="userUpdate">An object containing the properties of the user.</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<UserDto> Users_PostAsync(UserUpdateDto userUpdate, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets detailed information for all users in the system.
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<UserDto>> Users_GetUsersDetailsAsync(string name = null, string description = null, bool? deleted = null, bool? locked = null, string email = null, string department = null, string provisioningSource = null, System.Collections.Generic.IEnumerable<int> groupIds = null, System.Collections.Generic.IEnumerable<int> roleIds = null, UsmSearchModeDto? mode = null, int? maxResults = null, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets user information for a single user.
        /// </summary>
        /// <param name="id">The ID of the user</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<UserInfoDto> Users_GetAsync(int id, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Updates an existing user.
        /// </summary>
        /// <param name="id">The ID of the user</param>
        /// <param name="userUpdate">An object containing the properties of the user.</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<UserDto> Users_PutAsync(int id, UserUpdateDto userUpdate, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Marks the specified user as deleted or purges it.
        /// </summary>
        /// <remarks>
        /// Note that the user is not really deleted, but just marked deleted so that it can be recovered at any time
        /// as long as there are no user-attachments. To purge an already deleted user, call "Revert=false" on a user
        /// that has already been marked deleted.
        /// </remarks>
        /// <param name="id">The ID of the user</param>
        /// <param name="revert">If true, the user is marked not deleted; otherwise it is purged from the database permanently.</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<UserDto> Users_DeleteAsync(int id, bool? revert = null, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets detailed information for a single user.
        /// </summary>
        /// <param name="id">The ID of the user</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<UserDto> Users_GetDetailedAsync(int id, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets a list of all user groups that the specified user belongs to.
        /// Use either Roles or Groups to control the user's permissions.
        /// </summary>
        /// <param name="id">The ID of the user</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<UsmSubjectIdDto>> Users_GetGroupsAsync(int id, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Updates the list of user groups the user belongs to.
        /// Use either Roles or Groups to control the user's permissions.
        /// </summary>
        /// <param name="id">The ID of the user</param>
        /// <param name="groupIds">IDs of the groups the user should belongs to.</param>
        /// <returns>No Content</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task Users_PostGroupsAsync(int id, System.Collections.Generic.IEnumerable<int> groupIds, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets a list of all user roles that the specified user belongs to.
        /// Use either Roles or Groups to control the user's permissions.
        /// </summary>
        /// <param name="id">The ID of the user</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<UsmSubjectIdDto>> Users_GetRolesAsync(int id, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Updates the list of user roles the user belongs to.
        /// Use either Roles or Groups to control the user's permissions.
        /// </summary>
        /// <param name="id">The ID of the user</param>
        /// <param name="roleIds">IDs of the roles that the user should belongs to.</param>
        /// <returns>No Content</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task Users_PostRolesAsync(int id, System.Collections.Generic.IEnumerable<int> roleIds, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Locks (or unlocks) the user.
        /// To be recognized, the user must not have logged in.
        /// </summary>
        /// <param name="id">The ID of the user</param>
        /// <param name="lock">True to lock the user, false to unlock</param>
        /// <returns>No Content</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task Users_LockAsync(int id, bool? @lock = null, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Sends a mail.
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<int> SendMail_PostAsync(SendMailDto dto, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets EventLog events.
        /// </summary>
        /// <param name="fromTime">Start of period to retrieve events from.</param>
        /// <param name="toTime">End of period to retrieve events from.</param>
        /// <param name="bIncludeAcknowledged">Indicates whether or not to include events that have been acknowledged.</param>
        /// <param name="severity">Specifies that all events with a severity greater than or equal to this value should be returned.</param>
        /// <param name="filterCode">Optional regular expression filter that is applied to event codes.</param>
        /// <param name="filterParams">Optional regular expression filter that is applied to event parameters.</param>
        /// <param name="filterAckText">Optional regular expression filter that is applied to event acknowledgement texts.</param>
        /// <param name="filterAckUser">Optional regular expression filter that is applied to event acknowledgement users.</param>
        /// <param name="filterHost">Optional regular expression filter that is applied to event host names.</param>
        /// <param name="filterUser">Optional regular expression filter that is applied to event usernames.</param>
        /// <param name="pageSize">The maximum amount of events to retrieve.</param>
        /// <param name="pageIndex">The 0-based page of events to retrieve (combine with pageSize to achieve paging).</param>
        /// <param name="orderBy">How to order the returned events.</param>
        /// <param name="direction">Direction of ordering (asc/desc).</param>
        System.Threading.Tasks.Task<EventLogWrapperDto> EventLog_GetAllAsync(System.DateTimeOffset? fromTime = null, System.DateTimeOffset? toTime = null, bool? bIncludeAcknowledged = null, EventSeverityDto? severity = null, string filterCode = null, string filterParams = null, string filterAckText = null, string filterAckUser = null, string filterHost = null, string filterUser = null, int? pageSize = null, int? pageIndex = null, string orderBy = null, ListSortDirection? direction = null, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Reports a new eventlog event.
        /// </summary>
        /// <param name="dto">Event to report.</param>
        /// <returns>Created</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task EventLog_PostAsync(EventLogCreateDto dto, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Acknowledges one or more events.
        /// </summary>
        /// <param name="eventId">ID of event  that is to be aknowledged.</param>
        /// <param name="text">Acknowledgement text.</param>
        /// <returns>Created</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task EventLog_AcknowledgeAsync(int eventId, string text, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the acknowledgements of one or more events.
        /// </summary>
        /// <param name="eventId">ID of event whose acknowledgements should be retrieved.</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<EventLogAckDto>> EventLog_GetAcknowledgementsAsync(int eventId, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Get the collection of  available subscriptions.
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<SubscriptionDto>> Subscriptions_GetAllAsync(System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Add a subscription.
        /// </summary>
        /// <param name="subscriptionDto">An object containing the properties of the subscription.</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<SubscriptionDto> Subscriptions_AddAsync(SubscriptionUpdateDto subscriptionDto, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Get subscription.
        /// </summary>
        /// <param name="id">The ID of the subscription</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<SubscriptionDto> Subscriptions_GetAsync(int id, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Update an existing subscription.
        /// </summary>
        /// <param name="id">The ID of the subscription</param>
        /// <param name="subscriptionDto">An object containing the properties of the subscription.</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<SubscriptionDto> Subscriptions_UpdateAsync(int id, SubscriptionUpdateDto subscriptionDto, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Remove subscription.
        /// </summary>
        /// <param name="id">The ID of the subscription</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<SubscriptionDto> Subscriptions_DeleteAsync(int id, System.Threading.CancellationToken cancellationToken = default);

        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<LicenseLevelUsageDto>> License_GetConcurrentAsync(System.Threading.CancellationToken cancellationToken = default);

        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<LicenseLevelUsageDto>> License_GetNamedAsync(System.Threading.CancellationToken cancellationToken = default);

        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<bool> License_GetNamedValidAsync(System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets a list of all currently active sessions.
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<SessionDto>> Sessions_GetActiveSessionsAsync(int? userId = null, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Kills or more sessions.
        /// </summary>
        /// <param name="userId">The ID of a user whose sessions are to be killed  (optional).</param>
        /// <param name="sessionId">The session ID of a single session to kill (optional).</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FileResponse> Sessions_KillSessionsAsync(string sessionId = null, int? userId = null, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets a paged collection of established sessions.
        /// </summary>
        /// <param name="from">Start of time range (HMI) of sessions to get.</param>
        /// <param name="to">End of time range (HMI) of sessions to get.</param>
        /// <param name="userId">One or more user IDs to include sessions for. If left empty, no users are included.</param>
        /// <param name="host">A regular expression to include sessions for hosts that match. If left empty, no hosts will be included.</param>
        /// <param name="address">A regular expression to include sessions for the network address specified. If left empty, no addresses will be included.</param>
        /// <param name="info">A regular expression to include sessions with matching session info. If left empty, all sessions are included.</param>
        /// <param name="pageSize">The maximum amount of sessions to fetch.</param>
        /// <param name="pageNum">The 1-based page of the sessions to fetch (combine with pageSize for paging).</param>
        /// <param name="orderBy">The order to return the session in.</param>
        /// <param name="ascending">True if sort orders should be ascending, false if descending.</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<PagedEstablishedSessionsDto> Sessions_GetEstablishedAsync(System.DateTimeOffset? from = null, System.DateTimeOffset? to = null, System.Collections.Generic.IEnumerable<int> userId = null, string host = null, string address = null, string info = null, int? pageSize = null, int? pageNum = null, string orderBy = null, bool? ascending = null, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets a paged collection of rejected sessions.
        /// </summary>
        /// <param name="from">Start of time range (HMI) of sessions to get.</param>
        /// <param name="to">End of time range (HMI) of sessions to get.</param>
        /// <param name="userId">One or more user IDs to include sessions for. If left empty, no users are included.</param>
        /// <param name="host">A regular expression to include sessions for hosts that match. If left empty, no hosts will be included.</param>
        /// <param name="address">A regular expression to include sessions for the network address specified. If left empty, no addresses will be included.</param>
        /// <param name="reason">Indicates that the detailed reason text must match the  specified reason.</param>
        /// <param name="info">A regular expression to include sessions with matching session info. If left empty, all sessions are included.</param>
        /// <param name="pageSize">The maximum amount of sessions to fetch.</param>
        /// <param name="pageNum">The 1-based page of the sessions to fetch (combine with pageSize for paging).</param>
        /// <param name="orderBy">The order to return the session in.</param>
        /// <param name="ascending">True if sort orders should be ascending, false if descending.</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<PagedRejectedSessionsDto> Sessions_GetRejectedAsync(System.DateTimeOffset? from = null, System.DateTimeOffset? to = null, System.Collections.Generic.IEnumerable<int> userId = null, string host = null, string address = null, SessionRejectionReasonDto? reason = null, string info = null, int? pageSize = null, int? pageNum = null, string orderBy = null, bool? ascending = null, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets a description of all available fonts.
        /// </summary>
        /// <param name="fontFamily">Only include fonts with the specified font family (exact match, not a regex). If not specified, all fonts are returned.</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<FontInfoDto>> Fonts_GetFontInfosAsync(string fontFamily = null, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Returns a list of all distinct font families.
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<string>> Fonts_GetFontFamiliesAsync(System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Downloads a font file with the specified file name
        /// </summary>
        /// <param name="fileName">File name of the font file to download. Necessary to get regular/italic fonts, etc.</param>
        /// <returns>A file or app specific status object.</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FileResponse> Fonts_GetFontStreamFromFileNameAsync(string fileName = null, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets a unique database identifier which can be used to identify the database.
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<string> DatabaseInfo_GetAsync(System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets a dictionary of license information (implementation specific).
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.IDictionary<string, string>> LicenseInfo_GetAsync(System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the current configuration.
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<LogConfigDto> LogConfiguration_GetAsync(System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Sets the current configuration.
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<LogConfigDto> LogConfiguration_SetAsync(LogConfigDto dto, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Resets the configuration to shipped defaults.
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<LogConfigDto> LogConfiguration_ResetToDefaultsAsync(System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets information about the available modules.
        /// </summary>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<ModuleDto>> ModuleInfo_GetModulesAsync(System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets information about all functions of the given module.
        /// </summary>
        /// <param name="code">Short name/code of the module to get functions for.</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<FunctionDto>> ModuleInfo_GetFunctionsAsync(string code, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets information about all user attributes of the given module.
        /// </summary>
        /// <param name="code">Short name/code of the module to get user attributes for.</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<UsmAttributeDto2>> ModuleInfo_GetUserAttributesAsync(string code, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets information about all role attributes of the given module.
        /// </summary>
        /// <param name="code">Short name/code of the module to get user role attributes for.</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<UsmAttributeDto2>> ModuleInfo_GetRoleAttributesAsync(string code, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets information about all group attributes of the given module.
        /// </summary>
        /// <param name="code">Short name/code of the module to get user group attributes for.</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<UsmAttributeDto2>> ModuleInfo_GetGroupAttributesAsync(string code, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets information about all attribute dictionaries of the given module.
        /// </summary>
        /// <param name="code">Short name/code of the module to get attribute dictionaries for.</param>
        /// <param name="dictionaryKey">Only get attribute dictionaries with the specified key. Only used to filter on the specified key; it is neither a regular expression nor wildcard search.</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<KeyValuePairOfStringAndString>> ModuleInfo_GetAttributeDictionariesAsync(string code, string dictionaryKey = null, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Returns a collection of available provisioning sources.
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<ProvisioningSourceDto>> ProvisioningSources_GetAsync(System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets a list of all available resource names.
        /// </summary>
        /// <param name="moduleCode">Specify to only fetch translations for a particular module by its module code.</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<string>> Translations_GetResourceNamesAsync(string moduleCode = null, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets a list of all available languages for the given resource name.
        /// </summary>
        /// <param name="resourceName">The resource name to get languages for.</param>
        /// <param name="moduleCode">Specify to only fetch translations for a particular module by its module code.</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<string>> Translations_GetLanguagesAsync(string resourceName, string moduleCode = null, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieves a dictionary of key/values for the specified resource and language pair.
        /// </summary>
        /// <param name="resourceName">The resource name to get key/values for.</param>
        /// <param name="language">The language (in IETF BCP 47 format) to get key/values for.</param>
        /// <param name="moduleCode">Specify to only fetch translations for a particular module by its module code.</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.IDictionary<string, string>> Translations_GetDictionaryAsync(string resourceName, string language, string moduleCode = null, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets all user settings for the specified user and application.
        /// </summary>
        /// <param name="application">The name of the application or client to retrieve settings for</param>
        /// <param name="key">A regular expression for which settings to include, or "*" to include all</param>
        /// <param name="userId">The ID of the user (omit to use current user)</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.IDictionary<string, string>> UserSettings_GetAsync(string application, string key = null, int? userId = null, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Sets or updates user settings for the specified user and application.
        /// </summary>
        /// <param name="application">The name of the application or client to set settings for</param>
        /// <param name="userId">The ID of the user (omit to use current user)</param>
        /// <returns>No Content</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task UserSettings_PutAsync(string application, System.Collections.Generic.IDictionary<string, string> settings, int? userId = null, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Deletes user settings for specified user and application.
        /// </summary>
        /// <param name="application">The name of the application or client to delete settings for</param>
        /// <param name="key">A regular expression for including which settings to delete, or "*" to delete all. When omitting this argument all settings for the specified application is deleted.</param>
        /// <param name="userId">The ID of the user (omit to use current user)</param>
        /// <returns>No Content</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task UserSettings_DeleteAsync(string application, string key = null, int? userId = null, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets settings for specified user.
        /// </summary>
        /// <param name="userId">The ID of the user (omit to use current user)</param>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<UserUiSettingsDto> UserUiSettings_GetAsync(int? userId = null, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Sets or updates the users preferences.
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<UserUiSettingsDto> UserUiSettings_SetAsync(UserUiSettingsDto dto, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets supported UI languages.
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<CultureInfoDto>> UserUiSettings_GetUiLanguagesAsync(System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets supported regional foormats.
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<CultureInfoDto>> UserUiSettings_GetRegionalFormatsAsync(System.Threading.CancellationToken cancellationToken = default);
    }
}

#pragma warning restore 1591
