namespace Zalvavia.Workflow.Backbones.AutoDetect;

using Zalvavia.Workflow.Common;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;

/// <summary>
/// The auto detection configuration manager
/// </summary>
[XmlRoot("autoDetectConfig")]
public class AutoDetectConfig
{
    /// <summary>
    /// Returned when no format rule matches or no rules are configured.
    /// </summary>
    private const string UnknownFormat = "?";

    /// <summary>
    /// Gets or sets the definitions of format checks
    /// </summary>
    [XmlElement("format")]
    public List<Format> Formats { get; set; }

    /// <summary>
    /// Checks the action package against the format definition requirements.
    /// </summary>
    /// <param name="path">The action package path</param>
    /// <param name="configPath">The path to the config directory</param>
    /// <param name="autoDetect">The auto detection hook instance to invoke internal methods, if any</param>
    /// <param name="useOfflineValidation"><code>True</code> if network access to referenced files is prevented and only local caches shall be used; otherwise, <code>false</code>.</param>
    /// <param name="uriMappingXmlPath">Path to internal XML used to resolve URIs to absolute paths to files in offline mode</param>
    /// <param name="logger">The logger to report messages to.</param>
    /// <returns>The format being recognized or <code>?</code> if no matching format could be identified.</returns>
    public string DetectFormat(string path, string configPath, IAutoDetect autoDetect, bool useOfflineValidation, string uriMappingXmlPath, ILogger logger)
    {
        // Formats is null when the configuration XML has no format element, which counts as no
        // match rather than an error.
        if (Formats == null)
        {
            return UnknownFormat;
        }

        // Formats are tried in configuration order and the first match wins, so a broader rule
        // listed earlier hides every rule after it.
        foreach (Format format in Formats)
        {
            switch (format.Type)
            {
                case FormatType.ECtd:
                    // The eCTD check is handed to the hook, which also supplies the format name;
                    // autoDetect must not be null once an eCTD rule is present.
                    if (autoDetect.DetectECtd(path, useOfflineValidation, configPath, out string detectedFormat))
                    {
                        return detectedFormat;
                    }

                    break;
                case FormatType.Custom:
                    if (format.Evaluate(path, useOfflineValidation, uriMappingXmlPath, logger))
                    {
                        return format.Result;
                    }

                    break;
                default:
                    // Only reachable when Type holds a value outside the enumeration, for instance
                    // one set by a cast in code.
                    throw new ArgumentOutOfRangeException("Type", "Unknown format type to check.");
            }
        }

        return UnknownFormat;
    }
}

#region formats

/// <summary>
/// A format definition
/// </summary>
public class Format
{
    /// <summary>
    /// Gets or sets the type of the format
    /// </summary>
    [XmlAttribute("type")]
    public FormatType Type { get; set; }

    /// <summary>
    /// Gets or sets the result when definition matches
    /// </summary>
    [XmlAttribute("result")]
    public string Result { get; set; }

    /// <summary>
    /// Gets or sets the flow element definitions
    /// </summary>
    [XmlElement("condition", typeof(Condition))]
    [XmlElement("fileExists", typeof(FileExists))]
    [XmlElement("directoryExists", typeof(DirectoryExists))]
    public List<FlowElement> FlowElements { get; set; }

    /// <summary>
    /// Evaluates the definition elements
    /// </summary>
    /// <param name="path">The path to the action package</param>
    /// <param name="useOfflineValidation"><code>True</code> if network access to referenced files is prevented and only local caches shall be used; otherwise, <code>false</code>.</param>
    /// <param name="uriMappingXmlPath">Path to internal XML used to resolve URIs to absolute paths to files in offline mode</param>
    /// <param name="logger">The logger to report messages to.</param>
    /// <returns><code>True</code> if no elements are defined or any element matches; otherwise <code>false</code>.</returns>
    public bool Evaluate(string path, bool useOfflineValidation, string uriMappingXmlPath, ILogger logger)
    {
        // A format with no flow elements always matches, so a custom format without conditions
        // acts as a catch-all for every later format.
        return FlowElements == null || 
               FlowElements.Any(flowElement => flowElement.Evaluate(path, useOfflineValidation, uriMappingXmlPath, logger));
    }
}

/// <summary>
/// A base class for format definition evaluation elements 
/// </summary>
public abstract class FlowElement
{
    /// <summary>
    /// Evaluates the flow element
    /// </summary>
    /// <param name="path">The path to the action package</param>
    /// <param name="useOfflineValidation"><code>True</code> if network access to referenced files is prevented and only local caches shall be used; otherwise, <code>false</code>.</param>
    /// <param name="uriMappingXmlPath">Path to internal XML used to resolve URIs to absolute paths to files in offline mode</param>
    /// <param name="logger">The logger to report messages to.</param>
    /// <returns><code>True</code> if element matches; otherwise <code>false</code>.</returns>
    public abstract bool Evaluate(string path, bool useOfflineValidation, string uriMappingXmlPath, ILogger logger);
}

/// <summary>
/// An condition definition evaluation element
/// </summary>
public class Condition : FlowElement
{
    /// <summary>
    /// Gets or sets the type of condition check
    /// </summary>
    [XmlAttribute("type")]
    public ConditionType Type { get; set; }

    /// <summary>
    /// Gets or sets the flow element definitions
    /// </summary>
    [XmlElement("condition", typeof(Condition))]
    [XmlElement("fileExists", typeof(FileExists))]
    [XmlElement("directoryExists", typeof(DirectoryExists))]
    public List<FlowElement> FlowElements { get; set; }

    /// <summary>
    /// Evaluates the flow element
    /// </summary>
    /// <param name="path">The path to the action package</param>
    /// <param name="useOfflineValidation"><code>True</code> if network access to referenced files is prevented and only local caches shall be used; otherwise, <code>false</code>.</param>
    /// <param name="uriMappingXmlPath">Path to internal XML used to resolve URIs to absolute paths to files in offline mode</param>
    /// <param name="logger">The logger to report messages to.</param>
    /// <returns><code>True</code> if element matches; otherwise <code>false</code>.</returns>
    public override bool Evaluate(string path, bool useOfflineValidation, string uriMappingXmlPath, ILogger logger)
    {
        // FlowElements must not be null here; unlike Format.Evaluate, a condition with no child
        // elements throws. With an empty list, Or gives false and And gives true.
        switch (Type)
        {
            case ConditionType.Or:
                // Any and All stop early, so later children, and their file access, are skipped
                // once the result is decided.
                return FlowElements.Any(flowElement => flowElement.Evaluate(path, useOfflineValidation, uriMappingXmlPath, logger));
            case ConditionType.And:
                return FlowElements.All(flowElement => flowElement.Evaluate(path, useOfflineValidation, uriMappingXmlPath, logger));
            default:
                throw new ArgumentOutOfRangeException("Type", "Unknown condition type");
        }
    }
}

/// <summary>
/// A 'fileExists' definition evaluation element
/// </summary>
public class FileExists : FlowElement
{
    /// <summary>
    /// Gets or sets the relative path relative to the action package
    /// </summary>
    [XmlAttribute("relative-path")]
    public string RelativePath { get; set; }

    /// <summary>
    /// Gets or sets the XPath to evaluate in the 'fileExists' file.
    /// </summary>
    [XmlElement("xPath")]
    public XPath XPath { get; set; }

    /// <summary>
    /// Evaluates the flow element
    /// </summary>
    /// <param name="path">The path to the action package</param>
    /// <param name="useOfflineValidation"><code>True</code> if network access to referenced files is prevented and only local caches shall be used; otherwise, <code>false</code>.</param>
    /// <param name="uriMappingXmlPath">Path to internal XML used to resolve URIs to absolute paths to files in offline mode</param>
    /// <param name="logger">The logger to report messages to.</param>
    /// <returns><code>True</code> if element matches; otherwise <code>false</code>.</returns>
    public override bool Evaluate(string path, bool useOfflineValidation, string uriMappingXmlPath, ILogger logger)
    {
        try
        {
            // An absolute RelativePath replaces path entirely in Path.Combine; a null RelativePath
            // throws and is caught below as a non-match.
            string absolutePath = System.IO.Path.Combine(path, RelativePath);
            if (!File.Exists(absolutePath))
            {
                return false;
            }

            // With no XPath the file's existence alone decides; otherwise the XPath result
            // decides, so only an explicit false rejects.
            return XPath?.Evaluate(absolutePath, useOfflineValidation, uriMappingXmlPath) != false;
        }
        catch (Exception ex)
        {
            // Load or parse failures are logged at debug level only and count as a non-match, so
            // one broken rule does not stop detection.
            logger.LogDebug(ex, "Failed to evaluate 'fileExists' expression for '{RelativePath}'.", RelativePath);
            return false;
        }
    }
}

/// <summary>
/// An XPath definition evaluation element
/// </summary>
public class XPath
{
    /// <summary>
    /// Gets or sets the XPath to evaluate
    /// </summary>
    [XmlElement("selector")]
    public string Selector { get; set; }

    /// <summary>
    /// Gets or sets the required value to be compared
    /// </summary>
    [XmlElement("check")]
    public XPathCheck Check { get; set; }

    /// <summary>
    /// Evaluates the XPath expression and checks the result
    /// </summary>
    /// <param name="filePath">The path to the xml file.</param>
    /// <param name="useOfflineValidation"><code>True</code> if network access to referenced files is prevented and only local caches shall be used; otherwise, <code>false</code>.</param>
    /// <param name="uriMappingXmlPath">Path to internal XML used to resolve URIs to absolute paths to files in offline mode</param>
    /// <returns><code>True</code> if XPath expression evaluates to configured check; otherwise <code>false</code>.</returns>
    public bool Evaluate(string filePath, bool useOfflineValidation, string uriMappingXmlPath)
    {
        // DTDs are ignored, so entities declared in a DTD are not expanded when the selector runs.
        XmlDocument document = XmlHelper.LoadXmlFile(filePath, DtdProcessing.Ignore, useOfflineValidation, uriMappingXmlPath);
        // The namespace manager starts empty, so a selector that uses a prefix fails to compile or
        // evaluate and ends as a non-match in the caller.
        XmlNamespaceManager namespaceManager = new XmlNamespaceManager(document.NameTable);
        XPathNavigator navigator = document.CreateNavigator();
        if (navigator is null)
        {
            return false;
        }

        XPathExpression expression = navigator.Compile(Selector);
        switch (expression.ReturnType)
        {
            case XPathResultType.Number:
                // Numbers are rounded to an integer before comparison, so 2.5 becomes "2" and 3.5
                // becomes "4" under banker's rounding; NaN makes Convert throw.
                string number = Convert.ToInt32((double?)navigator.Evaluate(expression.Expression, namespaceManager)).ToString();
                return CompareValue(number);
            case XPathResultType.Boolean:
                // A boolean result decides by itself and Check is never consulted.
                return (bool?)navigator.Evaluate(expression.Expression, namespaceManager) ?? false;
            case XPathResultType.NodeSet:
                XPathNodeIterator nodes = navigator.Select(expression.Expression, namespaceManager);
                // An empty node set counts as a non-match even for the exist check.
                if (nodes.Count < 1)
                {
                    return false;
                }

                // Every selected node must pass the check; a single failing node rejects the whole
                // set.
                while (nodes.MoveNext())
                {
                    // ToString on the current node gives its string value, the concatenated text
                    // of the node and its descendants.
                    if (!CompareValue(nodes.Current.ToString()))
                    {
                        return false;
                    }
                }

                return true;
            case XPathResultType.Navigator:
                return CompareValue((string)navigator.Evaluate(expression.Expression, namespaceManager));
            default:
                throw new ArgumentOutOfRangeException("ReturnType", $"Unknown XPath expression return type '{expression.ReturnType}'");
        }
    }


    /// <summary>
    /// Check must be set for every result type except Boolean, or this throws and the caller treats
    /// it as a non-match.
    /// </summary>
    private bool CompareValue(string result)
    {
        switch (Check.Type)
        {
            case XPathCheckType.Equal:
                // Ordinal, case-sensitive comparison with no trimming, so surrounding whitespace
                // in the XML makes it fail.
                return Check.Value.Equals(result);
            case XPathCheckType.Exist:
                return true;
            case XPathCheckType.Match:
                // The pattern is unanchored, so "1" matches "210"; add ^ and $ in the
                // configuration to require a full match.
                Regex regex = new Regex(Check.Value);
                return regex.IsMatch(result);
            default:
                throw new ArgumentOutOfRangeException("Type", "Unknown XPath check type");
        }
    }
}

/// <summary>
/// An XPath check definition 
/// </summary>
public class XPathCheck
{
    /// <summary>
    /// Gets or sets the type of value check
    /// </summary>
    [XmlAttribute("type")]
    public XPathCheckType Type { get; set; }

    /// <summary>
    /// Gets or sets a check value or a regular expression depending on the type
    /// </summary>
    [XmlText]
    public string Value { get; set; }
}

/// <summary>
/// A 'directoryExists' definition evaluation element
/// </summary>
public class DirectoryExists : FlowElement
{
    /// <summary>
    /// Gets or sets the relative path relative to the action package
    /// </summary>
    [XmlAttribute("relative-path")]
    public string RelativePath { get; set; }

    /// <summary>
    /// Gets or sets the search files expression to match
    /// </summary>
    [XmlElement("searchFiles")]
    public SearchFiles SearchFiles { get; set; }

    /// <summary>
    /// Evaluates the flow element
    /// </summary>
    /// <param name="path">The path to the action package</param>
    /// <param name="useOfflineValidation"><code>True</code> if network access to referenced files is prevented and only local caches shall be used; otherwise, <code>false</code>.</param>
    /// <param name="uriMappingXmlPath">Path to internal XML used to resolve URIs to absolute paths to files in offline mode</param>
    /// <param name="logger">The logger to report messages to.</param>
    /// <returns><code>True</code> if element matches; otherwise <code>false</code>.</returns>
    public override bool Evaluate(string path, bool useOfflineValidation, string uriMappingXmlPath, ILogger logger)
    {
        try
        {
            // Same Path.Combine rules as fileExists: an absolute RelativePath overrides path and
            // null throws into the catch.
            string directoryPath = System.IO.Path.Combine(path, RelativePath);
            if (!Directory.Exists(directoryPath))
            {
                return false;
            }

            // Without searchFiles the directory's existence alone decides.
            return SearchFiles?.Evaluate(directoryPath) != false;
        }
        catch (Exception ex)
        {
            logger.LogDebug(ex, "Failed to evaluate 'directoryExists' expression for '{RelativePath}'.", RelativePath);
            return false;
        }
    }
}

/// <summary>
/// A 'searchFiles' definition evaluation element
/// </summary>
public class SearchFiles
{
    /// <summary>
    /// Gets or sets the file search pattern to match
    /// </summary>
    [XmlAttribute("pattern")]
    public string Pattern { get; set; }

    /// <summary>
    /// Evaluates the given directory to contain matching files
    /// </summary>
    /// <param name="directoryPath">The path to the directory to be evaluated</param>
    /// <returns><code>True</code> if matching file was found; otherwise <code>false</code>.</returns>
    public bool Evaluate(string directoryPath)
    {
        // Searches only the top directory; Windows wildcard matching also lets a three-letter
        // extension pattern like *.xml match longer extensions such as .xmlx.
        return Directory.GetFiles(directoryPath, Pattern).Any();
    }
}

#endregion

#region enumerations

/// <summary>
/// An enumeration of format definition types
/// </summary>
public enum FormatType
{
    /// <summary>
    /// eCTD format
    /// </summary>
    [XmlEnum("ectd")]
    ECtd,
    /// <summary>
    /// Custom format
    /// </summary>
    [XmlEnum("custom")]
    Custom
}

/// <summary>
/// An enumeration of condition check types
/// </summary>
public enum ConditionType
{
    /// <summary>
    /// Or condition check
    /// </summary>
    [XmlEnum("or")]
    Or,
    /// <summary>
    /// And condition check
    /// </summary>
    [XmlEnum("and")]
    And
}

/// <summary>
/// An enumeration of XPath check types
/// </summary>
public enum XPathCheckType
{
    /// <summary>
    /// Equals XPath check 
    /// </summary>
    [XmlEnum("equal")]
    Equal,
    /// <summary>
    /// Exists XPath check 
    /// </summary>
    [XmlEnum("exist")]
    Exist,
    /// <summary>
    /// Regular expression XPath check 
    /// </summary>
    [XmlEnum("match")]
    Match
}

#endregion
