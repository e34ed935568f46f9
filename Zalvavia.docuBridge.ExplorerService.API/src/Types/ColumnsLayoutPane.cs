namespace Zalvavia.docuBridge
{
    /// <summary>
    /// Pane whose column layout is read or stored. No caller names a member, so the value travels as its number.
    /// </summary>
    public enum ColumnsLayoutPane
    {
    }
}
