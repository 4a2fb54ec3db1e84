/*
 * Base record with a number, a date and a title, stored in protected JSON-serialized fields behind
 * null-safe properties. A minimum system date marks an unset date throughout: RecordDate maps it
 * to null, IsEmpty, IsValid and the form compare against it, and Clear writes it back through the
 * setter. GetFieldsValues exposes the three values as rec_title, rec_number and rec_date.
 * SetFieldsValues writes fields with those codes directly into the backing fields, and derived
 * records extend both methods.
 */
using System;
using System.Data.SqlClient;
using OBBELOR.Libs;
using LANBEREX.Fields;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace DRADELIN.Base.Classes.Documents
{
    public class SimpleRecord : JsonObject
    {
        /// <summary>
        /// The warning state depends only on IsValid, so a record without a number or a real date
        /// is flagged as Danger even when its title is filled.
        /// </summary>
        public override ObjectWarningState WarningState
        {
            get
            {
                if (!this.IsValid)
                    return ObjectWarningState.Danger;
                else
                    return ObjectWarningState.Normal;
            }
        }

        // Номер записи
        [JsonProperty("Number")]
        protected string _number = "";
        [JsonIgnore]
        public string Number {
            get
            {
                return _number ?? "";
            }
            set
            {
                _number = value ?? "";
            }
        }

        //Дата записи
        [JsonProperty("RecordDate")]
        protected DateTime _recordDate = OBBELOR.Libs.DateTime2.MinSystemDate;
        [JsonIgnore]
        public DateTime? RecordDate
        {
            get
            {
                // Any stored date at or before the minimum system date reads as null, so both the
                // default and earlier values mean no date.
                if (OBBELOR.Libs.DateTime2.MinSystemDate >= _recordDate)
                    return null;
                else
                    return _recordDate;
            }
            set
            {
                // Null is stored as the minimum system date, the same sentinel the getter turns
                // back into null.
                this._recordDate = value ?? OBBELOR.Libs.DateTime2.MinSystemDate;
            }
        }

        //Заголовок записи
        [JsonProperty("DocumentTitle")]
        protected string _documentTitle = "";
        [JsonIgnore]
        public string DocumentTitle {
            get
            {
                return _documentTitle ?? "";
            }
            set
            {
                _documentTitle = value ?? "";
            }
        }

        //Признак что объект пустой
        public override bool IsEmpty
        {
            get
            {
                bool result = false;
                // This checks the raw fields, so a title that is null after loading also counts as
                // empty, while the date must equal the sentinel exactly.
                if (String.IsNullOrEmpty(this._number) && this._recordDate == OBBELOR.Libs.DateTime2.MinSystemDate && string.IsNullOrEmpty(this._documentTitle))
                    result = true;
                return result;
            }
        }

        public override bool IsValid
        {
            get
            {
                bool result = false;
                // A record is valid when it has a number and a date strictly after the sentinel;
                // the title is not required.
                if (!String.IsNullOrEmpty(_number) && _recordDate > OBBELOR.Libs.DateTime2.MinSystemDate)
                    result = true;
                return result;
            }
        }

        public override string ClassDescription
        {
            get
            {
                return "Запись";
            }
        }

        /// <summary>
        ///  Краткое значение ( для отображения в строке Об. ном. и дата
        /// </summary>
        public override string ShortValue
        {
            get
            {
                string ret = Config.EmptyDefaultString;
                if (IsEmpty)
                    return ret;
                else
                {
                    // Example: number "15" with a set date gives "15, от " followed by the date in
                    // the default format, while a record with only a title gives the empty default
                    // string.
                    if (String.IsNullOrEmpty(this.Number))
                        return ret;
                    else
                    {
                        ret = _number;
                        if (RecordDate.HasValue)
                            ret = ret + ", от " + RecordDate.Value.ToString(Config.DefaultDateFormat);
                    }
                }
                return ret;
            }
        }

        //Очистить
        public override void Clear()
        {
            this.Number = "";
            this.RecordDate = null;
            this.DocumentTitle = "";

        }

        public override bool IsFullyCompleted
        {
            get
            {
                // Unlike IsValid, completion also requires a title.
                if (!String.IsNullOrEmpty(_number)
                && !String.IsNullOrEmpty(_documentTitle) &&
                    RecordDate.HasValue)
                    return true;
                else
                    return false;
            }
        }

        public override bool Remove(SqlTransaction tran = null)
        {
            this.Clear();
            return true;
        }
               
        /// <summary>
        /// Конвертировать объект в поля2, для построения анкет в WEB документах
        /// </summary>
        /// <returns></returns>
        public override FieldGroup GetFieldsValues()
        {
            FieldGroup result = new FieldGroup();

            result.Title = this.ClassDescription;

            // The title field may be null after JSON loading, so the property supplies an empty
            // string.
            Field fld = new Field("Название записи", this.DocumentTitle);
            fld.Code = "rec_title";
            fld.FieldType = "input";
            fld.Lng = "ru";
            fld.Size = 2;
            fld.IsRequired = false;
            result.Fields.Add(fld);


            fld = new Field("Номер записи", this._number);
            fld.Code = "rec_number";
            fld.FieldType = "input";
            fld.Size = 2;
            fld.IsRequired = true;
            fld.Lng = "ru";
            result.Fields.Add(fld);

            //Дата записи
            fld = new Field("Дата записи", _recordDate > OBBELOR.Libs.DateTime2.MinSystemDate ? this._recordDate.ToString(Config.DefaultDateFormat) : "");
            fld.Code = "rec_date";
            fld.FieldType = "date-string";
            fld.Size = 1;
            fld.IsRequired = true;
            result.Fields.Add(fld);

            return result;
        }

        public override void SetFieldsValues(FieldGroup group)
        {
            if (group != null)
            {
                if (group.Fields != null)
                {
                    //Устанавливаем
                    foreach (Field fld in group.Fields)
                    {
                        switch (fld.Code)
                        {
                            case "rec_number":
                                // Values are assigned to the backing fields directly, so a null
                                // field value is stored as null, though the properties still read
                                // it back as an empty string.
                                this._number = fld.Value;
                                break;
                            case "rec_date":
                                // The parsed date goes straight into the backing field, bypassing
                                // the RecordDate setter, so whatever GetDate returns is stored as
                                // it is.
                                _recordDate = Base.Utils.CommonTools.GetDate(fld.Value);
                                break;
                            case "rec_title":
                                this._documentTitle = fld.Value;
                                break;
                        }
                    }
                }
            }
        }
    }
}
