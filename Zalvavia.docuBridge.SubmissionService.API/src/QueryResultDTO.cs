/*
 * Holds the results of evaluated expressions, each with an untyped Result, and reads them back by
 * position as an int or an object array.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using NJsonSchema.NewtonsoftJson.Converters;
using Newtonsoft.Json.Linq;

namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    public class QueryResultDTO
    {
        public ExpressionResultDTO[] Results { get; set; }

        /// <summary>
        /// The index goes straight to Results, so an out-of-range index or a null Results array
        /// throws.
        /// </summary>
        public object this[int index] => Results[index].Result;

        public int GetInt(int index)
        {
            var value = this[index];

            // Accepts an int or a long. A JSON number read as a long, such as 7L, returns 7; any
            // other type, including null, throws InvalidCastException.
            return value is int i
                ? i
                : value is long l
                    ? (int)l
                    : throw new InvalidCastException();
        }

        public object[] GetArray(int index)
        {
            var value = this[index];

            // A JArray is converted to object[]. An object[] is returned as is, and so is a
            // string[] through array covariance. Anything else, such as an int[] or null, gives
            // null.
            return value is JArray a
                ? a.ToObject<object[]>()
                : value as object[];
        }
    }

    /// <summary>
    /// The known result shapes are single values, arrays and jagged arrays of int, string and
    /// object.
    /// </summary>
    [KnownType(typeof(int))]
    [KnownType(typeof(string))]
    [KnownType(typeof(int[]))]
    [KnownType(typeof(string[]))]
    [KnownType(typeof(object[]))]
    [KnownType(typeof(int[][]))]
    [KnownType(typeof(string[][]))]
    [KnownType(typeof(object[][]))]
    [JsonConverter(typeof(JsonInheritanceConverter), "discriminator")]
    public class ExpressionResultDTO
    {
        public object Result { get; set; }
    }
}
