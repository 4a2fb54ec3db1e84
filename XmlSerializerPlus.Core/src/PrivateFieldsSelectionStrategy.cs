/*
 * Default selection rule: only private fields are serialized, and properties and non-private
 * fields are rejected.
 */
using System.Reflection;

namespace XmlSerializerPlus.Core
{
    internal class PrivateFieldsSelectionStrategy : ISelectionStrategy
    {
        #region ISelectionStrategy Members

        public bool ShouldSerialize(MemberInfo info)
        {
            if ((info is FieldInfo) && (info as FieldInfo).IsPrivate) return true;
            return false;
        }

        #endregion
    }
}
