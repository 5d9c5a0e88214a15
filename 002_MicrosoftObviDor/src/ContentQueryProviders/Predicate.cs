/*
 * Names the CAML comparison operators alphabetically, including Membership, which Operations does
 * not list.
 */
namespace Microsoft.ObviDor.ContentQueryProviders
{
    using System;

    public enum Predicate
    {
        BeginsWith,
        Contains,
        DateRangesOverlap,
        Eq,
        Geq,
        Gt,
        IsNotNull,
        IsNull,
        Leq,
        Lt,
        Membership,
        Neq
    }
}
