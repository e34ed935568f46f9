/*
 * One definition file: the file, its checksum, and whether validation uses it.
 */
namespace Zalvavia.Workflow.Engine.ExtensionContracts.v1
{
    public interface IDefinitionFile
    {
        string File { get; }
        string Checksum { get; }
        bool UseForValidation { get; }
    }
}
