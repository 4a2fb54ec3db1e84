/*
 * Holds minimal identity data, either for a person through name, passport and birth date, or for a
 * company through its name, tax and registration codes and an address. IsCompany and IsValid both
 * pick the case by whether CompanyName is non-empty.
 */
using System;
using LANBEREX.Fields;
using Newtonsoft.Json;
using DRADELIN.Base.DaData;
using DRADELIN.Validator;
using OBBELOR.Libs;
using DRADELIN.Base.Classes;

namespace DRADELIN.Base.Classes
{
    public class MinimalPersonData : ClonnableJsonObject
    {
        public Fio ClientFio { get; set; } = new Fio();
        public PassportFull Passport { get; set; } = new PassportFull();
        /// <summary>
        /// MinSystemDate marks an unset birth date; IsValid and ContainsData need a later date.
        /// </summary>
        public DateTime Birtday { get; set; } = OBBELOR.Libs.DateTime2.MinSystemDate;
        public string CompanyName { get; set; } = "";
        public string CompanyINN { get; set; } = "";
        public string CompanyOgrn { get; set; } = "";
        public string CompanyMainActivity { get; set; } = "";
        public string CompanyOkato { get; set; } = "";
        public string CompanyOksm { get; set; } = "";
        public DateTime CompanyRegistrationDate { get; set; } = DateTime2.MinSystemDate;
        public string INNIP { get; set; }
        public string OgrnIp { get; set; }
        public string Snils { get; set; }

        public bool IsCompany
        {
            get { return !string.IsNullOrEmpty(CompanyName); }
        }

        public Address CompanyAddress { get; set; }

        [JsonIgnore]
        public bool IsValid
        {
            get
            {
                // Person case: name and passport must be present and valid, and the birth date
                // set.
                if (string.IsNullOrEmpty(CompanyName))
                    return ClientFio != null && ClientFio.IsValid && Passport != null && Passport.IsValid && Birtday > DateTime2.MinSystemDate;
                // For a company, name, INN, OGRN and OKATO are required.
                return !string.IsNullOrEmpty(CompanyName) && !string.IsNullOrEmpty(CompanyINN)
                                  && !string.IsNullOrEmpty(CompanyOgrn) && !string.IsNullOrEmpty(CompanyOkato);
            }
        }

        [JsonIgnore]
        public bool ContainsData
        {
            // Only person data counts, and && binds tighter than ||, so a non-empty name plus
            // either a set birth date or a non-empty passport is enough.
            get { return ClientFio != null && !ClientFio.IsEmpty && (Birtday > DateTime2.MinSystemDate || Passport != null && !Passport.IsEmpty); }
        }
    }
}
