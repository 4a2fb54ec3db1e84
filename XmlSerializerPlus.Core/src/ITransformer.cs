using System;
using System.Collections.Generic;
using System.Linq;

namespace XmlSerializerPlus.Core
{
    /// <summary>
    /// Defines the entity that morphes value of a single property or type into
    /// Xml Serializable entity.
    /// The serializable chain is actually a chain of class instances that store
    /// the morphed value and where the morphed value is IXmlSerializable
    /// instance that represents the value of a property.
    /// </summary>
    /// <remarks>
    /// Transformers aren't intended to transform the whole field types such
    /// that array is transformed to a databound ArrayList or IQueryable<> to
    /// DataTable.
    /// Their purpose is to transform nested types instead.
    /// This means that for array we transform the composite type used and its
    /// chain.
    /// For SortedList<,> we create a proxy class that implements IDictionary
    /// etc.
    /// </remarks>
    public interface ITransformer
    {
        /// <summary>
        /// Defines the Type of the type context (or a property) that is to be
        /// morphed.
        /// </summary>
        Type SourceType { get; }
        /// <summary>
        /// Defines the Type of the type context (or a property) after it 
        /// has been morphed using the strategy
        /// in this transformer.
        /// </summary>
        Type TargetType { get; }

        /// <summary>
        /// Gets whether the transformer treats the transformed value as the final 
        /// value that shouldn't be transformed or rolled back anymore using
        /// the inner transformers.
        /// In fact this property is the only reason that Transformer chain's
        /// structure is linear, because does not allow the full dependency
        /// nested chain model for full set of transformers.
        /// </summary>
        bool IsFinal { get; }
        
        /// <summary>
        /// Executes copying the sourceValue of the SourceType to the targetValue 
        /// object of TargetType.
        /// </summary>
        /// <param name="sourceValue">A value of the Type SourceType that is to be
        /// transformed.</param>
        /// <param name="targetValue">A value of the Type TargetType that was 
        /// (or will be) transformed before [targetValue != null]. May be null only 
        /// if sourceValue is null as well -- in this case targetValue isn't copied.</param>
        /// <returns>A value of TargetType that is (should be) actually transformed
        /// from sourceValue and therefore TargetType of sourceValue is not changeable.</returns>
        object TransformToTarget(object sourceValue, object targetValue);

        /// <summary>
        /// Executes copying the targetValue object to the sourceValue SourceType object.
        /// </summary>
        /// <param name="sourceValue">A value of the Type SourceType that was 
        /// (or will be) transformed before [sourceValue != null]. May be null only 
        /// if targetValue is null as well.</param>
        /// <param name="targetValue">A value of the Type TargetType that is
        /// to be rolled back and transformed to type SourceType.</param>
        /// <returns>A value of SourceType that is (should be) actually transformed
        /// from TargetType and therefore TargetType of sourceValue is not changeable.</returns>
        /// <remarks>The requirement is that the method is called on the instance that
        /// already been TransformToTarget()-ed once. When TransformToSource()
        /// would be called on not transformed instance, transformation results are 
        /// only predicatable for some transformers that transform one-to-one 
        /// fully (like ArrayTransformer and like).</remarks>
        object TransformToSource(object sourceValue, object targetValue);
    }
}
