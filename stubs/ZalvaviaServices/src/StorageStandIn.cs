// Part of the stand-in for the suite's back-end services (see StandInServer): StorageServices v5
// (the storage locations).
using Microsoft.AspNetCore.Builder;
using Zalvavia.StorageServices.API.Client.v5;

namespace Zalvavia.StandIn.Services;

/// <summary>The storage locations as the test adds them.</summary>
public sealed class StorageStandIn
{
    private readonly object _gate = new();

    public List<LocationDto> Locations { get; } = [];

    public void Map(WebApplication app)
    {
        ServiceCall.Map(app, "api/v5/Locations/GetAll", _gate, _ => Locations.ToArray());
        ServiceCall.Map(app, "api/v5/Locations/Get", _gate, call => Locations.FirstOrDefault(l => l.Id == call.Query("id")) ?? throw ServiceError.NotFound("Location", call.Query("id")));
    }
}
