/*
 * Pairs a list of objects with a sample empty object and a string key; ObjectType reports the
 * sample's runtime type.
 */
using System;
using System.Collections.Generic;

namespace DRADELIN.Base.Modules.DtoFactory.Classes.JsonCollection
{
    public class JsonCollectionDto
    {   
        /// <summary>
        /// EmptyObject must be set first, because with null this throws NullReferenceException.
        /// </summary>
        public Type ObjectType => EmptyObject.GetType();      
        public object EmptyObject { get; set; } 
        public string ValsKey { get; set; } = "";
        public List<object> Collection { get; set; }          
    }
}
