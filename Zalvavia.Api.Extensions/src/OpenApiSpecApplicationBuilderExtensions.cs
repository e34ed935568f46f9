/*
 * Serves each registered OpenAPI document over HTTP through NSwag middleware, at a path equal to
 * that document's name.
 */
using Microsoft.AspNetCore.Builder;
using NSwag.AspNetCore;

namespace Zalvavia.Api.Extensions
{
    public static class OpenApiSpecApplicationBuilderExtensions
    {        
        public static IApplicationBuilder UseZalvaviaApiSpec(this IApplicationBuilder app)
        {
            return app.UseOpenApi(aspNetCoreOpenApiDocumentMiddlewareSettings =>
            {
                aspNetCoreOpenApiDocumentMiddlewareSettings.Path = "{documentName}";
            });
        }
    }
}
