/*
 * Base class that lets a transformer be written against concrete types while the chain uses the
 * untyped ITransformer interface. Below it, TypeTransformer stores a Type as its
 * assembly-qualified name, and TypeConverterTransformer stores any value as the invariant string
 * of its TypeConverter. Both end the chain, because their target is string.
 */
using System;
using System.ComponentModel;

namespace XmlSerializerPlus.Core.Transformers
{
    public abstract class GenericTransformerBase<SourceType, TargetType>: ITransformer
    {
        protected abstract TargetType TransformToTarget(SourceType sourceValue, TargetType targetValue);
        protected abstract SourceType TransformToSource(SourceType sourceValue, TargetType targetValue);
        /// <summary>
        /// Final by default, so the chain stops after this transformer unless a subclass overrides
        /// it.
        /// </summary>
        protected virtual bool IsFinal { get { return true; } }

        #region ITransformer Members

        Type ITransformer.SourceType
        {
            get { return typeof(SourceType); }
        }

        Type ITransformer.TargetType
        {
            get { return typeof(TargetType); }
        }

        object ITransformer.TransformToTarget(object sourceValue, object targetValue)
        {
            // Values are cast to the generic types; a null value for a value-type parameter throws
            // instead of passing through.
            return TransformToTarget((SourceType)sourceValue, (TargetType)targetValue);
        }

        object ITransformer.TransformToSource(object sourceValue, object targetValue)
        {
            return TransformToSource((SourceType)sourceValue, (TargetType)targetValue);
        }

        bool ITransformer.IsFinal { get { return IsFinal; } }

        #endregion
    }

    public sealed class TypeTransformer: GenericTransformerBase<Type, string>
    {
        protected override string TransformToTarget(Type sourceValue, string targetValue)
        {
            if (sourceValue == null) return null;
            // For example, typeof(int) becomes its assembly-qualified name, which Type.GetType
            // reads back.
            return sourceValue.AssemblyQualifiedName;
        }

        protected override Type TransformToSource(Type sourceValue, string targetValue)
        {
            if (targetValue == null) return null;
            // Passing true makes an unknown or unloadable name throw rather than return null.
            return Type.GetType(targetValue, true);
        }
    }

    public sealed class TypeConverterTransformer<SourceType>: GenericTransformerBase<SourceType, string>
    {
        private TypeConverter Converter
        {
            // The converter is looked up on each use.
            get { return TypeDescriptor.GetConverter(typeof(SourceType)); }
        }

        protected override string TransformToTarget(SourceType sourceValue, string targetValue)
        {
            // Uses the invariant culture, so the text does not depend on the current culture.
            return Converter.ConvertToInvariantString(sourceValue);
        }

        protected override SourceType TransformToSource(SourceType sourceValue, string targetValue)
        {
            return (SourceType)Converter.ConvertFromInvariantString(targetValue);
        }

        protected override bool IsFinal { get { return true; } }
    }
}
