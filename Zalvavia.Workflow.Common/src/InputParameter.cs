/*
 * Holds one name and value pair, as produced by GetInputParameterNameAndValue from "name=value"
 * text.
 */
namespace Zalvavia.Workflow.Common
{
    public class InputParameter
    {
        public string Name;

        public string Value;

        public InputParameter(string name, string value)
        {
            this.Name = name;
            this.Value = value;
        }
    }
}
