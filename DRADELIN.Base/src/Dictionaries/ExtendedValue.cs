using System;
using Tortalor.Aquilon2.Core;
using OBBELOR.Libs;

namespace DRADELIN.Base.Dictionaries
{
    public class ExtendedValue
    {
        /// <summary>
        /// Название значения
        /// </summary>
        public string Value { get; set; } = "";
        /// <summary>
        /// ID значения
        /// </summary>
        public long ValueId { get; set; } = -1;
        /// <summary>
        /// Код значения
        /// </summary>
        public string ValueCode { get; set; } = "";
        /// <summary>
        /// ID словаря-владельца значения
        /// </summary>
        public long DictionaryId { get; set; } = -1;
        /// <summary>
        /// Название словаря-владельца значения
        /// </summary>
        public string DictionaryName { get; set; } = "";
        /// <summary>
        /// Код словаря-владельца значения
        /// </summary>
        public string DictionaryCode { get; set; } = "";
        /// <summary>
        /// Цвет значения
        /// </summary>
        public string ColorCode { get; set; } = "";
        /// <summary>
        /// Комментарий к значнению
        /// </summary>
        public string Comment { get; set; } = "";
        /// <summary>
        /// ID автора значения
        /// </summary>
        public long UserId { get; set; } = -1;
        /// <summary>
        /// Имя автора
        /// </summary>
        public string UserName { get; set; } = "";
        /// <summary>
        /// Дата добавления
        /// </summary>
        public DateTime AddingTime { get; set; } = DateTime2.MinSystemDate;

        public ExtendedValue() { }

        /// <summary>
        /// Создает экземпляр класса а на основе справочника и его значения
        /// </summary>
        /// <param name="dict">Справочник</param>
        /// <param name="val">Значение</param>
        public ExtendedValue(DictInfo dict, DictValue val)
        {
            // When the list or the value is null, all fields keep their defaults: empty text, ids
            // of -1 and the minimum system date.
            if (dict == null || val == null)
                return;

            Value = val.Title;
            ValueId = val.ItemID;
            ValueCode = val.Code;

            // DictionaryId comes from the group ID. DictionaryCode comes from the group's
            // "GroupStaticURL" alias property, so it throws when that property is missing.
            DictionaryId = dict.DictGroup.ID;
            DictionaryName = dict.Title;
            DictionaryCode = dict.Code;

            // The comment, author and adding time are never filled from the list value; they keep
            // their defaults unless set afterwards.
            ColorCode = val.ColorCode;
        }
    }
}
