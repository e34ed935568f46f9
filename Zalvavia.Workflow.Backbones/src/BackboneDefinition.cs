/*
 * Builds backbone definitions: XPath expressions for content, hrefs, checksums, operations, leaves
 * and identification, plus schema details, naming rules, namespaces and definition files.
 * Instances are made by copying another IBackboneDefinition or by the static Load. Load reads each
 * element matched by an XPath in a definitions XML document and adds one definition per new id to
 * a dictionary the caller supplies. Load substitutes default XPaths when some elements are absent.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml.XPath;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Common.Extensions;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Backbones;

public class BackboneDefinition : IBackboneDefinition
{
	public string Id { get; set; }
	public string Description { get; set; }
	public string Version { get; set; }
	public string IndexFiles { get; set; }
	public string ContentXPath { get; set; }
	public string HREFXPath { get; set; }
	public string ChecksumXPath { get; set; }
	public string ChecksumTypeXPath { get; set; }
	public string OperationXPath { get; set; }
	public string ModifiedFileXPath { get; set; }
	public string LeafXPath { get; set; }
	public string IdentXPath { get; set; }

	public string NamingFile { get; set; }

	public bool IsStrictNaming { get; set; }

    public bool IsAllowed { get; set; }
	public string SchemaLocation { get; set; }
	public string SchemaNamespace { get; set; }

	/// <summary>
	/// Keyed by each namespace element's tag attribute, with the element's text as the value.
	/// </summary>
	public Dictionary<string, string> NameSpaces { get; set; } = new();
	/// <summary>
	/// Keyed by each file element's type attribute.
	/// </summary>
	public Dictionary<string, IDefinitionFile> DefinitionFiles { get; set; } = new();
	/// <summary>
	/// Load sets this to the path of the last definition file whose validation attribute is true.
	/// </summary>
	public string DTDorSchemaFile { get; set; }
	public const string XpathDefinitionsVersion = "//definitions/version";

	/// <summary>
	/// Scalar values are assigned directly. The dictionaries are refilled entry by entry, and each
	/// definition file is wrapped in a new DefinitionFile, so the copy does not share the source's
	/// dictionary objects.
	/// </summary>
	public BackboneDefinition(IBackboneDefinition bd)
	{
		Id = bd.Id;
		Description = bd.Description;
		Version = bd.Version;
		IndexFiles = bd.IndexFiles;
		ContentXPath = bd.ContentXPath;
		HREFXPath = bd.HREFXPath;
		ChecksumXPath = bd.ChecksumXPath;
		ChecksumTypeXPath = bd.ChecksumTypeXPath;
		OperationXPath = bd.OperationXPath;
		ModifiedFileXPath = bd.ModifiedFileXPath;
		LeafXPath = bd.LeafXPath;
		IdentXPath = bd.IdentXPath;
		NamingFile = bd.NamingFile;
		IsStrictNaming = bd.IsStrictNaming;
		IsAllowed = bd.IsAllowed;
		SchemaLocation = bd.SchemaLocation;
		SchemaNamespace = bd.SchemaNamespace;
		foreach (var x in bd.NameSpaces) NameSpaces.Add(x.Key, x.Value);
		foreach (var x in bd.DefinitionFiles) DefinitionFiles.Add(x.Key, new DefinitionFile(x.Value));
		DTDorSchemaFile = bd.DTDorSchemaFile;
	}

	public BackboneDefinition()
	{
	}

	public static void Load(XDocument definitionsDocument, string xPath,
		Dictionary<string, IBackboneDefinition> backboneDefinitions, Func<string, string> localize)
	{
		var backbones = definitionsDocument.XPathSelectElements(xPath);

		foreach (var backbone in backbones)
		{
			// The id is lowercased before the duplicate check. An empty id is skipped, and so is
			// an id already in the dictionary, including one present before the call, so the first
			// definition seen for an id wins.
			var id = backbone.GetAttributeValueOrDefault("id").ToLower();
			if (string.IsNullOrEmpty(id) || backboneDefinitions.ContainsKey(id)) continue;

			// Several XPaths fall back to defaults when their element is missing; for example, no
			// xpath_href element gives "@xlink:href". IsStrictNaming is true only when naming_mode
			// equals "strict", ignoring case.
			var bbd = new BackboneDefinition
			{
				Id = id,
				ContentXPath = backbone.Element("xpath_contentelements")
					.GetElementValueOrDefault(),
				ChecksumXPath = backbone.Element("xpath_checksum")
					.GetElementValueOrDefault("@checksum"),
				ChecksumTypeXPath = backbone.Element("xpath_checksum_type")
					.GetElementValueOrDefault("@checksum-type"),
				HREFXPath = backbone.Element("xpath_href")
					.GetElementValueOrDefault("@xlink:href"),
				OperationXPath = backbone.Element("xpath_operation")
					.GetElementValueOrDefault("@operation"),
				ModifiedFileXPath = backbone.Element("xpath_modified_file")
					.GetElementValueOrDefault("@modified-file"),
				LeafXPath = backbone.Element("xpath_leaf")
					.GetElementValueOrDefault("//xxx:leaf"),
				DefinitionFiles = new Dictionary<string, IDefinitionFile>(),
				NameSpaces = new Dictionary<string, string>(),
				Description = localize.Invoke(backbone.GetAttributeValueOrDefault("description")),
				IdentXPath = backbone.Element("xpath_identify")
					.GetElementValueOrDefault(),
				IndexFiles = backbone.Element("indexfiles")
					.GetElementValueOrDefault(),
				NamingFile = backbone.GetAttributeValueOrDefault("naming_file"),
				IsStrictNaming = backbone.GetAttributeValueOrDefault("naming_mode").Equals(
					"strict", StringComparison.InvariantCultureIgnoreCase),
				Version = backbone.GetAttributeValueOrDefault("versionno"),
				SchemaLocation = backbone.Element("schema_location")
					.GetElementValueOrDefault(),
				SchemaNamespace =
					backbone.Element("schema_namespace").GetElementValueOrDefault()
			};
			// Dictionary.Add throws if two file elements share the same type attribute.
			var nodes = backbone.XPathSelectElements("definition/file");
			foreach (var node in nodes)
			{
				var df = new DefinitionFile(node.GetAttributeValueOrDefault("path"),
					node.GetAttributeValueOrDefault("checksum"),
					node.GetAttributeValueOrDefault("validation").ToBool());

				bbd.DefinitionFiles.Add(node.GetAttributeValueOrDefault("type"), df);
				// Here validation defaults to "False" when absent, so a file without the attribute
				// never becomes DTDorSchemaFile.
				if (node.GetAttributeValueOrDefault("validation", bool.FalseString).ToBool())
					bbd.DTDorSchemaFile = node.GetAttributeValueOrDefault("path");
			}

			// Duplicate tag attributes make Add throw.
			var nameSpaceNodes = backbone.XPathSelectElements("namespace");
			foreach (var node in nameSpaceNodes)
				bbd.NameSpaces.Add(node.GetAttributeValueOrDefault("tag"), node.GetElementValueOrDefault());

			// Stored under the lowercased id, which matches the key checked above.
			backboneDefinitions.Add(bbd.Id, bbd);
		}
	}
}
