/*
 * Saves objects to XML and reads them back through XmlSerializerPlus's SerializerFacade, with
 * collection and dictionary transformers installed in both directions. The isData flag picks the
 * member filter. SerializeStructure keeps value-type and string fields from two named modules.
 * SerializeData also limits ContentLanguage, Catalog and Group objects to _ID, and Property
 * objects to ids and value fields. Loading needs the same flag that was used for saving. Before
 * writing, the save path strips the XML declaration and every xmlns attribute from the text.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Reflection;
using System.Text;
using Tortalor.KORM;
using XmlSerializerPlus;
using XmlSerializerPlus.Core;
using XmlSerializerPlus.Core.Transformers;

namespace Tortalor.Aquilon2.Core
{
    /// <summary>
    /// XML Serializer facade
    /// </summary>
    public static class XMLIO
    {
        /// <summary>
        /// Any exception returns false. The text reaches sr only after it is complete, so a failure
        /// writes nothing. sr is neither flushed nor closed here.
        /// </summary>
        public static bool SaveObjectsToXML<T>(T objects, StreamWriter sr, bool isData = false)
        {
            try
            {
                StringBuilder strBld = new StringBuilder();

                // Crate the Instance of the Serializer Setting Class
                var settings = new SerializerSettings();
                settings.AddGlobalTypeTransformer(new CollectionTransformer(settings));
                settings.AddGlobalTypeTransformer(new DictionaryTransformer(settings));

                if (isData)
                {
                    settings.SetSelectionStrategy(new SerializeData());
                }
                else
                {
                    settings.SetSelectionStrategy(new SerializeStructure());
                }
                // ... and supply it to the SerializerFacade during construction.
                var serializer =
                        new SerializerFacade<T>(settings);

                XmlWriterSettings xs = new XmlWriterSettings();
                xs.Indent = true;

                // An XmlWriter over a StringBuilder declares utf-16 encoding, and that exact
                // declaration text is what the next step removes.
                using (XmlWriter writer = XmlWriter.Create(strBld, xs))
                {
                    serializer.Serialize(writer, objects);
                }
                // Only this exact spelling is removed. Indenting puts a line break after the
                // declaration, so that line break stays at the start of the text.
                strBld = strBld.Replace("<?xml version=\"1.0\" encoding=\"utf-16\"?>", "");

                string strForWrite = strBld.ToString();
                // remove xsd, xmlns definitions
                while (strForWrite.Contains(" xmlns"))
                {
                    // xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance" xmlns:xsd="http://www.w3.org/2001/XMLSchema">
                    int start = strForWrite.IndexOf(" xmlns"); // start of string " xmlns = "
                    int nextSpace = strForWrite.IndexOf(" ", start + 1); // first space
                    int tagEnd = strForWrite.IndexOf(">", start + 1); // end of tag
                    // If no space follows, nextSpace is -1 and is less than tagEnd, so Remove gets a
                    // negative count and throws, which the catch turns into false.
                    if (nextSpace < tagEnd)
                    {   // remove a atribute
                        // Example: for <Root xmlns:xsi="a" xmlns:xsd="b">, the first pass finds a
                        // space before xmlns:xsd and removes only xmlns:xsi="a". On the second
                        // pass the next space lies past the ">", so the else branch cuts up to
                        // ">", which leaves <Root>.
                        strForWrite = strForWrite.Remove(start, nextSpace - start);
                    }
                    else
                    {
                        strForWrite = strForWrite.Remove(start, tagEnd - start);
                    }
                }

                sr.Write(strForWrite);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Closing the reader does not close stream, because a reader from XmlReader.Create closes
        /// its input only when CloseInput is set.
        /// </summary>
        public static T LoadObjectsFromXML<T>(Stream stream, bool isData = false)
        {
            // Create an XmlReader
            XmlReader xw = XmlReader.Create(stream);
            T ret = LoadObjectsFromXmlReader<T>(xw, isData);
            xw.Close();


            return ret;
        }

        /// <summary>
        /// Reads from _xw at its current position. Pass the same isData that was used at save time
        /// so that the same fields are selected.
        /// </summary>
        public static T LoadObjectsFromXmlReader<T>(XmlReader _xw, bool isData)
        {
            // Create the Serializer Setting Class
            var settings = new SerializerSettings();
            settings.AddGlobalTypeTransformer(new CollectionTransformer(settings));
            settings.AddGlobalTypeTransformer(new DictionaryTransformer(settings));

            if (isData)
            {
                settings.SetSelectionStrategy(new SerializeData());
            }
            else
            {
                settings.SetSelectionStrategy(new SerializeStructure());
            }
            // Supply the Serializer Settings to the SerializerFacade during construction.
            var serializer = new SerializerFacade<T>(settings);

            XmlReaderSettings rr = new XmlReaderSettings();
            rr.ConformanceLevel = ConformanceLevel.Auto;
            rr.IgnoreWhitespace = true;

            return serializer.Deserialize(_xw);
        }
    }

    /// <summary>
    /// Only structurt members - field or properties 
    /// </summary>
    class SerializeStructure : ISelectionStrategy
    {
        /// <summary>
        /// Tests run in this order: a member that is not a field is rejected, then a field whose
        /// type is neither a value type nor string, then a field not defined in the module Core.dll
        /// or XmlSerializerPlus.Core.dll (names are compared ignoring case). Example: an int field
        /// of a class in Core.dll passes, but a List&lt;int&gt; field or an int field from another
        /// assembly does not.
        /// </summary>
        public bool ShouldSerialize(System.Reflection.MemberInfo info)
        {
            if (info is System.Reflection.FieldInfo)
            {
                System.Reflection.FieldInfo inf = (System.Reflection.FieldInfo)info;

                if ((inf.FieldType.IsValueType == false) && (inf.FieldType != typeof(string)))
                {
                    return false;
                }
            }
            else
            {   // Propertyes cannot deserialize, constructor witout set cannot call
                // metod internall because name is protected
                return false;
            }

            if (info.MemberType == System.Reflection.MemberTypes.Property)
            {
                return false;
            }

            if (info.Module.Name.Equals("Core.dll", StringComparison.InvariantCultureIgnoreCase)
                    || info.Module.Name.Equals("XmlSerializerPlus.Core.dll", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            return false;
        }

    }
    /// <summary>
    /// If set true then save data fields, else only structure field
    /// </summary>
    class SerializeData : ISelectionStrategy
    {
        int[] flags = new int[5];
        /// <summary>
        /// Tests run in order and the first match decides: DateTime parts, then types reduced to
        /// _ID, then Property classes, then general field rules like SerializeStructure's.
        /// </summary>
        public bool ShouldSerialize(System.Reflection.MemberInfo info)
        {
            // For DateTime, only the seven parts from Year down to Millisecond are kept. Other
            // DateTime members fall through to the module check, which rejects them.
            if (info.DeclaringType.Name == "DateTime")
            {
                if (
                    (info.Name == "Day")
                    || (info.Name == "Hour")
                    || (info.Name == "Millisecond")
                    || (info.Name == "Minute")
                    || (info.Name == "Month")
                    || (info.Name == "Second")
                    || (info.Name == "Year")
                    )
                {
                    if (info is System.Reflection.PropertyInfo)
                    {
                        System.Reflection.PropertyInfo pr = (System.Reflection.PropertyInfo)info;
                    }
                    return true;
                }
            }

            // ContentLanguage, Catalog and Group each keep only their _ID. These types are matched
            // by simple name, so a type with one of these names in any namespace is treated the
            // same way.
            if (info.ReflectedType.Name == "ContentLanguage")
            {
                if (info.Name == "_ID")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            if (info.ReflectedType.Name == "Catalog")
            {
                if (info.Name == "_ID")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            if (info.ReflectedType.Name == "Group")
            {
                if (info.Name == "_ID")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            // This branch matches Property itself and classes whose direct base is named Property,
            // such as DecimalProperty. Members reflected through XMLProperty, whose base is
            // TextProperty, skip it.
            if (info.ReflectedType.BaseType.Name == "Property" || info.ReflectedType.Name == "Property")
            {
                if (info.Name == "_ID")
                {
                    return true;
                }
                if (info.Name == "_holderId")
                {
                    return true;
                }
                // Apart from _ID and _holderId, a member is kept only if PropertyValue is declared
                // on it, for example DecimalProperty._decimalValue. The lookup passes inherit as
                // false.
                if (info.GetCustomAttributes(typeof(PropertyValue), false).Length > 0)
                {// there have Attribute PropertyValue
                    return true;
                }
                else
                {
                    return false;
                }
            }

            if (info is System.Reflection.FieldInfo)
            {
                System.Reflection.FieldInfo inf = (System.Reflection.FieldInfo)info;

                // Past the special cases, only value-type, string or DateTime fields from the two
                // named modules are kept.
                if ((inf.FieldType.IsValueType == false) && (inf.FieldType != typeof(string)) && (inf.FieldType != typeof(DateTime)))
                {
                    return false;
                }
            }
            else
            {   // Propertyes cannot deserialize, constructior witout set cannot call
                // metod internall because name is protected
                return false;
            }

            if (info.MemberType == System.Reflection.MemberTypes.Property)
            {
                return false;
            }

            if (info.Module.Name.Equals("Core.dll", StringComparison.InvariantCultureIgnoreCase)
                    || info.Module.Name.Equals("XmlSerializerPlus.Core.dll", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            return false;
        }
    }
}
