/*
 * Represents a contract and judges emptiness, validity, completeness and its short display text by
 * the number, the start date and the title, which it inherits from SimpleDocument. Its warning
 * state is always Normal and it never counts as expired. GetFieldsValues takes the base form,
 * renames the number, date and title fields for a contract and removes the end-date field, so
 * editing covers only number, date and title.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using OBBELOR.Libs;
using LANBEREX.Fields;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace DRADELIN.Base.Classes.Documents
{
    /// <summary>
    /// Простой договор
    /// </summary>
    public class SimpleContract : SimpleDocument
    {
        public override string ClassDescription
        {
            get
            {
                return "Договор";
            }
        }

        /// <summary>
        /// Because this always returns Normal, a contract missing its number or date is not
        /// flagged, whereas SimpleRecord returns Danger for an invalid record.
        /// </summary>
        public override ObjectWarningState WarningState
        {
            get
            {
                // Договора не проверяецются
                return ObjectWarningState.Normal;
            }
        }
        //Признак что объект пустой
        public override bool IsEmpty
        {
            get
            {
                bool result = false;
                // Emptiness uses the start date in place of the record date.
                if (String.IsNullOrEmpty(this._number) && this._dateFrom == OBBELOR.Libs.DateTime2.MinSystemDate && string.IsNullOrEmpty(this._documentTitle))
                    result = true;
                return result;
            }
        }

        public override bool IsValid
        {
            get
            {
                bool result = false;
                // Validity needs a number and a start date strictly later than MinSystemDate; the
                // title is not checked here.
                if (!String.IsNullOrEmpty(_number) && _dateFrom > OBBELOR.Libs.DateTime2.MinSystemDate)
                    result = true;
                return result;
            }
        }

        public override string ShortValue
        {
            get
            {
                string ret = "";
                if (!IsEmpty)
                {
                    // A non-empty contract that has only a title or a date still shows the
                    // placeholder, because the text is built from the number.
                    if (!string.IsNullOrEmpty(_number))
                    {
                        ret = _number;
                        // The date is appended only when set, giving e.g. "15 от 01.02.2020" with
                        // the default format shown.
                        if (_dateFrom > OBBELOR.Libs.DateTime2.MinSystemDate)
                            ret += " от " + _dateFrom.ToString(Config.DefaultDateFormat);
                    }
                    else
                        ret = Config.EmptyDefaultString;
                }
                else
                {
                    ret = Config.EmptyDefaultString;
                }
                return ret;
            }
        }
        [JsonIgnore]
        public override bool IsExpired
        {
            get
            {
                // A contract never expires, whatever its end date.
                return false;
            }
        }

        public override bool IsFullyCompleted
        {
            get
            {
                // Completeness adds the title to the validity checks, so a valid contract without
                // a title is not fully completed.
                if (!String.IsNullOrEmpty(_number)
                && !String.IsNullOrEmpty(_documentTitle) &&
                    this._dateFrom > OBBELOR.Libs.DateTime2.MinSystemDate)
                    return true;
                else
                    return false;
            }
        }

        public override FieldGroup GetFieldsValues()
        {
            FieldGroup result = base.GetFieldsValues();


            // The base form's labels are replaced here so the shared fields read as contract
            // terms.
            var field = result.GetField("doc_number");
            field.Title = "Номер";

            field = result.GetField("doc_dateFrom");
            field.Title = "Дата договора";

            field = result.GetField("doc_title");
            field.Title = "Название договора";
            field.Size = 2;

            // The end date is dropped from the form, matching IsExpired always being false.
            result.Fields.Remove(result.GetField("doc_dateTo"));
            
            return result;
        }
    }
}
