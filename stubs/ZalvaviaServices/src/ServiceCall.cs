// Part of the stand-in for the suite's back-end services and the docuBridge server (see StandInServer).
using System.Globalization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Zalvavia.StandIn.Services;

/// <summary>
/// One request of the services' scheme (CoreServices, JobManagementServices, StorageServices,
/// SubmissionRepository, SubmissionValidationServices): the operation "Tag_OperationAsync" comes
/// to "api/v{N}/Tag/Operation", scalars in the query string, one body as JSON with POST; answers
/// are JSON with camelCase names and enums as strings.
/// </summary>
public sealed class ServiceCall
{
    public static readonly JsonSerializerSettings Settings = new()
    {
        ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() },
        Converters = { new StringEnumConverter(new CamelCaseNamingStrategy()) },
        NullValueHandling = NullValueHandling.Ignore
    };

    private readonly HttpContext _context;
    private readonly string _body;

    private ServiceCall(HttpContext context, string body)
    {
        _context = context;
        _body = body;
    }

    /// <summary>The id of the user whose credentials came with the request, if any.</summary>
    public int? UserId => _context.Items[StandInServer.UserIdItem] as int?;

    /// <summary>The credential that came with the request.</summary>
    public string Token => _context.Items[StandInServer.TokenItem] as string;

    public HttpResponse Response => _context.Response;

    /// <summary>The query value; empty counts as not given, as ASP.NET Core model binding has it.</summary>
    public string Query(string name) => _context.Request.Query[name].FirstOrDefault() is { Length: > 0 } value ? value : null;

    public string[] Queries(string name) => _context.Request.Query[name].Where(v => v != null).ToArray()!;

    public int? Int(string name) => Query(name) is { } value ? int.Parse(value, CultureInfo.InvariantCulture) : null;

    public bool Bool(string name) => bool.TryParse(Query(name), out var value) && value;

    public DateTimeOffset? Date(string name) => Query(name) is { } value ? DateTimeOffset.Parse(value, CultureInfo.InvariantCulture) : null;

    public T Body<T>() => string.IsNullOrWhiteSpace(_body) ? default : JsonConvert.DeserializeObject<T>(_body, Settings);

    /// <summary>
    /// Answers GET and POST on the route, one request at a time per <paramref name="gate"/>; a null
    /// result is an empty 200.
    /// </summary>
    public static void Map(WebApplication app, string route, object gate, Func<ServiceCall, object> handler)
    {
        app.MapMethods("/" + route, ["GET", "POST"], async context =>
        {
            var body = await new StreamReader(context.Request.Body).ReadToEndAsync();
            try
            {
                object result;
                lock (gate)
                    result = handler(new ServiceCall(context, body));
                context.Response.ContentType = "application/json";
                if (result != null)
                    await context.Response.WriteAsync(JsonConvert.SerializeObject(result, Settings));
            }
            catch (ServiceError error)
            {
                context.Response.StatusCode = error.Status;
                context.Response.ContentType = "application/problem+json";
                await context.Response.WriteAsync(JsonConvert.SerializeObject(new { title = error.Message, status = error.Status, message = error.Message }, Settings));
            }
        });
    }
}
