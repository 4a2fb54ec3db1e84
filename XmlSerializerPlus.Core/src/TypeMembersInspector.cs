/*
 * Lists the members of a type to serialize: instance fields first, then instance properties,
 * public or not. It skips members marked with XmlIgnore and those the selection strategy rejects.
 */
using System;
using System.Reflection;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace XmlSerializerPlus.Core
{
    internal class TypeMembersInspector
    {
        ISelectionStrategy strat;

        public TypeMembersInspector(ISelectionStrategy strat)
        {
            this.strat = strat;
        }

        private bool CheckIgnore(MemberInfo mi)
        {
            // Passing true asks reflection to include inherited XmlIgnore attributes.
            return (mi.GetCustomAttributes(typeof(XmlIgnoreAttribute), true).Length != 0);
        }

        public IEnumerable<MemberInfo> GetSerializableMembers(Type t)
        {
            // Private fields declared in base classes are not returned by this call.
            foreach (var item in t.GetFields(
                BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance))
            {
                if (CheckIgnore(item)) continue;
                // The XmlIgnore check comes first, so an ignored member is dropped whatever the
                // strategy says.
                if (!strat.ShouldSerialize(item)) continue;
                yield return item;
            }

            foreach (var item in t.GetProperties(
                BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance))
            {
                if (CheckIgnore(item)) continue;
                if (!strat.ShouldSerialize(item)) continue;
                yield return item;
            }
        }
    }
}
