/*
 * Extends SimpleRecord into a register entry that also holds a registration certificate number.
 * Both emptiness and completeness combine the base conditions with the certificate state. Clear
 * and Remove wipe the extra field along with the base ones. The form drops the base title field
 * and appends the certificate field, which SetFieldsValues reads back after the base loader has
 * run.
 */
using LANBEREX.Fields;
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Data.SqlClient;

namespace DRADELIN.Base.Classes.Documents
{
    public class RealtyRecord : SimpleRecord
    {
        // Признак пустого объекта
        public override bool IsEmpty
        {
            get
            {
                bool ret = false;
                // The record is empty only when the base record is empty and no certificate number
                // is set, so a record holding just a certificate number is not empty.
                if (base.IsEmpty && string.IsNullOrEmpty(_registrationCertificateNumber))
                    ret = true;
                return ret;
            }
        }

        public override string ClassDescription => "Запись в ЕГРН";

        public override void Clear()
        {
            base.Clear();
            _registrationCertificateNumber = "";
        }

        public override bool IsFullyCompleted
        {
            get
            {
                return base.IsFullyCompleted && !String.IsNullOrEmpty(this.RegistrationCertificateNumber);
            }
        }

        /// <summary>
        /// Removal only clears the in-memory values and reports success; no transaction work is
        /// done, so tran is not used.
        /// </summary>
        public override bool Remove(SqlTransaction tran = null)
        {
            this.Clear();
            return true;
        }

        public RealtyRecord() : base()
        {
        }

        /// <summary>
        /// JSON serializes the backing field under the RegistrationCertificateNumber name, and the
        /// public property is ignored so the value is written only once.
        /// </summary>
        [JsonProperty("RegistrationCertificateNumber")]
        protected string _registrationCertificateNumber = "";
        [JsonIgnore]
        public string RegistrationCertificateNumber {
            get
            {
                return _registrationCertificateNumber ?? "";
            }
            set
            {
                _registrationCertificateNumber = value ?? "";
            }
        }
        

        public override FieldGroup GetFieldsValues()
        {
            FieldGroup result = base.GetFieldsValues();

            result.Title = this.ClassDescription;

            // Because the record title is removed from the form, SetFieldsValues receives no
            // rec_title from it and DocumentTitle keeps its stored value.
            List<Field> lstTmp = result.GetFiledsByFieldCode("rec_title");
            if (lstTmp != null)
                result.DeleteField(lstTmp[0]);
            
            //Номер свидетельства
            Field fld = new Field("№ свидетельства", this._registrationCertificateNumber);
            fld.Code = "rec_registrationCertificateNumber";
            fld.FieldType = "input";
            fld.Size = 1;
            fld.IsRequired = false;
            fld.Lng = "ru";
            result.Fields.Add(fld);
            
            return result;
        }


        public override void SetFieldsValues(FieldGroup group)
        {
            //Дополняем данные из анкеты вендинг
            base.SetFieldsValues(group);
            if (group != null)
            {
                if (group.Fields != null)
                {
                    foreach (Field fld in group.Fields)
                    {
                        switch (fld.Code)
                        {
                            case "rec_registrationCertificateNumber":
                                this._registrationCertificateNumber = fld.Value;
                                break;
                        }
                    }
                }
            }
        }
    }
}
