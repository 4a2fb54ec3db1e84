/*
 * Reads and writes one field of an object through reflection, and provides a FieldContext so
 * transformer lookup sees the field's type and attributes.
 */
using System.Reflection;

namespace XmlSerializerPlus.Core.Transformers
{
    internal class FieldWorker : TypeMemberWorker
    {
        private FieldInfo fi;

        public FieldWorker(FieldInfo fi)
        {
            this.fi = fi;
        }

        public override object GetValue(object parentObject)
        {
            return fi.GetValue(parentObject);
        }

        public override void SetValue(object parentObject, object value)
        {
            fi.SetValue(parentObject, value);
        }

        public override ContextBase CreateContext()
        {
            // A new context is created on each call.
            return new FieldContext(fi);
        }

        public override string Name { get { return fi.Name; } }
    }
}
