/*
 * Stores a passport's series, number and issue date, reports how complete and valid it is, and
 * maps it to and from a FieldGroup through the pass_series, pass_number and pass_issueDate codes.
 * Citizenship and DocumentType are computed, not stored, and are marked JsonIgnore, while the
 * public Series field and Number property are serialized. IsValid checks only series and number
 * with the RF validators. IsFullyCompleted also needs an issue date later than
 * DateTime2.MinSystemDate, so a passport can be valid without a usable date.
 */
using System;
using LANBEREX.Fields;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Data.SqlClient;

namespace DRADELIN.Base.Classes
{
    // Класс содержащий данные паспорта
    public class Passport : JsonObject
    {
        //Серия
        public string Series = "";
        //Номер
        public string Number { get; set; } = "";
        //Дата выдачи
        public DateTime IssuedDate = new DateTime(1900, 1, 1);

        public override ObjectWarningState WarningState => ObjectWarningState.Normal;

        /// <summary>
        /// Virtual, so a derived type may override it; this version returns the region default from
        /// GetDefaultCitizenShip.
        /// </summary>
        [JsonIgnore]
        public virtual string Citizenship
        {
            get
            {
                return GetDefaultCitizenShip();
            }
        }


        [JsonIgnore]
        public PassportType DocumentType
        {
            get
            {
                // Always PassportType.Rf, whatever values are stored.
                return PassportType.Rf;
            }
        }

        // Определяет гражданство запрашиваемое при задании данных
        public static string GetDefaultCitizenShip()
        {
            string result = "";
            // Config.ProgramRegion "1" gives "РБ". "0" and every other value, including null, fall
            // back to "РФ".
            switch (Config.ProgramRegion)
            {
                // Россия
                case "0":
                    result = "РФ";
                    break;
                // Белоруссия
                case "1":
                    result = "РБ";
                    break;
                default:
                    result = "РФ";
                    break;
            }
            return result;
        }

        /// <summary>
        /// Двойная строка Серия паспорта и номер
        /// </summary>
        [JsonIgnore]
        public string SeriaNumberString
        {
            get
            {
                // Both parts are required, and with only one of them filled the empty placeholder
                // is returned. For example, series "1234" with number "567890" gives "1234,
                // №567890".
                if (!string.IsNullOrEmpty(Series) && !string.IsNullOrEmpty(Number))
                    return Series + ", №" + Number;
                else
                    return Config.EmptyDefaultString;
            }
        }

        /// <summary>
        /// Restores the same values the initializers give a new instance.
        /// </summary>
        public override void Clear()
        {
            Series = "";
            Number = "";
            IssuedDate = new DateTime(1900, 1, 1);
        }

        /// <summary>
        /// Проверить являются ли введенные данные корректными паорт имеют заполненную серию, номер и дату выдачи
        /// Паспорт может быть заполнен только частично, для определения его актуальности вместо IsValid можно использовать IsFullyCompleted 
        /// </summary>
        public override bool IsFullyCompleted
        {
            get
            {
                // All three parts are needed, and the date must be strictly after
                // DateTime2.MinSystemDate.
                return !string.IsNullOrEmpty(Series) && !string.IsNullOrEmpty(Number) && IssuedDate > OBBELOR.Libs.DateTime2.MinSystemDate;
            }
        }

        public override bool CompareTo(JsonObject other)
        {
            // Compares only series, number and date, using exact equality; any object that is not
            // a Passport, including null, gives false.
            Passport pass = other as Passport;
            if (pass != null)
            {
                return this.Series == pass.Series && this.Number == pass.Number && this.IssuedDate == pass.IssuedDate;
            }
            return false;
        }

        public override bool Remove(SqlTransaction tran = null)
        {
            Clear();
            return true;
        }

        public override string ClassDescription
        {
            get { return "Паспорт РФ"; }
        }

        public override string ShortValue
        {
            get
            {
                string ret = "";
                // A non-empty passport is printed as series, space, number, comma and date even
                // when some part is blank, which then leaves an empty slot in the text.
                if (!this.IsEmpty)
                {
                    ret = Series + " " + Number + ", " + IssuedDate.ToString(Config.DefaultDateFormat);
                }
                else
                {
                    ret = Config.EmptyDefaultString;
                }
                return ret;
            }
        }

        public override bool IsEmpty
        {
            get
            {
                bool ret = false;
                // Empty only when both strings are blank and the date equals
                // DateTime2.MinSystemDate exactly; any other date makes the passport non-empty.
                if (string.IsNullOrEmpty(this.Number) && string.IsNullOrEmpty(this.Series) && this.IssuedDate == OBBELOR.Libs.DateTime2.MinSystemDate)
                    ret = true;
                return ret;
            }
        }

        public override bool IsValid
        {
            get
            {
                // The issue date is not checked here, and an empty passport is always invalid
                // because IsEmpty is tested first.
                return (!this.IsEmpty && DRADELIN.Validator.Passport.RF.ValidateSeria(this.Series) && DRADELIN.Validator.Passport.RF.ValidateNumber(this.Number));
            }
        }

        /// <summary>
        /// Only fields with the three pass_* codes are applied and any others are skipped. A null
        /// group or field list changes nothing, and values whose codes are absent are kept.
        /// </summary>
        public override void SetFieldsValues(FieldGroup group)
        {
            //Дополняем данные из анкеты вендинг
            if (group != null)
            {
                if (group.Fields != null)
                {
                    foreach (Field fld in group.Fields)
                    {
                        //серия
                        switch (fld.Code)
                        {
                            case "pass_series":
                                // The value is trimmed only when the validator accepts it as
                                // given; otherwise the raw input is stored unchanged.
                                if (Validator.Passport.RF.ValidateSeria(fld.Value)) this.Series = fld.Value.Trim();
                                else this.Series = fld.Value;
                                continue;
                            case "pass_number":
                                if (Validator.Passport.RF.ValidateNumber(fld.Value)) this.Number = fld.Value.Trim();
                                else this.Number = fld.Value;
                                continue;
                            case "pass_issueDate":
                                // The date is parsed by CommonTools.GetDate with false as its
                                // second argument.
                                IssuedDate = Base.Utils.CommonTools.GetDate(fld.Value, false);
                                continue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the input form in the order series, number, date. Series and number are required
        /// and carry validator names, while the date is optional.
        /// </summary>
        public override FieldGroup GetFieldsValues()
        {
            //Формирование полей для окна ввода данных
            FieldGroup result = new FieldGroup();

            result.Title = this.ClassDescription;


            //паспорт серия
            Field fld = new Field("Серия", this.Series);
            fld.Code = "pass_series";
            fld.FieldType = "input";
            fld.Size = 1;
            fld.IsRequired = true;
            fld.Validator = "PassportRF.Series";
            result.Fields.Add(fld);

            //паспорт номер
            fld = new Field("Номер", this.Number);
            fld.Code = "pass_number";
            fld.FieldType = "input";
            fld.Size = 1;
            fld.IsRequired = true;
            fld.Validator = "PassportRF.Number";
            result.Fields.Add(fld);

            //паспорт дата
            fld = new Field("Дата выдачи", IssuedDate > OBBELOR.Libs.DateTime2.MinSystemDate ? this.IssuedDate.ToString(Config.DefaultDateFormat) : "");
            fld.Code = "pass_issueDate";
            fld.FieldType = "date-string";
            fld.Size = 1;
            fld.IsRequired = false;
            result.Fields.Add(fld);
            return result;
        }


    }
}
