/*
 * Carries one attribute as a key with a list of untyped values for legacy v1 serialization.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    /// <summary>
    /// Lets a data contract serializer accept DateTimeOffset values inside the untyped value list.
    /// </summary>
    [KnownType(typeof(DateTimeOffset))]
    [DebuggerDisplay("{" + nameof(Key) + "} -> {" + nameof(Value) + ".Count!=0 ? " + nameof(Value) + "[0] : string.Empty}")]
    public class AttributeDTO
    {
        private IList<object> _Value;

        public string Key { get; set; }
        /// <summary>
        /// The getter never returns null: a missing or null list is replaced by a new empty one on
        /// first read.
        /// </summary>
        public IList<object> Value { get => _Value ?? (_Value = new List<object>()); set => _Value = value; }
    }
}
