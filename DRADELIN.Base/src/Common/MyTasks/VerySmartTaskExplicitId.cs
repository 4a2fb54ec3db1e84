/*
 * Supplies the id explicitly: SetId validates and stores it, and the insert adds it as the id
 * column next to the base class's fields.
 */
using System.Collections.Generic;

namespace DRADELIN.Base.Common.MyTasks
{
    public class VerySmartTaskExplicitId<TId> : VerySmartTask<TId>
    {
        /// <summary>
        /// Validation hook for SetId; the base accepts any value.
        /// </summary>
        protected virtual void CheckId(TId id)
        { }

        public void SetId(TId id)
        {
            this.CheckId(id);
            IdField = id;
        }

        protected override Dictionary<string, object> GetAddAdditionalFields()
        {
            var res = base.GetAddAdditionalFields() ?? new Dictionary<string, object>();
            res.Add(IdDbFieldString, Id);
            return res;
        }
    }
}
