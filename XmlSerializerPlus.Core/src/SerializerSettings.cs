/*
 * Holds the configuration that chains and transformers consult: custom instance creators, global
 * transformers resolved with inheritance, and the member selection strategy. GetTransformer tries
 * a field or class attribute first, then registered transformers, then a new proxy transformer.
 * Primitives, strings and abstract types get neither a default creator nor a proxy.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;

namespace XmlSerializerPlus.Core
{
    public class SerializerSettings
    {
        /// <summary>
        /// Keyed by exact type, so a creator registered for a base type is not used for derived
        /// types.
        /// </summary>
        Dictionary<Type, IInstanceCreator> instanceCreators = new Dictionary<Type, IInstanceCreator>();
        InheritanceResolver<ITransformer> inhResolver = new InheritanceResolver<ITransformer>();
        /// <summary>
        /// By default only private fields are serialized.
        /// </summary>
        ISelectionStrategy strategy = new PrivateFieldsSelectionStrategy();

        public void SetSelectionStrategy(ISelectionStrategy strategy)
        {
            this.strategy = strategy;
        }

        public void SetCustomCreator<TargetType>(IInstanceCreator<TargetType> creator)
        {
            instanceCreators[typeof(TargetType)] = creator;
        }

        internal IInstanceCreator GetCreator(Type type)
        {
            // A custom creator wins even for primitives, strings, abstract types and arrays.
            if (instanceCreators.ContainsKey(type)) return instanceCreators[type];
            if (ShouldNotProceed(type)) return null;
            // Arrays get no creator, so the chain passes null as the destination value for them.
            if (type.IsArray) return null;
            return new DefaultCreator(type);
        }

        public void AddGlobalTypeTransformer(ITransformer transformer)
        {
            // Only morphing transformers are registered as inheritable; a plain transformer
            // matches its exact source type or generic definition only.
            inhResolver.AddAssociatedObject(transformer.SourceType, transformer is IMorphingTransformer, transformer);
        }

        internal ITransformer GetTransformer(ContextBase ctx)
        {
            ITransformer transformer = GetContextTransformer(ctx);
            if (transformer == null)
            {
                var objs = inhResolver.GetAssociatedObjects(ctx.MemberType);
                // Element 0 is the exact registration when there is one, otherwise the nearest
                // inheritable base-class match, otherwise an interface match.
                if (objs.Length > 0) transformer = objs[0];
                else transformer = TryToCreateNewTransformer(ctx);
            }

            return transformer;
        }

        private ITransformer GetContextTransformer(ContextBase ctx)
        {
            var attr = ctx.GetAttribute<TransformerAttribute>();
            if (attr != null)
            {
                // A new transformer instance is created on each lookup, with non-public
                // constructors allowed; a type that is not an ITransformer yields null here.
                return Activator.CreateInstance(attr.TransformerType, true) as ITransformer;
            }
            return null;
        }

        private bool ShouldNotProceed(Type t)
        {
            if (t.IsPrimitive ||
                typeof(string) == t ||
                t.IsAbstract)
                return true;
            return false;
        }

        private ITransformer TryToCreateNewTransformer(ContextBase ctx)
        {
            if(ShouldNotProceed(ctx.MemberType)) return null;
            return new Transformers.ProxyTransformer(ctx, this);
        }

        internal IEnumerable<MemberInfo> GetSerializableMembers(Type t)
        {
            return new TypeMembersInspector(strategy).GetSerializableMembers(t);
        }
    }
}
