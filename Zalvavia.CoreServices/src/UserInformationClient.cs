/*
 * Reads users, groups and roles from the CoreServices API and maps the DTOs into the
 * UserInformation model types. Each property getter issues a fresh blocking request and keeps
 * nothing between calls. TryGetCollection turns any failure into a logged error and a null
 * collection, so callers must handle null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Zalvavia.CoreServices.API.Client.v8;
using Zalvavia.UserInformation;
using Microsoft.Extensions.Logging;

namespace Zalvavia.CoreServices
{
    public class UserInformationClient : IUserInformation
    {
        private readonly ICoreServicesClient _client;
        private readonly Action<Exception, string> _errorLogger;
        public const string ServiceName = "CoreServices";

        /// <summary>
        /// Adapts the ILogger to the plain error callback that the protected constructor takes;
        /// that constructor also lets subclasses supply their own error sink.
        /// </summary>
        public UserInformationClient(HttpClient client, ILogger<UserInformationClient> logger) : this(client, (exception, s) => logger.LogError(exception, s))
        {
        }

        protected UserInformationClient(HttpClient client, Action<Exception, string> errorLogger)
        {
            _client = new CoreServicesClient(client);
            _errorLogger = errorLogger;
        }

        #region IUserInformation

        public ISubjectCollection<User>? Users => TryGetCollection(() => _client.Users_GetAllAsync().Result.Select(ToUser));
        public ISubjectCollection<Group>? Groups => TryGetCollection(() => _client.Groups_GetAllAsync().Result.Select(ToGroup));
        public ISubjectCollection<Role>? Roles => TryGetCollection(() => _client.Roles_GetAllAsync().Result.Select(ToRole));

        #endregion

        /// <summary>
        /// Because the delegate is invoked inside try, request failures thrown by Result are
        /// caught. The message uses the type name, giving "Failed to retrieve Group information."
        /// for groups.
        /// </summary>
        private ISubjectCollection<T>? TryGetCollection<T>(Func<IEnumerable<T>> subjects) where T : Subject
        {
            try
            {
                return new SubjectCollection<T>(subjects());
            }
            catch (Exception x)
            {
                _errorLogger(x, $"Failed to retrieve {typeof(T).Name} information.");
                return null;
            }
        }

        private static User ToUser(UserInfoDto dto)
        {
            // Null group, role or function-key lists on the DTO stay null rather than becoming
            // empty sequences.
            return new User(dto.Id, dto.Name, dto.Description, dto.Deleted, dto.Department, dto.Email,
                    dto.Groups?.Select(ToGroup), dto.Roles?.Select(ToRole), dto.FunctionKeys?.Select(k => k.FunctionCode));
        }

        private static Group ToGroup(GroupDto dto)
        {
            return new Group(dto.Id, dto.Name, dto.Description, dto.Deleted);
        }
        
        /// <summary>
        /// Group references nested in a user carry only id and name, so description is null and
        /// deleted is taken as false.
        /// </summary>
        private static Group ToGroup(UsmSubjectIdDto dto)
        {
            return new Group(dto.Id, dto.Name, null, false);
        }

        private static Role ToRole(RoleDto dto)
        {
            return new Role(dto.Id, dto.Name, dto.Description, dto.Deleted);
        }

        /// <summary>
        /// Role references nested in a user get the same reduced mapping as group references: null
        /// description and deleted false.
        /// </summary>
        private static Role ToRole(UsmSubjectIdDto dto)
        {
            return new Role(dto.Id, dto.Name, null, false);
        }
    }
}
