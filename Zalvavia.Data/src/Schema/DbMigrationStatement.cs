/*
 * Collects the SQL text of one tagged statement line by line; ToString returns everything appended
 * so far.
 */
using System.Text;

namespace Zalvavia.Data.Schema
{
    public class DbMigrationStatement
    {
        public string Tag { get; }
        private StringBuilder _content;

        public DbMigrationStatement(string tag = null)
        {
            Tag = tag ?? string.Empty;
            _content = new StringBuilder();
        }

        /// <summary>
        /// Null and empty lines are dropped, but whitespace-only lines are kept, and each kept line
        /// gets a line terminator.
        /// </summary>
        public void AppendLine(string line)
        {
            if (line != null && !string.IsNullOrEmpty(line))
            {
                _content.AppendLine(line);
            }
        }

        public override string ToString()
        {
            return _content.ToString();
        }
    }
}
