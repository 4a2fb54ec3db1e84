/*
 * Decides, for each reflected member, whether it is serialized.
 */
using System.Reflection;

namespace XmlSerializerPlus.Core
{
    public interface ISelectionStrategy
    {
        bool ShouldSerialize(MemberInfo info);
    }
}
