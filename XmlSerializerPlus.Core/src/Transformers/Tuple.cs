/*
 * Key/value pair that XmlSerializer writes under the type name KVPair, used as the list item when
 * dictionaries are transformed.
 */
using System;
using System.Xml.Serialization;

namespace XmlSerializerPlus.Core.Transformers
{
    [XmlType("KVPair")]
    public class Tuple<KeyType, ValueType>: ITuple
    {
        private Tuple() { }

        public Tuple(KeyType objKey, ValueType objValue)
        {
            this.objKey = objKey;
            this.objValue = objValue;
        }

        private KeyType objKey;

        /// <summary>
        /// Key and Value are public read-write properties, so XmlSerializer writes and reads both.
        /// </summary>
        public KeyType Key
        {
            get { return objKey; }
            set { objKey = value; }
        }

        private ValueType objValue;

        public ValueType Value
        {
            get { return objValue; }
            set { objValue = value; }
        }

        #region ITuple Members

        /// <summary>
        /// The untyped ITuple view lets DictionaryTransformer read pairs without knowing the key
        /// and value types.
        /// </summary>
        object ITuple.Key
        {
            get { return Key; }
        }

        object ITuple.Value
        {
            get { return Value; }
        }

        #endregion
    }
}
