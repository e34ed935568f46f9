/*
 * Holds the fixed GUIDs that the three referenced-file actions return, as strings, from their Id
 * properties.
 */
namespace Zalvavia.Workflow.Extension.eCTD.ReferencedFiles;

public static class ActionIds
{
    public static readonly Guid CheckReferencedFile = new("{B55C4D69-98E2-4B36-96FE-756998613C3D}");
    public static readonly Guid FindUnreferencedFiles = new("{FE8B38BC-927A-46A9-AE99-FCFDB008D546}");
    public static readonly Guid FindUnreferencedFilesUsingIdentifiedBackbones = new("{66BB8224-0895-4EDC-AAE6-F5A52B199DC5}");
}
