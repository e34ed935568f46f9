using System;
using System.Text;

using Zalvavia.Data.Providers.MsSql;
using Zalvavia.Data.Providers.Oracle;
using Zalvavia.Data.Providers.Postgres;

namespace Zalvavia.Data
{
    /// <summary>
    /// Base class for a provider specific SQL Dialect
    /// </summary>
    public abstract class DbSqlDialect
    {
        /// <summary>
        /// DbProvider represented by this SQL Dialect
        /// </summary>
        public abstract DbProvider Provider { get; }
        /// <summary>
        /// Character casing when using no quoted identifiers
        /// </summary>
        public DbEntityCasing EntityCasing { get; protected set; }
        /// <summary>
        /// Keyword to precede a column with alias name
        /// </summary>
        public virtual string ColumnAliasKeyword { get { return "AS"; } }
        /// <summary>
        /// Data literal character for GUID/UUID or null when no literal
        /// </summary>
        public virtual string GuidDelimiter { get { return "'"; } }
        /// <summary>
        /// Data literal character for Date/Time or null when no literal
        /// </summary>
        public virtual string DateDelimiter { get { return "'"; } }
        /// <summary>
        /// Number to use as Length for character string of maximum allowed size 
        /// </summary>
        public abstract int MaxCharTypeLength { get; }
        /// <summary>
        /// Literal for true value
        /// </summary>
        public virtual string TrueLiteral { get { return "TRUE"; } }
        /// <summary>
        /// Literal for false value
        /// </summary>
        public virtual string FalseLiteral { get { return "FALSE"; } }
        /// <summary>
        /// Minimum date and time
        /// </summary>
        public abstract DateTime MinDateTimeValue { get; }
        /// <summary>
        /// Maximum date and time
        /// </summary>
        public abstract DateTime MaxDateTimeValue { get; }
        /// <summary>
        /// Literal value for a Date/Time value
        /// </summary>
        /// <param name="time">Time to get literal for</param>
        /// <returns>String holding literal value</returns>
        public abstract string ToDateTimeLiteral(DateTime time);
        /// <summary>
        /// Starting delimiter for when using quoted identifieres
        /// </summary>
        public abstract string StartDelimiter { get; }
        /// <summary>
        /// Ending delimiter for when using quoted identifieres
        /// </summary>
        public abstract string EndDelimiter { get; }
        /// <summary>
        /// Batch separator when sending multiple statements to provider
        /// </summary>
        public abstract string BatchSeparator { get; }
        /// <summary>
        /// Prefix value for when using parameterized query parameters
        /// </summary>
        public abstract string ParameterPrefix { get; }
        /// <summary>
        /// Operator for concatenating strings
        /// </summary>
        public abstract string StrConcatOp { get; }
        /// <summary>
        /// Function for modulus operator
        /// </summary>
        public virtual string ModulusFunction { get { return "MOD({0}, {1})"; } }
        /// <summary>
        /// Replace to use when calculating length in string function
        /// </summary>
        protected abstract string ReplaceForStrLen { get; }
        /// <summary>
        /// Replace to use when doing nested substring functions
        /// </summary>
        protected abstract string ReplaceForSubstring { get; }
        /// <summary>
        /// Replace to use when converting to string
        /// </summary>
        protected abstract string ReplaceForToString { get; }
        /// <summary>
        /// Function for getting a new GUID/UUID
        /// </summary>
        public abstract string NewGuidFunction { get; }
        /// <summary>
        /// Function for getting a new GUID/UUID as a string
        /// </summary>
        public abstract string NewStringGuidFunction { get; }
        /// <summary>
        /// Function to use for BITWISE AND
        /// </summary>
        public abstract string BitAndFunction { get; }
        /// <summary>
        /// Line terminator at end of statement
        /// </summary>
        public virtual string LineTerminator { get { return ";"; } }
        /// <summary>
        /// Format string for Date/Time values
        /// </summary>
        public virtual string DateFormat { get { return "yyyy-MM-dd HH:mm:ss"; } }
        /// <summary>
        /// Use prefix when creating parameter definitions
        /// </summary>
        internal virtual bool UseParameterPrefix { get { return true; } }
        /// <summary>
        /// Internal provider switch; the base dialect reports false.
        /// </summary>
        internal virtual bool UseInsertReturn { get { return false; } }
        /// <summary>
        /// Function to convert string values to be all lower case
        /// </summary>
        public virtual string LowerCaseFunction { get { return "LOWER({0})"; } }
        /// <summary>
        /// Function to convert string values to be all upper case
        /// </summary>
        public virtual string UpperCaseFunction { get { return "UPPER({0})"; } }
        /// <summary>
        /// Function to select the n'th characters from start of string
        /// </summary>
        public virtual string LeftFunction { get { return "LEFT({0}, {1})"; } }
        /// <summary>
        /// Function to select the n'th characters starting from the end of string
        /// </summary>
        public virtual string RightFunction { get { return "RIGHT({0}, {1})"; } }
        /// <summary>
        /// Function to select x characters from string starting at at position y
        /// </summary>
        public virtual string SubstringFunction { get { return "SUBSTRING({0}, {1}, {2})"; } }
        /// <summary>
        /// Function to get size of string
        /// </summary>
        public virtual string LengthFunction { get { return "LENGTH({0})"; } }
        /// <summary>
        /// Function to trim whitespace from left and right hand side of string
        /// </summary>
        public virtual string TrimFunction { get { return "LTRIM(RTRIM({0}))"; } }

        /// <summary>
        /// Create instance of sql dialect send on provider
        /// </summary>
        /// <param name="provider">Database provider to use</param>
        /// <returns>Initialized sql dialect</returns>
        public static DbSqlDialect Create(DbProvider provider)
        {
            switch (provider)
            {
                case DbProvider.MsSql:
                    return new MsSqlDialect();
                case DbProvider.Oracle:
                    return new OracleSqlDialect();
                case DbProvider.Postgres:
                    return new PostgresSqlDialect();
                default:
                    // Only the three known providers have a dialect; any other enum value fails
                    // here.
                    throw new ArgumentException("provider");
            }
        }

        internal string GetParameterDefault(string fieldName)
        {
            // Leading underscores are dropped and space, slash and hyphen become underscores; e.g.
            // "_order-id" becomes "order_id" before the prefix is added.
            var cleanName = fieldName.TrimStart('_').Replace(" ", "_").Replace("/", "_").Replace("-", "_");
            if (cleanName.StartsWith(ParameterPrefix))
            {
                return cleanName;
            }
            return ParameterPrefix + cleanName;
        }

        internal string GetParameterName(string parameterName)
        {
            // Some providers define parameters without the prefix, so it is added or removed to
            // suit UseParameterPrefix.
            if (UseParameterPrefix)
            {
                if (parameterName.StartsWith(ParameterPrefix))
                {
                    return parameterName;
                }
                return ParameterPrefix + parameterName;
            }
            if (parameterName.StartsWith(ParameterPrefix))
            {
                return parameterName.Remove(0, ParameterPrefix.Length);
            }
            return parameterName;

        }

        /// <summary>
        /// Get the correct identifier considering character casing
        /// </summary>
        /// <param name="name">Name to fold</param>
        /// <returns>Folded identifier</returns>
        public string ToEntity(string name)
        {
            switch (EntityCasing)
            {
                case DbEntityCasing.Upper:
                    return name.ToUpperInvariant();
                case DbEntityCasing.Lower:
                    return name.ToLowerInvariant();
                default:
                    return name;
            }
        }

        /// <summary>
        /// Get quoted identifier from name, folded according to <code>EntityCasing</code>
        /// </summary>
        /// <param name="name">Name to quote</param>
        /// <returns>Quotes identifier</returns>
        public string ToQuotedEntity(string name)
        {
            // Folding happens before quoting; because quoted identifiers are case-sensitive on
            // some systems, the casing must match how objects were created.
            return StartDelimiter + ToEntity(name) + EndDelimiter;
        }

        /// <summary>
        /// State machine used to translate sql statements
        /// </summary>
        enum SqlMode
        {
            /// <summary>
            /// Default mode (no quotes or literals)
            /// </summary>
            Default,
            /// <summary>
            /// Mode when parsing quoted identifiers
            /// </summary>
            Entity,
            /// <summary>
            /// Mode when parsing literal string values
            /// </summary>
            Literal
        }
        /// <summary>
        /// Neutral notation: [name] or $[name] marks an identifier, single quotes mark a string
        /// literal, @ marks a parameter.
        /// </summary>
        const string TokenStartEntity = "[";
        const string TokenEndEntity = "]";
        const string TokenQualifier = "$";
        const string TokenLiteral = "\'";

        const string TokenParameterPrefix = "@";
        const string FuncTokenStrLen = "LENGTH(";
        const string FuncTokenStrCat = "||";

        const string FuncTokenSubString = "SUBSTRING(";
        const string FuncTokenToString = "TO_CHAR(";
        const string FuncTokenGuid = "GUID()";
        const string FuncTokenStringGuid = "SID()";

        /// <summary>
        /// Translate a standard notation SQL statement to provider specific dialect
        /// </summary>
        /// <param name="sqlStatement">SQL in standard notation</param>
        /// <returns>SQL with provider specific notations</returns>
        public string Translate(string sqlStatement)
        {
            StringBuilder translated = new StringBuilder();
            SqlMode mode = SqlMode.Default;

            int pos = 0;
            int len = 0;

            while (pos < sqlStatement.Length)
            {
                len = sqlStatement.Length - pos;
                switch (mode)
                {
                    /* Default mode - noth quoted or literal string */
                    case SqlMode.Default:
                        // Of the three tokens, the nearest one ends the default-mode chunk; "$["
                        // is checked first so its "$" goes into the entity chunk rather than the
                        // default text.
                        int tokenStartEntity = sqlStatement.IndexOf(TokenQualifier + TokenStartEntity, pos) - pos;
                        if (tokenStartEntity >= 0 && tokenStartEntity < len)
                        {
                            len = tokenStartEntity;
                            mode = SqlMode.Entity;
                        }
                        tokenStartEntity = sqlStatement.IndexOf(TokenStartEntity, pos) - pos;
                        if (tokenStartEntity >= 0 && tokenStartEntity < len)
                        {
                            len = tokenStartEntity;
                            mode = SqlMode.Entity;
                        }
                        int tokenLiteral = sqlStatement.IndexOf(TokenLiteral, pos) - pos;
                        if (tokenLiteral >= 0 && tokenLiteral < len)
                        {
                            len = tokenLiteral;
                            mode = SqlMode.Literal;
                        }
                        translated.Append(
                            TranslateDefault(sqlStatement.Substring(pos, len))
                            );
                        break;
                    /* Entity mode - inside quoted entity name */
                    case SqlMode.Entity:
                        // Length runs up to and including "]"; with no "]" the rest of the
                        // statement is taken as the entity.
                        tokenStartEntity = (sqlStatement.IndexOf(TokenEndEntity, pos) - pos) + 1;
                        if (tokenStartEntity >= 0 && tokenStartEntity <= len)
                        {
                            len = tokenStartEntity;
                        }
                        translated.Append(
                            TranslateEntity(sqlStatement.Substring(pos, len))
                            );
                        mode = SqlMode.Default;
                        break;
                    /* Literal mode - inside string literal value */
                    case SqlMode.Literal:
                        /* Loop forward to find the end delimiter */
                        for (int i = pos + 1; i < sqlStatement.Length; i++)
                        {
                            // A doubled quote is an escaped quote inside the literal; e.g. 'it''s'
                            // is one literal of 7 characters.
                            if (sqlStatement[i].ToString() == TokenLiteral)
                            {
                                if (i < sqlStatement.Length - 1)
                                {
                                    /* Check for escaped (doubled) delimiter */
                                    if (sqlStatement[i + 1].ToString() == TokenLiteral)
                                    {
                                        /* Not the end.. Move forward */
                                        i++;
                                        continue;
                                    }
                                }

                                /* Found the end quote */
                                len = (i - pos) + 1;
                                break;

                            }
                        }
                        translated.Append(
                            TranslateLiteral(sqlStatement.Substring(pos, len))
                            );
                        mode = SqlMode.Default;
                        break;
                }
                // Each branch sets len to at least one character, so pos always advances and the
                // loop ends.
                pos = pos + len;
            }
            return translated.ToString();
        }
        /// <summary>
        /// Apply function translations in the default mode
        /// </summary>
        /// <param name="sql">SQL Statement translated</param>
        /// <returns>SQL with translated functions</returns>
        private string TranslateDefault(string sql)
        {
            StringBuilder sb = new StringBuilder(sql);
            // Replacement runs only on text outside identifiers and literals, so "||" or "@"
            // inside a quoted string are left alone.
            sb.Replace(FuncTokenStrCat, StrConcatOp);
            sb.Replace(FuncTokenStrLen, ReplaceForStrLen);
            sb.Replace(FuncTokenSubString, ReplaceForSubstring);
            sb.Replace(FuncTokenToString, ReplaceForToString);
            sb.Replace(FuncTokenGuid, NewGuidFunction);
            sb.Replace(FuncTokenStringGuid, NewStringGuidFunction);
            // Runs last so that "@" introduced by an earlier replacement is also converted.
            sb.Replace(TokenParameterPrefix, ParameterPrefix);
            return sb.ToString();
        }
        /// <summary>
        /// Translate a quotede identifier
        /// </summary>
        /// <param name="sql">SQL token to replace</param>
        /// <returns>Translated quoted identifier</returns>
        private string TranslateEntity(string sql)
        {
            StringBuilder sb = new StringBuilder();
            if (sql.StartsWith(TokenQualifier))
            {
                // Strips "$[" and "]" before quoting; e.g. "$[Name]" yields "Name" inside the
                // provider delimiters.
                sb.Append(ToQuotedEntity(sql.Substring(2, sql.Length - 3)));
            }
            else
            {
                sb.Append(ToQuotedEntity(sql.Substring(1, sql.Length - 2)));
            }
            return sb.ToString();
        }
        /// <summary>
        /// Translate a literal string value
        /// </summary>
        /// <param name="sql">literal value</param>
        /// <returns>Provider specific literal value</returns>
        private string TranslateLiteral(string sql)
        {
            return sql;
        }
    }
}
