/*
 * Graph of node contents as seen from an Origin key. It holds nodes with their title, object, file
 * extension and attributes, edges labelled with an EctdOperation, and sequences listed by
 * generation and version number. Edges refer to nodes by GenKeyDTO values, not by object
 * references.
 */
namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    public class NodeContentGraphDTO
    {
        public GenKeyDTO Origin { get; set; }

        public NodeContentGraphNodeDTO[] Nodes { get; set; }

        public NodeContentGraphEdgeDTO[] Edges { get; set; }

        public NodeContentGraphSequenceDTO[] Sequences { get; set; }
    }

    public class NodeContentGraphNodeDTO
    {
        public GenKeyDTO Key { get; set; }

        public string Title { get; set; }

        public string ObjectId { get; set; }

        public string FileExtension { get; set; }

        public NodeContentGraphAttributeDTO[] Attributes { get; set; }
    }

    public class NodeContentGraphAttributeDTO
    {
        public string Description { get; set; }

        /// <summary>
        /// Attribute values are untyped, so a reader must check the runtime type of each one.
        /// </summary>
        public object Value { get; set; }
    }

    public class NodeContentGraphEdgeDTO
    {
        public GenKeyDTO From { get; set; }

        public GenKeyDTO To { get; set; }

        public EctdOperation Op { get; set; }
    }

    public class NodeContentGraphSequenceDTO
    {
        /// <summary>
        /// Maps a generation number to its VersionNo string.
        /// </summary>
        public int Generation { get; set; }

        public string VersionNo { get; set; }
    }
}
