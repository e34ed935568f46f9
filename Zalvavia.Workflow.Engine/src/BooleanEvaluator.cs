/*
 * Parses by recursive descent. Evaluate splits the text into lowercased tokens, then Or, And and
 * Not each handle one precedence level and call the next tighter one, all moving a single shared
 * position forward through Accept.
 */
using System.Text.RegularExpressions;

namespace Zalvavia.Workflow.Engine
{
    // evaluates expressions of True/False (any case) joined by &&, || and !, with parentheses;
    // ! binds tighter than &&, and && tighter than ||. Anything else is a FormatException.
    public class BooleanEvaluator : IBooleanEvaluator
    {
        /// <summary>
        /// The \S+ branch turns any other run of characters into a token, so it reaches the parser
        /// and is reported instead of being skipped.
        /// </summary>
        private static readonly Regex Token = new(@"\s*(true|false|&&|\|\||!|\(|\)|\S+)", RegexOptions.IgnoreCase);

        public bool Evaluate(string expression)
        {
            var tokens = Token.Matches(expression).Select(match => match.Groups[1].Value.ToLowerInvariant()).ToList();
            var position = 0;
            var result = Or(tokens, ref position);
            // Tokens left after a complete expression are an error: for "true false", parsing
            // stops at position 1 and 'false' is reported.
            if (position != tokens.Count)
                throw new FormatException($"Unexpected '{tokens[position]}' in boolean expression '{expression}'.");
            return result;
        }

        private static bool Or(List<string> tokens, ref int position)
        {
            var result = And(tokens, ref position);
            while (Accept(tokens, ref position, "||"))
                result = And(tokens, ref position) | result;
            return result;
        }

        private static bool And(List<string> tokens, ref int position)
        {
            var result = Not(tokens, ref position);
            while (Accept(tokens, ref position, "&&"))
                result = Not(tokens, ref position) & result;
            return result;
        }

        private static bool Not(List<string> tokens, ref int position)
        {
            if (Accept(tokens, ref position, "!"))
                return !Not(tokens, ref position);
            if (Accept(tokens, ref position, "("))
            {
                var result = Or(tokens, ref position);
                if (!Accept(tokens, ref position, ")"))
                    throw new FormatException("Missing ')' in boolean expression.");
                return result;
            }
            if (Accept(tokens, ref position, "true"))
                return true;
            if (Accept(tokens, ref position, "false"))
                return false;
            // An empty or blank expression has no tokens and ends here with the too-early message.
            throw new FormatException(position < tokens.Count
                ? $"Unexpected '{tokens[position]}' in boolean expression."
                : "Boolean expression ends too early.");
        }

        private static bool Accept(List<string> tokens, ref int position, string token)
        {
            if (position >= tokens.Count || tokens[position] != token)
                return false;
            position++;
            return true;
        }
    }
}
