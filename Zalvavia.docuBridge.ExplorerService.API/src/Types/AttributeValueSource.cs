namespace Zalvavia.docuBridge
{
    /// <summary>
    /// Source of a search parameter's values. No caller names a member, so the value travels as its number.
    /// </summary>
    public enum AttributeValueSource
    {
    }
}
