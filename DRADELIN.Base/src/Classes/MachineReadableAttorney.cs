/*
 * Holds a machine-readable power of attorney as a registration number, the issuer's INN and an
 * issue date, and maps it to and from a FieldGroup keyed by the signerattorney_* codes.
 * DateTime2.MinSystemDate serves as the unset date throughout. IsValid accepts only the two
 * consistent states: all three values blank, or all three filled. Clear and Remove return the
 * object to the blank state.
 */
using System;
using System.Data.SqlClient;
using OBBELOR.Libs;
using LANBEREX.Fields;
using static LANBEREX.InterOp.Api;
using Newtonsoft.Json;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.Classes
{
    public class MachineReadableAttorney : JsonObject
    {
        public override string ClassDescription
        {
            get { return "Доверенность в машиночитаемом виде"; }
        }

        public override ObjectWarningState WarningState
        {
            get { return ObjectWarningState.Normal; }
        }

        public override bool IsEmpty
        {
            // All three values must be unset; filling any one of them makes the object non-empty.
            get { return string.IsNullOrEmpty(_number) && string.IsNullOrEmpty(_inn) && _date == DateTime2.MinSystemDate; }
        }

        public override bool IsFullyCompleted
        {
            get { return !string.IsNullOrEmpty(_number) && !string.IsNullOrEmpty(_inn) && _date != DateTime2.MinSystemDate; }
        }

        /// <summary>
        /// A partly filled object, for example a number with no INN, is neither empty nor complete
        /// and so is invalid.
        /// </summary>
        public override bool IsValid => IsFullyCompleted || IsEmpty;
        
        public override string ShortValue
        {
            // Produces the number, then " от ", then the date in Config.DefaultDateFormat, or
            // Config.EmptyDefaultString when the object is empty.
            get { return !IsEmpty ? $"{_number} от {_date.ToString(Config.DefaultDateFormat)}" : Config.EmptyDefaultString; }
        }

        public override void Clear()
        {
            _number = "";
            _inn = "";
            _date = DateTime2.MinSystemDate;
        }

        public override bool Remove(SqlTransaction tran = null)
        {
            Clear();
            return true;
        }

        protected string _number = "";
        public string Number
        {
            get { return _number; }
            // The Number and Inn setters turn null into an empty string.
            set { _number = value ?? ""; }
        }

        protected string _inn = "";
        public string Inn
        {
            get { return _inn; }
            set { _inn = value ?? ""; }
        }

        protected DateTime _date = DateTime2.MinSystemDate;
        public DateTime Date
        {
            get { return _date; }
            // The time part is dropped, so only the calendar date is kept.
            set { _date = value.Date; }
        }

        /// <summary>
        /// Получить группу с данными об объекте в формате библиотеки полей
        /// </summary>
        public override FieldGroup GetFieldsValues()
        {
            // Класс объекта
            var result = new FieldGroup { Title = ClassDescription };

            // Only this field sets Lng, to "en"; the other two fields leave it at its default.
            var item = new Field("Единый регистрационный номер", _number)
            {
                Code = "signerattorney_number",
                FieldType = "input",
                Size = 2,
                IsRequired = true,
                Lng = "en"
            };
            result.Fields.Add(item);

            item = new Field("ИНН выдавшего лица", _inn)
            {
                Code = "signerattorney_inn",
                FieldType = "input",
                Size = 1,
                IsRequired = true
            };
            result.Fields.Add(item);

            // A date that is not after DateTime2.MinSystemDate is shown as an empty field.
            item = new Field("Дата выдачи", _date > DateTime2.MinSystemDate ? _date.ToString(Config.DefaultDateFormat) : "")
            {
                Code = "signerattorney_date",
                FieldType = "date-string",
                Size = 1,
                IsRequired = true
            };
            result.Fields.Add(item);

            // Возвращаем объект-контейнер с полями объекта
            return result;
        }

        /// <summary>
        /// Writes the backing fields directly, so the null-to-empty rule and the time-dropping rule
        /// of the Number, Inn and Date setters do not apply to values read here. Fields with other
        /// codes are skipped.
        /// </summary>
        public override void SetFieldsValues(FieldGroup group)
        {
            if (group == null || group.Fields == null)
            {
                return;
            }

            foreach (var field in group.Fields)
            {
                if (field.Code == "signerattorney_number")
                {
                    _number = field.Value;
                }
                else if (field.Code == "signerattorney_inn")
                {
                    _inn = field.Value;
                }
                else if (field.Code == "signerattorney_date")
                {
                    _date = field.Value.GetDate();
                }
            }
        }
    }
}
