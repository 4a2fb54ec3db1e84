/*
 * Morphing transformer that turns any IDictionary<K,V> into a List<Tuple<K,V>>, which
 * XmlSerializer can write, and fills a dictionary back from such a list. Its source type is the
 * open IDictionary<,>. Because it is morphing, it is registered as inheritable and found through
 * the interfaces of concrete dictionary classes. The concrete target type comes from
 * GetMorphedTargetType through MorphingTransformerHolder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace XmlSerializerPlus.Core.Transformers
{
    public sealed class DictionaryTransformer : IMorphingTransformer
    {
        private SerializerSettings settings;

        public DictionaryTransformer(SerializerSettings settings)
        {
            this.settings = settings;
        }

        #region IMorphingTransformer Members

        public Type SourceType
        {
            // The open definition lets one registration cover every key and value type.
            get { return typeof(IDictionary<string, string>).GetGenericTypeDefinition(); }
        }

        public Type TargetType
        {
            // There is no single target type; callers go through GetMorphedTargetType instead.
            get { throw new NotSupportedException(); }
        }

        public bool IsFinal
        {
            // Not final, so the chain keeps looking up a transformer for the produced list type.
            get { return false; }
        }

        /// <summary>
        /// The supplied targetValue is ignored and a new list is built. For example, {"a":1}
        /// becomes a List&lt;Tuple&lt;string,int&gt;&gt; holding Tuple("a",1).
        /// </summary>
        public object TransformToTarget(object sourceValue, object targetValue)
        {
            Type targetType = GetMorphedTargetType(sourceValue.GetType());
            Type tupleType = GetTupleType(sourceValue.GetType());
            object targetList = Activator.CreateInstance(targetType);
            foreach (var item in ((IEnumerable)sourceValue))
            {
                CollectionHelper.GetAddMI(tupleType).Invoke(targetList, new object[] { CreateTupleFromKVPair(item, tupleType) });
            }
            return targetList;
        }

        private object CreateTupleFromKVPair(object kvPair, Type tupleType)
        {
            // Key and Value are read by name through reflection, because the entry type is known
            // only at run time.
            object tuple =
                Activator.CreateInstance(
                    tupleType,
                    new object[] {
                    kvPair.GetType().GetProperty("Key").GetValue(kvPair, null),
                    kvPair.GetType().GetProperty("Value").GetValue(kvPair, null)
                });
            return tuple;
        }

        /// <summary>
        /// Adds each pair to the dictionary instance that the chain created for sourceValue, and
        /// returns that instance; sourceValue must therefore be non-null.
        /// </summary>
        public object TransformToSource(object sourceValue, object targetValue)
        {
            Type IDictInterface = CollectionHelper.ExtractInterface(sourceValue.GetType(), SourceType);
            Type kItemType = IDictInterface.GetGenericArguments()[0];
            Type vItemType = IDictInterface.GetGenericArguments()[1];
            Type tuple = GetTupleType(sourceValue.GetType());
            foreach (ITuple tupleItem in ((IEnumerable)targetValue))
            {
                // Duplicate keys in the list make IDictionary.Add throw.
                CollectionHelper.GetDictAddMI(kItemType, vItemType).Invoke(sourceValue, new object[] { tupleItem.Key, tupleItem.Value });
            }
            return sourceValue;
        }

        private Type GetTupleType(Type sourceType)
        {
            Type IDictInterface = CollectionHelper.ExtractInterface(sourceType, SourceType);
            Type kItemType = IDictInterface.GetGenericArguments()[0];
            Type vItemType = IDictInterface.GetGenericArguments()[1];
            return typeof(Tuple<,>).GetGenericTypeDefinition().MakeGenericType(kItemType, vItemType);
        }

        /// <summary>
        /// For example, Dictionary&lt;string,int&gt; gives List&lt;Tuple&lt;string,int&gt;&gt;.
        /// </summary>
        public Type GetMorphedTargetType(Type morphedSourceType)
        {
            Type tupleType = GetTupleType(morphedSourceType);
            return typeof(List<>).GetGenericTypeDefinition().MakeGenericType(tupleType);
        }


        #endregion
    }
}
