/*
 * Holds a list of XMLItem trees inside a text property, keeping two forms of the same value: the
 * serialized text in the inherited _stringValue and the parsed list in _xmlItems. ObjectIsLast
 * records which form is newer: true means the list, false means the text. Reading TypedValue
 * parses the text first if the text is newer. Reading ObjectValue or StringValue writes the list
 * back to text first if the list is newer. The text is a root element wrapping one element per
 * item, each built by XMLItem.ToXML.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using Tortalor.KORM;

namespace Tortalor.Aquilon2.Core
{
    /// <summary>
    /// Property that holds a list of XML items
    /// </summary>
    [ClassMap("Properties_{CatalogId}")]
    [Serializable]
    public class XMLProperty : TextProperty, ILikable
    {
        protected List<XMLItem> _xmlItems;
        /// <summary>
        /// Starts false, so a new or cloned property treats its text as current and builds the list
        /// on the first TypedValue read.
        /// </summary>
        private bool _objectIsLast = false;// help to realize lasy deserializat

        #region constructors

        /// <summary>
        /// Each short constructor passes a default text and the type code XMLProperty to Init.
        /// </summary>
        public XMLProperty()
            : base()
        {
            Init("''", PropertyType.XMLProperty);
        }

        public XMLProperty(ContentLanguage currentLanguage)
            : base(currentLanguage)
        {
            Init("''", PropertyType.XMLProperty);
        }

        public XMLProperty(ContentLanguage currentLanguage, long catalogId)
            : base(currentLanguage, catalogId)
        {
            Init("''", PropertyType.XMLProperty);
        }

        public XMLProperty(ContentLanguage currentLanguage, long catalogId, long id)
            : base(currentLanguage, catalogId, id)
        {
            Init("''", PropertyType.XMLProperty);
        }


        /// <summary>
        /// Forwards every stored field to TextProperty without calling Init; Clone relies on this
        /// constructor.
        /// </summary>
        public XMLProperty(long id,
                    string title,
                    string description,
                    string metaTitle,
                    string metaDescription,
                    string metaKeywords,
                    DateTime creationDate,
                    ContentLanguage currentLanguage,
                    User lastChangeAuthor,
                    long lastChangeAuthorId,
                    DateTime lastModification,
                    User owner,
                    long ownerId,
                    long sortIndex,
                    EntityMetaStatus metaStatus,
                    long catalogId,
                    long groupId,
                    PropertyType ptype,
                    object value,
                    PropertiesGroup group,
                    bool isGlobal,
                    bool isLigual,
                    bool isMain,
                    bool isGroup,
                    long holderId,
                    string additionalInfo,
                    string defaultValue,
                    string alias,
                    bool isRequired,
                    bool isUnique,
                    bool isSystem
            )
            : base(id, title, description, metaTitle, metaDescription, metaKeywords,
                creationDate, currentLanguage, lastChangeAuthor, lastChangeAuthorId,
                lastModification, owner, ownerId, sortIndex, metaStatus, catalogId,
                groupId, ptype, value, group, isGlobal, isLigual, isMain, isGroup,
                holderId, additionalInfo, defaultValue, alias, 
                isRequired, isUnique, isSystem)
        {
        }


        #endregion constructors

        #region ICloneable Members

        /// <summary>
        /// Only constructor arguments carry over. _xmlItems is not passed and the clone's
        /// ObjectIsLast starts false, so list edits not yet written to text are absent from the
        /// copy. Each text field must also be non-null.
        /// </summary>
        public override object Clone()
        {
            return new XMLProperty(this._ID,
                                this._title.Clone().ToString(),
                                this._description.Clone().ToString(),
                                this._metaTitle.Clone().ToString(),
                                this._metaDescription.Clone().ToString(),
                                this._metaKeywords.Clone().ToString(),
                                this._creationDate,
                                this._currentLanguage,
                                null,
                                this._lastChangeAuthorId,
                                this._lastModification,
                                null,
                                this._ownerId,
                                this._sortIndex,
                                this._metaStatus,
                                this._catalogId,
                                this._propertiesGroupId,
                                this._ptype,
                                this._value,
                                null,
                                this._isGlobal,
                                this._isLingual,
                                this._isMain,
                                this._isGroup,
                                this._holderId,
                                this._additionalInfo,
                                this._systemDefaultValue,
                                this._alias,
                                this._isRequired,
                                this._isUnique,
                                this._isSystem
                    );
        }
        #endregion ICloneable Members

        #region Serialize/Deserialize methods

        [PropertyMap(Ignore = true)]
        public bool ObjectIsLast
        {
            get { return _objectIsLast; }
            set { _objectIsLast = value; }
        }

        [PropertyMap(Ignore = true)]
        public virtual List<XMLItem> TypedValue
        {
            get
            {
                // Parsing replaces _xmlItems with a new list built from the text, so any list
                // handed out earlier is no longer the one held here.
                if (ObjectIsLast == false)
                {
                    Deserialize();
                    ObjectIsLast = true;
                }

                if (_xmlItems == null)
                {
                    _xmlItems = new List<XMLItem>();
                }

                // Every read marks the property changed, because the returned list can be edited
                // in place without going through the setter.
                IsChanged = true;
                return _xmlItems;
            }
            set
            {// list value
                // This compares list references, not contents, so assigning the same list leaves
                // IsChanged as it was. A null list is stored as given, and the next read replaces
                // it with an empty list.
                if (_xmlItems != value)
                {
                    IsChanged = true;
                }
                _xmlItems = value;
                ObjectIsLast = true;
            }
        }

        [PropertyMap(Ignore = true)]
        public override object ObjectValue
        {
            get
            {
                // A newer list is first written into _stringValue. The flag then flips, so later
                // reads reuse that text until the list is read or set again.
                if (ObjectIsLast == true)
                {
                    Serialize();
                    ObjectIsLast = false;
                }
                return base.ObjectValue;
            }
            set
            {
                // if value is string then it is string beetween xml tags

                if (value is string)
                {
                    if (base.ObjectValue != value)
                    {
                        IsChanged = true;
                    }
                    base.ObjectValue = value;
                    ObjectIsLast = false;
                }

                // A value that is neither a string nor a List<XMLItem>, null included, fails both
                // tests and changes nothing.
                if (value is List<XMLItem>)
                {
                    List<XMLItem> tList = value as List<XMLItem>;

                    // Reading TypedValue here parses any pending text and sets IsChanged, so this
                    // branch always leaves the property marked as changed.
                    if (TypedValue != tList)
                    {
                        IsChanged = true;
                    }

                    TypedValue = tList;
                    ObjectIsLast = true;
                }
            }
        }

        [PropertyMap(Ignore = true)]
        public override string StringValue
        {
            get
            {
                if (ObjectIsLast == true)
                {
                    Serialize();
                    ObjectIsLast = false;
                }
                return base.StringValue;
            }
            set
            {
                // Setting text makes the text the newer form. _xmlItems stays as it is until the
                // next TypedValue read rebuilds it from this text.
                if (base.StringValue != value)
                {
                    IsChanged = true;
                }
                base.StringValue = value;
                ObjectIsLast = false;
            }
        }


        /// <remarks>
        /// when value is modyfied then need to serialize xml object to stringValue!!!
        /// </remarks>
        protected void Serialize()
        {
            StringBuilder strBld = new StringBuilder();
            XmlWriter wrt = XmlWriter.Create(strBld);

            wrt.WriteStartDocument();

            // An empty list produces a self-closing root. Deserialize does not find "<root>" in
            // that text, so it reads it back as empty text and an empty list.
            wrt.WriteStartElement("root");
            
            foreach (XMLItem xml in _xmlItems)
            {
                xml.ToXML(wrt);
            }

            wrt.WriteEndElement();
            wrt.WriteEndDocument();
            wrt.Close();

            // The result is written straight to the field, bypassing the StringValue setter, so
            // serializing alone never changes IsChanged.
            _stringValue = strBld.ToString();
        }

        protected void Deserialize()
        {
            // Null or empty text gives an empty list.
            if (string.IsNullOrEmpty(_stringValue))
            {
                _xmlItems = new List<XMLItem>();
                return;
            }
            _xmlItems = new List<XMLItem>();

            string str = _stringValue;

            if (!string.IsNullOrEmpty(str))
            {// keep only the part from <root> to </root>
                // Only the first "<root>" and the first "</root>" are searched for, as exact text.
                // Everything outside them is dropped, a utf-16 declaration is put in front, and
                // the trimmed text replaces _stringValue.
                int rootStart = str.IndexOf("<root>");
                int rootEnd = str.IndexOf("</root>");

                if (rootStart >= 0 && rootEnd >= 0)
                {
                    str = str.Substring(rootStart, rootEnd - rootStart + "</root>".Length);
                    if (!string.IsNullOrEmpty(str))
                    {
                        str = "<?xml version=\"1.0\" encoding=\"utf-16\"?>" + str;
                        _stringValue = str;
                    }
                }
                else
                {
                    // Text that lacks either marker, a self-closing root included, is cleared and
                    // gives an empty list.
                    _stringValue = "";
                    return;
                }
            }

            // The text is encoded as UTF-16 bytes so that it matches the utf-16 declaration the
            // reader meets first.
            XmlReader r = XmlReader.Create(new MemoryStream(Encoding.Unicode.GetBytes(_stringValue)));


            if (r.Read() == false)
            {
                return;
            }
            
            if (r.NodeType != XmlNodeType.XmlDeclaration)
            {
                return;
            }


            r.Read();

            if (r.IsEmptyElement)
            {
                return;
            }

            // Steps inside root onto the first child, or onto </root> when root has no children.
            // Each FromXML call consumes one whole item, so the loop stops at the closing tag.
            r.Read();
            bool isEmpty = r.IsEmptyElement;

            do
            {
                if (r.IsStartElement() == false)
                {
                    break;
                }
                _xmlItems.Add(XMLItem.FromXML(r));

            } while (r.IsStartElement());

            // isEmpty was taken from the first child, so </root> is read here only when that child
            // was not self-closing.
            if (isEmpty == false)
            {
                r.ReadEndElement();
            }
        }

        #endregion Serialize/Deserialize methods
    } //XMLProperty
} //namespace
