using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Zalvavia.SubmissionValidationServices.API.Client.v6
{
    /// <summary>
    /// Client of the SubmissionValidationServices: validation sessions, the settings of their nodes
    /// (a node is one activity of the session's workflow, e.g. a custom form), profiles and
    /// connections. Each operation has a blocking and an async form.
    /// </summary>
    public interface ISubmissionValidationServicesClient
    {
        ICollection<SessionDto> Sessions_GetAll();
        Task<ICollection<SessionDto>> Sessions_GetAllAsync(CancellationToken cancellationToken = default);
        SessionDto Sessions_Get(string id);
        Task<SessionDto> Sessions_GetAsync(string id, CancellationToken cancellationToken = default);
        void Sessions_StartSession(string id, bool? completeGroup = null);
        Task Sessions_StartSessionAsync(string id, bool? completeGroup = null, CancellationToken cancellationToken = default);
        void Sessions_DeleteSession(string id);
        Task Sessions_DeleteSessionAsync(string id, CancellationToken cancellationToken = default);
        ICollection<SessionDto> Sessions_CreateSession(SessionParameters request);
        Task<ICollection<SessionDto>> Sessions_CreateSessionAsync(SessionParameters request, CancellationToken cancellationToken = default);
        void Sessions_SetSessionSetting(string id, object values);
        Task Sessions_SetSessionSettingAsync(string id, object values, CancellationToken cancellationToken = default);
        void Sessions_GetSubmissionDate(string id);
        Task Sessions_GetSubmissionDateAsync(string id, CancellationToken cancellationToken = default);
        ICollection<SessionNodeDto> Sessions_GetNodesSettings(string id);
        Task<ICollection<SessionNodeDto>> Sessions_GetNodesSettingsAsync(string id, CancellationToken cancellationToken = default);

        /// <summary>
        /// The settings of one node of session <paramref name="id"/>, e.g. the values entered in a
        /// custom form.
        /// </summary>
        SessionNodeDto Sessions_GetNodeSettings(string id, string nodeId);
        Task<SessionNodeDto> Sessions_GetNodeSettingsAsync(string id, string nodeId, CancellationToken cancellationToken = default);
        void Sessions_SetNodeSetting(string id, string nodeId, SetSessionNodeSettingRequest req);
        Task Sessions_SetNodeSettingAsync(string id, string nodeId, SetSessionNodeSettingRequest req, CancellationToken cancellationToken = default);
        void Sessions_DeleteNodeSetting(string id, string nodeId);
        Task Sessions_DeleteNodeSettingAsync(string id, string nodeId, CancellationToken cancellationToken = default);
        void Profiles_ReloadProfiles();
        Task Profiles_ReloadProfilesAsync(CancellationToken cancellationToken = default);
        void Connections_RenewConnection(string connectionId);
        Task Connections_RenewConnectionAsync(string connectionId, CancellationToken cancellationToken = default);
    }
}
