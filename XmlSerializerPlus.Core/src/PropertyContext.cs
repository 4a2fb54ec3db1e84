/*
 * Adapts a PropertyInfo to ContextBase so that transformer lookup sees the property's declared
 * type and its attributes.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace XmlSerializerPlus.Core
{
    internal class PropertyContext: ContextBase
    {
        private PropertyInfo pi;

        public PropertyContext(PropertyInfo pi)
        {
            this.pi = pi;
        }

        public override Type MemberType
        {
            get { return pi.PropertyType; }
        }

        public override IEnumerable<CustomAttributeData> AttributeDefinitions
        {
            // Attribute metadata is read without constructing the attribute objects.
            get { return CustomAttributeData.GetCustomAttributes(pi); }
        }

        protected override object[] GetCustomAttributes(Type t)
        {
            // Passing true asks reflection to include inherited attributes of the requested type.
            return pi.GetCustomAttributes(t, true);
        }
    }
}
