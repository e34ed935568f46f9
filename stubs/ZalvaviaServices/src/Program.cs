// Stand-in for the suite's back-end services and the docuBridge server (see StandInServer): run as
// `dotnet ZalvaviaServices.dll --urls http://127.0.0.1:PORT [--data data.json]` (example-data.json shows the data file).
namespace Zalvavia.StandIn.Services;

public static class Program
{
    public static async Task Main(string[] args)
    {
        await using var server = new StandInServer(args);
        await server.App.RunAsync();
    }
}
