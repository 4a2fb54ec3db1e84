/*
 * Defines the exception types the mapping layer raises. Each one derives directly from Exception
 * and builds its whole message in the constructor by joining the arguments into fixed English
 * text. No argument is kept as a separate property, so callers that catch these can read the
 * details only from Message. In C# string concatenation a null argument adds nothing to the
 * message.
 */
using System;

namespace Tortalor.KORM.Exceptions
{
    public class InvalidMappingException : Exception
    {
        /// <summary>
        /// The additionalInfo text goes at the end, after the hint to check the PropertyMap
        /// attribute. For example, type "Order" and property "Id" produce a message naming 'Order'
        /// and property Id.
        /// </summary>
        public InvalidMappingException(string type, string propertyName, string additionalInfo) : base("There is invalid mapping detected for Type: '" + type + "' in property " + propertyName + " please check PropertyMap attribute. " + additionalInfo)
        {
        }
    }

    public class InvalidDynamicMappingException : Exception
    {
        /// <summary>
        /// The path is the whole dynamic mapping expression. Current is the element being read when
        /// it failed, which helps locate the broken step in a longer path.
        /// </summary>
        public InvalidDynamicMappingException(string path, string current, string objectType, string additionalInfo) : base("There is invalid dynamical mapping detected in object '" + objectType + "' : '" + path + "' error occured near getting value of '" + current + "' element. " + additionalInfo)
        {
        }
    }

    public class UnsupportedDataProviderTypeException : Exception
    {
        /// <summary>
        /// No arguments are taken, so the message never says which provider type was rejected.
        /// </summary>
        public UnsupportedDataProviderTypeException() : base("Sorry but provide type that you have post to 'SetDefaultConnection' function, currently not supported.")
        {
        }
    }

    public class AnAmbigiosKeyFieldException : Exception
    {
        /// <summary>
        /// Only the type name changes. The rest tells the reader to choose the key property by name
        /// when more than one property is marked as the key.
        /// </summary>
        public AnAmbigiosKeyFieldException(string typeName) : base("Class of type \"" + typeName + "\" marked by attribute PropertyMap with value of property IsKeyField more then once, so ORM subsystem can not identify  what KeyField you want to use in method InsertIdentity. Problem solving: Use  method InsertIdentityBy thats allow you to post a name of KeyField property.")
        {
        }
    }

    public class KeyFieldAttributeNotFoundException : Exception
    {
        public KeyFieldAttributeNotFoundException(string typeName) : base("No one property in class '" + typeName + "' marked by attribute PropertyMap(IsKeyField = true), so we cant generate select query. To solve this problem please use method ended with \"By\", or mark one of class property by PropertyMap(IsKeyField = true) attribute. ")
        {
        }
    }

    public class KeyFieldInvalidTypeException : Exception
    {
        /// <summary>
        /// Compares the declared type of the key property with the database IDENTITY column type.
        /// Both are passed as strings.
        /// </summary>
        public KeyFieldInvalidTypeException(string typeName, string propertyType, string identityType) : base("Type of property thats mapped by PropertyMap(IsKeyFields=true) attribute  in class \"" + typeName + "\" is \"" + propertyType + "\" thats not compatible to IDENTITY column type - \"" + identityType + "\" in to your database.")
        {
        }
    }

    public class PostedPropertyNameHasInvalidTypeException : Exception
    {
        public PostedPropertyNameHasInvalidTypeException(string typeName, string propertyName, string propertyType, string identityType) : base("Posted \"propertyName\" - \"" + propertyName + "\" has type - \"" + propertyType + "\" thats different to type of IDENTITY column - \"" + identityType + "\" in your database!")
        {
        }
    }

    public class PropertyNotFoundException : Exception
    {
        public PropertyNotFoundException(string typeName, string propertyName) : base("Property with name " + propertyName + " not found in the class " + typeName + " check your code before post this name of property in to methods of ORM subsystem.")
        {
        }
    }

    public class DynamicalValueNotFoundException : Exception
    {
        /// <summary>
        /// The message names dynamicValueArray as the argument that lacked the required value.
        /// </summary>
        public DynamicalValueNotFoundException(string typeName, string dynamicalValue) : base("While creating dynamical binding list for class \"" + typeName + "\" ORM subsytem found that you dont passed required dynamic value - \"" + dynamicalValue + "\". Argument name: 'dynamicValueArray'.")
        {
        }
    }
}
