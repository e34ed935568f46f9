namespace Zalvavia.eValidator.Workstation
{
    /// <summary>
    /// Arguments of PropertySpecEventHandler: the name of the changed property and its value.
    /// </summary>
    public class PropertySpecEventArgs(string property, object value) : EventArgs
    {
        public string Property { get; } = property;
        public object Value { get; set; } = value;
    }
}
