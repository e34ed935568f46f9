/*
 * Describes an attribute type for legacy v1 clients: its key, occurrence limits, default values,
 * validation rules, and the display, editing, picking and search flags. Collection properties are
 * backed by private fields so reads never yield null; the lists are created empty on first access,
 * and Represents falls back to an empty sequence. Represents copies whatever sequence it is given
 * into an array, so later changes to the source sequence are not seen.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    public class AttributeTypeDTO
    {
        private IList<AttributeValidationRuleDTO> _ValidationRules;
        private string[] _represents;
        private IList<object> _DefaultValue;

        public string Key { get; set; }

        public int MinOccurs { get; set; }

        public int MaxOccurs { get; set; }

        /// <summary>
        /// Setting null only clears the field; the next read creates and keeps a new empty list.
        /// </summary>
        public IList<object> DefaultValue { get => _DefaultValue ?? (_DefaultValue = new List<object>()); set => _DefaultValue = value; }

        public string ShortDescription { get; set; }

        public string LongDescription { get; set; }

        /// <summary>
        /// Same lazy pattern as DefaultValue: reading after a null set gives a fresh empty list.
        /// </summary>
        public IList<AttributeValidationRuleDTO> ValidationRules { get => _ValidationRules ?? (_ValidationRules = new List<AttributeValidationRuleDTO>()); set => _ValidationRules = value; }

        public AttributeValueType ValueType { get; set; }

        public AttributeCategory Category { get; set; }

        public bool ShowInOutline { get; set; }

        public bool CanManuallyEdit { get; set; }

        public bool CanPick { get; set; }

        public bool PreferCombo { get; set; }

        public string Group { get; set; }

        public bool ValidateManualEditAgainstDictionary { get; set; }

        public bool CanPickFromCombo { get; set; }

        public bool CanPickFromList { get; set; }

        public string CodeSystem { get; set; }

        public AttributeLevel Level { get; set; }

        public bool IsMultiValue { get; set; }

        public bool IsMandatory { get; set; }

        public bool IsSearchable { get; set; }

        public bool IsReadOnly { get; set; }

        public bool IsHidden { get; set; }

        public string Format { get; set; }

        public string Mask { get; set; }

        public AttributeValueSource SearchParameterValueSource { get; set; }

        /// <summary>
        /// The setter copies the input with ToArray, and a null input reads back as an empty
        /// sequence rather than null.
        /// </summary>
        public IEnumerable<string> Represents { get => _represents ?? Enumerable.Empty<string>(); set => _represents = value?.ToArray(); }

        public string HelpText { get; set; }
    }
}
