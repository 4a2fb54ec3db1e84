/*
 * Arithmetic helpers over IScalar that accept null operands and hand the work to the scalars' own
 * Add and Substract.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Common.Utils.Enumerable;
using DRADELIN.Base.Metrics.Contracts;

namespace DRADELIN.Base.Metrics.Common
{
    public static class ScalarHelper
    {
        public static IScalar Sum(IEnumerable<IScalar> items)
        {
            // The fold is seeded with null, so the first item runs i.Add(null) and each later item
            // adds the running total. Null input returns null, and so does empty input.
            return items?.NotNull()?.Aggregate((IScalar)null, (a, i) => i.Add(a));
        }

        public static IScalar Add(IScalar item1, IScalar item2)
        {
            if (item1 != null)
            {
                return item1.Add(item2);
            }

            if (item2 != null)
            {
                return item2.Add(null);
            }
            
            return null;
        }

        public static IScalar Substract(IScalar item1, IScalar item2)
        {
            if (item1 != null)
            {
                return item1.Substract(item2);
            }

            // Subtraction needs a left operand, unlike Add.
            throw new ArgumentNullException("item1");
        }
    }
}
