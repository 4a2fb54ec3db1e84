using System;

namespace XmlSerializerPlus.Core
{
    /// <summary>
    /// describes the interface of a morphing transformer.
    /// </summary>
    public interface IMorphingTransformer : ITransformer
    {
        /// <summary>
        /// Get the target type depending on the source type
        /// without unwrapping collections, simple morphing of
        /// types.
        /// </summary>
        /// <param name="morphedSourceType">The morphed source type</param>
        /// <returns>The morphed target type.</returns>
        Type GetMorphedTargetType(Type morphedSourceType);
    }
}
