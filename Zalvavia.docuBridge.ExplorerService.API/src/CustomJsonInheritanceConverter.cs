/*
 * Serializes polymorphic JSON types with discriminator values that drop a trailing "Dto", and maps
 * such values back to types on read.
 */
using Newtonsoft.Json.Linq;
using NJsonSchema.NewtonsoftJson.Converters;
using System;

namespace Zalvavia.docuBridge.ExplorerService.API
{
    public class CustomJsonInheritanceConverter : JsonInheritanceConverter
    {
        public CustomJsonInheritanceConverter()
        {
        }

        public CustomJsonInheritanceConverter(string name)
          : base(name)
        {
        }

        public override string GetDiscriminatorValue(Type type)
        {
            var value = base.GetDiscriminatorValue(type);

            // The check ignores case, so "FolderDto" and "FolderDTO" both become "Folder"; values
            // without the suffix pass through unchanged.
            if (value.EndsWith("Dto", StringComparison.OrdinalIgnoreCase))
                return value.Substring(0, value.Length - "Dto".Length);

            return value;
        }

        /// <summary>
        /// Undoes the stripping on read by trying the "Dto" and "DTO" suffixes, then the bare value,
        /// before lookup, so both methods must change together.
        /// </summary>
        protected override Type GetDiscriminatorType(JObject jObject, Type objectType, string discriminatorValue)
        {
            foreach (var suffix in new[] { "Dto", "DTO", "" })
            {
                try
                {
                    return base.GetDiscriminatorType(jObject, objectType, discriminatorValue + suffix);
                }
                catch (InvalidOperationException) when (suffix.Length > 0)
                {
                }
            }

            return null;
        }
    }
}
