/*
 * Splits a SQL script into snippets that start at lines of the form "---> SNIPPET: <mode> [tag]".
 * Each snippet carries a parsed insertion mode, an optional insertion tag and the lines that
 * follow it up to the next snippet tag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Zalvavia.Data.Schema
{
    public class DbScriptSnippetParser
    {
        private const string tagString = "--->";

        public static readonly string snippetString = "SNIPPET:";

        public static List<DbScriptSnippet> Parse(string snippet)
        {
            List<DbScriptSnippet> snippets = new List<DbScriptSnippet>();
            DbScriptSnippet currentSnippet = null;

            using (StringReader reader = new StringReader(snippet))
            {
                int lineNumber = 0;
                string line;

                while ((line = reader.ReadLine()) != null)
                {
                    lineNumber++;

                    if (line.Trim().StartsWith(tagString, StringComparison.OrdinalIgnoreCase))
                    {
                        // For "  ---> SNIPPET: Replace  foo", tag becomes "SNIPPET: Replace  foo".
                        string tag = line.Trim().Substring(tagString.Length).Trim();

                        if (tag.StartsWith(snippetString, StringComparison.OrdinalIgnoreCase))
                        {
                            // A new SNIPPET tag closes the snippet being collected.
                            if (currentSnippet != null)
                                snippets.Add(currentSnippet);

                            // The first word after "SNIPPET:" is the mode, parsed
                            // case-insensitively; with the example above mode is "Replace" and
                            // insertionTag is "foo".
                            string mode = tag.Substring(snippetString.Length).Trim().Split(' ').First();
                            DbSnippetInsertionMode parsedMode;
                            if (!Enum.TryParse(mode, true, out parsedMode))
                            {
                                throw new NotSupportedException($"The tag {line} is invalid. Line:{lineNumber}");
                            }

                            string insertionTag = tag.Substring(snippetString.Length).Trim().Substring(mode.Length).Trim();

                            // Replace needs a tag to act on; other modes may leave it empty.
                            if (string.IsNullOrEmpty(insertionTag) && (parsedMode == DbSnippetInsertionMode.Replace))
                            {
                                throw new NotSupportedException($"The tag {line} is invalid. Line:{lineNumber}");
                            }

                            currentSnippet = new DbScriptSnippet(insertionTag, parsedMode);
                        }
                        else
                        {
                            // Tag lines other than SNIPPET are kept verbatim as part of the
                            // current snippet.
                            currentSnippet?.Lines.Add(line);
                        }
                    }
                    else
                    {
                        // Lines before the first SNIPPET tag have no snippet to join and are
                        // dropped.
                        currentSnippet?.Lines.Add(line);
                    }
                }
            }

            if (currentSnippet != null)
                snippets.Add(currentSnippet);

            return snippets;
        }
    }

    /// <summary>
    /// Result of DbScriptSnippetParser.Parse; Lines is filled by the parser after construction and
    /// excludes the tag line.
    /// </summary>
    public class DbScriptSnippet
    {
        public DbSnippetInsertionMode InsertionMode { get; }
        public string InsertionTag { get; }
        public List<string> Lines { get; }

        public DbScriptSnippet(string insertionTag, DbSnippetInsertionMode insertionMode)
        {
            this.InsertionTag = insertionTag;
            this.Lines = new List<string>();
            this.InsertionMode = insertionMode;
        }
    }

}
