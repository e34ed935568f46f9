namespace Zalvavia.docuBridge
{
    /// <summary>
    /// File properties the server determined for an object's content. No caller names a member, so the value travels as its number.
    /// </summary>
    public enum SimpleObjectFileProperties
    {
    }
}
