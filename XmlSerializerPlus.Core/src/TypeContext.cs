using System;
using System.Collections.Generic;
using System.Reflection;

namespace XmlSerializerPlus.Core
{
    /// <summary>
    /// Exposes a type itself (the root object or a transformer's target type) as the context for
    /// building transformer chains.
    /// </summary>
    internal class TypeContext : ContextBase
    {
        private Type type;

        public TypeContext(Type type)
        {
            this.type = type;
        }

        public override Type MemberType
        {
            get { return type; }
        }

        public override IEnumerable<CustomAttributeData> AttributeDefinitions
        {
            get { return CustomAttributeData.GetCustomAttributes(type); }
        }

        protected override object[] GetCustomAttributes(Type t)
        {
            return type.GetCustomAttributes(t, true);
        }
    }
}
