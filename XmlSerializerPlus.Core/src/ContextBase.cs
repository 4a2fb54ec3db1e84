/*
 * Abstract view of a reflected member that exposes its declared type, its raw attribute data and a
 * typed lookup of a single attribute, which returns the first match or null.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace XmlSerializerPlus.Core
{
    internal abstract class ContextBase
    {
        public abstract Type MemberType { get; }

        public abstract IEnumerable<CustomAttributeData> AttributeDefinitions { get; }

        protected abstract object[] GetCustomAttributes(Type t);

        public AttrType GetAttribute<AttrType>()
            where AttrType : Attribute
        {
            var attrs = GetCustomAttributes(typeof(AttrType));
            // When several attributes match, only the first one the subclass returns is used.
            if (attrs.Length > 0) return attrs[0] as AttrType;
            return null;
        }
    }
}
