/*
 * Reflection helpers for working with generic collections whose element types are known only at
 * run time. They fetch Add or ToArray for concrete element types and find the closed generic
 * interface a type implements.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace XmlSerializerPlus.Core.Transformers
{
    internal static class CollectionHelper
    {
        public static MethodInfo GetToArrayMI(Type itemType)
        {
            // Returns List<T>.ToArray for the given T.
            return typeof(List<>).GetGenericTypeDefinition()
                    .MakeGenericType(itemType)
                    .GetMethod("ToArray");
        }

        public static MethodInfo GetAddMI(Type itemType)
        {
            // Add is taken from ICollection<T>, so it works on any collection implementing that
            // interface.
            return typeof(ICollection<>).GetGenericTypeDefinition()
                .MakeGenericType(itemType)
                .GetMethod("Add");
        }

        public static MethodInfo GetDictAddMI(Type kItemType, Type vItemType)
        {
            return typeof(IDictionary<,>).GetGenericTypeDefinition()
                .MakeGenericType(kItemType, vItemType)
                .GetMethod("Add");
        }

        /// <summary>
        /// For example, Dictionary&lt;string,int&gt; with IDictionary&lt;,&gt; returns
        /// IDictionary&lt;string,int&gt;. A type that is itself a closed form of the interface is
        /// returned as is.
        /// </summary>
        public static Type ExtractInterface(Type morphedSourceType, Type interfaceType)
        {
            if (morphedSourceType.IsGenericType && morphedSourceType.GetGenericTypeDefinition() == interfaceType)
                return morphedSourceType;
            foreach (var item in morphedSourceType.GetInterfaces())
            {
                if (item.IsGenericType)
                    if (item.GetGenericTypeDefinition() == interfaceType)
                        return item;
            }
            // Thrown when the type implements no closed form of the interface.
            throw new ApplicationException();
        }
    }
}
