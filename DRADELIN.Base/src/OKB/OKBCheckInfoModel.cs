/*
 * Bundles a person or company with a consent record and decides whether enough data is present to
 * run a check on that contact. ValidateCheck rejects a null model, a missing consent, or a current
 * time outside the consent's start and expiry dates. It then applies company rules or individual
 * rules depending on Contact.IsCompany. CheckAvaliable always returns true, while _CheckAvaliable
 * runs ValidateCheck.
 */
using DRADELIN.Base.Classes;
using DRADELIN.Services.Nbki.DataModel.SimpleModel;
using System;
using OBBELOR.Libs;

namespace DRADELIN.Base.OKB
{
    public class OKBCheckInfoModel
    {
        public MinimalPersonData Contact { get; set; }
        /// <summary>
        /// Starts as a new Consent, so it is not null unless a caller assigns null.
        /// </summary>
        public Consent Consent { get; set; } = new Consent();

        public OKBCheckInfoModel(MinimalPersonData person)
        {
            Contact = person;
        }

        public bool CheckAvaliable
        {
            get
            {
                return true;
            }
        }

        public bool _CheckAvaliable
        {
            get
            {
                return ValidateCheck(this);
            }
        }

        public static bool ValidateCheck(OKBCheckInfoModel model)
        {
            if (model == null)
                return false;
             // The current time must fall within the consent window, with both bounds included; a
             // consent dated after now fails.
             if(model.Consent == null || DateTime.Now < model.Consent.ConsentDate || DateTime.Now > model.Consent.ConsentExpirationDate)
             {
                 return false;
             }
            //Проверка компания
            if (model.Contact.IsCompany)
            {
                if (String.IsNullOrEmpty(model.Contact.CompanyName) || String.IsNullOrEmpty(model.Contact.CompanyMainActivity))
                    return false;
                if (String.IsNullOrEmpty(model.Contact.CompanyINN))
                    return false;
                if (String.IsNullOrEmpty(model.Contact.CompanyOgrn) || DateTime2.MinSystemDate == model.Contact.CompanyRegistrationDate)
                    return false;
                // Passport and its RegisterAddress are both null-checked on the company
                // branch.
                if (model.Contact.Passport == null || model.Contact.Passport.RegisterAddress == null || String.IsNullOrEmpty(model.Contact.Passport.RegisterAddress.City))
                {
                    return false;
                }
                if (String.IsNullOrEmpty(model.Contact.CompanyOkato))
                    return false;
                if (String.IsNullOrEmpty(model.Contact.CompanyOkato))
                    return false;
            }
                // Проверка физлица
            else
            {
                // An individual needs a last and first name and a birthday not in the future. The
                // passport must have a series, a number, an issue date after the minimum system
                // date and not in the future, a birthplace, an issuing office, and a registration
                // address whose IsValid is true.
                if (model.Contact.ClientFio == null || String.IsNullOrEmpty(model.Contact.ClientFio.LastName) || 
                    String.IsNullOrEmpty(model.Contact.ClientFio.FirstName))
                    return false;
                if (model.Contact.Birtday == null || DateTime.Now < model.Contact.Birtday)
                    return false;
                if (model.Contact.Passport == null || String.IsNullOrEmpty(model.Contact.Passport.Series)
                    || String.IsNullOrEmpty(model.Contact.Passport.Number)
                    || model.Contact.Passport.IssuedDate <= DateTime2.MinSystemDate 
                    || DateTime.Now < model.Contact.Passport.IssuedDate
                    || String.IsNullOrEmpty(model.Contact.Passport.Birthplace) 
                    || String.IsNullOrEmpty(model.Contact.Passport.IssuedPlace)
                    || model.Contact.Passport.RegisterAddress == null
                    || !model.Contact.Passport.RegisterAddress.IsValid)
                    return false;
            }
            return true;
        }
    }
}
