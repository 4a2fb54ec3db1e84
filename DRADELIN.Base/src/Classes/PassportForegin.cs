/*
 * Holds a foreign passport and exposes it through the JsonObject and IPassport members. Both dates
 * start at DateTime2.MinSystemDate, which IsFullyCompleted reads as "not filled in", and Clear
 * puts back exactly the defaults the initializers give. IsValid needs a non-empty Number, dates
 * accepted by the passport date validator, and IsFullyCompleted. When IsFullData is true,
 * completeness also needs the issuer, the birthplace and the address source. Remove only clears
 * the object in memory, and the field-group methods do nothing.
 */
using System;
using OBBELOR.Libs;
using LANBEREX.Fields;
using Newtonsoft.Json;
using DRADELIN.Base.Utils;
using DRADELIN.Validator;

namespace DRADELIN.Base.Classes
{
    public class PassportForegin : JsonObject, IPassport
    {
        /// <summary>
        /// Полные данные в документе
        /// </summary>
        public bool IsFullData { get; set; } = false;

        #region Property
        /// <summary>
        /// Дата выдачи документа
        /// </summary>
        public DateTime RegistryDate { get; set; } = DateTime2.MinSystemDate;

        /// <summary>
        /// Дата окончания документа
        /// </summary>
        public DateTime ExpirationDate { get; set; } = DateTime2.MinSystemDate;

        /// <summary>
        /// Номер документа
        /// </summary>
        public string Number { get; set; }

        /// <summary>
        /// Адрес регистрации
        /// </summary>
        public Address RegisterAddress { get; set; } = new Address();

        /// <summary>
        /// Гражданство
        /// </summary>
        public string Citizenship { get; set; }

        /// <summary>
        /// Место рождения
        /// </summary>
        public string Birthplace { get; set; }

        /// <summary>
        /// Место рождения(код по ОКСМ)
        /// </summary>
        public string BirthplaceOKCMCode { get; set; } = "";

        /// <summary>
        /// Место рождения(код по ОКАТО)
        /// </summary>
        public string BirthplaceOKATOCode { get; set; } = "";

        /// <summary>
        /// Название компании выдавший паспорт
        /// </summary>
        public string IssuedPlace { get; set; } = "";

        #endregion Property

        /// <summary>
        /// Упрошеное описание документа(номер+выдал)
        /// </summary>
        public string DocumentSimpeDiscription()
        {
            // Interpolation renders a null Number or IssuedPlace as an empty string, so an empty
            // document gives ", выдан ".
            return $"{Number}, выдан {IssuedPlace}";
        }

        /// <summary>
        /// Сравнение двух объектов PassportForegin
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public override bool CompareTo(JsonObject other)
        {
            // Any other type, and a null argument, fails the pattern match and gives false.
            if (other is PassportForegin comparePassport)
            {
                // The strings are compared ordinally with ==, so a null and an empty Number count
                // as different. IssuedPlace and IsFullData take no part in the comparison.
                if (Number == comparePassport.Number && RegistryDate == comparePassport.RegistryDate &&
                    ExpirationDate == comparePassport.ExpirationDate && Citizenship == comparePassport.Citizenship)
                {
                    // With ?. two null addresses match, and a null address matches one whose
                    // source is null.
                    if (RegisterAddress?.source == comparePassport.RegisterAddress?.source &&
                        Birthplace == comparePassport.Birthplace &&
                        BirthplaceOKCMCode == comparePassport.BirthplaceOKCMCode &&
                        BirthplaceOKATOCode == comparePassport.BirthplaceOKATOCode)
                    {
                        return true;
                    }
                }

                return false;
            }
            return false;
        }

        [JsonIgnore]
        public PassportType DocumentType => PassportType.Foregin;

        /// <summary>
        /// IsFullyCompleted repeats the Number check and adds the minimum-date and IsFullData rules
        /// on top of the validator's date check.
        /// </summary>
        [JsonIgnore]
        public override bool IsValid =>
            !string.IsNullOrEmpty(Number) &&
            DRADELIN.Validator.Passport.ValidatePassportDates(
                RegistryDate,
                ExpirationDate) &&
                IsFullyCompleted;

        /// <summary>
        /// Only Number decides emptiness, so a passport with dates but no number counts as empty.
        /// </summary>
        [JsonIgnore]
        public override bool IsEmpty => string.IsNullOrEmpty(Number);

        public override ObjectWarningState WarningState => ObjectWarningState.Normal;

        public override string ClassDescription => "Иностранный паспорт";

        /// <summary>
        /// An empty document prints " до " followed by DateTime2.MinSystemDate in
        /// Config.DefaultDateFormat.
        /// </summary>
        public override string ShortValue => Number + " до " + ExpirationDate.ToString(Config.DefaultDateFormat);

        /// <summary>
        /// With IsFullData false, only the number and the two dates count. With IsFullData true and
        /// Birthplace null the result is false. RegisterAddress.source is read without a null
        /// check, so RegisterAddress must be non-null when IsFullData is true and the issuer and
        /// birthplace are filled.
        /// </summary>
        public override bool IsFullyCompleted => !string.IsNullOrEmpty(Number) &&
                RegistryDate > DateTime2.MinSystemDate &&
                ExpirationDate > DateTime2.MinSystemDate &&
                (!IsFullData || !(string.IsNullOrEmpty(IssuedPlace) ||
                                  string.IsNullOrEmpty(Birthplace) ||
                                  string.IsNullOrEmpty(RegisterAddress.source)));

        /// <summary>
        /// Resets the document to the values a new one starts with.
        /// </summary>
        public override void Clear()
        {
            IsFullData = false;
            RegistryDate = DateTime2.MinSystemDate;
            ExpirationDate = DateTime2.MinSystemDate;
            // Number goes back to null, not "", matching a new instance, so IsEmpty is true
            // afterwards.
            Number = null;
            RegisterAddress = new Address();
            Citizenship = null;
            Birthplace = null;
            BirthplaceOKCMCode = "";
            BirthplaceOKATOCode = "";
            IssuedPlace = "";
        }

        /// <summary>
        /// The transaction is not used; nothing is written to a database, and the result is always
        /// true.
        /// </summary>
        public override bool Remove(System.Data.SqlClient.SqlTransaction tran = null)
        {
            Clear();
            return true;
        }

        public override void SetFieldsValues(FieldGroup group)
        {
        }

        /// <summary>
        /// Callers get null rather than an empty group.
        /// </summary>
        public override FieldGroup GetFieldsValues()
        {
            return null;
        }
    }
}
