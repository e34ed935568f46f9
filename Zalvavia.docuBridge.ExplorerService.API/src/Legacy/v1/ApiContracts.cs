/*
 * Data-transfer types for the legacy v1 explorer API, plus the search-condition model that can be
 * built fluently, written to XML, and parsed back from XML or from a legacy text syntax. JSON
 * requests arrive through ParameterDictionaryDTO, which rewrites numeric and date values after
 * deserialization, and through PropertyUpdateActionDTO subclasses, which are picked by a
 * discriminator property. SearchAttributeCondition keeps its values in one array whose element
 * type must match ValueType, and setting ValueType clears that array, so callers set the type
 * before the values. SearchBuilder and its group and condition classes hold fluent input and turn
 * it into a new SearchCriteria only when ToCriteria is called.
 */
using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;
using Zalvavia.docuBridge;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NJsonSchema.NewtonsoftJson.Converters;
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Converters;
using System.Linq;
using System.Xml.Linq;

namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    /// <summary>
    /// Represents a named sequence restriction with a permission value.
    /// </summary>
    public class NamedSequenceRestrictionDTO
    {
        /// <summary>
        /// This property holds the named sequence restriction id to apply a permission to.
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// This property holds the restriction id of a named sequence restriction.
        /// </summary>
        public string RestrictionId { get; set; }
        /// <summary>
        /// This property holds the actual permission value of a named sequence restriction.
        /// </summary>
        public NodePermission Permission { get; set; }
    }

    /// <summary>
    /// A string-keyed parameter bag whose values are normalised right after JSON deserialization,
    /// so integers become Int32 and dates become UTC DateTime.
    /// </summary>
    public class ParameterDictionaryDTO: Dictionary<string, object>
    {
        public ParameterDictionaryDTO()
        {
        }
            
        /// <summary>
        /// Copies the entries of another dictionary; no value conversion happens here, because
        /// OnDeserialized runs only when a deserializer builds the object.
        /// </summary>
        public ParameterDictionaryDTO(IDictionary<string, object> other) : base(other)
        {
        }

        /// <summary>
        /// Newtonsoft calls this after it has filled the dictionary. Keys are copied with ToArray
        /// first, because assigning this[key] while enumerating the live key collection would
        /// throw.
        /// </summary>
        [System.Runtime.Serialization.OnDeserialized]
        internal void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
        {
            // Convert Int64 to Int32.
            // Newtonsoft JSON deserializes all numeric values to Int64 or Double, but docuBridge
            // cannot handle Int64.
            foreach (var key in Keys.ToArray())
            {
                // JSON arrays stay as JArray; each integer token is turned into an int and every
                // other token through ToObject<object>, giving an object[]. For example [1, "a"]
                // becomes object[] {1, "a"}. The result is no longer a long or a DateTimeOffset,
                // so the checks below leave it alone.
                if (base[key] is JArray array)
                    this[key] = array.Select(t => t.Type == JTokenType.Integer ?
                                    (object)t.ToObject<int>() : t.ToObject<object>()).ToArray();
                // A scalar JSON integer arrives as Int64, so 42 arrives as 42L and is stored as
                // the int 42.
                if (this[key] is long l)
                    this[key] = (int)l;
                // A DateTimeOffset is replaced by its UTC DateTime, so 12:00 at +02:00 is stored
                // as 10:00 with kind Utc.
                if (this[key] is DateTimeOffset offset)
                    this[key] = offset.UtcDateTime;
            }
        }
    }

    /// <summary>
    /// Represents a permission.
    /// </summary>
    public class PermissionDTO
    {
        /// <summary>
        /// This property holds the permission id.
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// This property holds the actual subject's type.
        /// </summary>
        public SubjectType SubjectType { get; set; }
        /// <summary>
        /// This property holds the actual subject's id.
        /// </summary>
        public int SubjectId { get; set; }
        /// <summary>
        /// This property holds the actual permission value.
        /// </summary>
        public Permissions Value { get; set; }
    }
    /// <summary>
    /// Represents a batch update.
    /// </summary>
    public class PropertyUpdateDTO
    {
        /// <summary>
        /// This property holds the actual object ids.
        /// </summary>
        public string[] Ids { get; set; }

        /// <summary>
        /// This property holds the actions to be executed.
        /// </summary>
        public PropertyUpdateActionDTO[] Actions { get; set; }
    }
    /// <summary>
    /// Represents an action used within batch attributes or permissions updates.
    /// </summary>
    [JsonConverter(typeof(JsonInheritanceConverter), "discriminator")]
    [JsonInheritance("SetAttributeActionDTO", typeof(SetAttributeActionDTO))]
    [JsonInheritance("ChangeAttributeActionDTO", typeof(ChangeAttributeActionDTO))]
    [JsonInheritance("SetPermissionActionDTO", typeof(SetPermissionActionDTO))]
    [JsonInheritance("ChangePermissionActionDTO", typeof(ChangePermissionActionDTO))]
    [JsonInheritance("ClearPermissionActionDTO", typeof(ClearPermissionActionDTO))]
    [JsonInheritance("SetACLActionDTO", typeof(SetACLActionDTO))]
    [JsonInheritance("ChangeACLActionDTO", typeof(ChangeACLActionDTO))]
    [System.Runtime.Serialization.KnownType(typeof(SetAttributeActionDTO))]
    [System.Runtime.Serialization.KnownType(typeof(ChangeAttributeActionDTO))]
    [System.Runtime.Serialization.KnownType(typeof(SetPermissionActionDTO))]
    [System.Runtime.Serialization.KnownType(typeof(ChangePermissionActionDTO))]
    [System.Runtime.Serialization.KnownType(typeof(ClearPermissionActionDTO))]
    [System.Runtime.Serialization.KnownType(typeof(SetACLActionDTO))]
    [System.Runtime.Serialization.KnownType(typeof(ChangeACLActionDTO))]
    public abstract class PropertyUpdateActionDTO
    {
        /// <summary>
        /// Concrete actions are read and written through JsonInheritanceConverter, which uses the
        /// "discriminator" JSON property to choose among the seven registered subclasses. The
        /// KnownType attributes list the same seven types for data-contract serializers.
        /// ClearPermissionActionDTO derives directly from this base, so it carries no subject id or
        /// type.
        /// </summary>
        protected PropertyUpdateActionDTO()
        {
        }
    }
    /// <summary>
    /// Represents an action used within batch attribute updates.
    /// </summary>
    public abstract class AttributeUpdateActionDTO: PropertyUpdateActionDTO
    {
        /// <summary>
        /// This property holds the attribute's key.
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// This property holds optional action options.
        /// </summary>
        public AttributeUpdateActionOptionsDTO Options { get; set; }
    }
    /// <summary>
    /// Represents an action to set an attribute value.
    /// </summary>
    public class SetAttributeActionDTO : AttributeUpdateActionDTO
    {
        /// <summary>
        /// This property holds a list of values to be set.
        /// </summary>
        public object[] Value { get; set; }
    }
    /// <summary>
    /// Represents an action to change an attribute's value by adding and/or removing values.
    /// </summary>
    public class ChangeAttributeActionDTO : AttributeUpdateActionDTO
    {
        /// <summary>
        /// This property holds an optional list of values to be added to an existing list.
        /// </summary>
        public object[] AddValue { get; set; }

        /// <summary>
        /// This property holds an optional list of values to be removed from an existing list.
        /// </summary>
        public object[] RemoveValue { get; set; }
    }
    /// <summary>
    /// Represents an action to set an complete permissions ACLs.
    /// </summary>
    public class SetACLActionDTO : PropertyUpdateActionDTO
    {
        /// <summary>
        /// This property holds the ACL ids.
        /// </summary>
        public string[] Ids { get; set; }
    }
    /// <summary>
    /// Represents an action to change complete permissions ACLs.
    /// </summary>
    public class ChangeACLActionDTO : PropertyUpdateActionDTO
    {
        /// <summary>
        /// This property holds the ACL ids to be added.
        /// </summary>
        public string[] AddIds { get; set; }

        /// <summary>
        /// This property holds the ACL ids to be removed.
        /// </summary>
        public string[] RemoveIds { get; set; }
    }
    /// <summary>
    /// Represents an action used within batch permission updates.
    /// </summary>
    public abstract class PermissionUpdateActionDTO : PropertyUpdateActionDTO
    {
        /// <summary>
        /// This property holds the subject's id.
        /// </summary>
        public int SubjectId { get; set; }
        /// <summary>
        /// This property holds the subject's type.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public SubjectType SubjectType { get; set; }
    }
    /// <summary>
    /// Represents an action to set a specific permission.
    /// </summary>
    public class SetPermissionActionDTO : PermissionUpdateActionDTO
    {
        /// <summary>
        /// This property holds the permission rights to be set.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public Permissions Value { get; set; }
    }
    /// <summary>
    /// Represents an action to change a specific permission.
    /// </summary>
    public class ChangePermissionActionDTO : PermissionUpdateActionDTO
    {
        /// <summary>
        /// This property holds the permission rights to be added.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public Permissions AddRights { get; set; }

        /// <summary>
        /// This property holds the permission rights to be removed.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public Permissions RemoveRights { get; set; }
    }

    /// <summary>
    /// Represents an action to clear a specific permission.
    /// </summary>
    public class ClearPermissionActionDTO: PropertyUpdateActionDTO
    {
    }

    /// <summary>
    /// A saved search exposed as an info object; Type 0 marks a root search, and the criteria
    /// string is also exposed through GetAttribute.
    /// </summary>
    public class SearchDTO : InfoObjectDTO
    {
        /// <summary>
        /// This property holds the search type. The search type determines if all objects are returned or
        /// only last versions.
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// This property holds the criteria of a saved search.
        /// </summary>
        public string Criteria { get; set; }

        public override ItemType ItemType
        {
            // Fixed value, so every SearchDTO reports ItemType.Search regardless of its contents.
            get { return ItemType.Search; }
        }

        /// <summary>
        /// This property holds the root search type. For root searches this property returns true.
        /// </summary>
        public bool IsRoot { get { return Type == 0; } }

        /// <summary>
        /// Serves the two search-specific keys itself and forwards every other key to the
        /// InfoObjectDTO lookup.
        /// </summary>
        public override IEnumerable<object> GetAttribute(string key)
        {
            switch (key)
            {
                // "3RT" yields IsRoot, which is derived from Type, so it is never stored
                // separately.
                case "3RT":
                    return ToMany(IsRoot);
                case "3SC":
                    return ToMany(Criteria);
                default:
                    return base.GetAttribute(key);
            }
        }
    }
    /// <summary>
    /// THis class contains the result of a count with grouping. 
    /// </summary>
    public class DVOCountGrouped
    {
        /// <summary>
        /// This property holds a single executive attribute.
        /// </summary>
        public InfoObjectType ObjectType { get; set; }
        /// <summary>
        /// This property holds a value of the grouping attribute value.
        /// </summary>
        public object[] Group { get; set; }
        /// <summary>
        /// This property holds the count of the document objects.
        /// </summary>
        public int DocumentCount { get; set; }
        /// <summary>
        /// This property holds the count of the versions. 
        /// </summary>
        public int VersionCount { get; set; }
        /// <summary>
        /// This property holds the count of other executive objects.
        /// </summary>
        public int ObjectCount { get; set; }
    }
    /// <summary>
    /// Represents a search filter on attribute values.
    /// </summary>
    public class SearchAttributeCondition : SearchCondition
    {
        /// <summary>
        /// Read through ValueType; the setter of ValueType also empties the values.
        /// </summary>
        private SearchValueType _ValueType;

        /// <summary>
        /// Starts as an empty array and SetValues always assigns an array, so _Values is never
        /// null. Value and Values can therefore read it without null checks.
        /// </summary>
        private object[] _Values = new object[0];
        private string _parameterInputMask;

        /// <summary>
        /// This property holds the actual attribute key to search within.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// This property holds the filter operator.
        /// </summary>
        public SearchAttributeConditionOperator Operator { get; set; }

        /// <summary>
        /// Maps Operator to its text token through OperatorTokens; an operator missing from that
        /// table makes the indexer throw KeyNotFoundException.
        /// </summary>
        public string OperatorString
        {
            get { return OperatorTokens[Operator]; }
        }

        /// <summary>
        /// This property holds the type of the filter value(s). This information is mandatory to filter runtime
        /// parameters correctly.
        /// </summary>
        public SearchValueType ValueType
        {
            get { return _ValueType; }
            set
            {
                _ValueType = value;
                // Assigning null runs SetValues with no input, which clears the array. Values
                // stored under the old type could break the rule that every element matches
                // ClrValueType, so the value type must be set before any values.
                Values = null;
            }
        }

        /// <summary>
        /// Single-value view: reading returns the first stored value or null, and writing replaces
        /// all values with one. Writing null leaves the list empty, because SetValues drops nulls.
        /// </summary>
        public object Value
        {
            get { return _Values.Length == 0 ? null : _Values[0]; }
            set { SetValues(new[] {value}); }
        }

        public IEnumerable<object> Values
        {
            get { return _Values; }
            set { SetValues(value); }
        }

        /// <summary>
        /// Clears the stored values first, so when the type check throws, the condition is left
        /// with no values.
        /// </summary>
        private void SetValues(IEnumerable<object> values)
        {
            _Values = new object[] {};
            // Nulls are dropped before conversion, so {null, 5} under Number is stored as {5}.
            var convertedValues = (values ?? Enumerable.Empty<object>()).Where(v => v != null)
                .Select(ConvertValue).ToArray();
            // With no values left, or a value type that has no CLR type (such as CurrentUser,
            // which falls to the default branch of ClrValueType), the list simply stays empty.
            if (convertedValues.Length == 0 || ClrValueType == null)
                return;
            // Types are compared exactly, not by assignability. Under Date a DateTimeOffset is
            // rejected, and under String the int 5 is rejected, raising "Value type mismatch."
            if (convertedValues.All
                (value => value.GetType() == ClrValueType))
                _Values = convertedValues;
            else
                throw new Exception("Value type mismatch.");
        }

        /// <summary>
        /// Only Number and Today values are coerced. Convert.ToInt32 accepts "7" or 7L, rounds
        /// doubles to even (2.5 becomes 2, 3.5 becomes 4), and throws FormatException for text such
        /// as "x".
        /// </summary>
        private object ConvertValue(object value)
        {
            switch (ValueType)
            {
                case SearchValueType.Number:
                case SearchValueType.Today:
                    return Convert.ToInt32(value);
                default:
                    return value;
            }
        }

        /// <summary>
        /// The CLR type every stored value must have; null means the condition keeps no values at
        /// all.
        /// </summary>
        public Type ClrValueType
        {
            get
            {
                switch (ValueType)
                {
                    case SearchValueType.String:
                    case SearchValueType.UserInput:
                        return typeof(string);
                    case SearchValueType.Date:
                        return typeof(DateTime);
                    case SearchValueType.Number:
                    case SearchValueType.Today:
                        return typeof(int);
                    case SearchValueType.Boolean:
                        return typeof(bool);
                    case SearchValueType.TimePeriod:
                        return typeof (string);
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// A user-input condition yields exactly one runtime parameter description, and every other
        /// condition yields none.
        /// </summary>
        public override IEnumerable<SearchParameterType> ParameterTypes
        {
            get
            {
                // For user input the single stored value, if it is a string, is reported as the
                // parameter alias; with no value the alias is null.
                if (ValueType == SearchValueType.UserInput)
                    yield return new SearchParameterType { Key = Key, Operator = Operator, Alias = Value as string, InputMask = _parameterInputMask,IsMandatory=IsMandatory};
            }
        }

        /// <summary>
        /// A single attribute condition is its own only attribute condition.
        /// </summary>
        public override IEnumerable<SearchAttributeCondition> AttributeConditions
        {
            get { yield return this; }
        }

        public string ParameterInputMask
        {
            get { return _parameterInputMask; }
            set { _parameterInputMask = value; }
        }

        public bool IsMandatory { get; set; }

        /// <summary>
        /// Setting ValueType to String also clears the values, so a new condition has an empty key,
        /// Equal, String and no values.
        /// </summary>
        public SearchAttributeCondition()
        {
            Key = string.Empty;
            Operator = SearchAttributeConditionOperator.Equal;
            ValueType = SearchValueType.String;
            Value = null;
        }

        /// <summary>
        /// Matches the key ordinally and ignoring case, so "Name" matches "NAME".
        /// </summary>
        public override bool ContainsAttribute(string key)
        {
            return Key.Equals(key, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Builds one attribute element with key, operator and value type, plus one Value child per
        /// stored value. LINQ to XML skips null content, so the input-mask attribute is written
        /// only when a mask is set, and IsMandatory only when it is true, as "true".
        /// </summary>
        internal override XElement ToXml()
        {
            // Dates are written as "yyyy-MM-dd HH:mm:ss", the first format ParseDate reads back,
            // so a round trip through XML keeps the value to the second. Other values use their
            // ToString text.
            return new XElement(
                SearchCriteria.XNames.Attribute,
                new XAttribute(SearchCriteria.XNames.Key, Key),
                new XAttribute(SearchCriteria.XNames.Operator, Operator),
                new XAttribute(SearchCriteria.XNames.ValueType, ValueType),
                string.IsNullOrEmpty(_parameterInputMask) ? null : new XAttribute(SearchCriteria.XNames.InputMask, _parameterInputMask),
                IsMandatory? new XAttribute(SearchCriteria.XNames.IsMandatory, IsMandatory.ToString().ToLowerInvariant()): null,
                Values.Select(
                    value => new XElement(SearchCriteria.XNames.Value,
                        ValueType == SearchValueType.Date ? DateToString((DateTime) value) : value.ToString())));
        }

        /// <summary>
        /// Rebuilds a condition from XML, reading key, value type, input mask, IsMandatory and
        /// operator before the values. When a required attribute check fails, the method returns
        /// null instead of a partial condition.
        /// </summary>
        internal static SearchCondition ParseXml(XElement element, bool ignoreErrors)
        {
            if (element == null)
                return null;
            var condition = new SearchAttributeCondition();
            if (!SearchCriteria.CheckMandatoryAttributeExists(element, SearchCriteria.XNames.Key, ignoreErrors))
                return null;
            condition.Key = (string)element.Attribute(SearchCriteria.XNames.Key);
            if (!SearchCriteria.CheckMandatoryAttributeExists(element, SearchCriteria.XNames.ValueType, ignoreErrors))
                return null;
            // The value type is assigned before any values, because its setter clears them.
            condition.ValueType = SearchCriteria.ParseOptionalEnumAttribute(element, SearchCriteria.XNames.ValueType,
                SearchValueType.String, ignoreErrors);
            condition._parameterInputMask = (string)element.Attribute(SearchCriteria.XNames.InputMask);
            var isMandatory = false;
            // An IsMandatory attribute that does not parse as a boolean leaves the flag false.
            if (element.Attribute(SearchCriteria.XNames.IsMandatory) != null)
                bool.TryParse(element.Attribute(SearchCriteria.XNames.IsMandatory).Value, out isMandatory);
            condition.IsMandatory = isMandatory;
            if (!SearchCriteria.CheckMandatoryAttributeExists(element, SearchCriteria.XNames.Operator, ignoreErrors))
                return null;
            condition.Operator = SearchCriteria.ParseOptionalEnumAttribute(element, SearchCriteria.XNames.Operator,
                SearchAttributeConditionOperator.Equal, ignoreErrors);
            // A condition with no Value children is returned with an empty value list.
            if (element.Element(SearchCriteria.XNames.Value) == null)
                return condition;
            // Picks one text parser per value type, so each parsed value already has the CLR type
            // that SetValues checks for.
            Func<string, object> parseValue;
            switch (condition.ValueType)
            {
                case SearchValueType.Number:
                case SearchValueType.Today:
                    parseValue = s => Int32.Parse(s);
                    break;
                case SearchValueType.Boolean:
                    parseValue = s => bool.Parse(s);
                    break;
                case SearchValueType.Date:
                    parseValue = s => ParseDate(s);
                    break;
                case SearchValueType.String:
                case SearchValueType.UserInput:
                case SearchValueType.TimePeriod:
                    parseValue = s => s;
                    break;
                // Types without a parser, such as CurrentUser, turn every value into null, and
                // SetValues then drops them all.
                default:
                    parseValue = s => null;
                    break;
            }
            try
            {
                // The Select is lazy; it runs inside SetValues, within this try block. A parse
                // failure or a type mismatch is therefore caught here.
                condition.Values = element.Elements(SearchCriteria.XNames.Value)
                    .Select(e => parseValue(e.Value));
            }
            catch
            {
                // When errors are ignored, the condition is still returned, but with no values,
                // since SetValues cleared them before failing.
                if (!ignoreErrors)
                    throw new Exception(string.Format("Invalid {0} value(s).",
                                                      condition.ValueType));
            }
            return condition;
        }

        /// <summary>
        /// Maps each operator to its text form. ParseLegacy searches it in reverse, but its scanner
        /// only finds runs of '&gt;', '&lt;' and '=', so only the six symbolic tokens can match
        /// there.
        /// </summary>
        public static readonly Dictionary<SearchAttributeConditionOperator, string> OperatorTokens =
            new Dictionary<SearchAttributeConditionOperator, string>
            {
                {SearchAttributeConditionOperator.Equal, "="},
                {SearchAttributeConditionOperator.NotEqual, "<>"},
                {SearchAttributeConditionOperator.Less, "<"},
                {SearchAttributeConditionOperator.LessOrEqual, "<="},
                {SearchAttributeConditionOperator.Greater, ">"},
                {SearchAttributeConditionOperator.GreaterOrEqual, ">="},
                {SearchAttributeConditionOperator.In, "IN"},
                {SearchAttributeConditionOperator.NotIn, "NOT IN"},
                {SearchAttributeConditionOperator.IsEmpty, "IS NULL"}
            };

        private const string _LegacySpecialValuePrefix = "$&)%*";

        /// <summary>
        /// Parses one legacy term made of a key, a symbolic operator and a value, for example
        /// "Size&gt;=10" gives key "Size", operator GreaterOrEqual and Number 10. The value form
        /// picks the type: special-token prefix, quotes for strings, '#' for dates, and otherwise
        /// an integer.
        /// </summary>
        internal static SearchCondition ParseLegacy(string criteria, bool ignoreErrors)
        {
            if (string.IsNullOrEmpty(criteria))
                return null;
            var condition = new SearchAttributeCondition();
            const string operatorChars = "><=";
            // The key ends at the first operator character, so a key can never contain '>', '<' or
            // '='.
            var operatorIndex = criteria.IndexOfAny(operatorChars.ToCharArray());
            if (operatorIndex < 0)
            {
                if (ignoreErrors)
                    return null;
                throw new Exception("Missing operator: " + criteria);
            }
            // A second operator character right after the first forms a two-character operator, so
            // "A<>1" yields "<>" and "A<1" yields "<".
            var operatorLength = criteria.Length > operatorIndex + 1 &&
                                 operatorChars.Contains(criteria[operatorIndex + 1])
                                     ? 2
                                     : 1;
            var operatorString = criteria.Substring(operatorIndex, operatorLength);
            // If the token is unknown and errors are ignored, the operator stays Equal from the
            // constructor.
            if (OperatorTokens.ContainsValue(operatorString))
                condition.Operator = OperatorTokens.First(kv => kv.Value == operatorString).Key;
            else if (!ignoreErrors)
                throw new Exception("Invalid operator string in search attribute condition: " + operatorString);
            condition.Key = criteria.Substring(0, operatorIndex).Trim();
            if (condition.Key == string.Empty)
            {
                if (ignoreErrors)
                    return null;
                throw new Exception("Missing attribute key in search attribute condition: " + criteria);
            }
            // The value begins after the text token of the resolved operator, which is taken from
            // OperatorTokens.
            var valueString = criteria.Substring(operatorIndex + condition.OperatorString.Length).Trim();
            // An empty value or "°" yields a condition with no values and type String.
            if (valueString == string.Empty || valueString == "°")
                return condition;
            // Values starting with the special prefix name a runtime placeholder: Popup becomes
            // UserInput, UserID becomes CurrentUser, and Today becomes Today with an optional day
            // offset.
            if (valueString.StartsWith(_LegacySpecialValuePrefix))
            {
                var specialValue = valueString.Substring(_LegacySpecialValuePrefix.Length);
                if (specialValue.StartsWith("Popup"))
                    condition.ValueType = SearchValueType.UserInput;
                else if (specialValue.StartsWith("UserID"))
                    condition.ValueType = SearchValueType.CurrentUser;
                else if (specialValue.StartsWith("Today"))
                {
                    condition.ValueType = SearchValueType.Today;
                    const string tokenPrefix = "Today";
                    // The text after "Today" is an optional signed offset, so "Today -3" gives -3
                    // and "Today+2" gives 2.
                    var offsetString = specialValue.Substring(tokenPrefix.Length).Trim();
                    if (offsetString.Length > 0)
                    {
                        int dayOffset;
                        if (int.TryParse(offsetString, out dayOffset))
                            condition.Value = dayOffset;
                        else if (!ignoreErrors)
                            throw new Exception("Invalid day offset.");
                    }
                }
                else if (!ignoreErrors)
                    throw new Exception("Unknown special value token: " + specialValue);
                return condition;
            }
            // A quoted value is a string; an empty quoted value "''" leaves the condition without
            // values.
            if (valueString.StartsWith("'") && valueString.EndsWith("'"))
            {
                var stringValue = valueString.Substring(1, valueString.Length - 2);
                if (stringValue != string.Empty)
                {
                    condition.ValueType = SearchValueType.String;
                    // A brace list such as '{a;b}' is split on ';' into several values. The braces
                    // must enclose at least one character, so '{}' stays the plain string "{}".
                    if (stringValue.StartsWith("{") && stringValue.EndsWith("}") &&
                        stringValue.Length > 2)
                    {
                        condition.Values = stringValue.Substring(1, stringValue.Length - 2).Split(';');
                        // A list always becomes a set test: NotEqual turns into NotIn, and every
                        // other operator, including Less or Greater, turns into In.
                        condition.Operator = condition.Operator == SearchAttributeConditionOperator.NotEqual
                                                 ? SearchAttributeConditionOperator.NotIn
                                                 : SearchAttributeConditionOperator.In;
                    }
                    else
                        condition.Value = stringValue;
                }
                return condition;
            }
            // A value wrapped in '#' is a date in one of the two ParseDate formats; "##" leaves
            // the condition without values.
            if (valueString.StartsWith("#") && valueString.EndsWith("#"))
            {
                var dateString = valueString.Substring(1, valueString.Length - 2).Trim();
                if (dateString != string.Empty)
                    try
                    {
                        // The type is set before the value, so the parsed DateTime passes the type
                        // check in SetValues.
                        condition.ValueType = SearchValueType.Date;
                        condition.Value = ParseDate(dateString);
                    }
                    catch
                    {
                        if (!ignoreErrors)
                            throw new Exception("Invalid date value in search attribute condition: " + criteria);
                    }
                return condition;
            }
            // Any other value must be a plain Int32. When parsing fails and errors are ignored,
            // the condition keeps type String and no values.
            int integerValue;
            if (int.TryParse(valueString, out integerValue))
            {
                condition.ValueType = SearchValueType.Number;
                condition.Value = integerValue;
            }
            else if (!ignoreErrors)
                throw new Exception("Invalid integer value in search attribute condition: " + criteria);
            return condition;
        }

        /// <summary>
        /// Tries the full "yyyy-MM-dd HH:mm:ss" format first and then the date-only one, which
        /// gives midnight. It uses the current culture, and the result is marked as UTC without any
        /// conversion.
        /// </summary>
        private static DateTime ParseDate(string dateString)
        {
            DateTime result;
            if (DateTime.TryParseExact(dateString, "yyyy-MM-dd HH:mm:ss", null, System.Globalization.DateTimeStyles.None,
                                       out result))
                return DateTime.SpecifyKind(result, DateTimeKind.Utc);
            if (DateTime.TryParseExact(dateString, "yyyy-MM-dd", null, System.Globalization.DateTimeStyles.None,
                                       out result))
                return DateTime.SpecifyKind(result, DateTimeKind.Utc);
            throw new Exception("Invalid Date Format.");
        }

        /// <summary>
        /// Writes the first format ParseDate accepts, dropping fractions of a second.
        /// </summary>
        private static string DateToString(DateTime date)
        {
            return date.ToString("yyyy-MM-dd HH:mm:ss");
        }
    }
    /// <summary>
    /// Fluent entry point: global options go into Criteria, and attribute conditions go into one
    /// root group. ToCriteria combines both into a new SearchCriteria.
    /// </summary>
    public class SearchBuilder
    {
        /// <summary>
        /// The only group this builder creates; Where and the And and Or calls of the group all add
        /// to it.
        /// </summary>
        private readonly SearchBuilderGroup _rootGroup;

        public SearchCriteria Criteria { get; private set; }

        public SearchBuilder()
            : this(new SearchCriteria())
        {
        }

        public SearchBuilder(SearchCriteria criteria)
        {
            Criteria = criteria;
            _rootGroup = new SearchBuilderGroup(this);
        }

        /// <summary>
        /// Starts a condition on the root group; calling Is, In and the like on it returns the
        /// group, so the chain can go on with And or Or.
        /// </summary>
        public SearchBuilderAttributeCondition Where(string key)
        {
            var condition = new SearchBuilderAttributeCondition(key, _rootGroup);
            _rootGroup.Conditions.Add(condition);
            return condition;
        }

        public SearchBuilder CurrentVersions()
        {
            Criteria.CurrentVersion = true;
            return this;
        }

        public SearchBuilder LastVersions()
        {
            Criteria.LastVersion = true;
            return this;
        }

        public SearchBuilder FirstVersions()
        {
            Criteria.FirstVersion = true;
            return this;
        }

        /// <summary>
        /// Replaces any earlier id list rather than appending to it.
        /// </summary>
        public SearchBuilder DelimitedTo(params string[] ids)
        {
            Criteria.DelimitToIds = ids;
            return this;
        }

        public SearchBuilder WithPrivatePermission()
        {
            Criteria.PermissionType = SearchPermissionType.Private;
            return this;
        }

        public SearchBuilder WithPublicPermission()
        {
            Criteria.PermissionType = SearchPermissionType.Public;
            return this;
        }

        /// <summary>
        /// "Any permission" is stored as SearchPermissionType.System.
        /// </summary>
        public SearchBuilder WithAnyPermission()
        {
            Criteria.PermissionType = SearchPermissionType.System;
            return this;
        }

        public SearchBuilder WithVisibility(SearchObjectVisibility visibility)
        {
            Criteria.ObjectVisibility = visibility;
            return this;
        }

        public SearchBuilder WithAnyVisibility()
        {
            Criteria.ObjectVisibility = SearchObjectVisibility.Any;
            return this;
        }

        public override string ToString()
        {
            return ToCriteria().ToString();
        }

        /// <summary>
        /// Builds a new SearchCriteria from Criteria and attaches a condition tree that is rebuilt
        /// from the current builder state on every call.
        /// </summary>
        public SearchCriteria ToCriteria()
        {
            return new SearchCriteria(Criteria) {Condition = _rootGroup.ForCriteria()};
        }
    }

    /// <summary>
    /// Builder-side condition node that ForCriteria turns into a SearchCondition.
    /// </summary>
    public abstract class SearchBuilderCondition
    {
        internal abstract SearchCondition ForCriteria();
    }

    /// <summary>
    /// Collects conditions joined by one operator and hands ToString and ToCriteria back to the
    /// builder, so the end of a fluent chain can produce the whole criteria.
    /// </summary>
    public class SearchBuilderGroup : SearchBuilderCondition
    {
        private readonly SearchBuilder _searchBuilder;
        private readonly List<SearchBuilderCondition> _conditions = new List<SearchBuilderCondition>();
        /// <summary>
        /// Stays at the enum default until And or Or is first called; a group with one condition
        /// never sets it.
        /// </summary>
        private SearchConditionGroupOperator _operator;
        private bool _isOperatorSet;

        internal SearchBuilderGroup(SearchBuilder searchBuilder)
        {
            _searchBuilder = searchBuilder;
        }

        internal List<SearchBuilderCondition> Conditions
        {
            get { return _conditions; }
        }

        public SearchBuilderAttributeCondition And(string key)
        {
            return SetOp(SearchConditionGroupOperator.And, key);
        }

        public SearchBuilderAttributeCondition Or(string key)
        {
            return SetOp(SearchConditionGroupOperator.Or, key);
        }

        /// <summary>
        /// Fixes the group operator on first use and adds a new condition that shares this group.
        /// </summary>
        private SearchBuilderAttributeCondition SetOp(SearchConditionGroupOperator op, string key)
        {
            // Calling the same operator again is allowed; switching from And to Or or back throws.
            if (_isOperatorSet && _operator != op)
                throw new InvalidOperationException("Mixing Or and And is currently not possible.");
            _operator = op;
            _isOperatorSet = true;
            var condition = new SearchBuilderAttributeCondition(key, this);
            _conditions.Add(condition);
            return condition;
        }

        /// <summary>
        /// Converts every child in insertion order into a SearchConditionGroup that uses the group
        /// operator.
        /// </summary>
        internal override SearchCondition ForCriteria()
        {
            var group = new SearchConditionGroup {Operator = _operator};
            group.Conditions.AddRange(Conditions.Select(c => c.ForCriteria()));
            return group;
        }

        /// <summary>
        /// Prints the whole search from the builder, not just this group.
        /// </summary>
        public override string ToString()
        {
            return _searchBuilder.ToString();
        }

        public SearchCriteria ToCriteria()
        {
            return _searchBuilder.ToCriteria();
        }
    }

    /// <summary>
    /// One builder condition: it keeps the key given to Where or And/Or plus the last value and
    /// operator set on it, and infers the value type from the value.
    /// </summary>
    public class SearchBuilderAttributeCondition : SearchBuilderCondition
    {
        private readonly string _key;

        /// <summary>
        /// Holds either a single value or the array passed to In or NotIn; each later call to Is,
        /// In and the like overwrites it.
        /// </summary>
        private object _value;

        private SearchAttributeConditionOperator _operator;

        internal SearchBuilderAttributeCondition(string key, SearchBuilderGroup g)
        {
            _key = key;
            Group = g;
        }

        internal SearchBuilderGroup Group { get; private set; }

        public SearchBuilderGroup Is(object value)
        {
            return SetValue(value, SearchAttributeConditionOperator.Equal);
        }

        public SearchBuilderGroup Not(object value)
        {
            return SetValue(value, SearchAttributeConditionOperator.NotEqual);
        }

        public SearchBuilderGroup IsLess(object value)
        {
            return SetValue(value, SearchAttributeConditionOperator.Less);
        }

        public SearchBuilderGroup IsLessOrEqual(object value)
        {
            return SetValue(value, SearchAttributeConditionOperator.LessOrEqual);
        }

        public SearchBuilderGroup IsGreater(object value)
        {
            return SetValue(value, SearchAttributeConditionOperator.Greater);
        }

        public SearchBuilderGroup IsGreaterOrEqual(object value)
        {
            return SetValue(value, SearchAttributeConditionOperator.GreaterOrEqual);
        }

        public SearchBuilderGroup In(params object[] values)
        {
            return SetValue(values, SearchAttributeConditionOperator.In);
        }

        /// <summary>
        /// This stores NotIn, with the whole array as its values.
        /// </summary>
        public SearchBuilderGroup NotIn(params object[] values)
        {
            return SetValue(values, SearchAttributeConditionOperator.NotIn);
        }

        /// <summary>
        /// Returns the owning group so the fluent chain can continue with And or Or.
        /// </summary>
        private SearchBuilderGroup SetValue(object value, SearchAttributeConditionOperator op)
        {
            _value = value;
            _operator = op;
            return Group;
        }

        /// <summary>
        /// Converts the stored value into a SearchAttributeCondition. A condition that was never
        /// given a value becomes String with no values and the default operator.
        /// </summary>
        internal override SearchCondition ForCriteria()
        {
            // In the initializer ValueType is assigned before any values, since its setter clears
            // them; the values are set below.
            var condition = new SearchAttributeCondition {Key = _key, ValueType = ValueType, Operator = _operator};
            if (ValueType == SearchValueType.UserInput)
                return condition;
            // A non-string enumerable, such as the array from In(1, 2), becomes several values.
            // OfType skips null elements, and each value is then converted and type-checked by
            // SetValues.
            if (IsEnumerable(_value))
                condition.Values = ((System.Collections.IEnumerable)_value).OfType<object>();
            else
                condition.Value = _value;
            return condition;
        }

        /// <summary>
        /// Strings are enumerable as characters, but they are treated as one value.
        /// </summary>
        private static bool IsEnumerable(object value)
        {
            return !(value is string) && value is System.Collections.IEnumerable;
        }

        /// <summary>
        /// Infers the type from the single value or the first list element. In(1, "2") is Number,
        /// so "2" becomes 2, while In(1, "x") throws FormatException when "x" is converted.
        /// </summary>
        private SearchValueType ValueType
        {
            get
            {
                object firstValue = IsEnumerable(_value)
                    ? ((System.Collections.IEnumerable) _value).OfType<object>().FirstOrDefault()
                    : _value;
                // Passing SearchValueType.UserInput itself as the value, as in
                // Is(SearchValueType.UserInput), marks the condition as a runtime parameter with
                // no stored values.
                if (firstValue is SearchValueType && (SearchValueType)firstValue == SearchValueType.UserInput)
                    return SearchValueType.UserInput;
                if (firstValue is int)
                    return SearchValueType.Number;
                if (firstValue is bool)
                    return SearchValueType.Boolean;
                if (firstValue is DateTime)
                    return SearchValueType.Date;
                // Any other value, including null, is typed as String. A value that
                // is not a string then fails the type check in SetValues.
                return SearchValueType.String;
            }
        }
    }

    /// <summary>
    /// Base of condition nodes; every node reports its runtime parameters and attribute conditions,
    /// answers key lookups and writes itself to XML.
    /// </summary>
    public abstract class SearchCondition
    {
        public abstract IEnumerable<SearchParameterType> ParameterTypes { get; }
        public abstract IEnumerable<SearchAttributeCondition> AttributeConditions { get; }

        public abstract bool ContainsAttribute(string key);

        internal abstract XElement ToXml();

        /// <summary>
        /// Dispatches on the element name to the attribute or group parser; an unknown name yields
        /// null when errors are ignored and throws otherwise.
        /// </summary>
        internal static SearchCondition ParseXml(XElement element, bool ignoreErrors)
        {
            if (element.Name == SearchCriteria.XNames.Attribute)
                return SearchAttributeCondition.ParseXml(element, ignoreErrors);
            if (element.Name == SearchCriteria.XNames.ConditionGroup)
                return SearchConditionGroup.ParseXml(element, ignoreErrors);
            if (ignoreErrors)
                return null;
            throw new Exception("Unknown condition element: " + element.Name);
        }

        /// <summary>
        /// Reads from a stack of legacy terms; an empty stack yields null.
        /// </summary>
        internal static SearchCondition ParseLegacy(Stack<string> terms, bool ignoreErrors)
        {
            if (terms.Count < 1)
                return null;
            // A term starting with "[" is left on the stack for the group parser to take; any
            // other term is popped and parsed as one attribute condition.
            if (!terms.Peek().StartsWith("["))
                return SearchAttributeCondition.ParseLegacy(terms.Pop(), ignoreErrors);
            return SearchConditionGroup.ParseLegacy(terms, ignoreErrors);
        }
    }
}
