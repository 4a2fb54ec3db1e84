/*
 * Extension methods turn a CommonCheck, or the MinimalPersonData it holds, into the input models
 * for the total report, OKB, NBKI and Scorista requests. The NBKI and Scorista converters return
 * null for null input. The OKB converter hands the value to its model constructor unchecked.
 */
using System;

using OBBELOR.Libs;

using DRADELIN.Base.Classes;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Nbki;
using DRADELIN.Base.OKB;
using DRADELIN.Base.Scorista;
using DRADELIN.Parser.Shared;
using DRADELIN.Services.Nbki.DataModel.SimpleModel;
using Address = DRADELIN.Base.Classes.Address;

#nullable enable

namespace DRADELIN.Base.CommonChecks
{
    public static class CommonCheckExtension
    {
        /// <summary>
        /// Null check gives null; otherwise each typed property is deserialized afresh into an
        /// InputCheckData. Its own ToTotalReportData builds the result, with the driver licence
        /// passing through InputCheckData's converter first.
        /// </summary>
        public static InputData? ToTotalReportData(this CommonCheck? instance)
        {
            return instance == null
                ? null
                : new InputCheckData
                {
                    Attorney = instance.ClientAttorney,
                    Auto = instance.AutoData,
                    Loan = instance.LoanData,
                    Client = instance.ClientData,
                    DriverLicence = InputCheckData.ConvertTotalReportDataToDriverLicence(instance.ClientDriverLicence),
                    Owner = instance.PrincipalData,
                }.ToTotalReportData();
        }

        /// <summary>
        /// No null check here: a null person is passed directly to the OKBCheckInfoModel
        /// constructor.
        /// </summary>
        public static OKBCheckInfoModel ToOkbData(this MinimalPersonData? instance) => new OKBCheckInfoModel(instance);

        public static NbkiCHCheckInfoModel? ToNbkiData(this MinimalPersonData? instance)
        {
            if (instance == null)
            {
                return null;
            }
            var result = new NbkiCHCheckInfoModel();
            // Companies fill only business fields; persons fill name, birth date and passport, so
            // one model never gets both sets from this method.
            if (instance.IsCompany)
            {
                result.IsCompany = true;
                result.Company = new Business
                {
                    BusinessName = instance.CompanyName,
                    MainActivity = instance.CompanyMainActivity
                };
                result.LivingAddress = instance.CompanyAddress;
                result.CompanyTin = new BusinessTin {Number = instance.CompanyINN};
                result.CompanyOgrn = new BusinessOgrn
                {
                    Number = instance.CompanyOgrn,
                };
                // The OGRN issue date is set only when the registration date is later than
                // DateTime2.MinSystemDate, so an unset placeholder date is not sent.
                if (DateTime2.MinSystemDate < instance.CompanyRegistrationDate)
                {
                    result.CompanyOgrn.IssueDate = instance.CompanyRegistrationDate;
                }
                result.CompanyOkato = instance.CompanyOkato;
                result.CompanyOksm = instance.CompanyOksm;
            }
            else
            {
                result.Name = instance.ClientFio;
                result.BirthDate = instance.Birtday;
                result.Passport = instance.Passport;
                // A non-empty INNIP marks the person with IsIndividual and adds INNIP, OGRN and
                // SNILS; otherwise those stay unset.
                if (!string.IsNullOrEmpty(instance.INNIP))
                {
                    result.IsIndividual = true;
                    result.InnIp = instance.INNIP;
                    result.OgrnIp = instance.OgrnIp;
                    result.Snils = instance.Snils;
                }
            }
            // Consent runs from the moment of conversion and expires six calendar months later via
            // AddMonths. Each call to this method stamps new dates.
            result.Consent = new Consent
            {
                ConsentDate = DateTime.Now,
                ConsentExpirationDate = DateTime.Now.AddMonths(6)
            };
            return result;
        }

        public static ScoristaCHCheckInfoModel? ToScoristaData(this MinimalPersonData? instance, ClientInfo? client)
        {
            if (instance == null)
            {
                return null;
            }
            // Defaults used when no ClientInfo is given: id 0, empty phone, no address.
            long clientId = 0;
            string phone = "";
            Address? livingAddress = null;
            if (client != null)
            {
                clientId = client.ID;
                // Takes the first phone's ClearingPhone; if the phone list or first phone is null
                // the phone is "".
                phone = client.Phones?.FirstPhone?.ClearingPhone ?? "";
                livingAddress = client.LeavingPlaceValue;
            }
            var result = new ScoristaCHCheckInfoModel
            {
                Name = instance.ClientFio,
                BirthDate = instance.Birtday,
                Passport = instance.Passport,
                ClientId = clientId,
                Phone = phone,
                Consent = new Consent
                {
                    ConsentDate = DateTime.Now,
                    ConsentExpirationDate = DateTime.Now.AddMonths(6)
                },
                LivingAddress = livingAddress
            };
            return result;
        }
    }
}
