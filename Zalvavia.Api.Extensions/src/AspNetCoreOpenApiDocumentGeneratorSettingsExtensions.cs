/*
 * Adds two optional changes to NSwag's document generator settings. One makes JsonElement appear
 * as a generic object schema, and the other keeps only operations whose controller namespace
 * contains a given segment. Each returns the same settings object, so the calls can be chained.
 */
using NJsonSchema;
using NJsonSchema.Generation.TypeMappers;
using NSwag.Generation;
using NSwag.Generation.AspNetCore;
using NSwag.Generation.Processors.Contexts;
using System.Text.Json;

namespace Zalvavia.Api.Extensions
{
    public static class AspNetCoreOpenApiDocumentGeneratorSettingsExtensions
    {
        public static AspNetCoreOpenApiDocumentGeneratorSettings AddJsonElementToObjectMapper(this AspNetCoreOpenApiDocumentGeneratorSettings settings)
        {
            settings.SchemaSettings.TypeMappers.Add(new PrimitiveTypeMapper(typeof(JsonElement), schema =>
            {
                // Only the type is set, so the schema has no declared properties.
                schema.Type = JsonObjectType.Object;
            }));

            return settings;
        }

        public static AspNetCoreOpenApiDocumentGeneratorSettings AddNamespaceFilter(this AspNetCoreOpenApiDocumentGeneratorSettings settings, string nameSpaceSegment)
        {
            settings.AddOperationFilter((OperationProcessorContext context) =>
            {
                // string.Contains uses an ordinal, case-sensitive match, so the segment "Admin"
                // also keeps controllers in "App.AdminTools".
                return context.ControllerType.Namespace.Contains(nameSpaceSegment);
            });

            return settings;
        }
    }
}
