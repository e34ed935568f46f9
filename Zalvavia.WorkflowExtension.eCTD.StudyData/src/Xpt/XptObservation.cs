/*
 * Holds one row of an XPT member as values keyed by column description. The values are decoded
 * from the row's bytes using each column's type, offset and width.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Zalvavia.Workflow.Extension.eCTD.StudyData.Xpt
{
    public class XptObservation
    {
        /// <summary>
        /// Keys are XptNameStr instances compared by reference, because the class overrides neither
        /// Equals nor GetHashCode, so lookups must use the same objects as the member's NameStrs
        /// list.
        /// </summary>
        public Dictionary<XptNameStr, object> Values = new Dictionary<XptNameStr, object>();

        public XptObservation()
        {
        }

        /// <summary>
        /// Numeric columns become doubles, and char columns become strings with NUL characters
        /// removed and trailing spaces trimmed. Any other type throws ArgumentOutOfRangeException,
        /// and a namestr listed twice makes Add throw.
        /// </summary>
        public XptObservation(byte[] bytes, List<XptNameStr> nameStrs)
        {
            foreach (var nameStr in nameStrs)
            {
                switch (nameStr.Type)
                {
                    case XptNameStrType.Numeric:
                        Values.Add(nameStr, XptDataConverter.ConvertToDouble(bytes, nameStr.Position, nameStr.Length));
                        break;
                    case XptNameStrType.Char:
                        Values.Add(nameStr,
                            Encoding.ASCII.GetString(bytes, nameStr.Position, nameStr.Length).Replace("\0", string.Empty)
                                .TrimEnd());
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("XptObservation: {");
            foreach (var value in Values)
            {
                sb.Append(value.Key.Name).Append(": ").Append(value.Value).Append(',');
            }

            sb.Append('}');
            return sb.ToString();
        }
    }
}
