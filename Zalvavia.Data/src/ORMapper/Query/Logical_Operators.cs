namespace Zalvavia.Data.ORMapper.Query
{
  /// <summary>
  /// Unary operators.
  /// </summary>
  internal enum UnaryOperator
  {
    Negation, // -
    LogicalNot, // !
    /// <summary>
    /// Written as ?:null and ?:exists in query text, yet kept here as unary operators rather than
    /// functions.
    /// </summary>
    IsNull, // null
    Exists, // exists
  }

  /// <summary>
  /// Binary operator operators.
  /// </summary>
  internal enum BinaryOperator
  {
    // logical:
    LogicalAnd, // &&
    LogicalOr,  // ||
    // comparative:
    Equality,       // ==
    Inequality,     // !=
    LessThan,       // <
    LessEqual,      // <=
    GreaterThan,    // >
    GreaterEqual,   // >=
    // arithmetical:
    Addition,       // +
    Subtraction,    // -
    Multiplication, // *
    Division,       // /
    Modulus,        // %
    /// <summary>
    /// Written with the same + as Addition; TokenType.PLUS covers both.
    /// </summary>
    Concatenation   // "str" + "str"
  }

  /// <summary>
  /// Built-in functions.
  /// </summary>
  internal enum FunctionOperator
  {
    /// <summary>
    /// The € symbol is the query language's IN operator, matching TokenType.OP_IN.
    /// </summary>
    In,         // x € y
    Trim,       // xxx yyy -> s.Trim
    Len,        // xxx yyy -> s.Length
    Like,       // xxx yyy -> s.StartsWith
    Left,       // xxx yyy -> s.StartsWith
    Right,      // xxx yyy -> s.StartsWith
    Substring,  // xxx yyy -> s.Contains
    UpperCase,  // xxx yyy -> s.ToUpper
    LowerCase   // xxx yyy -> s.ToLower
  }

  /// <summary>
  /// Node types.
  /// </summary>
  enum NodeType
  {
    Axis,
    Binary,
    Context,
    Empty,
    Filter,
    Function,
    Literal,
    OrderBy,
    Parameter,
    Parent,
    Property,
    TypeFilter,
    Unary
  }

  /// <summary>
  /// Matches the ASCEND and DESCEND sort tokens.
  /// </summary>
  internal enum OrderByDirection
  {
    Ascending,
    Descending
  }
}
