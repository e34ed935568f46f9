/*
 * Describes a stored file object, adding check-out state, file metadata and format details to the
 * inherited info-object fields. GetAttribute answers attribute-key lookups: each recognised key
 * selects one property and passes it to ToMany, and any other key falls through to the base class,
 * so keys defined there still resolve.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using System;
using System.Collections.Generic;

namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    public class SimpleObjectDTO : InfoObjectDTO
    {
        public int? CheckedOutBy { get; set; }

        public DateTime? CheckedOutDate { get; set; }

        public string? RefFile { get; set; }

        public int Pages { get; set; }

        public string? MD5 { get; set; }

        public string? FormatVersion { get; set; }

        public string? RenditionIdentifier { get; set; }

        public long? Size { get; set; }

        public bool? Protected { get; set; }

        public bool? FastWebview { get; set; }

        /// <summary>
        /// Serialized as the enum member name rather than its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public SimpleObjectFileProperties DeterminedFileProperties { get; set; }

        /// <summary>
        /// Explicitly named fileExtension in JSON.
        /// </summary>
        [JsonProperty("fileExtension")]
        public string? FileExtension { get; set; }


        public override ItemType ItemType => ItemType.SimpleObject;

        /// <summary>
        /// Checked-out state depends only on CheckedOutDate, so a CheckedOutBy value without a date
        /// still reads as not checked out.
        /// </summary>
        public bool IsCheckedOut => CheckedOutDate.HasValue;

        /// <inheritdoc />
        public override IEnumerable<object?> GetAttribute(string key)
        {
            // Keys match case-sensitively; the 3CO key returns the derived IsCheckedOut value
            // rather than a stored field.
            switch (key)
            {
                case "3OB":
                    return ToMany(CheckedOutBy);

                case "3OD":
                    return ToMany(CheckedOutDate);

                case "3RF":
                    return ToMany(RefFile);

                case "3PC":
                    return ToMany(Pages);

                case "3MD":
                    return ToMany(MD5);

                case "3CO":
                    return ToMany(IsCheckedOut);

                case "3FV":
                    return ToMany(FormatVersion);

                case "3RE":
                    return ToMany(RenditionIdentifier);

                case "3SZ":
                    return ToMany(Size);

                case "3PT":
                    return ToMany(Protected);

                case "3FW":
                    return ToMany(FastWebview);

                // This key and 3XT both return the same FileExtension value.
                case "3WT":
                    return ToMany(FileExtension);	// pass FileExtension to determine CommonObjectType

                case "3XT":
                    return ToMany(FileExtension);

                default:
                    return base.GetAttribute(key);
            }
        }
    }
}
