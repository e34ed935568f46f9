/*
 * Describes one backbone definition: its id, description and version, its index files, and XPath
 * expressions for reading content, links, checksums, checksum types, operations, modified files,
 * leaves and idents. It also holds schema location and namespace, a prefix-to-namespace map and
 * definition files keyed by string. Only the naming file and the strict-naming and allowed flags
 * can be set.
 */
using System;
using System.Collections.Generic;

namespace Zalvavia.Workflow.Engine.ExtensionContracts.v1
{
    public interface IBackboneDefinition
    {
        string Id { get; }
        string Description { get; }
        string Version { get; }
        string IndexFiles { get; }
        string ContentXPath { get; }
        string HREFXPath { get; }
        string ChecksumXPath { get; }
        string ChecksumTypeXPath { get; }
        string OperationXPath { get; }
        string ModifiedFileXPath { get; }
        string LeafXPath { get; }
        string IdentXPath { get; }
        string NamingFile { get; set; }
        bool IsStrictNaming { get; set; }
        bool IsAllowed { get; set; }
        string SchemaLocation { get; }
        string SchemaNamespace { get; }
        Dictionary<string, string> NameSpaces { get; }
        Dictionary<string, IDefinitionFile> DefinitionFiles { get; }
        string DTDorSchemaFile { get; }
    }
}
