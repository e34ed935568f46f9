namespace Zalvavia.Workflow.Backbones;

public class IdentifiedBackbone
{
    public string Id { get; set; }
    public string FileName { get; set; }
    /// <summary>
    /// For multi sequence eCTD IG the sequence can be assigned to the schema
    /// </summary>
    public string Sequence { get; set; }

    public IdentifiedBackbone() : this(string.Empty, string.Empty, null)
    {

    }

    public IdentifiedBackbone(string id, string file, string sequence)
    {
        Id = id;
        FileName = file;
        Sequence = sequence;
    }

    /// <summary>
    /// True only when the backbone has no sequence assigned and either the id occurs anywhere in
    /// backboneId or backboneId is empty; a null backboneId throws.
    /// </summary>
    public bool IsBackboneSelectedAndInCurrentSequence(string backboneId)
    {
        // Contains is a substring test, so an Id of "a" also matches "ab"; an empty Id matches
        // every backboneId.
        return (backboneId.Contains(Id) || backboneId.Length == 0)
               &&
               string.IsNullOrEmpty(Sequence);
    }
}
