/*
 * Attribute naming the transformer type for a class or field; SerializerSettings instantiates that
 * type whenever it looks up a transformer for the annotated member.
 */
using System;

namespace XmlSerializerPlus.Core
{
    /// <summary>
    /// At most one per target, and derived classes inherit it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public sealed class TransformerAttribute: Attribute
    {
        private readonly Type transformerType;

        public TransformerAttribute(Type transformerType)
        {
            this.transformerType = transformerType;
        }

        public Type TransformerType { get { return transformerType; } }
    }
}
