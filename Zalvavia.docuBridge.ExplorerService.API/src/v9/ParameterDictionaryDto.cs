using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Linq;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9
{
    public partial class ParameterDictionaryDto : Dictionary<string, object>
    {
        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            // copy the keys first; reassigning values while enumerating Keys can throw on some
            // runtimes.
            var keys = Keys.ToArray();
            // e.g. the array [1, "a"] becomes object[] { 1, "a" } with 1 as int.
            foreach(var key in keys)
            {
                // this fix is needed because the NJsonSchema code generation doesn't keep the type of the dictionary's value type,
                // but substitutes them by Newtonsoft.Json.Linq.JToken
                if (this[key] is JArray arr)
                    this[key] = arr.Select(t => t.Type == JTokenType.Integer ? ToIntIfFits(t.ToObject<long>()) : t.ToObject<object>()).ToArray();
                // values outside the int range stay long instead of wrapping.
                if (this[key] is long l) // same as above - can only receive integer of type "long"
                    this[key] = ToIntIfFits(l);
            }

        }

        private static object ToIntIfFits(long value)
        {
            return value >= int.MinValue && value <= int.MaxValue ? (object) (int) value : value;
        }
    }
}
