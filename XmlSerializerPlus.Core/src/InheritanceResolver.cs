/*
 * Maps types to associated objects and looks them up with inheritance in mind. A generic type is
 * always stored and matched by its open definition. A lookup returns the direct match first, then
 * matches from base classes (nearest first), then matches from implemented interfaces. Base-class
 * and interface matches are kept only for entries registered as inheritable. Callers that take
 * element 0 therefore always prefer an exact registration over an inherited one.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;

namespace XmlSerializerPlus.Core
{
    internal class InheritanceResolver<AssociatedObjectType>
    {
        /// <summary>
        /// Keyed by the open generic definition or the plain type, never by a closed generic type.
        /// </summary>
        Dictionary<Type, AssociatedObjectInfo> directLinks = new Dictionary<Type, AssociatedObjectInfo>();

        public void AddAssociatedObject(Type associatedType, bool canBeInherited, AssociatedObjectType obj)
        {
            var innerType = GetFinalType(associatedType);
            // Registering the same final type again replaces the earlier entry.
            directLinks[innerType] = new AssociatedObjectInfo(obj, canBeInherited);
        }

        private static Type GetFinalType(Type associatedType)
        {
            if (associatedType.IsGenericType)
            {
                // For example, Dictionary<string,int> and Dictionary<int,int> both collapse to
                // Dictionary<,> and share one entry.
                return associatedType.GetGenericTypeDefinition();
            }
            else
            {
                return associatedType;
            }
        }

        public AssociatedObjectType[] GetAssociatedObjects(Type t)
        {
            List<AssociatedObjectType> results = new List<AssociatedObjectType>();
            // A direct match is returned even when its entry is not marked inheritable.
            if (directLinks.ContainsKey(GetFinalType(t))) results.Add(directLinks[GetFinalType(t)].Obj);
            results.AddRange(GetInheritedObjects(t));
            results.AddRange(GetInterfaceObjects(t));
            return results.ToArray();
        }

        private IEnumerable<AssociatedObjectType> GetInterfaceObjects(Type t)
        {
            Type checkedType = GetFinalType(t);
            // Interfaces are read from the collapsed type, so a closed generic yields the
            // interfaces of its open definition, and each is collapsed again before lookup.
            foreach (var iface in checkedType.GetInterfaces())
            {
                var finalIfcae = GetFinalType(iface);
                if (directLinks.ContainsKey(finalIfcae) && directLinks[finalIfcae].CanBeInherited)
                {
                    yield return directLinks[finalIfcae].Obj;
                }
            }
        }

        private IEnumerable<AssociatedObjectType> GetInheritedObjects(Type t)
        {
            // Walks up the base chain one step per pass; object is checked as the last base, so an
            // inheritable entry for object matches every class.
            while (t != typeof (object) && t.BaseType != null)
            {
                t = GetFinalType(t.BaseType);

                if (directLinks.ContainsKey(t) && directLinks[t].CanBeInherited)
                {
                    yield return directLinks[t].Obj;
                }
            }
        }

        private struct AssociatedObjectInfo
        {
            private AssociatedObjectType obj;

            public AssociatedObjectInfo(AssociatedObjectType obj, bool canBeInherited)
            {
                this.obj = obj;
                this.canBeInherited = canBeInherited;
            }

            public AssociatedObjectType Obj
            {
                get { return obj; }
            }

            private bool canBeInherited;

            public bool CanBeInherited
            {
                get { return canBeInherited; }
            }
        }
    }
}
