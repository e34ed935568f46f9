/*
 * Collects values from one column of XPT rows whose search column equals a given value, for use as
 * callbacks while a file is read. NameStrRead runs once per member. It either resolves the search
 * and value columns into fields, or clears the search column so that CheckObservation skips every
 * row of that member. CheckObservation then appends each match to FoundValues, which keeps growing
 * across members. Errors go through the engine's HandleError and set ErrorOccurred. A member name
 * of "*" searches every member, and a missing search column or an unparsable number then skips the
 * member instead of reporting an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.eCTD.StudyData.Xpt
{
    internal class XptGetValueJob
    {
        private readonly string _searchMemberName;
        private readonly string _searchColumnName;
        private readonly string _searchColumnValue;
        private readonly string _valueColumn;
        private readonly IWorkflowEngine _engine;
        private readonly IWorkflowAction _action;
        private readonly string _saveSuccessTo;
        private readonly string _saveErrorTo;
        private readonly bool _reportError;

        /// <summary>
        /// Resolved per member by NameStrRead; null means the current member's rows are not
        /// searched.
        /// </summary>
        private XptNameStr _searchColumnNameStr;
        /// <summary>
        /// Parsed from the search text only when the search column is numeric, and read by
        /// CheckObservation only in that case.
        /// </summary>
        private double? _doubleSearchValue;
        private XptNameStr _valueColumnNameStr;
        public List<string> FoundValues { get; }
        public bool ErrorOccurred { get; private set; }

        internal XptGetValueJob(string searchMemberName, string searchColumnName, string searchColumnValue,
            string valueColumn, IWorkflowAction action, string saveSuccessTo, string saveErrorTo, bool reportError,
            IWorkflowEngine engine)
        {
            _searchMemberName = searchMemberName;
            _searchColumnName = searchColumnName;
            _searchColumnValue = searchColumnValue;
            _valueColumn = valueColumn;
            _action = action;
            _saveSuccessTo = saveSuccessTo;
            _saveErrorTo = saveErrorTo;
            _reportError = reportError;
            _engine = engine;
            FoundValues = new List<string>();
            ErrorOccurred = false;
        }

        public bool NameStrRead(XptMember member)
        {
            // A member is skipped only when a specific name is set and differs from it; an empty
            // name lets every member through, as "*" does.
            if (!SearchAllMembers() && !string.IsNullOrEmpty(_searchMemberName) && member.DataSetName != _searchMemberName)
            {
                _searchColumnNameStr = null;
                return true;
            }

            // Column names match after trimming both sides, and the comparison is case-sensitive.
            _searchColumnNameStr = member.NameStrs.Find(str => _searchColumnName.Trim().Equals(str.Name.Trim()));
            // With "*", an unknown search column is not an error: the field stays null and the
            // member's rows are skipped, but the value column is still looked up below.
            if (_searchColumnNameStr == null && !SearchAllMembers())
            {
                _engine.HandleError(_action, _saveSuccessTo, _saveErrorTo, _reportError, string.Empty,
                    _engine.Localization.AddWrapper("i18n_txt_rpt_ectd_xpt_unknown_column_name", _searchColumnName));
                ErrorOccurred = true;
                return false;
            }

            if (_searchColumnNameStr?.Type == XptNameStrType.Numeric)
            {
                try
                {
                    // Double.Parse uses the current culture, so the decimal separator in the
                    // search text has to match it.
                    _doubleSearchValue = Double.Parse(_searchColumnValue);
                }
                catch (Exception e)
                {
                    if (SearchAllMembers())
                    {
                        _searchColumnNameStr = null;
                    }
                    else
                    {
                        _engine.HandleError(_action, _saveSuccessTo, _saveErrorTo, _reportError, string.Empty,
                            _engine.Localization.AddWrapper(
                                "i18n_txt_rpt_ectd_xpt_search_column_value_no_double", _searchColumnName, _searchColumnValue), e);
                        // ErrorOccurred is set on this path, like the two unknown-column
                        // paths.
                        ErrorOccurred = true;
                        return false;
                    }
                }
            }
            
            // The value column must exist in every member that reaches this point; a missing one
            // is reported even with "*".
            _valueColumnNameStr = member.NameStrs.Find(str => _valueColumn.Trim().Equals(str.Name.Trim()));
            if (_valueColumnNameStr == null)
            {
                _engine.HandleError(_action, _saveSuccessTo, _saveErrorTo, _reportError, string.Empty,
                    _engine.Localization.AddWrapper("i18n_txt_rpt_ectd_xpt_unknown_column_name", _valueColumn));
                ErrorOccurred = true;
                return false;
            }

            return true;
        }

        public bool CheckObservation(XptMember member, XptObservation observation)
        {
            // Always returns true, so row processing never stops here; a null search column means
            // this member is skipped.
            if (_searchColumnNameStr == null)
            {
                return true;
            }

            // Char values match on trimmed, case-sensitive text, and every other type is compared
            // as a number within 0.0001, so a search for 3 matches 3.00005.
            if (_searchColumnNameStr.Type == XptNameStrType.Char)
            {
                if (observation.Values[_searchColumnNameStr].ToString().Trim().Equals(_searchColumnValue.Trim()))
                {
                    FoundValues.Add(observation.Values[_valueColumnNameStr].ToString());
                }
            }
            else
            {
                // Check if the search column is the expected value
                if (Math.Abs((double) observation.Values[_searchColumnNameStr] - _doubleSearchValue.Value) < 0.0001)
                {
                    // Resolve the value column and store the value
                    FoundValues.Add(observation.Values[_valueColumnNameStr].ToString());
                }
            }
            return true;
        }

        public bool MemberRead(XptMember member)
        {
            // Returns true for "*", or when a specific member name is set and differs from this
            // member; returns false when the name is empty or matches.
            return SearchAllMembers() || !string.IsNullOrEmpty(_searchMemberName) && _searchMemberName != member.DataSetName;
        }

        private bool SearchAllMembers()
        {
            return "*".Equals(_searchMemberName);
        }

        public (string StringValue, bool Changed) GetFoundValuesString(string concatChar, 
            bool replaceInvalidXmlCharacters, string invalidXmlCharacterReplacement)
        {
            bool anythingChanged = false;
            // Values are joined in the order they were found, e.g. ["A","B"] with ";" gives "A;B",
            // and an empty list gives an empty string. The flag is set while string.Join
            // enumerates the lazy Select, so it is final before the tuple is built, and it is true
            // only when replacement is on and at least one value changed.
            string stringValue = string.Join(concatChar,
                FoundValues.Select(foundValue =>
                {
                    if (!replaceInvalidXmlCharacters)
                    {
                        return foundValue;
                    }
            
                    string cleanValue = XmlHelper.ReplaceInvalidCharacters(foundValue,
                        invalidXmlCharacterReplacement);
                    if (cleanValue != foundValue)
                    {
                        anythingChanged = true;
                    }
            
                    return cleanValue;
                }));

            return (stringValue, anythingChanged);
        }
    }
}
