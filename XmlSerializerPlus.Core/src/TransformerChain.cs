/*
 * Builds and runs the sequence of transformers that turns a member's type into what XmlSerializer
 * handles. The chain is fixed when the object is constructed. GetFinalValue applies the
 * transformers in order, and GetInitialValue undoes them in reverse. Each step receives a freshly
 * created destination instance from the settings' creators, or null if no creator applies.
 */
using System;
using System.Collections.Generic;

namespace XmlSerializerPlus.Core
{
    internal class TransformerChain
    {
        private ContextBase ctx;
        private SerializerSettings settings;
        private List<ITransformer> transformers = new List<ITransformer>();

        public TransformerChain(ContextBase ctx, SerializerSettings settings)
        {
            this.ctx = ctx;
            this.settings = settings;
            MakeChain();
        }

        public Type GetFinalType()
        {
            // With no transformers the member's own type is serialized unchanged.
            if (transformers.Count > 0) return transformers[transformers.Count - 1].TargetType; ;
            return ctx.MemberType;
        }

        private void MakeChain()
        {
            ITransformer transformer = null;
            var curContext = ctx;
            // Each step looks up a transformer for the previous step's target type. The chain ends
            // at a final transformer or when no transformer is found.
            do
            {
                transformer = settings.GetTransformer(curContext);
                if (transformer != null)
                {
                    // A morphing transformer is bound to the concrete type it meets here. For
                    // example, a Dictionary<string,int> member gets a holder whose target is
                    // List<Tuple<string,int>>.
                    if (transformer is IMorphingTransformer)
                        transformer = new Transformers.MorphingTransformerHolder(transformer as IMorphingTransformer, curContext.MemberType);

                    transformers.Add(transformer);
                    if (transformer.IsFinal) break;
                    // Only the first step sees the original field or property context; later steps
                    // are looked up by type alone, so member attributes affect only the first
                    // transformer.
                    curContext = new TypeContext(transformer.TargetType);
                }
            } while (transformer != null);
        }

        public object GetInitialValue(object finalValue)
        {
            object srcValue = finalValue;
            List<ITransformer> invTransformers = new List<ITransformer>(transformers);
            invTransformers.Reverse();

            foreach (ITransformer transformer in invTransformers)
            {
                // The reverse pass supplies a new source-type instance for the transformer to
                // fill; for a TypeTransformer step, Type is abstract, so this is null.
                object dest = CreateValue(transformer.SourceType);
                srcValue = transformer.TransformToSource(dest, srcValue);
            }

            return srcValue;
        }

        public object GetFinalValue(object initialValue)
        {
            object destValue = initialValue; 
            foreach (var transformer in transformers)
            {
                // For example, with a single TypeTransformer the target string has no creator,
                // dest is null, and the result is the assembly-qualified name.
                object dest = CreateValue(transformer.TargetType);
                destValue = transformer.TransformToTarget(destValue, dest);
            }

            return destValue;
        }

        private object CreateValue(Type type)
        {
            IInstanceCreator creator = settings.GetCreator(type);
            if (creator != null) return creator.Create();
            return null;
        }
    }
}
