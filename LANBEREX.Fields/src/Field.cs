using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace LANBEREX.Fields
{
    /// <summary>
    /// Holds one form field: its metadata, its string value and the value seen at the last
    /// ResetChangedFlags, which IsChanged compares against.
    /// </summary>
    public class Field
    {
        /// <summary>
        /// Snapshot of ComplexValue taken by ResetChangedFlags; only set for complex fields.
        /// </summary>
        [JsonIgnore] private object _oldComlexValue = null;

        public byte Size = 0;
        public bool IsRequired = false;
        public bool IsNextProcess = false;
        public bool IsControl = false;
        public bool Disabled = false;
        public bool IsFill = false;
        public int Order = 0;
        public bool Up = false;
        public string Title = "";
        public string Code = "";
        public string FieldType = "";

        [JsonIgnore] private string _oldValue = "";

        public List<Field> MetaFields = new List<Field>();

        protected string _value = "";
        public string Lng = "";
        [JsonIgnore] public string Validator = "";
        public string AviableValues = "";
        public string DefaultValue = "";
        public string DamagesValue = "";

        /// <summary>
        /// Defaults to true, and FieldDTO uses the same default so a round trip keeps it.
        /// </summary>
        public bool LFOV { get; set; } = true;


        /// <summary>
        /// Initializes a new instance of the <see cref="Field" /> class.
        /// </summary>
        public Field()
        {
            // Sets the baseline to the current (empty) value so a new field starts as unchanged.
            ResetChangedFlags();
        }

        #region Поля и свойства сложных полей

        /// <summary>
        /// Свойство определяет, на основании FieldType, какого типа макро-полем является данное поле
        /// </summary>
        public MacroFieldTypes MacroFieldType
        {
            get
            {
                // Prefix checks run in order; a FieldType matching none of them, including an
                // empty one, is Usual.
                if (FieldType == null)
                {
                    return MacroFieldTypes.Unknown;
                }
                if (FieldType.StartsWith("dict:"))
                {
                    return MacroFieldTypes.Dict;
                }
                if (FieldType.StartsWith("editdict:"))
                {
                    return MacroFieldTypes.EndDict;
                }
                if (FieldType.StartsWith("multidict:"))
                {
                    return MacroFieldTypes.MultiDict;
                }
                if (FieldType.StartsWith("complex_"))
                {
                    return MacroFieldTypes.Complex;
                }
                return MacroFieldTypes.Usual;
            }
        }

        /// <summary>
        /// Свойство определяет, на основании FieldType, какого типа сложным полем является данное поле
        /// </summary>
        public Type ComplexType
        {
            get
            {
                // Only the first parsed type is used; null when FieldType is not complex or the
                // type cannot be resolved.
                return GetCompexTypes().FirstOrDefault();
            }
        }


        /// <summary>
        /// Возвращает список сложных типов, определенных из типа поля
        /// </summary>
        /// <returns>Типы данных, входящих в сложное поле</returns>
        public Type[] GetCompexTypes()
        {
            try
            {
                string stypes = "";
                // Replace removes every "complex_" occurrence, not just the prefix; a null
                // FieldType throws here and the catch returns an empty array.
                if (FieldType.StartsWith("complex_"))
                {
                    stypes = FieldType.Replace("complex_", "");
                }
                if (string.IsNullOrEmpty(stypes))
                {
                    return new Type[0];
                }
                // The array can hold null entries for names that did not resolve.
                return Reflection.GetTypesFromTypesString(stypes) ?? new Type[0];
            }
            catch
            {
                return new Type[0];
            }
        }
        #endregion


        /// <summary>
        /// Initializes a new instance of the <see cref="Field" /> class.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="value">The value.</param>
        public Field(string title, string value)
        {
            Title = title;
            // Goes through the setter so null becomes "" and the complex cache is cleared.
            Value = value;
            // Runs after Value is set so a freshly built field reports IsChanged as false.
            ResetChangedFlags();
        }


        /// <summary>
        /// Called when [deserialized method].
        /// </summary>
        /// <param name="context">The context.</param>
        [System.Runtime.Serialization.OnDeserialized]
        internal void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
        {
            // Values read from JSON become the baseline, so a deserialized field is not reported
            // as changed.
            ResetChangedFlags();
        }


        #region Сравнения


        /// <summary>
        /// Gets a value indicating whether this instance is changed.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is changed; otherwise, <c>false</c>.
        /// </value>
        [JsonIgnore]
        public bool IsChanged { get { return _oldValue != Value; } }

        /// <summary>
        /// Gets a value indicating whether this instance is value changed.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is changed and old value is not null or empty; otherwise, <c>false</c>.
        /// </value>
        [JsonIgnore]
        public bool IsValueChanged
        {
            get
            {
                // Changed from a non-empty value, e.g. "5" to "7" or "5" to "".
                return IsChanged && !string.IsNullOrEmpty(_oldValue);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is established.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is changed and old value is null or empty; otherwise, <c>false</c>.
        /// </value>
        [JsonIgnore]
        public bool IsEstablished
        {
            get
            {
                // Changed from empty, e.g. "" to "7"; IsValueChanged and IsEstablished never both
                // hold.
                return IsChanged && string.IsNullOrEmpty(_oldValue);
            }
        }

        /// <summary>
        /// Gets the old value.
        /// </summary>
        /// <value>
        /// The old value.
        /// </value>
        [JsonIgnore]
        public string OldValue { get { return _oldValue; } }


        /// <summary>
        /// Gets the old complex value.
        /// </summary>
        /// <value>
        /// The old complex value.
        /// </value>
        [JsonIgnore]
        public object OldComplexValue { get { return _oldComlexValue; } }

        /// <summary>
        /// Resets the changed flags.
        /// </summary>
        public void ResetChangedFlags()
        {
            // Must run after Value is final; the complex snapshot reuses the cached object that
            // ComplexValue returns.
            _oldValue = Value;
            if (IsComplex)
            {
                _oldComlexValue = ComplexValue;
            }
        }
        #endregion

        #region Собственно, значения

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public string Value
        {
            get
            {
                // Deserialization can write null into _value, so the getter normalises it too.
                if (_value == null)
                {
                    _value = "";
                }
                return _value;
            }
            set
            {
                string toValue = value;
                if (toValue == null)
                {
                    toValue = "";
                }
                if (_value == null)
                {
                    _value = "";
                }
                _value = toValue;
                // Every assignment drops the parsed object, so ComplexValue is reparsed from the
                // new JSON on next access.
                CachedComplexValue = null;
            }
        }
        #endregion

        #region Сложное значение поля

        /// <summary>
        /// Gets a value object of the field.
        /// </summary>
        [JsonIgnore]
        public object ComplexValue
        {
            get
            {
                return GetCompexObject(false);
            }
        }

        object CachedComplexValue
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the compex object.
        /// </summary>
        /// <param name="restoreIfEmpty">if set to <c>true</c> [restore if empty].</param>
        /// <returns>restored class object</returns>
        public object GetCompexObject(bool restoreIfEmpty)
        {
            try
            {
                Type valuesType = ComplexType;
                if (null == valuesType) { return null; }
                string toRestore = Value;
                // With restoreIfEmpty an empty Value is parsed as "{}", giving a default instance
                // rather than null.
                if (string.IsNullOrEmpty(toRestore) & restoreIfEmpty)
                {
                    toRestore = "{}";
                }
                // The cache is bypassed when restoreIfEmpty is true, so callers get a fresh object
                // and the cache is overwritten.
                if (CachedComplexValue != null && !restoreIfEmpty)
                {
                    return CachedComplexValue;
                }
                CachedComplexValue = ClonnableJsonObject.RestoreObject(toRestore, valuesType, true);
                return CachedComplexValue;
            }
            catch
            {
                // Any failure, including an unresolvable type, yields null instead of throwing.
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Gets a value indicating whether this instance is complex.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is complex; otherwise, <c>false</c>.
        /// </value>
        public bool IsComplex
        {
            get
            {
                // Throws if FieldType is null, unlike MacroFieldType.
                return FieldType.StartsWith("complex_");
            }
        }


        /// <summary>
        /// Свойство определяет, повреждены ли исходные данные в Value.
        /// Если исходные данные не сохранялись вместе с данными - метод вернет false.
        /// </summary>
        [JsonIgnore]
        public bool IsDamaged
        {
            get
            {
                // Damaged only when DamagesValue is set and still equals Value; fields whose Code
                // ends with "_comment" are never damaged.
                if (Code.EndsWith("_comment") || string.IsNullOrEmpty(DamagesValue) || DamagesValue != Value)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Создает копию текущего элемента
        /// </summary>
        /// <returns></returns>
        public Field CloneField()
        {
            // Value goes through the setter, which resets nothing, and the old values are copied
            // after, so the clone keeps the source's change state. MetaFields are not copied.
            Field f = new Field
            {
                Title = Title,
                Code = Code,
                Lng = Lng,
                FieldType = FieldType,
                Value = Value,
                AviableValues = AviableValues,
                DefaultValue = DefaultValue,
                DamagesValue = DamagesValue,
                Validator = Validator,
                Size = Size,
                IsRequired = IsRequired,
                IsNextProcess = IsNextProcess,
                IsControl = IsControl,
                Disabled = Disabled,
                IsFill = IsFill,
                Order = Order,
                Up = Up,
                LFOV = LFOV,
                _oldValue = _oldValue,
                _oldComlexValue = _oldComlexValue,
            };
            return f;
        }

        /// <summary>
        /// Flattens the field, and for complex values also the parsed object and its sub-fields,
        /// into a FieldDTO.
        /// </summary>
        public FieldDTO ToDto()
        {
            var newDtoField = new FieldDTO();
            newDtoField.MacroFieldType = MacroFieldType;
            newDtoField.ComplexType = ComplexType;
            newDtoField.Title = Title;
            newDtoField.Code = Code;
            newDtoField.FieldType = FieldType;
            newDtoField.IsChanged = IsChanged;
            newDtoField.IsValueChanged = IsValueChanged;
            newDtoField.IsEstablished = IsEstablished;
            newDtoField.Value = Value;
            if (IsComplex)
            {
                // Empty values still produce a default object so the DTO always carries a
                // structure to fill.
                var complexValueObj = GetCompexObject(true);
                newDtoField.ComplexValue = complexValueObj;

                if (complexValueObj != null)
                {
                    if (complexValueObj is JsonObject)
                    {
                        JsonObject complexJsonObject = (complexValueObj as JsonObject);
                        // Set on the shared cached instance, so it stays set for later users of
                        // ComplexValue.
                        complexJsonObject.NeedSerializeIgnoredAttributes = true;
                        newDtoField.ComplexValue = complexJsonObject;

                        if (string.IsNullOrEmpty(Value))
                        {
                            // An empty Value is replaced by the JSON of the default object, e.g.
                            // "{}" becomes the serialized empty instance.
                            newDtoField.Value = complexJsonObject.Json;
                        }
                        var groupObject = complexJsonObject.GetFieldsValues();
                        newDtoField.SubFields = groupObject?.Fields?.Select(x => x.ToDto()).ToList();
                    }
                }
            }
            newDtoField.Lng = Lng;
            newDtoField.IsComplex = IsComplex;
            newDtoField.IsDamaged = IsDamaged;
            newDtoField.Validator = Validator;
            newDtoField.AviableValues = AviableValues;
            newDtoField.DefaultValue = DefaultValue;
            newDtoField.DamagesValue = DamagesValue;
            newDtoField.Size = Size;
            newDtoField.IsRequired = IsRequired;
            newDtoField.IsNextProcess = IsNextProcess;
            newDtoField.IsControl = IsControl;
            newDtoField.Disabled = Disabled;
            newDtoField.IsFill = IsFill;
            newDtoField.Order = Order;
            newDtoField.Up = Up;
            newDtoField.LFOV = LFOV;
            return newDtoField;
        }

        /// <summary>
        /// Rebuilds a Field from a DTO; the result's change baseline is the empty string set in the
        /// constructor, so a non-empty Value reads as established.
        /// </summary>
        public static Field FromDto(FieldDTO fieldDto)
        {
            Field field = new Field();
            field.Title = fieldDto.Title;
            field.Code = fieldDto.Code;
            field.FieldType = fieldDto.FieldType;
            field.Value = fieldDto.Value;
            field.Lng = fieldDto.Lng;
            field.Validator = fieldDto.Validator;
            field.AviableValues = fieldDto.AviableValues;
            field.DefaultValue = fieldDto.DefaultValue;
            field.DamagesValue = fieldDto.DamagesValue;
            field.Size = fieldDto.Size;
            field.IsRequired = fieldDto.IsRequired;
            field.IsNextProcess = fieldDto.IsNextProcess;
            field.IsControl = fieldDto.IsControl;
            field.Disabled = fieldDto.Disabled;
            field.IsFill = fieldDto.IsFill;
            field.Order = fieldDto.Order;
            field.Up = fieldDto.Up;
            field.LFOV = fieldDto.LFOV;

            // For complex fields the DTO's ComplexValue or SubFields override the plain Value
            // copied above.
            if (fieldDto.IsComplex)
            {
                if (fieldDto.ComplexValue != null)
                {
                    // Uses the shared date format so dates round-trip through RestoreObject.
                    var  json = JsonConvert.SerializeObject(fieldDto.ComplexValue, Config.JsonDateFormatSettings);
                    field.Value = json;
                }
                else
                {
                    field.Value = "";
                }
                // SubFields take priority over ComplexValue: they are loaded into an object parsed
                // from the DTO's Value, and its JSON replaces the Value.
                if (fieldDto.SubFields != null)
                {
                    // получим объект
                    JsonObject emptyObject = (JsonObject)ClonnableJsonObject.RestoreObject(fieldDto.Value, fieldDto.ComplexType, true);
                    // сформируем группу с полями
                    FieldGroup filledGroup = new FieldGroup();
                    filledGroup.Fields = new List<Field>();
                    foreach (var subFieldDto in fieldDto.SubFields)
                    {
                        filledGroup.Fields.Add(Field.FromDto(subFieldDto));
                    }
                    // загрузим в объект
                    emptyObject.SetFieldsValues(filledGroup);
                    // сохраним заполненное значение
                    field.Value = emptyObject.Json;
                }
            }

            return field;
        }
    }
}
