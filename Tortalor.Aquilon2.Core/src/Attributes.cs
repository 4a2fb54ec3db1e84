/*
 * Defines two data-free marker attributes and a selection strategy for XmlSerializerPlus that
 * chooses members by whether they carry ComplexValue.
 */
using System;


namespace Tortalor.Aquilon2.Core
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = false, AllowMultiple = true)]
    public sealed class PropertyValue : Attribute
    {
        public PropertyValue()
        {
        }

    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, Inherited = false, AllowMultiple = true)]
    public sealed class ComplexValue : Attribute
    {
        public ComplexValue()
        {
        }

    }

    public class ComplexValueSelectionStratagy : XmlSerializerPlus.Core.ISelectionStrategy
    {
        public bool ShouldSerialize(System.Reflection.MemberInfo info)
        {
            // Because ComplexValue sets Inherited = false, only attributes declared directly on
            // this member count, despite the true flag.
            if (info.GetCustomAttributes(typeof(ComplexValue), true).Length > 0)
                return true;

            return false;
        }
    }


}
