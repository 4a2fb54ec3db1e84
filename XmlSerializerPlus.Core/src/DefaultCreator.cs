/*
 * Creates instances of a fixed type through Activator, passing true so that a non-public
 * parameterless constructor can also be used.
 */
using System;

namespace XmlSerializerPlus.Core
{
    public sealed class DefaultCreator : IInstanceCreator<object>
    {
        private Type t;

        public DefaultCreator(Type t)
        {
            this.t = t;
        }

        public object Create()
        {
            return Activator.CreateInstance(t, true);
        }

        #region IInstanceCreator Members

        /// <summary>
        /// The non-generic interface call forwards to the public Create.
        /// </summary>
        object IInstanceCreator.Create()
        {
            return Create();
        }

        #endregion
    }
}
