/*
 * Extends Passport with issue place, subdivision code, birthplace and registration address, plus a
 * flag that says whether those extra details are expected. IsValid checks the extras only when
 * IsFullData is true, so a passport built from a short Passport is validated on the base rules
 * alone. GetFieldsValues appends form fields for the extras after the base fields and marks the
 * issue date as required. SetFieldsValues reads them back by the same codes, and the address
 * travels as JSON text in both directions.
 */
using System;
using System.Linq;
using LANBEREX.Fields;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace DRADELIN.Base.Classes
{
        public class PassportFull: Passport, IPassport
    {
        /// <summary>
        /// Defaults to true, and only the conversion constructor turns it off.
        /// </summary>
        public bool IsFullData { get; set; } = true;
        //Выдан
        public string IssuedPlace { get; set; } = "";
        //Код подразделения
        public string IssuedPlaceNo = "";
        //Место рождения
        public string Birthplace { get; set; } = "";
        //Код по ОКЦ
        public string BirthplaceOKCMCode { get; set; } = "";
        //Код по ОКАТО
        public string BirthplaceOKATOCode { get; set; } = "";
        //Регистрация
        public Address RegisterAddress { get; set; } = new Address();
               
        //Конструкторы
        public PassportFull() : base()
        {
        }
        /// <summary>
        /// Copies only the series, number and issue date; the extra details stay empty, and
        /// IsFullData is set to false so that validation does not demand them.
        /// </summary>
        public PassportFull(Passport passport) : base()
        {
            Series = passport.Series;
            Number = passport.Number;
            IssuedDate = passport.IssuedDate;
            IsFullData = false;
        }

        /// <summary>
        /// Обобщенный формат строки для отображения текста документа в полном виде
        /// </summary>
        /// <returns></returns>
        public string DocumentSimpeDiscription()
        {
            string result = "";
            // Example: series "1234", number "567890" and issued place "X" give "1234 567890,
            // выдан <date>, X", with the date in the default format; an empty place leaves a
            // trailing comma and space.
            result += this.Series + " " + this.Number + ", выдан " + this.IssuedDate.ToString(Config.DefaultDateFormat) + ", " + this.IssuedPlace;
            return result;
        }

        #region Interface implement

        [JsonIgnore]
        public string CodeIssuedPassport
        {
            get
            {
                // An empty code reads back as the empty default string rather than "", and the
                // setter stores null as "".
                if (!string.IsNullOrEmpty(IssuedPlaceNo))
                    return IssuedPlaceNo;
                else
                    return Config.EmptyDefaultString;
            }
            set
            {
                IssuedPlaceNo = value ?? "";
            }
        }

        [JsonIgnore]
        public DateTime RegistryDate
        {
            get
            {
                return IssuedDate;
            }
            set
            {
                IssuedDate = value;
            }
        }
        #endregion
                
        /// <summary>
        /// The OKCM and OKATO birthplace codes and IsFullData are not touched here.
        /// </summary>
        public override void Clear()
        {
            //Очистка всех переопределенных полей
            this.IssuedPlace = "";
            this.IssuedPlaceNo = "";
            this.Birthplace = "";
            this.RegisterAddress = new Address();
        }

        public override bool IsEmpty
        {
            get
            {
                return base.IsEmpty;
            }
        }

        public override bool IsValid
        {
            get
            {
                if (base.IsValid)
                {
                    if (IsFullData)
                    {
                        // Full data also requires a non-empty issue place, an issue date after the
                        // minimum system date and no later than today, a birthplace, a subdivision
                        // code accepted by the validator, and a non-null, valid registration
                        // address.
                        if (!string.IsNullOrEmpty(this.IssuedPlace)
                            && IssuedDate > OBBELOR.Libs.DateTime2.MinSystemDate
                            && this.IssuedDate.Date <= DateTime.Now.Date
                            && !string.IsNullOrEmpty(this.Birthplace)
                            && DRADELIN.Validator.Passport.RF.ValidateIssuedPlaceNo(IssuedPlaceNo) //две цифры, дефис, две цифры
                            && !(this.RegisterAddress == null)
                            && this.RegisterAddress.IsValid)
                        {
                            return true;
                        }
                        else
                            return false;
                    }
                    else
                        return true;
                }
                else
                    return false;
            }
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
                            case "pass_birthplace":
                                this.Birthplace = fld.Value.Trim();
                                // Each handled code moves straight on to the next field; continue
                                // and break act the same here because nothing follows the switch.
                                continue;
                            case "pass_issuedPlace":
                                this.IssuedPlace = fld.Value.Trim();
                                continue;
                            case "pass_issuedPlaceNo":
                                this.IssuedPlaceNo = fld.Value.Trim();
                                continue;
                            case "pass_registerAddress":
                                // A blank value yields a new empty Address; otherwise the trimmed
                                // text is deserialized as Address JSON, matching what
                                // GetFieldsValues writes.
                                RegisterAddress = String.IsNullOrEmpty(fld.Value.Trim())?new Address(): JsonConvert.DeserializeObject<Address>(fld.Value.Trim());
                                continue;
                            default:
                                break;
                        }
                    }
                }
            }
        }


        public override FieldGroup GetFieldsValues()
        {
            FieldGroup result = base.GetFieldsValues();
            

            Field fld = new Field("Место рождения", Birthplace);
            fld.Code = "pass_birthplace";
            fld.FieldType = "input";
            fld.Lng = "ru";
            fld.Size = 1;
            fld.IsRequired = true;

            result.Fields.Add(fld);

            //кем выдан код подразделения
            fld = new Field("КП", IssuedPlaceNo);
            fld.Code = "pass_issuedPlaceNo";
            fld.FieldType = "input";
            fld.Lng = "ru";
            fld.Size = 1;
            fld.IsRequired = true;

                result.Fields.Add(fld);

            //кем выдан
            fld = new Field("Выдан", IssuedPlace);
            fld.Code = "pass_issuedPlace";
            fld.FieldType = "input";
            fld.Lng = "ru";
            fld.Size = 3;
            fld.IsRequired = true;

            result.Fields.Add(fld);

            //Адрес регистрации
            fld = new Field("Зарегистрирован по адресу", JsonConvert.SerializeObject(RegisterAddress));
            fld.Code = "pass_registerAddress";
            fld.FieldType = "complex_XL.Base|Classes.Address,DRADELIN.Base.UI|Classes.Address.ctrlAddress";
            fld.Lng = "ru";
            fld.Size =4;
            fld.IsRequired = true;

            result.Fields.Add(fld);

            //Выставить обязательным поле даты документа
            Field fieldDate = result.Fields.FirstOrDefault(x => x.Code == "pass_issueDate");
            if (fieldDate != null)
                fieldDate.IsRequired = true;

            return result;
        }

       
    }
}
