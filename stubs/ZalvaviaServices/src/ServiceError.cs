// Part of the stand-in for the suite's back-end services and the docuBridge server (see StandInServer).
namespace Zalvavia.StandIn.Services;

/// <summary>
/// A refused request: answered with the status and the message (as problem details on the
/// services' routes, as plain text on docuBridge's).
/// </summary>
public sealed class ServiceError(int status, string message) : Exception(message)
{
    public int Status { get; } = status;

    public static ServiceError NotFound(string what, string id) => new(404, $"{what} '{id}' was not found.");
}
