using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace XmlSerializerPlus.Core.Transformers
{
    /// <summary>
    /// Represents a transformer that represents the arrays or collections
    /// as a generic list contained inside transferring object.
    /// </summary>
    public sealed class CollectionTransformer : IMorphingTransformer
    {
        /// <summary>
        /// Store for serializer settings that are used to create
        /// nested transformers for the elements of the list.
        /// </summary>
        private SerializerSettings settings;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="settings">The collection that is supposed
        /// to instantiate nested transformers for considering the rules
        /// and other settings being implemented (SerializerSetings).</param>
        public CollectionTransformer(SerializerSettings settings)
        {
            this.settings = settings;
        }

        #region IMorphingTransformer Members

        /// <summary>
        /// Get the target type that is the type of collection, whereas
        /// sourceType is the type of its elements.
        /// </summary>
        /// <param name="morphedSourceType">The source type of array or collection
        /// to transform to the collection of proxy types. That is, elements
        /// are morphed using nested TransformerChain element, well as the 
        /// item type that also uses the nested TransformerChain element to
        /// morph the elements of collection, so it's a nested double morphing
        /// transformer.</param>
        public Type GetMorphedTargetType(Type morphedSourceType)
        {
            // The source type's ICollection<T> interface supplies the item type T, which is run
            // through its own chain to get the element type.
            var iface = CollectionHelper.ExtractInterface(morphedSourceType, this.SourceType);
            var sourceItemType = iface.GetGenericArguments()[0];
            Type targetItemType = sourceItemType;
            var nestedChain = new TransformerChain(new TypeContext(sourceItemType), settings);
            targetItemType = nestedChain.GetFinalType();

            var targetListType = typeof(List<string>).GetGenericTypeDefinition()
                .MakeGenericType(targetItemType);

            // The morphed type is an array of transformed items (e.g. ICollection<Foo> becomes
            // FooGenerated[]), because XmlSerializer handles arrays directly.
            return targetItemType.MakeArrayType();
        }

        #endregion

        #region ITransformer Members

        /// <summary>
        /// Get the Type of collection being used as source type.
        /// </summary>
        public Type SourceType
        {
            // This is the open generic ICollection<>; CollectionHelper matches concrete collection
            // types against it.
            get { return typeof(ICollection<int>).GetGenericTypeDefinition(); ; }
        }

        /// <summary>
        /// This method cannot be executed on dynamic type and thus
        /// will always throw NotSupportedException exception on execution.
        /// </summary>
        /// <exception cref="NotSupportedException">On execution.</exception>
        public Type TargetType
        {
            // The target type depends on the item type, so callers must use GetMorphedTargetType
            // instead.
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Transforms the collection of source items to the 
        /// collection of transformed items in the list using the
        /// nested TransformerChain instances and finally converts the
        /// morphed item types that result in the transferring object
        /// to the array.
        /// </summary>
        /// <param name="sourceValue">Transformers' implicitly invokes the
        /// GetValue(object) method of the MemberInfo class (or derived) so 
        /// that the sourceValue is the type that implements the SourceType 
        /// type itself.</param>
        /// <param name="targetValue">The morphed (transformed) array.</param>
        /// <returns>The new version of the table that is actually an array of the target item type.</returns>
        public object TransformToTarget(object sourceValue, object targetValue)
        {
            // A null collection stays null, and no empty array is made for it.
            if (sourceValue == null)
                return null;
            var genericListType = sourceValue.GetType();
            var iface = CollectionHelper.ExtractInterface(genericListType, this.SourceType);

            var sourceItemType = iface.GetGenericArguments()[0];
            Type targetItemType = sourceItemType;
            var nestedChain = new TransformerChain(new TypeContext(sourceItemType), settings);
            targetItemType = nestedChain.GetFinalType();

            var targetListType = typeof(List<string>).GetGenericTypeDefinition()
                .MakeGenericType(targetItemType);
            // Items are collected in a List<T> first and then copied out with ToArray, so the
            // output is a correctly typed T[] and not object[].
            var obj = Activator.CreateInstance(targetListType);
            foreach (var srcItem in (IEnumerable)sourceValue)
                CollectionHelper.GetAddMI(targetItemType).Invoke(
                    obj, new object[] { nestedChain.GetFinalValue(srcItem) });

            var converted = CollectionHelper.GetToArrayMI(
                    targetItemType
                ).Invoke(obj, new object[] { });
            return converted;
        }



        /// <summary>
        /// Transforms the object passed as array to the generic list so that
        /// XmlSerializer picks up the correct instance of it.
        /// </summary>
        /// <param name="sourceValue">The collection that receives the transformed items.</param>
        /// <param name="targetValue">The table containing items to transform to the actual
        /// collection passed to the GenericList sourceValue parameter.</param>
        /// <returns>The sourceValue parameter passed to the method. It can be
        /// instance of ICollection, IList, IEnumerable or whatever that is able to
        /// be implicitly cast from the type of the collection instance type (from ICollection instance).</returns>
        public object TransformToSource(object sourceValue, object targetValue)
        {
            // A null array leaves the collection as null rather than empty.
            if (targetValue == null)
                return null;
            // sourceValue must already be an instance; its runtime type, not the declared one,
            // picks the item type, so a null sourceValue throws here.
            var sourceObjType = CollectionHelper.ExtractInterface(
                sourceValue.GetType(),
                this.SourceType
            );
            var sourceItemType = sourceObjType.GetGenericArguments()[0];

            Type targetItemType = sourceItemType;
            var nestedChain = new TransformerChain(new TypeContext(sourceItemType), settings);
            targetItemType = nestedChain.GetFinalType();
            var targetListType = typeof(List<string>).GetGenericTypeDefinition()
                .MakeGenericType(targetItemType);

            // Items are appended to the existing collection and it is not cleared, so anything
            // already in it stays ahead of the deserialized items.
            foreach (var targetItem in (IEnumerable)targetValue)
                CollectionHelper.GetAddMI(sourceItemType).Invoke(sourceValue, new object[] { nestedChain.GetInitialValue(targetItem) });

            return sourceValue;
        }

        /// <summary>
        /// Gets whether transformers treats the transformed value at this position as
        /// the final type or not.
        /// </summary>
        public bool IsFinal
        {
            get { return true; }
        }

        #endregion
    }
}
