/*
 * Gives uniform get and set access to a field or property of a parent object. The factory picks
 * the worker by member kind, and each worker creates the context that transformer lookup needs for
 * its member.
 */
using System;
using System.Reflection;

namespace XmlSerializerPlus.Core.Transformers
{
    internal abstract class TypeMemberWorker
    {
        public abstract object GetValue(object parentObject);
        public abstract void SetValue(object parentObject, object value);

        public static TypeMemberWorker CreateWorker(MemberInfo mi)
        {
            // Any member other than a field or property throws ApplicationException.
            if (mi is FieldInfo) return new FieldWorker(mi as FieldInfo);
            else if (mi is PropertyInfo) return new PropertyWorker(mi as PropertyInfo);
            else throw new ApplicationException();
        }

        public abstract ContextBase CreateContext();

        public abstract string Name { get; }
    }

    internal class PropertyWorker : TypeMemberWorker
    {
        private PropertyInfo info;

        public PropertyWorker(PropertyInfo info)
        {
            this.info = info;
        }

        public override object GetValue(object parentObject)
        {
            // Passing null as the index arguments reads the property as a non-indexed property.
            return info.GetValue(parentObject, null);
        }

        public override void SetValue(object parentObject, object value)
        {
            // Setting fails for a property without a setter.
            info.SetValue(parentObject, value, null);
        }

        public override ContextBase CreateContext()
        {
            return new PropertyContext(info);
        }

        public override string Name { get { return info.Name; } }
    }
}
