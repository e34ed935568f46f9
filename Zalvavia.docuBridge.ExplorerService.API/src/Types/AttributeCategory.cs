namespace Zalvavia.docuBridge
{
    /// <summary>
    /// Category of an attribute type. No caller names a member, so the value travels as its number.
    /// </summary>
    public enum AttributeCategory
    {
    }
}
