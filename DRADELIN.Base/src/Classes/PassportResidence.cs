/*
 * Holds a residence permit with the same data and comparison as the foreign passport, but with
 * different date and number rules. The dates have no initializer and start at default(DateTime),
 * and Clear restores that value. Validity and completeness need RegistryDate to be later than
 * DateTime2.MinSystemDate and never look at ExpirationDate. IsValid also passes Number to the
 * residence-number validator. SingleSeries and SingleNumber are derived on each read by splitting
 * Number, and they are not serialized.
 */
using System;
using OBBELOR.Libs;
using LANBEREX.Fields;
using Newtonsoft.Json;
using DRADELIN.Base.Utils;
using DRADELIN.Validator;

namespace DRADELIN.Base.Classes
{
    public class PassportResidence : JsonObject,  IPassport
    {
        /// <summary>
        /// Упрошеное описание документа(номер+выдал)
        /// </summary>
        public string DocumentSimpeDiscription()
        {
            return $"{Number}, выдан {IssuedPlace}";
        }

        /// <summary>
        /// Полные данные в документе
        /// </summary>
        public bool IsFullData { get; set; } = false;

        /// <summary>
        /// Серия документа из строки номера паспорта
        /// </summary>
        [JsonIgnore]
        public string SingleSeries
        {
            get
            {
                // When Number is null or empty, the result stays "".
                var series = "";
                if (!string.IsNullOrEmpty(Number))
                {
                    // The part before "№" is kept as it is, spaces included: "82 №1234567" gives
                    // "82 ".
                    int stampIndex = Number.IndexOf( "№" );

                    if (stampIndex > -1)
                    {
                        series = Number.Substring( 0, stampIndex );
                    }
                    else
                    {
                        // Without "№", the first two characters after spaces are removed form the
                        // series: "82 1234567" gives "82". A string of two or fewer characters
                        // yields "".
                        var withoutSpaces = Number.Replace( " ", "" );
                        if (withoutSpaces.Length > 2)
                        {
                            series = withoutSpaces.Substring( 0, 2 );
                        }
                        
                    }


                  
                }

                return series;
            }
        }

        /// <summary>
        /// Номер из строки номера паспорта
        /// </summary>
        [JsonIgnore]
        public string SingleNumber
        {
            get
            {
                var number = "";
                if (!string.IsNullOrEmpty(Number))
                {
                    int stampIndex = Number.IndexOf("№");

                    if (stampIndex > -1)
                    {
                        // Everything after the "№" is returned untrimmed: "82 №1234567" gives
                        // "1234567", but "82 № 1234567" gives " 1234567".
                        number = Number.Substring(stampIndex + 1, Number.Length - (stampIndex + 1));
                    }
                    else
                    {
                        var withoutSpaces = Number.Replace(" ", "");
                        // With two or fewer characters left after removing spaces, the result
                        // stays "".
                        if (withoutSpaces.Length > 2)
                        {
                            // This skips the two-character series. For "821234567" the result is
                            // "1234567". A string of exactly three characters yields a
                            // one-character number.
                            number = withoutSpaces.Substring(2, withoutSpaces.Length - 2);
                        }
                        
                    }
                }
                else
                {
                    // Here Number itself is returned, so a null Number gives null, while
                    // SingleSeries gives "" in the same case.
                    number = Number;
                }

                return number;
            }
        }

        #region Property
        /// <summary>
        /// Дата выдачи документа
        /// </summary>
        public DateTime RegistryDate { get; set; }

        /// <summary>
        /// Дата окончания документа
        /// </summary>
        public DateTime ExpirationDate { get; set; }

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
        /// Место выдачи
        /// </summary>
        public string IssuedPlace { get; set; } = "";

        [JsonIgnore]
        public PassportType DocumentType => PassportType.Residence;

        /// <summary>
        /// ExpirationDate is not checked here, so a permit with only a number and an issue date can
        /// be valid. The number must also pass the residence-number validator.
        /// </summary>
        [JsonIgnore]
        public override bool IsValid =>
            !string.IsNullOrEmpty(Number) &&
            RegistryDate > DateTime2.MinSystemDate &&
            DRADELIN.Validator.Passport.PassportResidence.ValidateNumber(Number) && IsFullyCompleted;

        #endregion Property

        /// <summary>
        /// IsFullData true adds the issuer, the birthplace and the address source.
        /// RegisterAddress.source is read without a null check.
        /// </summary>
        public override bool IsFullyCompleted => !string.IsNullOrEmpty(Number) &&
                                                 RegistryDate > DateTime2.MinSystemDate &&
                                                 (!IsFullData || !(string.IsNullOrEmpty(IssuedPlace) ||
                                                                   string.IsNullOrEmpty(Birthplace) ||
                                                                   string.IsNullOrEmpty(RegisterAddress.source)));

        /// <summary>
        /// Сравнение двух объектов PassportResidence
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public override bool CompareTo(JsonObject other)
        {
            if (other is PassportResidence comparePassport)
            {
                // Same rules as the foreign passport: ordinal string equality, and IssuedPlace and
                // IsFullData are ignored.
                if (Number == comparePassport.Number && RegistryDate == comparePassport.RegistryDate &&
                    ExpirationDate == comparePassport.ExpirationDate && Citizenship == comparePassport.Citizenship)
                {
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

        public override ObjectWarningState WarningState => ObjectWarningState.Normal;

        public override string ClassDescription => "Вид на жительство";

        /// <summary>
        /// With no expiration date set, this prints default(DateTime) in Config.DefaultDateFormat.
        /// </summary>
        public override string ShortValue => Number + " до " + ExpirationDate.ToString(Config.DefaultDateFormat);

        [JsonIgnore]
        public override bool IsEmpty => string.IsNullOrEmpty(Number);

        /// <summary>
        /// Resets the document to the values a new one starts with.
        /// </summary>
        public override void Clear()
        {
            IsFullData = false;
            // These go back to default(DateTime), the value the properties start with, not to
            // DateTime2.MinSystemDate.
            RegistryDate = default(DateTime);
            ExpirationDate = default(DateTime);
            Number = null;
            RegisterAddress = new Address();
            Citizenship = null;
            Birthplace = null;
            BirthplaceOKCMCode = "";
            BirthplaceOKATOCode = "";
            IssuedPlace = "";
        }

        /// <summary>
        /// Only clears in memory; the transaction is ignored and the result is always true.
        /// </summary>
        public override bool Remove(System.Data.SqlClient.SqlTransaction tran = null)
        {
            Clear();
            return true;
        }

        public override void SetFieldsValues(FieldGroup group)
        {
        }

        public override FieldGroup GetFieldsValues()
        {
            return null;
        }
    }
}
