/*
 * Lists Predicate's comparison operators except Membership, in a different order.
 */
namespace Microsoft.ObviDor
{
    public enum Operations
    {
        Eq,
        Neq,
        Gt,
        Lt,
        Geq,
        Leq,
        Contains,
        BeginsWith,
        DateRangesOverlap,
        IsNull,
        IsNotNull
    }
}
