using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
	/// <summary>
	/// Describes a complete object search criteria and covers search conditions,
	/// searched object types and the kind of access rights required to see objects.
	/// </summary>
	public class SearchCriteria
	{
		/// <summary>
		/// Names of XML named used in XML representation of <see cref="SearchCriteria"/> instances.
		/// </summary>
		[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
		public static class XNames
		{
			/// <summary>
			/// Name of root criteria XML node.
			/// </summary>
			public static readonly XName Criteria = "SearchCriteria";

			/// <summary>
			/// Name of the "criteria currently visible" flag.
			/// </summary>
			public static readonly XName CurrentVersion = "CurrentVersion";

			/// <summary>
			/// Name of the "last version" flag.
			/// </summary>
			public static readonly XName LastVersion = "LastVersion";

			/// <summary>
			/// Name of the "first version" flag.
			/// </summary>
			public static readonly XName FirstVersion = "FirstVersion";

			/// <summary>
			/// Name of the "current object" flag.
			/// </summary>
			public static readonly XName CurrentObject = "CurrentObject";

			/// <summary>
			/// Name of the element specifying the type of object permission that has to be
			/// granted by the user to see an object.
			/// </summary>
			public static readonly XName PermissionType = "PermissionType";

			/// <summary>
			/// Name of the element specifying the searched object types.
			/// </summary>
			public static readonly XName ObjectTypes = "ObjectTypes";

			/// <summary>
			/// Name of the element specifying the object visibility.
			/// </summary>
			public static readonly XName ObjectVisibility = "ObjectVisibility";

			/// <summary>
			/// Name of condition element.
			/// </summary>
			public static readonly XName Condition = "Condition";

			/// <summary>
			/// Name of the "min executable parameters" attribute.
			/// </summary>
			public static readonly XName MinExecParams = "MinExecParams";

			/// <summary>
			/// Name of the "execute on find button" attribute.
			/// </summary>
			public static readonly XName ExecuteOnFindButton = "ExecuteOnFindButton";

			/// <summary>
			/// Name of the element holding all search levels.
			/// </summary>
			public static readonly XName Levels = "Levels";

			/// <summary>
			/// Name of the element representing one search level.
			/// </summary>
			public static readonly XName Level = "Level";

			/// <summary>
			/// Name of the "min executable levels" attribute.
			/// </summary>
			public static readonly XName MinExecLevel = "MinExecLevel";

			/// <summary>
			/// Name of the "key" attribute.
			/// </summary>
			public static readonly XName Key = "Key";

			/// <summary>
			/// Name of the full text pattern element.
			/// </summary>
			public static readonly XName FullTextPattern = "FullTextPattern";

			/// <summary>
			/// Name of container node that holds several <see cref="Id"/> elements to specify
			/// the <see cref="SearchCondition"/>'s <see cref="DelimitToIds"/> property.
			/// </summary>
			public static readonly XName DelimitToIds = "DelimitToIds";

			/// <summary>
			/// Name of simple id element of <see cref="DelimitToIds"/>.
			/// </summary>
			public static readonly XName Id = "Id";

			/// <summary>
			/// Name of the "defined value list" attribute.
			/// </summary>
			public static readonly XName DefValueList = "DefValueList";

			/// <summary>
			/// Name of the "attribute identifier" node.
			/// </summary>
			public static readonly XName Attribute = "Attribute";

			/// <summary>
			/// Name of the "condition group" element.
			/// </summary>
			public static readonly XName ConditionGroup = "ConditionGroup";

			/// <summary>
			/// Name of the "operator" attribute.
			/// </summary>
			public static readonly XName Operator = "Operator";

			/// <summary>
			/// Name of the "value type" attribute.
			/// </summary>
			public static readonly XName ValueType = "ValueType";

			/// <summary>
			/// Name of the value element.
			/// </summary>
			public static readonly XName Value = "Value";

			/// <summary>
			/// Name of the column layout id element.
			/// </summary>
			public static readonly XName ColumnLayoutId = "ColumnLayoutId";

			/// <summary>
			/// Name of the input mask element.
			/// </summary>
			public static readonly XName InputMask = "InputMask";

			/// <summary>
			/// Name of the result grouping attribute.
			/// </summary>
			public static readonly XName ResultGroupingBy = "GroupBy";

			/// <summary>
			/// Name of the counting element.
			/// </summary>
			public static readonly XName Counting = "Counting";

			/// <summary>
			/// Name of the counting attribute.
			/// </summary>
			public static readonly XName CountingEnabled = "Enabled";

			/// <summary>
			/// Name of the "is mandatory" attribute.
			/// </summary>
			public static readonly XName IsMandatory = "IsMandatory";
		}

		/// <summary>
		/// Default <see cref="ObjectVisibility"/> for new instances of <see cref="SearchCriteria"/>.
		/// </summary>
		public static readonly SearchObjectVisibility DefaultObjectVisibility;
        /// <summary>
        /// At most one of these three version flags is true at a time; each setter clears the other
        /// two when it is set to true.
        /// </summary>
        private bool _currentVersion;
        private bool _firstVersion;
        private bool _lastVersion;

        /// <summary>
        /// Gets or sets whether only object versions matching this instance's criteria that are
        /// the are currently visible should be returned.
        /// </summary>
        public bool CurrentVersion
        {
            get => _currentVersion;
            set
            {
                _currentVersion = value;

                if (!value)
                {
                    return;
                }

                // Setting false leaves the other flags as they are; only a true value clears the
                // others.
                _firstVersion = _lastVersion = false;
            }
        }

        /// <summary>
        /// Gets or sets whether only object versions matching this instance's criteria that are
        /// the very first version created of the matching objects.
        /// </summary>
        public bool FirstVersion
        {
            get => _firstVersion;
            set
            {
                _firstVersion = value;

                if (!value)
                {
                    return;
                }

                _currentVersion = _lastVersion = false;
            }
        }

        /// <summary>
        /// Gets or sets whether to search only the last version of matching objects.
        /// </summary>
        public bool LastVersion
        {
            get => _lastVersion;
            set
            {
                _lastVersion = value;

                if (!value)
                {
                    return;
                }

                _currentVersion = _firstVersion = false;
            }
        }


        /// <summary>
        /// Gets or sets whether to search only the current object (without versions) of
        /// matching objects.
        /// </summary>
        public bool CurrentObject { get; set; }

		/// <summary>
		/// Type of permission that is required to be granted to the user.
		/// Defaults to <see cref="SearchPermissionType.Default"/>.
		/// </summary>
		public SearchPermissionType PermissionType { get; set; }

		/// <summary>
		/// Object types to search
		/// Defaults to <see cref="SearchObjectType.Default"/>.
		/// </summary>
		public SearchObjectType ObjectTypes { get; set; }

		/// <summary>
		/// Object visibilities to search.
		/// Defaults to <see cref="DefaultObjectVisibility"/>.
		/// </summary>
		public SearchObjectVisibility ObjectVisibility { get; set; } = DefaultObjectVisibility;

		/// <summary>
		/// Condition structure
		/// </summary>
		public SearchCondition Condition { get; set; }

		/// <summary>
		/// Gets or sets the pattern all matching objects have to match using full text search.
		/// </summary>
		public string FullTextPattern { get; set; }

		/// <summary>
		/// Gets all parameter types used by all conditions.
		/// </summary>
		public IEnumerable<SearchParameterType> ParameterTypes
		{
			get
			{
				// Parameters whose key matches a level key are left out, because levels supply
				// those values themselves.
				return Condition == null
					? Enumerable.Empty<SearchParameterType>()
					: Condition.ParameterTypes
						.Where(pt => Levels.All(level => level.Key != pt.Key))
						.Distinct(new SearchParameterTypeComparer());
			}
		}

		/// <summary>
		/// All <see cref="SearchAttributeCondition"/>s used by all <c>Conditions</c>.
		/// </summary>
		public IEnumerable<SearchAttributeCondition> AttributeConditions
		{
			get
			{
				return Condition == null
					? Enumerable.Empty<SearchAttributeCondition>()
					: Condition.AttributeConditions;
			}
		}

		/// <summary>
		/// Minimum number of mandatory parameters that have to be provided
		/// when calling find services or creating dynamic search configurations.
		/// </summary>
		public int MinParamsToExecute { get; set; }

		/// <summary>
		/// True to execute a search only when find button is pressed.
		/// </summary>
		public bool ExecuteOnFindButton { get; set; }

		private SearchLevel[] _Levels = new SearchLevel[] { };

		/// <summary>
		/// Gets or sets the levels the search is using.
		/// </summary>
		public IEnumerable<SearchLevel> Levels
		{
			// The setter never stores null, but the null check keeps the getter returning an empty
			// sequence even so.
			get => _Levels ?? new SearchLevel[] { };
            // Copies to an array, so a lazy query passed in is evaluated once, at assignment.
            set => _Levels = value != null ? value.ToArray() : new SearchLevel[] { };
        }

		/// <summary>
		/// Minimum number of mandatory levels that have to be provided
		/// when calling find services or creating dynamic search configurations.
		/// </summary>
		public int MinLevelToExecute { get; set; }

		private string[] _DelimitToIds = new string[] { };

		/// <summary>
		/// Returns true if matching objects must be attached to any of these ids.
		/// All ids in the delimit list describe the root ids of a specific object hierarchy.
		/// Only matching objects that have a root id included in this delimit list are returned.
		/// </summary>
		public IEnumerable<string> DelimitToIds
		{
			get => _DelimitToIds ?? new string[] { };
            // The sequence is copied to an array here, for the same reason as Levels.
            set => _DelimitToIds = value != null ? value.ToArray() : new string[] { };
        }

		/// <summary>
		/// Gets or sets the string representation of this instance.
		/// </summary>
		public string CriteriaString
		{
			get => ToString();
            // Setting parses with ignoreErrors true, so malformed text produces partly or fully
            // reset criteria instead of an exception.
            set => ParseCriteria(value, true);
        }

		/// <summary>
		/// Gets or sets the layout of columns for search results.
		/// </summary>
		public string ColumnLayoutId { get; set; }

        public string ResultGrouping { get; set; }

        public bool IsCountingEnabled { get; set; }

        public SearchCondition CountingCondition { get; set; }

        /// <summary>
        /// Returns this same instance when there is no counting condition, so callers must not
        /// modify the result expecting a copy.
        /// </summary>
        public SearchCriteria ToCountCriteria()
        {
            if (CountingCondition == null)
            {
                return this;
            }

            // The copy is made by a round trip through CriteriaString. CountingCondition is
            // cleared so the counting condition is not applied a second time.
            var countCriteria = new SearchCriteria(this)
            {
                CountingCondition = null
            };

            if (this.Condition == null)
            {
                countCriteria.Condition = CountingCondition;
            }
            else
            {
                // Counting narrows the normal search: the result matches both the main condition
                // and the counting condition.
                var conditions = new SearchConditionGroup()
                {
                    Operator = SearchConditionGroupOperator.And
                };

                conditions.Conditions.Add(this.Condition);
                conditions.Conditions.Add(CountingCondition);

                countCriteria.Condition = conditions;
            }

            return countCriteria;
        }

        /// <summary>
        /// Initializes a new instance of this object.
        /// </summary>
        public SearchCriteria()
		{
			Reset();
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		public SearchCriteria(SearchCriteria other)
			: this()
		{
			// The copy round-trips through the string form, so state that ToString does not write
			// is not carried over. One example is a CountingCondition without attribute
			// conditions.
			ParseCriteria(other.CriteriaString, false);
		}

		/// <summary>
		/// Resets all properties to their default values.
		/// </summary>
		public void Reset()
		{
            // Each version flag is set to false explicitly. ObjectVisibility is not reset.
            CurrentVersion = false;
            FirstVersion = false;
            LastVersion = false;
            CurrentObject = false;
			PermissionType = SearchPermissionType.Default;
			ObjectTypes = SearchObjectType.Default;
			Condition = null;
			// The default of 1 matches the default used when MinExecParams is missing from XML.
			MinParamsToExecute = 1;
			Levels = null;
			MinLevelToExecute = 0;
			ExecuteOnFindButton = false;
			FullTextPattern = null;
			DelimitToIds = null;
			ColumnLayoutId = null;
			ResultGrouping = null;
			IsCountingEnabled = false;
			CountingCondition = null;
		}

		/// <summary>
		/// Generates XML type out representation of this instance.
		/// </summary>
		public override string ToString()
		{
            XElement root = new XElement(XNames.Criteria);

            // Only one version attribute is written, in order of priority. This mirrors the
            // setters, which keep at most one flag true.
            if (CurrentVersion)
			{
                root.Add(new XAttribute(XNames.CurrentVersion, true));
			}
            else if (FirstVersion)
            {
                root.Add(new XAttribute(XNames.FirstVersion, true));
            }
            else if (LastVersion)
            {
                root.Add(new XAttribute(XNames.LastVersion, true));
            }

            if (CurrentObject)
            {
                root.Add(new XAttribute(XNames.CurrentObject, true));
            }

            // Values equal to their defaults are left out, so the XML stays minimal and the parser
            // falls back to the same defaults.
            if (PermissionType != SearchPermissionType.Default)
			{
                root.Add(new XAttribute(XNames.PermissionType, PermissionType));
			}

			if (ObjectTypes != SearchObjectType.Default)
			{
                root.Add(new XAttribute(XNames.ObjectTypes, ObjectTypes));
			}

			if (ObjectVisibility != DefaultObjectVisibility)
			{
                root.Add(new XAttribute(XNames.ObjectVisibility, ObjectVisibility));
			}

			if (Condition != null)
			{
                // MinParamsToExecute and ExecuteOnFindButton are written only together with a
                // condition, so without a condition they are lost in a round trip.
                root.Add(new XElement(XNames.Condition,
											new XAttribute(XNames.MinExecParams, MinParamsToExecute),
											new XAttribute(XNames.ExecuteOnFindButton, ExecuteOnFindButton),
											Condition.ToXml()));
			}

			if (FullTextPattern != null)
			{
                root.Add(new XElement(XNames.FullTextPattern, FullTextPattern));
			}

			if (Levels.Any())
			{
                root.Add(new XElement(XNames.Levels,
											new XAttribute(XNames.MinExecLevel, MinLevelToExecute),
											Levels.Select(level => level.ToXml())));
			}

			if (DelimitToIds.Any())
			{
                root.Add(new XElement(XNames.DelimitToIds, DelimitToIds.Select(id => new XElement(XNames.Id, id))));
			}

			if (!string.IsNullOrEmpty(ColumnLayoutId))
			{
                root.Add(new XElement(XNames.ColumnLayoutId, ColumnLayoutId));
			}

			if (!string.IsNullOrEmpty(ResultGrouping))
			{
                root.Add(new XElement(XNames.ResultGroupingBy, ResultGrouping));
			}

            // A Counting element is written when counting is enabled or when the counting
            // condition has attribute conditions. A counting condition without attribute
            // conditions is not serialized.
            if (IsCountingEnabled || (CountingCondition != null && CountingCondition.AttributeConditions.Any()))
			{
				// Written in lower case to give "true" or "false"; bool.TryParse reads it back
				// regardless of case.
				XElement countingElement = new XElement(XNames.Counting, new XAttribute(XNames.CountingEnabled, IsCountingEnabled.ToString().ToLowerInvariant()));
				if (CountingCondition != null && CountingCondition.AttributeConditions.Any())
				{
					countingElement.Add(new XElement(XNames.Condition, CountingCondition.ToXml()));
				}
                root.Add(countingElement);
			}

			return root.ToString();
		}

		/// <summary>
		/// Creates a new instance of this object from its string representation (format defined by <see cref="ToString"/>).
		/// </summary>
		public static SearchCriteria Parse(string criteriaString)
		{
			return Parse(criteriaString, false);
		}

		/// <summary>
		/// Creates a new instance of this object from its string representation (format defined by <see cref="ToString"/>).
		/// </summary>
		public static SearchCriteria Parse(string criteriaString, bool ignoreErrors)
		{
			SearchCriteria searchCriteria = new SearchCriteria();
			searchCriteria.ParseCriteria(criteriaString, ignoreErrors);
			return searchCriteria;
        }

        public static bool IsLegacyCriteriaString(string criteriaString)
        {
            if (string.IsNullOrEmpty(criteriaString))
            {
                return false;
            }

            // This is exactly the negation of the XML test in ParseCriteria, so each non-empty
            // string goes to exactly one parser.
            return !criteriaString.TrimStart().StartsWith("<") || !criteriaString.TrimEnd().EndsWith(">");
        }

        /// <summary>
        /// Initializes this object from its string representation.
        /// </summary>
        private void ParseCriteria(string criteriaString, bool ignoreErrors)
		{
			// Reset runs first, so parsing replaces all state instead of merging into it, even
			// when the input is empty.
			Reset();

			if (string.IsNullOrEmpty(criteriaString)) { return; }

			if (criteriaString.TrimStart().StartsWith("<") && criteriaString.TrimEnd().EndsWith(">"))
			{
				ParseXmlCriteria(criteriaString, ignoreErrors);
			}
			else
			{
				ParseLegacyCriteria(criteriaString, ignoreErrors);
			}
		}

		/// <summary>
		/// Initializes this object from its XML string representation.
		/// </summary>
		private void ParseXmlCriteria(string criteriaString, bool ignoreErrors)
		{
            XDocument document;
            XElement root;
            try
            {
                document = XDocument.Parse(criteriaString);
            }
            catch (Exception e)
			{
				// With ignoreErrors, unparsable XML leaves the criteria in their reset state.
				if (ignoreErrors) { return; }
				throw new Exception("Error parsing XML criteria into DOM.", e);
			}

            root = document.Root;
            // A wrong root name is tolerated when ignoreErrors is true, and parsing continues from
            // that root.
            if (root.Name != XNames.Criteria && !ignoreErrors) { throw new Exception(string.Format("Wrong root element name '{0}' (Expected '{1}').", root.Name, XNames.Criteria)); }

            // The version flags are applied in order and each true value clears the others. If
            // several are true in the XML, the last one read wins.
            CurrentVersion = ParseOptionalBoolAttribute(root, XNames.CurrentVersion, CurrentVersion, ignoreErrors);
            FirstVersion = ParseOptionalBoolAttribute(root, XNames.FirstVersion, FirstVersion, ignoreErrors);
            LastVersion = ParseOptionalBoolAttribute(root, XNames.LastVersion, LastVersion, ignoreErrors);
            CurrentObject = ParseOptionalBoolAttribute(root, XNames.CurrentObject, CurrentObject, ignoreErrors);

            PermissionType = ParseOptionalEnumAttribute(root, XNames.PermissionType, PermissionType, ignoreErrors);
            ObjectTypes = ParseOptionalEnumAttribute(root, XNames.ObjectTypes, ObjectTypes, ignoreErrors);
			// The fallback is DefaultObjectVisibility, not the current value, because Reset does
			// not restore ObjectVisibility.
			ObjectVisibility = ParseOptionalEnumAttribute(root, XNames.ObjectVisibility, DefaultObjectVisibility, ignoreErrors);

            if (root.Element(XNames.Condition) != null)
			{
                // Only the first child element is used as the condition. Several top-level
                // conditions must be wrapped in a ConditionGroup.
                Condition = SearchCondition.ParseXml(root.Element(XNames.Condition).Elements().FirstOrDefault(), ignoreErrors);
                MinParamsToExecute = ParseOptionalIntAttribute(root.Element(XNames.Condition), XNames.MinExecParams, 1, ignoreErrors);
                ExecuteOnFindButton = ParseOptionalBoolAttribute(root.Element(XNames.Condition), XNames.ExecuteOnFindButton, false, ignoreErrors);
			}

            if (root.Element(XNames.FullTextPattern) != null)
            {
                FullTextPattern = root.Element(XNames.FullTextPattern).Value;
            }

            if (root.Element(XNames.Levels) != null)
            {
                // This lazy query is turned into an array by the Levels setter, so each element is
                // parsed only once.
                Levels = root.Element(XNames.Levels).Elements(XNames.Level)
					.Select(el => SearchLevel.ParseXml(el, ignoreErrors))
					.Where(level => level != null);
                // If MinExecLevel is missing, it defaults to the number of levels read. For
                // example, three valid levels give 3, so all levels become required.
                MinLevelToExecute = ParseOptionalIntAttribute(
                    root.Element(XNames.Levels),
                    XNames.MinExecLevel,
                    Levels.Count(),
                    ignoreErrors);
            }

            if (root.Element(XNames.DelimitToIds) != null)
            {
                DelimitToIds = root.Element(XNames.DelimitToIds).Elements(XNames.Id).Select(el => el.Value);
            }

            if (root.Element(XNames.ColumnLayoutId) != null)
            {
                ColumnLayoutId = root.Element(XNames.ColumnLayoutId).Value;
            }

            if (root.Element(XNames.ResultGroupingBy) != null)
            {
                ResultGrouping = root.Element(XNames.ResultGroupingBy).Value;
            }

            var countingElement = root.Element(XNames.Counting);
            if (countingElement != null)
            {
                // Attribute(...).Value throws when the Enabled attribute is missing. An unparsable
                // value leaves IsCountingEnabled unchanged.
                if (bool.TryParse(countingElement.Attribute(XNames.CountingEnabled).Value, out var value))
                {
                    IsCountingEnabled = value;
                }

                if (countingElement.Element(XNames.Condition) != null)
                {
                    CountingCondition = SearchCondition.ParseXml(countingElement.Element(XNames.Condition).Elements().FirstOrDefault(), ignoreErrors);
                }
            }
            else
            {
                IsCountingEnabled = false;
            }
        }

        /// <summary>
        /// Checks whether the given attribute exists on the element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <param name="ignoreErrors">if set to <c>true</c>, do not throw any exceptions in case of an error.</param>
        /// <returns>True if the attribute exists; false if it is missing and <paramref name="ignoreErrors"/> is true.</returns>
        /// <exception cref="T:System.Exception">Thrown if the attribute is missing and ignoreErrors is false.</exception>
        public static bool CheckMandatoryAttributeExists(XElement element, XName attributeName, bool ignoreErrors)
        {
            if (element.Attribute(attributeName) != null)
            {
                return true;
            }
            if (ignoreErrors) { return false; }

            throw new Exception($"Missing attribute '{attributeName}' of element '{element.Name}'.");
        }

        /// <summary>
        /// Returns defaultValue for a null element, a missing attribute, or an unparsable value
        /// when ignoreErrors is true. Otherwise an unparsable value throws.
        /// </summary>
        public static int ParseOptionalIntAttribute(XElement element, XName attributeName, int defaultValue, bool ignoreErrors)
        {
            if (element == null)
            {
                return defaultValue;
            }

            if (element.Attribute(attributeName) == null)
            {
                return defaultValue;
            }

            if (int.TryParse((string)element.Attribute(attributeName), out var value))
            {
                return value;
            }
            if (ignoreErrors) { return defaultValue; }

            throw new Exception($"Invalid value '{(string)element.Attribute(attributeName)}' for attribute '{attributeName}' of element '{element.Name}'. Expected integer.");
        }

        public static bool ParseOptionalBoolAttribute(XElement element, XName attributeName, bool defaultValue, bool ignoreErrors)
        {
            if (element == null)
            {
                return defaultValue;
            }

            if (element.Attribute(attributeName) == null)
            {
                return defaultValue;
            }

            if (bool.TryParse((string)element.Attribute(attributeName), out var value))
            {
                return value;
            }
            if (ignoreErrors) { return defaultValue; }

            throw new Exception($"Invalid value '{(string)element.Attribute(attributeName)}' for attribute '{attributeName}' of element '{element.Name}'. Expected 'true' or 'false'.");
        }

        public static T ParseOptionalEnumAttribute<T>(XElement element, XName attributeName, T defaultValue, bool ignoreErrors)
		{
            if (element == null)
            {
                return defaultValue;
            }

            if (element.Attribute(attributeName) == null)
            {
                return defaultValue;
            }

            try
            {
                // Enum.Parse is case-sensitive here and also accepts numeric strings and
                // comma-separated flag names.
                return (T)Enum.Parse(typeof(T), (string)element.Attribute(attributeName));
            }catch
            {
				if (ignoreErrors) { return defaultValue; }
				throw new Exception(string.Format("Invalid value '{0}' for attribute '{1}' of element '{2}'. Expected one of {3}.",
                    (string)element.Attribute(attributeName), attributeName, element.Name,
                    string.Join(", ", Enum.GetNames(typeof(T)).Select(n => "'" + n + "'").ToArray())));
			}
		}

		private void ParseLegacyCriteria(string criteriaString, bool ignoreErrors)
		{
			// The legacy format has one token per line. Lines are trimmed and empty lines dropped,
			// so "\r\n" line endings also work.
			string[] tokens = criteriaString.Split('\n').Select(t => t.Trim()).Where(t => !string.IsNullOrEmpty(t)).ToArray();

			var _ObjectTypeTokens =
				new Dictionary<string, SearchObjectType>()
				{
					{ "O", SearchObjectType.SimpleObject },
					{ "F", SearchObjectType.AnySubmission },
					{ "F2", SearchObjectType.Submission },
					{ "F102", SearchObjectType.SubmissionTemplate },
					{ "S", SearchObjectType.RootSearch | SearchObjectType.Search },
					{ "S0", SearchObjectType.RootSearch },
					{ "S1", SearchObjectType.Search }
				};

			int i = 0;
			for (; i < tokens.Length; ++i)
			{
				// A token starting with CURRENT sets both flags; the more specific prefixes then
				// clear one of them. Setting CurrentVersion true also clears FirstVersion and
				// LastVersion.
				if (tokens[i].StartsWith("CURRENT"))
				{
                    CurrentVersion = true;
                    CurrentObject = true;
                    if (tokens[i].StartsWith("CURRENT_VERSION")) { CurrentObject = false; }
                    if (tokens[i].StartsWith("CURRENT_OBJECT")) { CurrentVersion = false; }
                }
				else if (Enum.GetNames(typeof(SearchPermissionType)).Select(pt => pt.ToUpper(CultureInfo.InvariantCulture)).Contains(tokens[i]))
				{
					PermissionType = (SearchPermissionType)Enum.Parse(typeof(SearchPermissionType), tokens[i], true);
				}
				else if (tokens[i].StartsWith("T:"))
				{
					// Unknown codes map to the enum default through FirstOrDefault, so they add
					// nothing to the OR. For example, "T:O,F2" gives SimpleObject | Submission.
					ObjectTypes = tokens[i].Substring(2).Split(',').Select(
						code => _ObjectTypeTokens.Where(kv => kv.Key.Equals(code)).Select(kv => kv.Value).FirstOrDefault()
					).Aggregate((s, c) => s | c);
				}
				else
				{
					// Header tokens end at the first token that is not a header; everything from
					// there on is the condition.
					break;
				}
			}

			if (i < tokens.Length)
			{
				// The remaining tokens are reversed onto a stack, so Pop returns them in their
				// original order.
				Condition = SearchCondition.ParseLegacy(new Stack<string>(tokens.Skip(i).Reverse()), ignoreErrors);
			}
		}

		/// <summary>
		/// Starts an condition build for a search searching the given object types.
		/// </summary>
		public static SearchBuilder For(SearchObjectType types)
		{
			return new SearchBuilder() { Criteria = { ObjectTypes = types } };
		}

		/// <summary>
		/// Starts the build for a dynamic search that returns simple objects.
		/// </summary>
		public static SearchBuilder ForSimpleObjects()
		{
			return For(SearchObjectType.SimpleObject);
		}

		/// <summary>
		/// Starts the build for a dynamic search that returns submissions.
		/// </summary>
		public static SearchBuilder ForSubmissions()
		{
			return For(SearchObjectType.Submission);
		}

		/// <summary>
		/// Starts the build for a dynamic search that returns any objects.
		/// </summary>
		public static SearchBuilder ForAny()
		{
			return For(SearchObjectType.All);
		}

		/// <summary>
		/// Starts the build for searches.
		/// </summary>
		public static SearchBuilder ForSearches()
		{
			return For(SearchObjectType.Search);
		}

		public static SearchBuilder ForApplicationViews()
		{
            return For(SearchObjectType.ApplicationView);
		}
	}
}
