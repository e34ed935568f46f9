using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Zalvavia.Workflow.Engine.Testing;

namespace Zalvavia.WorkflowExtensions.Tests;

/// <summary>A leaf of an index.xml: its file (written with <see cref="Content"/> unless
/// <see cref="WriteFile"/> is false) and its MD5 checksum (of the content, unless given). A delete
/// leaf gets no href, file or checksum. <see cref="Section"/> is the element path below the root
/// ("m5-clinical-study-reports/node-extension:Title" puts a node extension titled Title there).</summary>
public sealed record Leaf(string Id, string Href, string Operation = "new", string Section = "m2-common-technical-document-summaries",
    string? ModifiedFile = null, string? Checksum = null, string? Content = null, bool WriteFile = true, string? Title = null);

/// <summary>
/// The tests' eCTD 3.2 application: sequence folders (0000, 0001 ...) with index.xml (DOCTYPE
/// util/dtd/ich-ectd-3-2.dtd; util/dtd holds copies of config's DTDs, the ICH, regional and STF ones;
/// stylesheet util/style/ectd-2-0.xsl), index-md5.txt, leaf files and an optional regional m1 XML.
/// The backbones (<see cref="Ich"/>, the regional and STF ones) are defined in
/// config/Automator/DTD/Definitions.xml; <see cref="Profile"/> allows them.
/// </summary>
public sealed class EctdApplication(string folder)
{
    public const string Ich = "ich_ectd_3-2";
    private const string EctdNs = "http://www.ich.org/ectd", XlinkNs = "http://www.w3c.org/1999/xlink";
    private const string Stylesheet = """<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"><xsl:template match="/">eCTD</xsl:template></xsl:stylesheet>""";

    public string Folder { get; } = Directory.CreateDirectory(folder).FullName;

    public string SequenceFolder(string sequence) => Path.Combine(Folder, sequence);

    public string IndexFile(string sequence) => Path.Combine(Folder, sequence, "index.xml");

    public static string Md5(byte[] data) => Convert.ToHexString(MD5.HashData(data)).ToLowerInvariant();

    /// <summary>
    /// Writes a sequence and returns its index.xml path. The ICH DTD is written where a relative
    /// <paramref name="dtdReference"/> points, the other DTDs beside it (a web address resolves
    /// through config's DTD/UriMappings.xml). A regional XML (full text) goes to m1/&lt;region&gt;/&lt;region&gt;-regional.xml
    /// with an m1 leaf pointing at it.
    /// </summary>
    public string WriteSequence(string sequence, IEnumerable<Leaf> leaves, string? regional = null, string region = "us",
        string dtdReference = "util/dtd/ich-ectd-3-2.dtd")
    {
        var root = Directory.CreateDirectory(SequenceFolder(sequence)).FullName;
        if (!dtdReference.Contains("://"))
            foreach (var dtd in Directory.EnumerateFiles(Path.Combine(EngineHarness.ConfigRoot, "Automator", "DTD"), "*.dtd"))
                Write(root, Path.GetFileName(dtd) == "ich-ectd-3-2.dtd" ? dtdReference : Path.Combine(Path.GetDirectoryName(dtdReference)!, Path.GetFileName(dtd)), File.ReadAllText(dtd));
        Write(root, "util/style/ectd-2-0.xsl", Stylesheet);
        var all = leaves.ToList();
        if (regional != null)
            all.Insert(0, new Leaf($"m1-{region}-{sequence}", $"m1/{region}/{region}-regional.xml", Section: "m1-administrative-information-and-prescribing-information", Content: regional));

        XNamespace ectd = EctdNs, xlink = XlinkNs;
        var ectdRoot = new XElement(ectd + "ectd", new XAttribute(XNamespace.Xmlns + "ectd", EctdNs), new XAttribute(XNamespace.Xmlns + "xlink", XlinkNs), new XAttribute("dtd-version", "3.2"));
        foreach (var leaf in all)
        {
            var parent = ectdRoot;
            foreach (var name in leaf.Section.Split('/'))
                parent = name.StartsWith("node-extension:")
                    ? parent.Elements("node-extension").FirstOrDefault(node => (string?)node.Element("title") == name[15..]) ?? Added(parent, new XElement("node-extension", new XElement("title", name[15..])))
                    : parent.Element(name) ?? Added(parent, new XElement(name));
            var element = new XElement("leaf", new XAttribute("ID", leaf.Id), new XAttribute("operation", leaf.Operation));
            if (leaf.ModifiedFile != null)
                element.Add(new XAttribute("modified-file", leaf.ModifiedFile));
            if (leaf.Operation != "delete")
            {
                var content = leaf.Content ?? $"content of {sequence}/{leaf.Href}";
                if (leaf.WriteFile)
                    Write(root, leaf.Href, content);
                element.Add(new XAttribute("checksum-type", "md5"), new XAttribute("checksum", leaf.Checksum ?? Md5(Encoding.UTF8.GetBytes(content))),
                    new XAttribute(xlink + "type", "simple"), new XAttribute(xlink + "href", leaf.Href));
            }

            element.Add(new XElement("title", leaf.Title ?? leaf.Id));
            parent.Add(element);
        }

        var document = new XDocument(new XDeclaration("1.0", "UTF-8", null), new XDocumentType("ectd:ectd", null, dtdReference, null),
            new XProcessingInstruction("xml-stylesheet", "type=\"text/xsl\" href=\"util/style/ectd-2-0.xsl\""), ectdRoot);
        var index = Path.Combine(root, "index.xml");
        document.Save(index);
        File.WriteAllText(Path.Combine(root, "index-md5.txt"), Md5(File.ReadAllBytes(index)));
        return index;
    }

    /// <summary>An eCTD profile holding <paramref name="items"/> (rules ...) in one group, allowing the backbones.</summary>
    public static string Profile(string items, params string[] backbones) => $"""
        <profile name="eCTD job" format="eCTD" version="1.0" is_protected="false">
          <settings>{string.Concat(new[] { "r_editor_debug", "r_keep_raw_xml_reports", "r_report_copy_to_zip_application" }.Select(name => $"<setting name=\"{name}\">false</setting>"))}<setting name="r_module_context_activity"></setting><setting name="r_invoke_item_context_activity"></setting></settings>
          <definitions>{string.Concat((backbones.Length == 0 ? [Ich] : backbones).Select(id => $"<version id=\"{id}\" />"))}</definitions>
          <severities default_color="Green"><severity level="1" name="info" reportcolor="Blue" /><severity level="3" name="error" reportcolor="Red" /></severities>
          <group guid="g1" id="G1" name="Checks" enabled="true" visible="true" progress_anchor="0" show_in_summary="true">
          {items}
          </group>
        </profile>
        """;

    /// <summary>A rule (guid = <paramref name="id"/>) running the action (its id, from the extension's ActionIds) with the parameters.</summary>
    public static string Rule(string id, string action, params (string Name, string Value)[] parameters) => $"""
        <rule guid="{id}" id="{id}" name="{id}" enabled="true" visible="true" progress_anchor="0" severity="3">
          <implementation internal_id="a-{id}"><meta name="id">{action}</meta>{string.Concat(parameters.Select(p => $"<param name=\"{p.Name}\">{System.Security.SecurityElement.Escape(p.Value)}</param>"))}</implementation>
        </rule>
        """;

    /// <summary>The findings of a rule in the XML report, each as "subject | finding".</summary>
    public static string[] Findings(XDocument report, string ruleId)
        => report.Descendants("check").Where(check => (string?)check.Element("id") == ruleId)
            .Elements("findings").Elements("subject").Elements("finding")
            .Select(finding => $"{finding.Parent!.Element("details")?.Value} | {finding.Value}").ToArray();

    private static XElement Added(XElement parent, XElement child)
    {
        parent.Add(child);
        return child;
    }

    private static void Write(string root, string relativePath, string content)
    {
        var path = Path.Combine(root, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, content, new UTF8Encoding(false));
    }
}
