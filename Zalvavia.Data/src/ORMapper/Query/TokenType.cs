namespace Zalvavia.Data.ORMapper.Query
{
  /// <summary>
  /// Query parser token types.
  /// </summary>
  internal enum TokenType
  {
    /// <summary>
    /// Values are grouped in blocks of 256, and integer division by 256 gives the block. For
    /// example, OP_LT 1536 and OP_GE 1539 both give 6. No value is below 256.
    /// </summary>
    PERIOD = 256,     // level marker (period)
    NOT = 512,        // logical not (!)
    /// <summary>
    /// Same - character as MINUS, but it sits in NOT's block (513 / 256 = 2).
    /// </summary>
    NEGATE = 513,     // arithmetic negation (-)
    MULTIPLY = 768,   // multiplication (*)
    DIVIDE = 769,     // division (/)
    MODULO = 770,     // modulo (%)
    /// <summary>
    /// Stands for both Addition and Concatenation.
    /// </summary>
    PLUS = 1024,      // plus sign or string concatenation (+)
    MINUS = 1025,     // minus sign (-)
    COMMA = 1282,     // comma (,)
    OP_LT = 1536,     // less than (<)
    OP_GT = 1537,     // greater than (>)
    OP_LE = 1538,     // less than or equal to (<=)
    OP_GE = 1539,     // greater than or equal to (>=)
    OP_EQ = 1792,     // equal to (=)
    OP_NE = 1793,     // not equal to (!=)
    OP_LIKE = 2048,   // string comparison operator (?)
    OP_IN = 2049,     // IN clause (€)
    FN_ISNULL = 2304, // IS NULL (?:null)
    FN_EXISTS = 2305, // EXISTS (?:exists)
    FN_LEN = 2306,    // string length function (?:len)
    FN_TRIM = 2307,   // string trim function (?:trim)
    FN_LEFT = 2308,   // string left starts with function (?:starts)   
    FN_RIGHT = 2309,  // string right sstarts with function (?:ends)   
    FN_SUBSTR = 2310, // string contains function (?:contains)
    FN_UPPER = 2311,  // string to ULPPER CASE function (?:toUpper)   
    FN_LOWER = 2312,  // string to lower case function (?:toLower)   
    AND = 2560,       // logical and (&&)
    OR = 2816,        // logical or (||)
    LPAREN = 3072,    // left parenthesis/bracket (()
    RPAREN = 3073,    // right parenthesis/bracket ())
    LBRACE = 3328,    // left brace ({)
    RBRACE = 3329,    // right brace (})
    IDENT = 3840,     // identifier (alphabetic character followed by alphanumerics)
    CONST = 3841,     // literal constant value (number, string, etc.)
    PARAM = 3842,     // parameterized constant expression
    PARENT = 3843,    // ".." parent node path token
    /// <summary>
    /// The sort tokens share block 15 with IDENT (4080 / 256 = 15).
    /// </summary>
    ASCEND = 4080,    // ascending order by sort token
    DESCEND = 4081    // descending order by sort token
  }
}
