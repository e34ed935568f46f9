// Part of the stand-in for the suite's back-end services and the docuBridge server (see StandInServer).
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zalvavia.StandIn.Services;

/// <summary>
/// One request of the docuBridge scheme: POST /{Area}/{Operation} with the operation's named
/// arguments as one JSON object; the answer is the JSON result (Newtonsoft defaults: PascalCase
/// names, enums as numbers, the contracts' "discriminator" field), or nothing.
/// </summary>
public sealed class DocuBridgeCall
{
    private readonly HttpContext _context;
    private readonly JObject _args;

    private DocuBridgeCall(HttpContext context, JObject args)
    {
        _context = context;
        _args = args;
    }

    public int? UserId => _context.Items[StandInServer.UserIdItem] as int?;

    public T Arg<T>(string name) => _args.TryGetValue(name, out var token) && token.Type != JTokenType.Null ? token.ToObject<T>() : default;

    /// <summary>Answers POST on the route, one request at a time per <paramref name="gate"/>.</summary>
    public static void Map(WebApplication app, string area, string operation, object gate, Func<DocuBridgeCall, object> handler)
    {
        app.MapPost($"/{area}/{operation}", async context =>
        {
            var text = context.Request.HasJsonContentType() ? await new StreamReader(context.Request.Body).ReadToEndAsync() : "";
            try
            {
                object result;
                lock (gate)
                    result = handler(new DocuBridgeCall(context, string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text)));
                switch (result)
                {
                    case null:
                        break;
                    case byte[] bytes:
                        context.Response.ContentType = "application/octet-stream";
                        await context.Response.Body.WriteAsync(bytes);
                        break;
                    default:
                        context.Response.ContentType = "application/json";
                        await context.Response.WriteAsync(JsonConvert.SerializeObject(result));
                        break;
                }
            }
            catch (ServiceError error)
            {
                context.Response.StatusCode = error.Status;
                await context.Response.WriteAsync(error.Message);
            }
        });
    }
}
