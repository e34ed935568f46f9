/*
 * Fluent builder that keeps one spec's options in fields and turns each AddVersion call into one
 * NSwag document registration. The option setters only store a value and return the same instance.
 * The settings lambda reads those fields when NSwag invokes it, not when AddVersion is called.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using NSwag.Generation.AspNetCore;
using System.Text.Json;

namespace Zalvavia.Api.Extensions
{
    internal class ZalvaviaOpenApiSpecRegistrator(IServiceCollection services, string path, string title, string description = null) : IZalvaviaOpenApiSpecRegistrator
    {
        /// <summary>
        /// Trimming slashes means "/orders/" and "orders" both produce document names beginning
        /// "/orders/.spec/".
        /// </summary>
        private readonly string _path = path?.Trim('/');
        private readonly string _title = title;
        private readonly string _description = description;
        private string _nameSpaceSegment;
        private bool _withJsonElementToObjectMapper;

        private Action<AspNetCoreOpenApiDocumentGeneratorSettings> _configureAllVersions;

        public IServiceCollection Services { get; } = services;

        public IZalvaviaOpenApiSpecRegistrator WithNamespaceFilter(string nameSpaceSegment)
        {
            _nameSpaceSegment = nameSpaceSegment;
            return this;
        }

        public IZalvaviaOpenApiSpecRegistrator ConfigureAllVersions(Action<AspNetCoreOpenApiDocumentGeneratorSettings> configure = null)
        {
            _configureAllVersions = configure;
            return this;
        }

        public IZalvaviaOpenApiSpecRegistrator WithJsonElementToObjectMapper(bool withJsonElementToObjectMapper = true)
        {
            _withJsonElementToObjectMapper = withJsonElementToObjectMapper;
            return this;
        }

        public IZalvaviaOpenApiSpecRegistrator AddVersions(params int[] versions)
        {
            foreach (var version in versions)
            {                
                // Versions added this way have no per-version description or configure action, so
                // they use the spec-level description.
                AddVersion(version);
            }

            return this;
        }

        public IZalvaviaOpenApiSpecRegistrator AddVersion(int version, string description = null, Action<AspNetCoreOpenApiDocumentGeneratorSettings> configure = null)
        {
            Services.AddOpenApiDocument(settings =>
            {
                settings.Title = $"ZALVAVIA {_title} API v{version}";
                // The document name doubles as the served path because UseZalvaviaApiSpec sets Path
                // to "{documentName}", so version 2 with path "orders" serves at
                // "/orders/.spec/v2.json".
                settings.DocumentName = $"/{_path}/.spec/v{version}.json";
                settings.Version = $"{version}";
                // Limits the document to endpoints that the API explorer grouped under this
                // version, using the "'v'VVV" format set in AddZalvaviaApiVersioning.
                settings.ApiGroupNames = [$"v{version}"];
                // A per-version description replaces the spec-level one, and a null one falls back
                // to it.
                settings.Description = description ?? _description;

                if (!string.IsNullOrEmpty(_nameSpaceSegment))
                {
                    settings.AddNamespaceFilter(_nameSpaceSegment);
                }

                if (_withJsonElementToObjectMapper)
                {
                    settings.AddJsonElementToObjectMapper();
                }

                // Shared configuration runs first, so the per-version action can override anything
                // it sets, including the title or document name.
                _configureAllVersions?.Invoke(settings);
                configure?.Invoke(settings);  
            });

            return this;
        }
    }
}
