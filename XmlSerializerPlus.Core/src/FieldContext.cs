/*
 * Adapts a reflected field to the ContextBase contract by exposing the field's declared type, its
 * raw attribute data and its custom attribute instances of a requested type.
 */
using System;
using System.Reflection;

namespace XmlSerializerPlus.Core
{
    internal class FieldContext : ContextBase
    {
        private FieldInfo fi;
        public FieldContext(FieldInfo fi)
        {
            this.fi = fi;
        }

        public override Type MemberType
        {
            get { return fi.FieldType; }
        }

        /// <summary>
        /// Returns attribute metadata rather than attribute instances, so callers can read
        /// constructor and named arguments.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<CustomAttributeData> AttributeDefinitions
        {
            get { return CustomAttributeData.GetCustomAttributes(fi); }
        }

        protected override object[] GetCustomAttributes(Type t)
        {
            return fi.GetCustomAttributes(t, true);
        }
    }
}
