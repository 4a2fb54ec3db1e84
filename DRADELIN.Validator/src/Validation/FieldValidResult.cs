namespace DRADELIN.Validator.Validation
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Newtonsoft.Json;

    /// <summary>
    /// Поле формы: описание (код, заголовок, тип, проверка), введённое значение и итог его проверки.
    /// Типизированные значения берутся из приведённого значения ObjectValue, а если его нет - из
    /// строки Value; null, если значение не приводится к типу.
    /// </summary>
    public class FieldValidResult
    {
        /// <summary> Значение, приведённое к типу поля (для массивов - список) </summary>
        public object ObjectValue;

        /// <summary> Код поля (ключ значения во входных данных) </summary>
        public string FieldCode { get; set; }

        /// <summary> Заголовок поля для пользователя </summary>
        public string FieldTitle { get; set; }

        /// <summary> Тип значения </summary>
        public FieldType FieldType { get; set; }

        /// <summary> Проверка значения </summary>
        public ValidationValueType ValidationValueType { get; set; }

        /// <summary> Функция проверки для ValidationValueType.Custom: (успех, текст ошибки) </summary>
        [JsonIgnore]
        public Func<object, Tuple<bool, string>> Validator { get; set; }

        /// <summary> Значение - массив (JSON) элементов типа FieldType </summary>
        public bool IsArray { get; set; }

        /// <summary> Поле обязательно </summary>
        public bool IsRequired { get; set; } = true;

        /// <summary> Имя свойства модели, в которое попадает значение поля </summary>
        public string Mapping { get; set; }

        /// <summary> Введённое значение </summary>
        public string Value { get; set; }

        /// <summary> Итог проверки </summary>
        public FieldValidStates State { get; set; }

        /// <summary> Причина ошибки </summary>
        public ValidErrorCodes ErrorCode { get; set; }

        /// <summary> Текст ошибки </summary>
        public string ErrorDesription { get; set; }

        /// <summary> Поле прошло проверку </summary>
        [JsonIgnore]
        public bool IsValid => this.State == FieldValidStates.Valid;

        [JsonIgnore]
        public string StringValue => this.ObjectValue as string ?? this.Value;

        [JsonIgnore]
        public decimal? DecimalValue
        {
            get
            {
                switch (this.ObjectValue)
                {
                    case decimal d:
                        return d;
                    case long l:
                        return l;
                    case int i:
                        return i;
                    case double db:
                        return (decimal)db;
                }

                return ParseDecimal(this.Value);
            }
        }

        [JsonIgnore]
        public long? LongValue
        {
            get
            {
                var value = this.DecimalValue;
                return value.HasValue && value.Value == decimal.Truncate(value.Value) && value.Value >= long.MinValue && value.Value <= long.MaxValue
                    ? (long?)value.Value
                    : null;
            }
        }

        [JsonIgnore]
        public int? IntValue
        {
            get
            {
                var value = this.LongValue;
                return value.HasValue && value.Value >= int.MinValue && value.Value <= int.MaxValue ? (int?)value.Value : null;
            }
        }

        [JsonIgnore]
        public double? DoubleValue => this.ObjectValue is double d ? d : (double?)this.DecimalValue;

        [JsonIgnore]
        public bool? BoolValue => this.ObjectValue is bool b ? b : ParseBool(this.Value);

        [JsonIgnore]
        public DateTime? DateTimeValue => this.ObjectValue is DateTime dt ? dt : ParseDateTime(this.Value);

        [JsonIgnore]
        public List<string> LstStringValue => this.ObjectValue as List<string> ?? this.DeserializeValue<List<string>>();

        [JsonIgnore]
        public List<long> LstLongValue =>
            (this.ObjectValue as IEnumerable<decimal>)?.Select(d => (long)d).ToList() ?? this.DeserializeValue<List<long>>();

        [JsonIgnore]
        public List<DateTime> LstDateTimeValue => this.ObjectValue as List<DateTime> ?? this.DeserializeValue<List<DateTime>>();

        /// <summary> Значение, прочитанное из JSON; default, если оно пусто или не читается </summary>
        public T DeserializeValue<T>()
        {
            if (string.IsNullOrEmpty(this.Value))
            {
                return default(T);
            }

            try
            {
                return JsonConvert.DeserializeObject<T>(this.Value);
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        /// <summary> Значение как член перечисления (по числу или имени); default, если такого нет </summary>
        public T EnumValue<T>() where T : struct
        {
            return this.TryEnumValue(out T value) ? value : default(T);
        }

        /// <summary> Значение как член перечисления T, объявленный в нём (по числу или имени) </summary>
        public bool TryEnumValue<T>(out T value) where T : struct
        {
            value = default(T);
            if (!typeof(T).IsEnum)
            {
                return false;
            }

            var number = this.LongValue;
            if (number.HasValue)
            {
                var candidate = Enum.ToObject(typeof(T), number.Value);
                if (!Enum.IsDefined(typeof(T), candidate))
                {
                    return false;
                }

                value = (T)candidate;
                return true;
            }

            var text = this.StringValue?.Trim();
            if (!string.IsNullOrEmpty(text) && !char.IsDigit(text[0]) && text[0] != '-' && Enum.TryParse(text, true, out T parsed)
                && Enum.IsDefined(typeof(T), parsed))
            {
                value = parsed;
                return true;
            }

            return false;
        }

        private static decimal? ParseDecimal(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            var clean = value.Trim().Replace('\u00A0', ' ').Replace(" ", "").Replace(',', '.');
            return decimal.TryParse(clean, NumberStyles.Number, CultureInfo.InvariantCulture, out var result) ? (decimal?)result : null;
        }

        private static bool? ParseBool(string value)
        {
            switch (value?.Trim().ToLowerInvariant())
            {
                case "1":
                case "true":
                case "да":
                    return true;
                case "0":
                case "false":
                case "нет":
                    return false;
                default:
                    return null;
            }
        }

        private static DateTime? ParseDateTime(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            var text = value.Trim().Trim('"');
            if (DateTime.TryParseExact(text, new[] { "dd.MM.yyyy", "dd.MM.yyyy HH:mm", "dd.MM.yyyy HH:mm:ss" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result)
                || DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out result))
            {
                return result;
            }

            return null;
        }
    }
}
