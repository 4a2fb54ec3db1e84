namespace XmlSerializerPlus.Core.Transformers
{
    /// <summary>
    /// Defines the tupple interface that is implemented by the classes
    /// ProxyKeyValuePair and DynamicKeyValuePair.
    /// </summary>
    internal interface ITuple
    {
        /// <summary>
        /// Gets the key of the tuple.
        /// </summary>
        object Key { get; }
        /// <summary>
        /// Gets the value of the tuple.
        /// </summary>
        object Value { get; }
    }
}
