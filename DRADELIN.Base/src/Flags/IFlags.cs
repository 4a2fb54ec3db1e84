/*
 * Lets an object expose and replace its collection of flag descriptions.
 */
using System.Collections.Generic;

namespace DRADELIN.Base.Flags
{
    public interface IFlags
    {
        IEnumerable<FlagInfo> Flags { get; set; }
    }
}
