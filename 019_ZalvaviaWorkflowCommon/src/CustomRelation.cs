using System;

namespace Zalvavia.Workflow.Common
{
    /// <summary>
    /// Values are powers of two so relations can be combined with bitwise OR and tested with
    /// HasFlag; NotSet is zero and therefore matches no flag test.
    /// </summary>
    [Flags]
    public enum CustomRelation
    {
        NotSet = 0,

        Eq = 1,
        Eqic = 2,
        Ne = 4,
        Ge = 8,
        Le = 16,
        Gt = 32,
        Lt = 64,
        Match = 128,
        NoMatch = 256,

        /// <summary>
        /// These three sit above the comparison flags so a comparison and one of these can share a
        /// single value.
        /// </summary>
        Concat = 512,
        Invoke = 1024,
        Circular = 2048
    }
}
