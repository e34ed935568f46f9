/*
 * Holds a definition file's name, checksum and validation flag as an IDefinitionFile. It is built
 * either from the three values or by copying them from another IDefinitionFile.
 */
namespace Zalvavia.Workflow.Backbones
{
    using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

    public class DefinitionFile : IDefinitionFile
    {
        public string File { get; set; }
        public string Checksum { get; set; }
        public bool UseForValidation { get; set; }

        public DefinitionFile(string file, string checksum, bool useForValidation)
        {
            File = file;
            Checksum = checksum;
            UseForValidation = useForValidation;
        }
        /// <summary>
        /// Reads the three properties of df and keeps no reference to df itself; a null df throws
        /// on the first property read.
        /// </summary>
        public DefinitionFile(IDefinitionFile df)
        {
            File = df.File;
            Checksum = df.Checksum;
            UseForValidation = df.UseForValidation;
        }
    }
}
