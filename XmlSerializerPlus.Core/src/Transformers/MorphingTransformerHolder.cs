/*
 * Adapts an IMorphingTransformer to ITransformer for one concrete member type. Its source type is
 * that type, and its target type is what the inner transformer derives from it. Value conversions
 * and IsFinal are passed straight to the inner transformer.
 */
using System;

namespace XmlSerializerPlus.Core.Transformers
{
    class MorphingTransformerHolder : ITransformer
    {
        private IMorphingTransformer innerTransformer;
        private Type morphedType;
        
        public MorphingTransformerHolder(IMorphingTransformer innerTransformer, Type morphedType)
        {
            this.innerTransformer = innerTransformer;
            this.morphedType = morphedType;
        }

        #region ITransformer Members

        public Type SourceType
        {
            get { return morphedType; }
        }

        public Type TargetType
        {
            // Recomputed on each access. With DictionaryTransformer and Dictionary<string,int>,
            // this is List<Tuple<string,int>>.
            get { return innerTransformer.GetMorphedTargetType(morphedType); }
        }

        public object TransformToTarget(object sourceValue, object targetValue)
        {
            return innerTransformer.TransformToTarget(sourceValue, targetValue);
        }

        public object TransformToSource(object sourceValue, object targetValue)
        {
            return innerTransformer.TransformToSource(sourceValue, targetValue);
        }

        public bool IsFinal
        {
            get { return innerTransformer.IsFinal; }
        }

        #endregion
    }
}
