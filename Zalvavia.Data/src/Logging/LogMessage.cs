/*
 * Collects typed values under one id and a timestamp fixed at construction, then renders them as
 * semicolon-separated log lines that all share that timestamp and id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Zalvavia.Data.Logging
{
    /// <summary>
    /// This class holds a list of log messages. Each message is written to the log as a new line.
    /// </summary>
    internal class LogMessage
    {
        readonly DateTime _TimeStamp;
        readonly Guid _Id;
        readonly List<LogEntry> _Entries;

        public Guid Id { get { return _Id; } }

        public LogMessage(Guid id)
        {
            _TimeStamp = DateTime.UtcNow;
            _Id = id;
            _Entries = new List<LogEntry>();
        }

        public void Append(LogEntryType type, object value)
        {
            _Entries.Add(new LogEntry(type, value));
        }

        public override string ToString()
        {
            // Produces one CRLF-terminated line per entry: the UTC time in the invariant 'u'
            // format, then the id, the module name, the entry type and the value. With no entries
            // the result is an empty string.
            return _Entries.Aggregate(String.Empty, (current, entry) => current + string.Format("{0};{1};{2};{3}\r\n", _TimeStamp.ToString("u", CultureInfo.InvariantCulture), _Id, LogSql.ModuleName, entry));
        }

        /// <summary>
        /// Renders as 'type;value', which forms the last two fields of each line.
        /// </summary>
        private struct LogEntry
        {
            readonly LogEntryType _Type;
            readonly object _Value;

            public LogEntry(LogEntryType type, object value)
            {
                _Type = type;
                _Value = value;
            }

            public override string ToString()
            {
                return string.Format("{0};{1}", _Type, _Value);
            }
        }
    }
}
