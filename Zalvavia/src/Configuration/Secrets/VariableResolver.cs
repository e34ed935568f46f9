using System;
using System.Text.RegularExpressions;
using System.Xml;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Zalvavia.Configuration.Secrets
{
    /// <summary>
    /// An interface used by the <see cref="VariableResolverExtension"/> class to resolve variables.
    /// </summary>
    public interface IVariableResolver
    {
        /// <summary>
        /// Resolves all variables in a given text.
        /// </summary>
        /// <param name="content">The text to resolve.</param>
        /// <returns>The text with all variables resolved to their corresponding value.</returns>
        /// <exception cref="Exception">In case a variable cannot be resolved an exception is thrown.</exception>
        string Resolve(string content);
    }

    /// <summary>
    /// The default variable resolver.
    /// Works with an instance of a <see cref="Dictionary{TKey,TValue}"/>, environment variables or <see cref="ISecretsProvider"/>.
    /// If no <see cref="Dictionary{TKey,TValue}"/> or <see cref="ISecretsProvider"/> are given for the constructor, environment variables will be used (<see cref="EnvVarSecretsProvider"/>).
    /// </summary>
    public class VariableResolver : IVariableResolver
    {
        /// <summary>
        /// Exactly one source is set: either the dictionary or the provider. TryGetValue uses the
        /// dictionary whenever it is present.
        /// </summary>
        private Dictionary<string,string> _variables;
        private ISecretsProvider _secretsProvider;
        /// <summary>
        /// Creates a new instance of a <see cref="VariableResolver"/> class using  <see cref="EnvVarSecretsProvider"/>.
        /// </summary>
        public VariableResolver()
        {
            _secretsProvider = new EnvVarSecretsProvider();
        }
        /// <summary>
        /// Creates a new instance of a <see cref="VariableResolver"/> class using an <see cref="ISecretsProvider"/>.
        /// </summary>
        /// <param name="secretsProvider">The <see cref="ISecretsProvider"/> to use for variable substitution.</param>
        /// <exception cref="ArgumentNullException">Thrown if the secretsProvider parameter is null.</exception>
        public VariableResolver(ISecretsProvider secretsProvider)
        {
            _secretsProvider = secretsProvider ?? throw new ArgumentNullException(nameof(secretsProvider));
        }
        /// <summary>
        /// Creates a new instance of a <see cref="VariableResolver"/> class using a <see cref="Dictionary{TKey,TValue}"/>.
        /// </summary>
        /// <param name="variables">The instance of the <see cref="Dictionary{TKey,TValue}"/> to use for variable substitution.</param>
        /// <exception cref="ArgumentNullException">Thrown if the variables parameter is null.</exception>
        public VariableResolver(Dictionary<string,string> variables)
        {
            _variables = variables ?? throw new ArgumentNullException(nameof(variables));
        }
        /// <summary>
        /// Resolves all variables in a given text.
        /// Variables are denoted in the style of ${variable-name}.
        /// You can supply a default value by using the syntax of ${variable-name:-default-value}.
        /// </summary>
        /// <param name="content">The text to resolve.</param>
        /// <returns>The text with all variables resolved to their corresponding value.</returns>
        /// <exception cref="Exception">In case a variable cannot be resolved an exception is thrown.</exception>
        public string Resolve(string content)
        {
            // Replacement repeats until the text stops changing. This lets nested forms like
            // ${a_${b}} resolve from the inside out. A value that contains its own placeholder
            // loops forever.
            while (true)
            {
                // The pattern matches only innermost ${...} spans that contain no further "${" or
                // "}". A placeholder with an empty name, "${}", is never matched and stays as
                // written.
                var resolved = Regex.Replace(content, @"\${((?!\${|})(.(?!\${|}))*.)}", ResolveVariable);
                if (string.Equals(content, resolved))
                    return resolved;
                content = resolved;
            }
        }

        private string ResolveVariable(Match match)
        {
            // This strips the leading "${" and trailing "}". For "${db:-x}" it yields "db:-x".
            string variableSyntax = match.Value.Substring(2, match.Value.Length - 3);
            // Only the first ":-" separates name from default, so "${a:-b:-c}" gives the name "a"
            // and the default "b:-c".
            int defaultIndex = variableSyntax.IndexOf(":-");
            string variable = defaultIndex < 0 ? variableSyntax : variableSyntax.Substring(0, defaultIndex);
            string defaultValue = defaultIndex < 0 ? null : variableSyntax.Substring(defaultIndex + 2);
            string result;
            if (!TryGetValue(variable, out result))
            {
                // An empty default such as "${a:-}" is not null, so it resolves to an empty string
                // and does not throw.
                if (defaultValue == null)
                    throw new Exception($"Could not resolve variable {variable}.");
                return defaultValue;
            }
            return result;
        }
        private bool TryGetValue(string key, out string value)
        {
            if (_variables == null) return _secretsProvider.TryGetValue(key, out value);
            return _variables.TryGetValue(key, out value);
        }
    }
    /// <summary>
    /// An extension class which provides methods to resolve variables for <see cref="XmlDocument"/> and <see cref="XElement"/> instances.
    /// </summary>
    public static class VariableResolverExtension
    {
        /// <summary>
        /// Resolves all variables of a given <see cref="XmlDocument"/> instance.
        /// </summary>
        /// <param name="resolver">An instance of the <see cref="IVariableResolver"/> interface which does the variable resolution.</param>
        /// <param name="doc">The document on which to perform the variable resolution.</param>
        /// <returns>The resolved document.</returns>
        /// <exception cref="ArgumentNullException">Thrown if the resolver or the document parameters are null.</exception>
        public static XmlDocument Resolve(this IVariableResolver resolver, XmlDocument doc)
        {
            if (resolver == null) throw new ArgumentNullException(nameof(resolver));
            if (doc == null) throw new ArgumentNullException(nameof(doc));

            void ProcessNode(XmlNode node)
            {
                // Children are handled before the node itself. A text node is resolved through its
                // own visit.
                foreach (XmlNode childNode in node.ChildNodes)
                    ProcessNode(childNode);

                if (node.Attributes != null) foreach (XmlAttribute attribute in node.Attributes)
                    attribute.Value = resolver.Resolve(attribute.Value);

                if (node is XmlText text)
                    text.Value = resolver.Resolve(text.Value);
            }
            ProcessNode(doc.DocumentElement);
            return doc;
        }
        /// <summary>
        /// Resolves all variables of a given <see cref="XElement"/> instance.
        /// </summary>
        /// <param name="resolver">An instance of the <see cref="IVariableResolver"/> interface which does the variable resolution.</param>
        /// <param name="element">The element on which to perform the variable resolution.</param>
        /// <returns>The resolved element.</returns>
        public static XElement Resolve(this IVariableResolver resolver, XElement element)
        {
            // Recursion covers child elements and their attributes. For elements with children,
            // loose text and comments mixed in between are left unchanged.
            foreach (var child in element.Elements())
                resolver.Resolve(child);

            foreach (var attribute in element.Attributes())
                attribute.Value = resolver.Resolve(attribute.Value);

            // Only leaf elements have their value replaced. Setting Value on a parent would
            // replace all of its children.
            if (!element.HasElements && !string.IsNullOrEmpty(element.Value))
                element.Value = resolver.Resolve(element.Value);

            return element;
        }
    }
}
