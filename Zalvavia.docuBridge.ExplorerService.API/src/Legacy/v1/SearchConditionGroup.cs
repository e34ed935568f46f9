using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    /// <summary>
    /// A group of SearchConditions allows to define complex criteria for automatic
    /// object searches.
    /// </summary>
    /// <seealso cref="Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.SearchCondition" />
    public class SearchConditionGroup : SearchCondition
    {
        /// <summary>
        /// Holds all <see cref="SearchCondition"/>s that are logically combined using this instance's
        /// combination <see cref="Operator"/>.
        /// </summary>
        private readonly List<SearchCondition> _Conditions;

        /// <summary>
        /// The logical operator to combine all <see cref="Conditions"/> of this condition group.
        /// Set operator to <see cref="SearchConditionGroupOperator.And"/> for AND condition combining
        /// and <see cref="SearchConditionGroupOperator.Or"/> for OR combining of the results.
        /// </summary>
        public SearchConditionGroupOperator Operator { get; set; }

        /// <summary>
        /// The logical operator to combine all <see cref="Conditions"/> of this condition group
        /// as a string.
        /// </summary>
        public string OperatorString
        {
            // Upper-cases the enum member name with the invariant culture, so And becomes AND
            // regardless of the current culture.
            get { return Operator.ToString().ToUpper(CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// All <see cref="SearchCondition"/>s that are logically combined using this instance's
        /// combination <see cref="Operator"/>.
        /// Callers that want to combine multiple conditions into a group have to add multiple instances
        /// of <see cref="SearchCondition"/> to this collection.
        /// </summary>
        public List<SearchCondition> Conditions
        {
            get { return _Conditions; }
        }

        /// <summary>
        /// All <see cref="SearchParameterType"/>s used by all <see cref="Conditions"/>.
        /// </summary>
        public override IEnumerable<SearchParameterType> ParameterTypes
        {
            get
            {
                // Duplicates across nested conditions are removed with
                // SearchParameterTypeComparer, so the result depends on that comparer's notion of
                // equality rather than on reference identity.
                return Conditions.SelectMany(c => c.ParameterTypes).Distinct(new SearchParameterTypeComparer());
            }
        }

        /// <summary>
        /// All <see cref="SearchAttributeCondition"/>s used by all <see cref="Conditions"/>.
        /// </summary>
        public override IEnumerable<SearchAttributeCondition> AttributeConditions
        {
            get
            {
                // No de-duplication here: an attribute condition that appears in several nested
                // conditions is returned once per occurrence.
                return Conditions.SelectMany(c => c.AttributeConditions);
            }
        }

        /// <summary>
        /// Initializes a new instance of this object, it will have AND combining by default.
        /// </summary>
        public SearchConditionGroup()
        {
            // The list is created once and never replaced, so callers add conditions through
            // Conditions instead of assigning a new list.
            _Conditions = new List<SearchCondition>();
            Operator = SearchConditionGroupOperator.And;
        }

        public override bool ContainsAttribute(string key)
        {
            // Empty groups return false, since Any over no conditions is false.
            return Conditions.Any(c => c.ContainsAttribute(key));
        }

        /// <summary>
        /// Generates an XML representation of this instance as defined by the corresponding XML Schema.
        /// </summary>
        internal override XElement ToXml()
        {
            // The Operator attribute is written with the enum member name as is, not the
            // upper-cased OperatorString.
            return new XElement(SearchCriteria.XNames.ConditionGroup,
                                new XAttribute(SearchCriteria.XNames.Operator, Operator),
                                Conditions.Select(c => c.ToXml()));
        }

        /// <summary>
        /// Creates a new instance of this object from an XML element representing a condition as defined by the corresponding XML Schema.
        /// </summary>
        internal static SearchCondition ParseXml(XElement element, bool ignoreErrors)
        {
            var group = new SearchConditionGroup
            {
                Operator = SearchCriteria.ParseOptionalEnumAttribute(element, SearchCriteria.XNames.Operator, SearchConditionGroupOperator.And, ignoreErrors)
            };

            // Child elements that parse to null are dropped, so a group can shrink to one or no
            // conditions.
            group.Conditions.AddRange(element.Elements().Select(el => SearchCondition.ParseXml(el, ignoreErrors)).Where(condition => condition != null));

            // A group with no usable children collapses to null, and the caller treats it as no
            // condition at all.
            if (group.Conditions.Count == 0)
            {
                return null;
            }
            else if (group.Conditions.Count == 1)
            {
                // A single child is returned on its own, because wrapping one condition in a group
                // does not change its meaning.
                return group.Conditions.Single();
            }
            else
            {
                return group;
            }
        }

        /// <summary>
        /// Creates a new instance of this object from a string representation of a condition.
        /// </summary>
        internal static SearchCondition ParseLegacy(Stack<string> terms, bool ignoreErrors)
        {
            // The popped token is expected to start with one marker character followed by the
            // operator name; for example a token whose name part is "or" parses as Or, since
            // parsing ignores case.
            string token = terms.Pop();

            var conditionGroup = new SearchConditionGroup();

            try
            {
                // Substring(1) throws on an empty token, and that error also ends up as the
                // invalid-operator exception below.
                conditionGroup.Operator = (SearchConditionGroupOperator)Enum.Parse(typeof(SearchConditionGroupOperator), token.Substring(1), true);
            }
            catch
            {
                // This is thrown even when ignoreErrors is true, so a bad operator always stops
                // legacy parsing.
                throw new Exception(string.Format(
                    "Invalid condition group operator. Expected one of {0}.",
                    string.Join(", ", Enum.GetNames(typeof(SearchConditionGroupOperator)).Select(n => "'" + n + "'").ToArray())));
            }

            // Child conditions are consumed until the closing "]" or until the stack runs out;
            // each nested ParseLegacy call pops its own tokens.
            while (terms.Count > 0 && terms.Peek() != "]")
            {
                SearchCondition condition = SearchCondition.ParseLegacy(terms, ignoreErrors);
                if (condition != null)
                {
                    conditionGroup.Conditions.Add(condition);
                }
            }

            // A missing "]" is only reported when errors are not ignored; otherwise the group
            // built so far is kept.
            if (terms.Count > 0) { terms.Pop(); } // remove "]"
            else if (!ignoreErrors) { throw new Exception("Missing closing ']' for condition group."); }

            // Collapses like ParseXml: no children gives null, and a single child is returned
            // unwrapped.
            if (conditionGroup.Conditions.Count == 0)
            {
                return null;
            }
            else if (conditionGroup.Conditions.Count == 1)
            {
                return conditionGroup.Conditions.Single();
            }
            else
            {
                return conditionGroup;
            }
        }
    }
}
