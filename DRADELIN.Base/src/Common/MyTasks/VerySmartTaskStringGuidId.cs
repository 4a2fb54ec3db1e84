/*
 * String-id task: SetId accepts a non-empty id only while none is set, and an insert without an id
 * gets a fresh Guid just before its fields are collected.
 */
using System;

namespace DRADELIN.Base.Common.MyTasks
{
    public class VerySmartTaskStringGuidId : VerySmartTaskExplicitId<string>
    {
        protected override void CheckId(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException(IdDbFieldString);
            }

            if (false == string.IsNullOrEmpty(IdField))
            {
                throw new InvalidOperationException();
            }
        }

        protected override void PreAdd(System.Data.IDbTransaction transaction)
        {
            base.PreAdd(transaction);

            if (string.IsNullOrEmpty(IdField))
            {
                // Format "N" gives 32 hex digits with no hyphens.
                IdField = Guid.NewGuid().ToString("N");
            }
        }
    }
}
