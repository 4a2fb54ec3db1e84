using System.Reflection;

namespace XmlSerializerPlus.Core
{
    /// <summary>
    /// Defines the strategy that governs the way in which the
    /// members (the serializable members) are chosen by the serializer
    /// for serialization.
    /// </summary>
    public interface ISelectionStrategy
    {
        /// <summary>
        /// Indicates whether the member takes part in serialization or not.
        /// </summary>
        /// <param name="info">The member on which to decide whether it 
        /// takes part in serializaton process.</param>
        /// <returns>True if the member should be serialized and false otherwise.</returns>
        bool ShouldSerialize(MemberInfo info);
    }
}
