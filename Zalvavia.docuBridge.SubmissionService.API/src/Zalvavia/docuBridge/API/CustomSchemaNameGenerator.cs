/*
 * Strips a trailing "Dto", in any letter case, from the schema names NJsonSchema generates, so
 * PublisherModeDTO becomes PublisherMode.
 */
using System;

namespace Zalvavia.docuBridge.API
{
    public class CustomSchemaNameGenerator : NJsonSchema.Generation.DefaultSchemaNameGenerator
    {
        public override string Generate(Type type)
        {
            var result = base.Generate(type);
            if (!result.EndsWith("Dto", StringComparison.OrdinalIgnoreCase))
            {
                return result;
            }
            // Cuts only the suffix's three characters and keeps the original casing of the rest.
            return result.Substring(0, result.Length - "Dto".Length);
        }
    }
}
