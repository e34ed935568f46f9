// Part of the stand-in for the suite's back-end services (see StandInServer): SubmissionRepository
// v7 (applications and their sequences) and SubmissionValidationServices v6 (the settings of a
// session's nodes, e.g. a custom form's values).
using Microsoft.AspNetCore.Builder;
using Zalvavia.SubmissionRepository.API.Client.v7;

namespace Zalvavia.StandIn.Services;

/// <summary>Applications of the repository and validation sessions as the test adds them.</summary>
public sealed class SubmissionStandIn
{
    private readonly object _gate = new();

    /// <summary>Application folder → the application's id and sequences.</summary>
    public Dictionary<string, (string Id, List<SequenceDto> Sequences)> Applications { get; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Session id → node id → control key → values.</summary>
    public Dictionary<string, Dictionary<string, Dictionary<string, ICollection<string>>>> ValidationSessions { get; } = [];

    public void Map(WebApplication app)
    {
        ServiceCall.Map(app, "api/v7/Application/Get", _gate, call => new ApplicationResultDto
        {
            Applications = Applications.TryGetValue(call.Body<ApplicationSearchRequestDto>()?.ApplicationFolder ?? "", out var application) ? [new ApplicationDto { Id = application.Id }] : []
        });
        ServiceCall.Map(app, "api/v7/Application/GetSequences", _gate, call => new SequenceResultDto
        {
            Sequences = Applications.Values.FirstOrDefault(a => a.Id == call.Query("applicationId")).Sequences ?? throw ServiceError.NotFound("Application", call.Query("applicationId"))
        });
        ServiceCall.Map(app, "api/v6/Sessions/GetNodeSettings", _gate, call =>
        {
            var session = ValidationSessions.GetValueOrDefault(call.Query("id") ?? "") ?? throw ServiceError.NotFound("Session", call.Query("id"));
            return new { controlDictionary = session.GetValueOrDefault(call.Query("nodeId") ?? "") ?? throw ServiceError.NotFound("Node", call.Query("nodeId")) };
        });
    }
}
