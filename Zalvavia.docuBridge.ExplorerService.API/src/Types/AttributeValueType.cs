namespace Zalvavia.docuBridge
{
    /// <summary>
    /// Value type of an attribute. No caller names a member, so the value travels as its number.
    /// </summary>
    public enum AttributeValueType
    {
    }
}
