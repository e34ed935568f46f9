namespace Zalvavia.Data.ORMapper
{
  /// <summary>
  /// Comparison operators
  /// </summary>
  public enum ComparisonOperators
  {
    /// <summary>
    /// Equality.
    /// </summary>
    Equals,

    /// <summary>
    /// Greater than.
    /// </summary>
    GreaterThan,

    /// <summary>
    /// Greater than or equal.
    /// </summary>
    GreaterThanEqual,
    
    /// <summary>
    /// Is <see langword="not" /> NULL
    /// </summary>
    IsNotNull,
    
    /// <summary>
    /// Is NULL
    /// </summary>
    IsNull,
    
    /// <summary>
    /// Less than.
    /// </summary>
    LessThan,

    /// <summary>
    /// Less than or equal.
    /// </summary>
    LessThanEqual,
    
    /// <summary>
    /// Like
    /// </summary>
    Like,
    
    /// <summary>
    /// Not equal.
    /// </summary>
    NotEqual
  }
}
