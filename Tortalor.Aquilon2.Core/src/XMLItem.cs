/*
 * Base for nodes of an XML tree that write and read themselves. ToXML emits an element named after
 * the runtime type's simple name, then the subclass's fields, then each sub-item in order. FromXML
 * reverses this: it finds an XMLItem type with that name among all loaded assemblies and
 * instantiates it. A round trip therefore needs subclass names that are unique across loaded
 * assemblies and a public parameterless constructor on each subclass. Types that are found are
 * cached in a shared dictionary under a lock.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

namespace Tortalor.Aquilon2.Core
{
    public abstract class XMLItem
    {
        private static Dictionary<string, Type> _typesCache = new Dictionary<string, Type>();

        protected abstract void WriteFields(XmlWriter writer);
        protected abstract void ReadFields(XmlReader reader);

        private List<XMLItem> _subItems = new List<XMLItem>();

        public XMLItem()
        {
        }

        public List<XMLItem> SubItems
        {
            get { return _subItems;}
            set { _subItems = value; }
        }

        internal void ToXML(XmlWriter writer) 
        {
            writer.WriteStartElement(GetTypeStr());
            WriteFields(writer);

            foreach (XMLItem item in SubItems)
            {
                item.ToXML(writer);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Expects the reader on the item's start tag and leaves it past the item's end.
        /// IsEmptyElement is read after ReadFields, so its result depends on where ReadFields
        /// leaves the reader.
        /// </summary>
        internal static XMLItem FromXML(XmlReader reader) 
        {
            XMLItem item = (XMLItem)Activator.CreateInstance(GetTypeFromString(reader.LocalName));
            item.ReadFields(reader);
            bool isEmpty = reader.IsEmptyElement;

            if (isEmpty==false)
            {
                reader.Read();

                while (reader.IsStartElement())
                {
                    item.SubItems.Add(XMLItem.FromXML(reader));
                }
            }


            // A self-closing element has no end tag, so the reader just moves past it.
            if (reader.IsStartElement() == false && isEmpty == false)
            {
                reader.ReadEndElement();
            }
            else
            {
                reader.Read();
            }

            return item;
        }

        private string GetTypeStr()
        {
            return this.GetType().Name;
        }

        /// <summary>
        /// The first type found with this name wins. An unknown name returns null, which makes
        /// CreateInstance in FromXML throw. Misses are not cached, so each miss scans every
        /// assembly again.
        /// </summary>
        private static Type GetTypeFromString(string type)
        {
            lock (_typesCache)
            {
                if (_typesCache.ContainsKey(type))
                {
                    return _typesCache[type];
                }

                foreach (Assembly assem in AppDomain.CurrentDomain.GetAssemblies())
                {
                    foreach (Type t in assem.GetTypes())
                    {
                        if (t.Name == type
                            && typeof(XMLItem).IsAssignableFrom(t))
                        {
                            if (!_typesCache.ContainsKey(type))
                            {
                                _typesCache.Add(type, t);
                            }
                            return t;
                        }
                    }
                }

                return null;
            }
        }
    }
}
