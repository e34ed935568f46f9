/*
 * Names generated schemas with a trailing "Dto" removed, in step with the JSON discriminator
 * values.
 */
using NJsonSchema.Generation;
using System;

namespace Zalvavia.docuBridge.ExplorerService.API
{
    public class CustomSchemaNameGenerator : DefaultSchemaNameGenerator
    {
        public override string Generate(Type type)
        {
            var value = base.Generate(type);

            // For example, "FolderDTO" becomes "Folder", ignoring case.
            if (value.EndsWith("Dto", StringComparison.OrdinalIgnoreCase))
                return value.Substring(0, value.Length - "Dto".Length);

            return value;
        }
    }
}
