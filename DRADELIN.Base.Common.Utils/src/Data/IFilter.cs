/*
 * Cloneable filter contract that narrows any queryable source, can be cleared, and announces
 * changes through an event.
 */
using System;
using System.Linq;
using DRADELIN.Base.Common.Utils.Cloning;

namespace DRADELIN.Base.Common.Utils.Data
{
    public interface IFilter : ICloneable<IFilter>
    {
        IQueryable<TV> ApplyWhere<TV>(IQueryable<TV> source);
        void Clear();
        bool CanClear();

        event Action FilterChanged;
    }
}
