using System;
using System.Collections.Generic;
using System.IO;

namespace Zalvavia.Data.Schema
{
    /// <summary>
    /// Utility class to devide a DML SQL script into parsable sets.
    /// </summary>   
    public class DbMigrationScriptParser
    {
        /// Tag to signify the start of a statement set. 
        /// <remarks>The lable for the tag is a user defined comment</remarks>       
        public static readonly string statementString = "STATEMENT:";
        /// Tag to signify the start of a transaction 
        public static readonly string beginTransactionString = "BEGIN TRANSACTION";
        /// Tag to signify the end of a transaction
        public static readonly string commitTransactionString = "COMMIT TRANSACTION";
        /// Tag to signify to skip a statement set 
        /// <remarks>
        /// The statament set is kept in original form in source code
        /// but never executes (useful for debugging)
        /// </remarks>
        public static readonly string ignoreString = "IGNORE";
        /// Tag to signify the start of a command to the parser
        public static readonly string tagString = "--->";
        /// <summary>
        /// Parse script of DML SQL statements or any set od sql statements supported by provider in tag definition
        /// </summary>
        /// <param name="provider">Provider syntax that the script holds</param>
        /// <param name="script">Sript holding the sets of sql to parse</param>
        /// <returns>Returns a list of statement sets</returns>
        /// <remarks>
        /// parses a raw script file into distinct statement sets. 
        /// </remarks>
        public static List<DbMigrationStatementSet> Parse(DbProvider provider, string script)
        {

            // The dialect is used only to recognise the batch-separator line, which is dropped.
            var dialect = DbSqlDialect.Create(provider);
            var statementSets = new List<DbMigrationStatementSet>();
            DbMigrationStatementSet currentStatementSet = null;
            DbMigrationStatement currentStatement = null;
            var collectingStatement = false;
            var ignoreStatement = false;
            using (StringReader reader = new StringReader(script))
            {
                var lineNumber = 0;
                for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
                {
                    lineNumber++;
                    var trimmedLine = line.Trim();
                    // Blank lines, batch separators and, for Oracle, bare COMMIT lines are dropped
                    // so they never enter a statement.
                    if (string.IsNullOrEmpty(trimmedLine)
                        || trimmedLine.Equals(dialect.BatchSeparator, StringComparison.OrdinalIgnoreCase)
                        || (provider == DbProvider.Oracle && trimmedLine.Equals("COMMIT", StringComparison.OrdinalIgnoreCase)))
                    {
                        continue;
                    }
                    if (trimmedLine.StartsWith(tagString, StringComparison.OrdinalIgnoreCase))
                    {
                        // Any tag ends an IGNORE section; lines before the first tag are never
                        // collected.
                        collectingStatement = true;
                        ignoreStatement = false;
                        string tagContent = trimmedLine.Substring(tagString.Length).Trim();
                        if (tagContent.StartsWith(statementString, StringComparison.OrdinalIgnoreCase))
                        {
                            if (currentStatementSet == null)
                            {
                                currentStatementSet = new DbMigrationStatementSet();
                            }
                            if (currentStatement != null)
                            {
                                // A statement with no content lines is rejected so an empty
                                // command is never executed.
                                if (string.IsNullOrEmpty(currentStatement.ToString()))
                                {
                                    throw new NotSupportedException($"The statement before {tagContent.Substring(statementString.Length).Trim()} was empty. Please remove or fill the statement. Line: {lineNumber}");
                                }
                                currentStatementSet.Add(currentStatement);
                            }
                            // A STATEMENT tag outside any transaction opens a non-transactional
                            // set; consecutive statements accumulate in it.
                            currentStatement = new DbMigrationStatement(tagContent.Substring(statementString.Length).Trim());
                        }
                        else if (tagContent.StartsWith(ignoreString, StringComparison.OrdinalIgnoreCase))
                        {
                            ignoreStatement = true;
                            if (currentStatementSet != null && currentStatement != null)
                            {
                                currentStatementSet.Add(currentStatement);
                            }
                            // Lines under IGNORE are discarded until the next tag, and the current
                            // statement is closed first.
                            currentStatement = null;
                        }
                        else if (tagContent.StartsWith(beginTransactionString, StringComparison.OrdinalIgnoreCase))
                        {
                            if (currentStatementSet != null)
                            {
                                // Transactions cannot nest; a BEGIN while one is open is an error.
                                if (currentStatementSet.AsTransaction)
                                {
                                    throw new NotSupportedException($"You tried to begin a transaction without commiting the previous one first. Line:{lineNumber}");
                                }
                                if (currentStatement != null)
                                {
                                    currentStatementSet.Add(currentStatement);
                                }
                                // The open set is closed so the transaction starts in a fresh set
                                // and keeps script order.
                                statementSets.Add(currentStatementSet);
                            }
                            currentStatementSet = new DbMigrationStatementSet(true);
                            currentStatement = null;
                        }
                        else if (tagContent.StartsWith(commitTransactionString, StringComparison.OrdinalIgnoreCase))
                        {
                            if (currentStatementSet != null && currentStatementSet.AsTransaction)
                            {
                                if (currentStatement != null)
                                {
                                    currentStatementSet.Add(currentStatement);
                                }
                                // After COMMIT no set is open; a following STATEMENT starts a new
                                // non-transactional set.
                                statementSets.Add(currentStatementSet);
                                currentStatement = null;
                                currentStatementSet = null;
                            }
                            else
                            {
                                throw new NotSupportedException($"You tried to commit a transaction without beginning one first. Line:{lineNumber}");
                            }
                        }
                        else
                        {
                            throw new NotSupportedException($"The tag {trimmedLine} is invalid. Line:{lineNumber}");
                        }
                        continue;
                    }
                    /* When ignoreStatement is true a complete group is not to be parsed */
                    if (ignoreStatement)
                    {
                        continue;
                    }

                    if (!collectingStatement)
                    {
                        continue;
                    }

                    // Content lines appear only after a STATEMENT tag; text right after BEGIN
                    // TRANSACTION is dropped.
                    if (currentStatementSet != null && currentStatement != null)
                    {
                        // The untrimmed line is kept so indentation in the SQL is preserved.
                        currentStatement.AppendLine(line);
                    }

                }
            }
            // A transaction left open at end of script is still added, with no error for the
            // missing COMMIT.
            if (currentStatementSet != null)
            {
                if (currentStatement != null)
                {
                    if (string.IsNullOrEmpty(currentStatement.ToString()))
                    {
                        throw new NotSupportedException("The statement " + currentStatement.Tag + " was empty. Please remove or fill the statement. Line: (last statement in script)");
                    }
                    currentStatementSet.Add(currentStatement);
                }
                statementSets.Add(currentStatementSet);
            }
            if (statementSets.Count < 1)
            {
                // A script with no tags at all produces no sets and is rejected here.
                throw new ArgumentException("No statementSets found", nameof(script));
            }
            return statementSets;
        }

    }
}
