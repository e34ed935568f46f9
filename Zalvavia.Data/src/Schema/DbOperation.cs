namespace Zalvavia.Data.Schema
{
  public enum DbOperation
  {
    Create,
    Alter,
    Drop,
    /// <summary>
    /// The underscored Alter variants are distinct members, not flag combinations.
    /// </summary>
    Alter_Drop,
    Alter_Recreate,
    /// <summary>
    /// No change; a relaxed diff leaves such children out.
    /// </summary>
    None
  }
}
