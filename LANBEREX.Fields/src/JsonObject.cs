using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Newtonsoft.Json;


namespace LANBEREX.Fields
{
    #region Базовые классы (полезны для указания базового типа).
   
    /// <summary>
    /// Basic object for objects types in fields.
    /// </summary>
    [Serializable()]
    public class ClonnableJsonObject : ICloneable
    {
        /// <summary>
        /// Restores the object.
        /// </summary>
        /// <param name="json">The json.</param>
        /// <param name="objectType">Type of the object.</param>
        /// <returns>Deserialized object or null</returns>
        public static object RestoreObject(string json, Type objectType, bool restoreEmpy = false)
        {
            object rtrn = null;
            // An empty input returns null unless restoreEmpy is set, in which case it becomes
            // "{}".
            if (string.IsNullOrEmpty(json))
            {
                if (restoreEmpy)
                {
                    json = "{}";
                }
            }
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    // Any parse error is swallowed and null returned, so callers cannot tell bad
                    // JSON from empty input.
                    rtrn = Newtonsoft.Json.JsonConvert.DeserializeObject(json, objectType, Config.JsonDateFormatSettings);
                }
                catch (Exception e)
                {
                    e.ToString();
                    rtrn = null;
                }
            }
            return rtrn;
        }


        /// <summary>
        /// Gets the json presentation of the classinstance.
        /// </summary>
        /// <value>
        /// The json presentation of the classinstance.
        /// </value>
        [JsonIgnore]
        public string Json {
            // Serializes the runtime type, so derived members are included apart from those marked
            // JsonIgnore.
            get { return Newtonsoft.Json.JsonConvert.SerializeObject(this, Config.JsonDateFormatSettings); }
        }

        /// <summary>
        /// Clones the object by json serialization
        /// </summary>
        /// <returns>cloned object</returns>
        public object Clone()
        {
            // Deep copy by serialize and parse; members ignored by JSON are not copied and come
            // back at their defaults.
            return ClonnableJsonObject.RestoreObject(this.Json, this.GetType());
        }
    }


    /// <summary>
    /// Another basic class for objects in fileds.
    /// </summary>
    [Serializable()]
    public abstract class JsonObject : ClonnableJsonObject
    {
        /// <summary>
        /// Removes value from object
        /// </summary>
        public abstract void Clear();

        /// <summary>
        /// Removes data from DB and clears object
        /// </summary>
        /// <param name="tran">Transaction for removing data</param>
        /// <returns>State of operation</returns>
        public abstract bool Remove(System.Data.SqlClient.SqlTransaction tran = null);

        /// <summary>
        /// Gets a value indicating warning level of field.
        /// </summary>
        /// <value>
        /// The warning state.
        /// </value>
        [JsonIgnore]
        public abstract ObjectWarningState WarningState { get; }

        /// <summary>
        /// Gets the class description (for example 'SSP').
        /// </summary>
        /// <value>
        /// The class description.
        /// </value>
        [JsonIgnore]
        public abstract string ClassDescription { get; }

        /// <summary>
        /// Gets the short presentation of object.
        /// </summary>
        /// <value>
        /// The short value presentation.
        /// </value>
        [JsonIgnore]
        public abstract string ShortValue { get; }


        /// <summary>
        /// Summary presentation of value. Default: ShortValue
        /// </summary>
        [JsonIgnore]
        public virtual string SummaryValue
        {
            get
            {
                // Derived classes that do not override it show the same text as ShortValue.
                return ShortValue;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is empty.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is empty; otherwise, <c>false</c>.
        /// </value>
        [JsonIgnore]
        public abstract bool IsEmpty { get; }

        /// <summary>
        /// Gets a value indicating whether this instance has valid value.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is valid; otherwise, <c>false</c>.
        /// </value>
        [JsonIgnore]
        public abstract bool IsValid { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is fully completed.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is fully completed; otherwise, <c>false</c>.
        /// </value>
        [JsonIgnore]
        public abstract bool IsFullyCompleted { get; }


        /// <summary>
        /// Sets the fields values. Simply means a fielld group for this object.
        /// </summary>
        /// <param name="group">The fields group.</param>
        public abstract void SetFieldsValues(FieldGroup group);

        /// <summary>
        /// Gets the fields values. Simply means a fielld group for this object.
        /// </summary>
        /// <returns>FieldGroup</returns>
        public abstract FieldGroup GetFieldsValues();

        /// <summary>
        /// Если установлено в true, то NonSerializedAttribute будут так же сериализованными.
        /// </summary>
        [JsonIgnore]
        public virtual bool NeedSerializeIgnoredAttributes { get; set; }

        /// <summary>
        /// Процедура DESIGN. Заменяет NULL на пустую строку в любом решении.
        /// </summary>
        /// <param name="value">Значение.</param>
        /// <returns>Не NULL строка.</returns>
        protected string NullToEmpty(string value)
        {
            string rtrn = value;
            if (rtrn == null) { rtrn = ""; }
            return rtrn;
        }

        /// <summary>
        /// Loads the data from DB
        /// </summary>
        /// <param name="tran">The transaction.</param>
        public virtual void LoadData(IDbTransaction tran) { }

        public virtual bool CompareTo(JsonObject other)
        {
            // Equality by serialized text, so members ignored by JSON do not take part; other must
            // not be null.
            return (this.Json == other.Json);
        }
    }
    #endregion
}
