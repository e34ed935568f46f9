/*
 * Entry points for setting up versioned OpenAPI specs: API versioning with an explorer that groups
 * endpoints by version, and two ways to start a fluent registrator for one spec path. The
 * registrator overload starts a new spec on the same service collection, and none of the previous
 * builder's filter, mapper or shared configuration carry over. Each AddVersion call on a
 * registrator then adds one NSwag document.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using NJsonSchema;
using NJsonSchema.Generation.TypeMappers;
using NSwag;
using NSwag.Generation;
using NSwag.Generation.AspNetCore;
using NSwag.Generation.Processors;
using NSwag.Generation.Processors.Contexts;
using System.Text.Json;
using Asp.Versioning.ApiExplorer;

namespace Zalvavia.Api.Extensions
{
    public static class OpenApiSpecServiceCollectionExtensions
    {
        public static IServiceCollection AddZalvaviaApiVersioning(this IServiceCollection services)
        {
            services.AddApiVersioning().AddApiExplorer(settings =>
            {
                // Group names come out like "v1" for version 1.0, which matches the "v{version}"
                // group each registrator document selects.
                settings.GroupNameFormat = "'v'VVV";
                // Explored routes show the concrete version, such as "v2", in place of the route's
                // version parameter.
                settings.SubstituteApiVersionInUrl = true;
            });

            return services;
        }

        public static IZalvaviaOpenApiSpecRegistrator AddZalvaviaApiSpec(this IZalvaviaOpenApiSpecRegistrator registrator, string path, string title, string description = null)
        {
            return new ZalvaviaOpenApiSpecRegistrator(registrator.Services, path, title, description);
        }

        public static IZalvaviaOpenApiSpecRegistrator AddZalvaviaApiSpec(this IServiceCollection services, string path, string title, string description = null)
        {
            return new ZalvaviaOpenApiSpecRegistrator(services, path, title, description);
        }
    }

    public interface IZalvaviaOpenApiSpecRegistrator
    {
        IServiceCollection Services { get; }
        IZalvaviaOpenApiSpecRegistrator WithNamespaceFilter(string nameSpaceSegment);
        IZalvaviaOpenApiSpecRegistrator WithJsonElementToObjectMapper(bool withJsonElementToObjectMapper = true);
        IZalvaviaOpenApiSpecRegistrator ConfigureAllVersions(Action<AspNetCoreOpenApiDocumentGeneratorSettings> configure = null);
        IZalvaviaOpenApiSpecRegistrator AddVersion(int version, string description = null, Action<AspNetCoreOpenApiDocumentGeneratorSettings> configure = null);
        IZalvaviaOpenApiSpecRegistrator AddVersions(params int[] versions);
    }
}
