/*
 * Adds two code strings and two descriptor strings to the base object proxy so it can serve as an
 * IDescriptionsHolder. The four values are get-only, so they are fixed once the object is
 * constructed.
 */
using DRADELIN.Base.Common.BaseObjects.Contracts;

namespace DRADELIN.Base.Common.BaseObjects
{
    public class BaseObjectProxyWithDescriptor
        : BaseObjectProxy, IDescriptionsHolder
    {
        /// <summary>
        /// These two constructors only forward to the base proxy and leave all four code and
        /// descriptor properties null; only the copying constructor below assigns them.
        /// </summary>
        public BaseObjectProxyWithDescriptor(long baseObjectId, BaseObjectTypes baseObjectType, string baseObjectName) : base(baseObjectId, baseObjectType, baseObjectName) { }
        public BaseObjectProxyWithDescriptor(IBaseObject baseObject) : base(baseObject) { }

        public BaseObjectProxyWithDescriptor(BaseObjectProxy baseObject, string code1, string code2, string descriptor1,
            string descriptor2) : base(baseObject)
        {
            BaseObjectCode1 = code1;
            BaseObjectCode2 = code2;
            BaseObjectDescriptor1 = descriptor1;
            BaseObjectDescriptor2 = descriptor2;
        }

        public string BaseObjectCode1 { get; }
        public string BaseObjectCode2 { get; }
        public string BaseObjectDescriptor1 { get; }
        public string BaseObjectDescriptor2 { get; }
    }
}
