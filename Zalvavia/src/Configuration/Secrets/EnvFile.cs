/*
 * Reads KEY=value pairs from a text file into a case-insensitive dictionary, including values
 * wrapped in triple quotes that span several lines. The factory passes its file path and cache
 * flag to the provider. The provider either parses the file once at construction or parses it
 * again on every lookup. A read or parse failure is logged and treated as an empty set of keys.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Zalvavia.Configuration.Secrets;

public static class EnvFileParser
{
    public const string MultiLineDelimiter = "\"\"\"";

    public static IDictionary<string, string> Load(string filePath)
    {
        var variables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var lines = File.ReadAllLines(filePath);

        string currentKey = null;
        StringBuilder multiLineBuffer = null;

        foreach (var rawLine in lines)
        {
            var line = rawLine.TrimEnd();

            // While a multi-line value is open, every line is value text, including blank and '#'
            // lines. A line ending in the delimiter closes the value, and the text before the
            // delimiter is joined without a trailing newline.
            if (currentKey != null && multiLineBuffer != null)
            {
                if (line.EndsWith(MultiLineDelimiter))
                {
                    multiLineBuffer.Append(line[..^MultiLineDelimiter.Length]);
                    variables[currentKey] = multiLineBuffer.ToString();
                    currentKey = null;
                    multiLineBuffer = null;
                }
                else
                {
                    multiLineBuffer.AppendLine(line);
                }
                continue;
            }

            if (string.IsNullOrWhiteSpace(line) || line.TrimStart().StartsWith("#"))
                continue;

            var eqIndex = line.IndexOf('=');
            if (eqIndex == -1)
                continue;

            // Only the first '=' splits the line, so "URL=a=b" gives key URL and value "a=b".
            // Lines without '=' are ignored, and a repeated key keeps its last value.
            var key = line[..eqIndex].Trim();
            var value = line[(eqIndex + 1)..].Trim();

            if (value.StartsWith(MultiLineDelimiter))
            {
                value = value[3..];
                currentKey = key;

                // A value opened and closed on one line, such as KEY="""abc""", is stored as abc
                // at once. Otherwise the rest of the opening line starts the buffer, so a bare
                // KEY=""" followed by "line" and a closing """ yields a newline, then line, then a
                // newline.
                if (value.EndsWith(MultiLineDelimiter))
                {
                    variables[currentKey] = value[..^3];
                    currentKey = null;
                }
                else
                {
                    multiLineBuffer = new StringBuilder();
                    multiLineBuffer.AppendLine(value);
                }
            }
            else
            {
                variables[key] = value;
            }
        }

        // finalize an unclosed multi-line string
        if (currentKey != null && multiLineBuffer != null)
        {
            // A file that ends inside a multi-line value keeps the text gathered so far, including
            // its trailing newline.
            variables[currentKey] = multiLineBuffer.ToString();
        }

        return variables;
    }
}

public class EnvFileOptions : SecretsProviderFactory
{
    [XmlAttribute("file")]
    public string File { get; set; }

    [XmlAttribute("cache")]
    public bool UseCache { get; set; } = true;

    public override ISecretsProvider CreateService(string name, ILoggerFactory loggerFactory)
    {
        return new EnvFileSecretsProvider(name, File, UseCache, loggerFactory.CreateLogger<EnvFileSecretsProvider>());
    }
}

public class EnvFileSecretsProvider : ISecretsProvider
{
    private readonly string _fileName;
    private readonly ILogger _logger;
    private readonly IDictionary<string, string> _cache;

    public string Name { get; }

    public EnvFileSecretsProvider(string name, string fileName, bool useCache, ILogger<EnvFileSecretsProvider> logger)
    {
        Name = name;
        _fileName = fileName;
        _logger = logger;

        // Without caching, _cache stays null and TryGetValue reparses the file on each call, so
        // edits to the file are picked up.
        if (useCache)
            _cache = Load();
    }

    private IDictionary<string, string> Load()
    {
        try
        {
            return EnvFileParser.Load(_fileName);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, Name +" - Failed to read env-file " + _fileName);
            return new Dictionary<string, string>();
        }
    }

    public bool TryGetValue(string key, out string value)
    {
        return (_cache ?? Load()).TryGetValue(key, out value);
    }
}
