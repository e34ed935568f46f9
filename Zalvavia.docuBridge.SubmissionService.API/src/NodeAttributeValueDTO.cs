/*
 * A node attribute value at a given generation, found by Key, with its value held as an object
 * array.
 */
namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    public class NodeAttributeValueDTO
    {
        public string Key { get; set; }

        public int Generation { get; set; }

        public object[] Value { get; set; }
    }
}
