/*
 * Implements the submission validation services client so that every call, synchronous or
 * asynchronous, fails at once with MissingFoundationException. WorkflowExtensionWebAccess
 * registers it when the engine is not running in a solution context. Actions such as
 * CustomFormAction can therefore still be constructed with their dependencies and fail only when
 * they actually call the service. No member keeps state or returns a value, so the class carries
 * no fields.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Zalvavia.SubmissionValidationServices.API.Client.v6;
using Zalvavia.Workflow.Common.Exceptions;

namespace Zalvavia.Workflow.Extension.WebAccess;

public class SubmissionValidationServicesClientNoFoundation : ISubmissionValidationServicesClient
{
    public ICollection<SessionDto> Sessions_GetAll()
    {
        throw new MissingFoundationException();
    }

    /// <summary>
    /// Not marked async, so the exception is thrown by the call itself rather than stored in a
    /// returned Task; a caller sees it before any await.
    /// </summary>
    public Task<ICollection<SessionDto>> Sessions_GetAllAsync(CancellationToken cancellationToken = default)
    {
        throw new MissingFoundationException();
    }

    public SessionDto Sessions_Get(string id)
    {
        throw new MissingFoundationException();
    }

    public Task<SessionDto> Sessions_GetAsync(string id, CancellationToken cancellationToken = default)
    {
        throw new MissingFoundationException();
    }

    /// <summary>
    /// Throws before doing anything, so no session is started or changed.
    /// </summary>
    public void Sessions_StartSession(string id, bool? completeGroup = null)
    {
        throw new MissingFoundationException();
    }

    public Task Sessions_StartSessionAsync(string id, bool? completeGroup = null, CancellationToken cancellationToken = default)
    {
        throw new MissingFoundationException();
    }

    public void Sessions_DeleteSession(string id)
    {
        throw new MissingFoundationException();
    }

    public Task Sessions_DeleteSessionAsync(string id, CancellationToken cancellationToken = default)
    {
        throw new MissingFoundationException();
    }

    /// <summary>
    /// Throws before the request is read, so a null request gives the same exception as any other.
    /// </summary>
    public ICollection<SessionDto> Sessions_CreateSession(SessionParameters request)
    {
        throw new MissingFoundationException();
    }

    public Task<ICollection<SessionDto>> Sessions_CreateSessionAsync(SessionParameters request, CancellationToken cancellationToken = default)
    {
        throw new MissingFoundationException();
    }

    /// <summary>
    /// Nothing is written; the values object is never inspected.
    /// </summary>
    public void Sessions_SetSessionSetting(string id, object values)
    {
        throw new MissingFoundationException();
    }

    public Task Sessions_SetSessionSettingAsync(string id, object values, CancellationToken cancellationToken = default)
    {
        throw new MissingFoundationException();
    }

    public void Sessions_GetSubmissionDate(string id)
    {
        throw new MissingFoundationException();
    }

    public Task Sessions_GetSubmissionDateAsync(string id, CancellationToken cancellationToken = default)
    {
        throw new MissingFoundationException();
    }

    public ICollection<SessionNodeDto> Sessions_GetNodesSettings(string id)
    {
        throw new MissingFoundationException();
    }

    public Task<ICollection<SessionNodeDto>> Sessions_GetNodesSettingsAsync(string id, CancellationToken cancellationToken = default)
    {
        throw new MissingFoundationException();
    }

    /// <summary>
    /// This is the member CustomFormAction calls; its exception lands in that action's catch block
    /// and is passed on to the engine's HandleError.
    /// </summary>
    public SessionNodeDto Sessions_GetNodeSettings(string id, string nodeId)
    {
        throw new MissingFoundationException();
    }

    public Task<SessionNodeDto> Sessions_GetNodeSettingsAsync(string id, string nodeId, CancellationToken cancellationToken = default)
    {
        throw new MissingFoundationException();
    }

    /// <summary>
    /// Like every setter here it throws rather than silently ignoring the write, so a caller cannot
    /// mistake a missing service for success.
    /// </summary>
    public void Sessions_SetNodeSetting(string id, string nodeId, SetSessionNodeSettingRequest req)
    {
        throw new MissingFoundationException();
    }

    public Task Sessions_SetNodeSettingAsync(string id, string nodeId, SetSessionNodeSettingRequest req, CancellationToken cancellationToken = default)
    {
        throw new MissingFoundationException();
    }

    public void Sessions_DeleteNodeSetting(string id, string nodeId)
    {
        throw new MissingFoundationException();
    }

    public Task Sessions_DeleteNodeSettingAsync(string id, string nodeId, CancellationToken cancellationToken = default)
    {
        throw new MissingFoundationException();
    }

    /// <summary>
    /// Profile and connection calls fail the same way as the session calls.
    /// </summary>
    public void Profiles_ReloadProfiles()
    {
        throw new MissingFoundationException();
    }

    public Task Profiles_ReloadProfilesAsync(CancellationToken cancellationToken = default)
    {
        throw new MissingFoundationException();
    }

    public void Connections_RenewConnection(string connectionId)
    {
        throw new MissingFoundationException();
    }

    public Task Connections_RenewConnectionAsync(string connectionId, CancellationToken cancellationToken = default)
    {
        throw new MissingFoundationException();
    }
}
