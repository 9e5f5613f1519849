/*
 * Makes two SingleAttribute objects equal when they have the same runtime type and equal BNF
 * strings. The hash code comes from BNF, so objects that are equal also hash alike in dictionaries
 * and sets.
 */
using System;
using System.Collections.Generic;
using DorteRen.Database.Common;

namespace DorteRen.Database.Common
{
    public class SingleAttributeEqualityComparer : EqualityComparer<SingleAttribute>
    {
        public override bool Equals(SingleAttribute x, SingleAttribute y)
        {
            // Reference equality also covers the case where both arguments are null.
            if ((object)x == (object)y)
            {
                return true;
            }

            // If one is null, but not both, or the types differ, return false.
            if ((x == null) || (y == null) || (x.GetType() != y.GetType()))
            {
                return false;
            }

            return (x.BNF.Equals(y.BNF));
        }

        public override int GetHashCode(SingleAttribute obj)
        {
            return obj.BNF.GetHashCode();
        }
    }
}
