namespace Zalvavia.docuBridge
{
    /// <summary>
    /// How the submission service places an object in the tree on auto-assignment; a profile
    /// names it by its exact member name.
    /// </summary>
    public enum AutoAssignOperation
    {
        Combined
    }
}
