using Newtonsoft.Json;
using System.Collections.Generic;
using DRADELIN.Base.Common.Utils.Json;

namespace DRADELIN.Services.Gelios.Dto
{
    /// <summary>
    /// One tracker message from the feed. Field names follow the feed's JSON keys through
    /// JsonProperty, so renaming a C# property does not change the wire format.
    /// </summary>
    public class GeliosLmsg
    {
        /// <summary>
        /// Номер сообщения
        /// </summary>
        [JsonProperty("id")]
        public long Id { get; set; }

        /// <summary>
        /// Тип трекера (14005- контрактный трекер «Senstar ST-710», 
        /// 16533- трекер «LogicOm LT26», 
        /// 14734- трекер «Jimi JM-01», 
        /// 15146- трекер «Shant-G301L» 
        /// </summary>
        [JsonProperty("unit_type")]
        public string UnitType { get; set; }

        /// <summary>
        /// Номер блока контроля
        /// </summary>
        [JsonProperty("unit_id")]
        public string UnitId { get; set; }

        /// <summary>
        /// Время получения данных с борта ТС UTC 
        /// </summary>
        [JsonProperty("time")]
        public long Time { get; set; }

        /// <summary>
        /// Широта, «+» Северное полушарие, «-» Южное полушарие 
        /// </summary>
        [JsonProperty("lat")]
        public string Lat { get; set; }

        /// <summary>
        /// Долгота, «+» Восточное полушарие, «-» Западное полушарие 
        /// </summary>
        [JsonProperty("lon")]
        public string Lon { get; set; }

        /// <summary>
        /// Скорость движения (километры/час) 
        /// </summary>
        [JsonProperty("speed")]
        public long Speed { get; set; }

        /// <summary>
        /// Направление движения (градусы) 
        /// </summary>
        [JsonProperty("course")]
        public long Course { get; set; }

        /// <summary>
        /// Высота над уровнем моря (метры) 
        /// </summary>
        [JsonProperty("height")]
        public long Height { get; set; }

        /// <summary>
        /// Количество видимых спутников 
        /// </summary>
        [JsonProperty("sats")]
        public long Sats { get; set; }

        /// <summary>
        /// Признак наличия нарушений в работе системы.
        /// </summary>
        [JsonProperty("params")]
        public string Params { get; set; }

        /// <summary>
        /// Время фиксации данных о скорости на мобильном блоке контроля UTC 
        /// </summary>
        [JsonProperty("time_speed")]
        public long TimeSpeed { get; set; }

        /// <summary>
        /// Адрес в формате «улица, дом» 
        /// </summary>
        [JsonProperty("address")]
        public string Address { get; set; }

        /// <summary>
        /// Массив, содержащий значения датчиков ТС, прошедшие период фильтрации.
        /// </summary>
        [JsonProperty("sensors")]
        public List<GeliosLmsgSensor> Sensors { get; set; }
    }

    /// <summary>
    /// One sensor reading inside a message. Value and TextValue are both kept as strings, so any
    /// numeric parsing is left to the caller.
    /// </summary>
    public class GeliosLmsgSensor
    {
        /// <summary>
        /// Имя датчика
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Тип чтения датчика
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Значение в условных единицах
        /// </summary>
        [JsonProperty("value")]
        public string Value { get; set; }

        /// <summary>
        /// Текстовое скалированное значение.
        /// </summary>
        [JsonProperty("textValue")]
        public string TextValue { get; set; }
    }

    /// <summary>
    /// A feed notification. Its details arrive as a JSON string in json_data, which is parsed on
    /// demand through Data.
    /// </summary>
    public class GeliosNotification
    {
        /// <summary>
        /// Идентификатор уведомления
        /// </summary>
        [JsonProperty("id")]
        public long Id { get; set; }

        /// <summary>
        /// Код типа уведомления
        /// </summary>
        [JsonProperty("type")]
        public long Type { get; set; }

        /// <summary>
        /// Наименование типа уведомления
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Действие
        /// </summary>
        [JsonProperty("action")]
        public string Action { get; set; }

        /// <summary>
        /// Информационные данные
        /// </summary>
        [JsonProperty("json_data")]
        public string JsonData { get; set; }

        /// <summary>
        /// JsonIgnore keeps this computed view out of serialization. Each read parses JsonData
        /// again and returns a new object, so changes made to the returned object are not kept.
        /// </summary>
        [JsonIgnore]
        public GeliosNotificationData Data => 
            JsonData.Deserialize<GeliosNotificationData>();
    }

    /// <summary>
    /// Parsed shape of the json_data string. Only the params list is mapped, and any other keys in
    /// the payload are ignored.
    /// </summary>
    public class GeliosNotificationData
    {
        [JsonProperty("params")]
        public List<GeliosNotificationParam> Params { get; set; }
    }

    /// <summary>
    /// Only the type of each parameter is mapped from the notification payload.
    /// </summary>
    public class GeliosNotificationParam
    {
        [JsonProperty("type")]
        public string Type { get; set; }
    }
}
