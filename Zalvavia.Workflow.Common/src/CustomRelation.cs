/*
 * Lists comparison and combination relations as a flags enum: each base member is a distinct power
 * of two, so values combine with |, e.g. Eq | Ne = 5, and NotSet = 0 means none. The second block
 * adds long names that reuse those same values.
 */
using System;

namespace Zalvavia.Workflow.Common
{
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

        Concat = 512,
        Invoke = 1024,
        Circular = 2048,

        EnumMatch = 4096,
        EnumNotMatch = 8192,
        EqualToSetValueTrue = 16384,
        AppendOrReplaceIfExists = 32768,
        NotEqualToCaseInsensitive = 65536,

        /// <summary>
        /// The long names used by the actions (and accepted in profiles) for the relations above.
        /// </summary>
        UnDefined = NotSet,
        /// <summary>
        /// Aliases add no new bits: Equal and IdenticalTo are both 1 like Eq, so Enum.ToString on 1
        /// may return any of the three names.
        /// </summary>
        Equal = Eq,
        IdenticalTo = Eq,
        EqualIgnoreCase = Eqic,
        NotEqual = Ne,
        NotEqualTo = Ne,
        Greater = Gt,
        GreaterThan = Gt,
        GreaterOrEqual = Ge,
        GreaterOrEquals = Ge,
        GreaterThanOrEqualTo = Ge,
        Less = Lt,
        Lower = Lt,
        SmallerThan = Lt,
        LessOrEqual = Le,
        LowerOrEquals = Le,
        SmallerThanOrEqualTo = Le,
        CircularReference = Circular
    }
}
