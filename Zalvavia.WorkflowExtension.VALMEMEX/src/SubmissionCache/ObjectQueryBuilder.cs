/*
 * Collects SQL filter conditions, sort terms and named parameters for entity type T, then turns
 * them into an ObjectQuery<T>. Property names become column names through QueryHelper. Parameter
 * names carry the current parameter count, so later additions get different names. Conditions are
 * ANDed in the order they were added, and CreateQuery reads the accumulated state without clearing
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zalvavia.Data.ORMapper;

namespace Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache
{
    public class ObjectQueryBuilder<T>
    {
        private readonly List<string> _conditions = new List<string>();

        private readonly List<string> _sortings = new List<string>();

        /// <summary>
        /// Filled by every Add method and by SetRootLevelOrCondition. All entries are passed to the
        /// query, even those whose names do not appear in any condition text.
        /// </summary>
        private readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();

        private readonly QueryHelper _queryHelper;

        /// <summary>
        /// Holds only one condition; calling SetRootLevelOrCondition again replaces the text.
        /// </summary>
        private string _rootLevelOrCondition;

        public ObjectQueryBuilder(QueryHelper queryHelper)
        {
            _queryHelper = queryHelper;
        }

        public void AddCondition(string property, object value, string op = "=")
        {
            var parameterName = GetParameterName(property);
            var (condition, parsedValue) = CreateCondition(property, parameterName, value, op);

            _conditions.Add(condition);
            _parameters.Add(parameterName, parsedValue);
        }

        public void AddInCondition<TParam>(string property, IEnumerable<TParam> values)
        {
            var valuesArray = values.ToArray();

            var condition = new StringBuilder();
            condition.Append(GetFieldName(property)).Append(" IN (");
            for (var i = 0; i < valuesArray.Length; ++i)
            {
                var paramName = $"@p_{property}_{i}_{_parameters.Count}";
                condition.Append(paramName);
                if (i < valuesArray.Length - 1)
                {
                    condition.Append(',');
                }

                _parameters.Add(paramName, valuesArray[i]);
            }
            condition.Append(")");

            _conditions.Add(condition.ToString());
        }


        /// <summary>
        /// Builds the sub-conditions and their parameters without storing them, so the caller can
        /// inspect or merge them before passing them to AddOrConditions. Every name in one call
        /// carries the same count suffix, because _parameters does not change during the loop.
        /// </summary>
        public (List<string> conditions, Dictionary<string, object> parameters) CreateOrConditions<TParam>((string property, TParam value, string op, bool toUpper)[] conditions)
        {
            var subConditions = new List<string>();
            var parameters = new Dictionary<string, object>();

            for (var i = 0; i < conditions.Length; ++i)
            {
                // The index separates names within a group, and the current parameter count separates
                // them from earlier groups on the same property.
                var parameterName = $"@p_{conditions[i].property}_{i}_{_parameters.Count}";
                var (condition, parsedValue) = CreateCondition(conditions[i].property, parameterName, conditions[i].value, conditions[i].op, conditions[i].toUpper);

                subConditions.Add(condition);
                parameters.Add(parameterName, parsedValue);
            }

            return (subConditions, parameters);
        }

        public void AddOrConditions<TParam>(string property, IEnumerable<TParam> values, string op = "=", bool toUpper = false)
        {
            AddOrConditions(values.Select(value => (property, value, op, toUpper)).ToArray());
        }

        public void AddOrConditions<TParam>((string property, TParam value, string op, bool toUpper)[] conditions)
        {
            // An empty set adds nothing, so no empty "()" group reaches the query.
            if (!conditions.Any())
            {
                return;
            }

            var (subConditions, parameters) = CreateOrConditions(conditions);

            AddOrConditions(subConditions, parameters);
        }


        /// <summary>
        /// Parameters are written through the indexer, so a name that already exists is overwritten
        /// instead of throwing as Add does elsewhere. The parentheses keep the group intact when it
        /// is ANDed with others, giving "(A OR B) AND C".
        /// </summary>
        public void AddOrConditions(List<string> conditions, Dictionary<string, object> parameters)
        {
            foreach (var parameter in parameters)
            {
                _parameters[parameter.Key] = parameter.Value;
            }

            _conditions.Add($"({string.Join(" OR ", conditions)})");
        }


        /// <summary>
        /// The parameter is stored now, but the condition text is kept apart until CreateQuery.
        /// </summary>
        public void SetRootLevelOrCondition(string property, object value, string op = "=")
        {
            var parameterName = GetParameterName(property);
            var (condition, parsedValue) = CreateCondition(property, parameterName, value, op);
            _parameters.Add(parameterName, parsedValue);

            _rootLevelOrCondition = condition;
        }

        public void AddRawCondition(string condition, Dictionary<string, object> parameters)
        {
            // Checks all keys before changing anything, so a rejected call leaves the builder
            // untouched. Null parameters are allowed, and then only the condition text is added.
            var duplicateParameterKey = parameters?.Keys.FirstOrDefault(key => _parameters.ContainsKey(key));
            if (duplicateParameterKey != null)
            {
                throw new ArgumentException($"Duplicated parameter key '{duplicateParameterKey}'.");
            }

            _conditions.Add(condition);
            if (parameters == null)
            {
                return;
            }
            foreach (var parameter in parameters)
            {
                _parameters.Add(parameter.Key, parameter.Value);
            }
        }

        public void AddSorting(string property, bool ascending)
        {
            // Sort terms are joined with ", " in the order they were added; for example, "<column>
            // DESC".
            _sortings.Add(GetFieldName(property) + (ascending ? " ASC" : " DESC"));
        }

        public void AddSortingForValueMatch<TValue>(string property, TValue value, bool matchingRowsFirst = true)
        {
            var parameterName = GetParameterName(property);
            // Matching rows get 1 and all others get 2. With no direction, SQL sorts ascending, so
            // matches come first; a NULL column never equals the parameter and falls to ELSE.
            var caseThenValue = matchingRowsFirst ? "1 ELSE 2" : "2 ELSE 1";
            _sortings.Add($"CASE WHEN {GetFieldName(property)} = {parameterName} THEN {caseThenValue} END");
            _parameters.Add(parameterName, value);
        }

        private (string condition, object parsedValue) CreateCondition(string property, string parameterName, object value, string op = "=", bool toUpper = false)
        {
            var fieldName = GetFieldName(property);
            var fieldNameForComparison = toUpper ? $"upper({fieldName})" : fieldName;

            // Only "=" with a string containing * or ? becomes LIKE. "AB*" becomes "AB%", and
            // "A?C" becomes "A_C". toUpper wraps only the column, not the value.
            if (value is string stringValue && op.Equals("=") && stringValue.IndexOfAny("*?".ToCharArray()) >= 0)
            {
                return ($"{fieldNameForComparison} LIKE {parameterName}", stringValue.Replace("*", "%").Replace("?", "_"));
            }

            // A null value with "=" or "!=" becomes IS NULL or IS NOT NULL, and the null is still
            // returned and stored as a parameter. Other operators fall through with a null
            // parameter.
            if (value == null)
            {
                switch (op)
                {
                    case "=":
                        return ($"{fieldNameForComparison} IS NULL", value);
                    case "!=":
                        return ($"{fieldNameForComparison} IS NOT NULL", value);
                }
            }

            return ($"{fieldNameForComparison} {op} {parameterName}", value);
        }

        private string GetFieldName(string propertyName)
        {
            // The lookup key is the type name and the property name, e.g. "Contact.Code" when T is
            // Contact.
            return _queryHelper.GetFieldName($"{typeof(T).Name}.{propertyName}");
        }

        private string GetParameterName(string propertyName)
        {
            // Uses the count before the new parameter is added; with two stored parameters, Code
            // gives @p_Code_2.
            return $"@p_{propertyName}_{_parameters.Count}";
        }

        public ObjectQuery<T> CreateQuery(int pageSize = 0, int pageIndex = 0)
        {
            var subQuery = string.Join(" AND ", _conditions);

            // The root-level condition is combined only when other conditions exist. R with A and
            // B gives "(R) OR (A AND B)".
            if (!string.IsNullOrEmpty(_rootLevelOrCondition) && !string.IsNullOrEmpty(subQuery))
            {
                subQuery = $"({_rootLevelOrCondition}) OR ({subQuery})";
            }

            // A pageSize of zero or less builds an unpaged query, and pageIndex is then ignored.
            var query = pageSize > 0
                ? new ObjectQuery<T>(subQuery, string.Join(", ", _sortings), pageSize, pageIndex)
                : new ObjectQuery<T>(subQuery, string.Join(", ", _sortings));

            foreach (var parameter in _parameters)
            {
                query.AddParameter(parameter.Key, parameter.Value);
            }

            return query;
        }
    }
}
