/*
 * Holds the fixed English message texts used by the core. Most are composite-format templates
 * whose {0} and {1} slots a caller fills, for example with string.Format. The class holds only
 * constants, so nothing here runs.
 */
using System;

namespace Tortalor.Aquilon2.Core
{
    /// <summary>
    /// Message templates used by the core
    /// </summary>
    [Serializable]
    public static class Constants
    {
        /// <summary>
        /// Two slots: {0} takes the whole text that was being split and {1} the piece that did not
        /// hold a valid long.
        /// </summary>
        public const string UnexpectedDataFormat = "Details: While selecting multilanguage information for properties (Title, Description) we got string: \"{0}\" thats has  wrong long value in place: \"{1}\"";
        public const string Item_Load_UnexpectedDataFormat = "When going to get language and property id from string \"{0}\" we get, a substring that not assignable to long.";
        public const string OneOfItemInArrayFieldWrong = "One of element of {0} argument is not field correctly.";
        public const string PropertyInfoParser_InitializationError = "Details: You need at least to set value of GroupId property, post propertInfoString to the object of PropertyInfoParser class.";
        public const string FatalDbAccessException_UnexpectedValue = "Request to database returns unexpected value. ";
        public const string DataBaseWrongFormatException_WrongFormat = "One of information stored in database has unexpected (wrong) format. ";
        /// <summary>
        /// {0} takes the class name and {1} free detail text, which is appended after the first
        /// sentence.
        /// </summary>
        public const string InvalidInitializationException_InitializationError = "Class {0} is not correctly initialized. {1}";
        public const string IntegrityDatabaseLostException = "Integrity of database was lost! Data \"{0}\" and \"{1}\" that getted from DB are different!";
        public const string GlobalPropertiesCantBeUpdated = "Global properties can be updated only by their holders (Item or Group).";
        public const string UpdateFailedException = "Update query \"{0}\" was failed. Transaction was rolledback.";
        /// <summary>
        /// {0} takes a method name and {1} a type name, and the text then sends the reader to a
        /// guide section.
        /// </summary>
        public const string MethodNotApplicableForThisAccessorType = "Method \"{0}\" not applicable for type \"{1}\". For more information look into \"Aquilon 2 Programming Guide -> Security subsytem\".";
        public const string CantCreateAbstractPropertyException = "Cant create abstract aquilon property in database. Please create one of descendant classes.";
    }
}
