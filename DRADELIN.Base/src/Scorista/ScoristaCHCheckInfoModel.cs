/*
 * Carries the client, passport, address and loan data for a Scorista credit-history check, and
 * decides whether that data is complete enough to run the check.
 */
using System;

using OBBELOR.Libs;

using DRADELIN.Base.Classes;

namespace DRADELIN.Base.Scorista
{
    public class ScoristaCHCheckInfoModel
    {
        public DRADELIN.Services.Nbki.DataModel.SimpleModel.Consent Consent { get; set; }
        public Fio Name { get; set; }
        public DateTime? BirthDate { get; set; }
        public PassportFull Passport { get; set; }
        public Address LivingAddress { get; set; }
        public string Phone { get; set; } = "";
        public long ClientId { get; set; }
        public MinimalLoanData LoanData { get; set; }

        /// <summary>
        /// Evaluated on each read and left out of JSON.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool CheckAvaliable
        {
            get
            {                
                return ValidateCheck(this);
            }
        }

        /// <summary>
        /// Returns false for a null model or when any required field fails. The required fields are
        /// first and last name with a known gender, and a birth date not in the future. The
        /// passport needs a series, number, birthplace, issuing place, a valid registration
        /// address, and an issue date later than DateTime2.MinSystemDate and not in the future.
        /// Consent, LivingAddress, Phone, ClientId and LoanData are not checked.
        /// </summary>
        public static bool ValidateCheck(ScoristaCHCheckInfoModel model)
        {
            if(model == null)
            {
                return false;
            }
            if (model.Name == null || string.IsNullOrEmpty(model.Name.LastName) || string.IsNullOrEmpty(model.Name.FirstName) || model.Name.Gender == Gender.Unknown)
            {
                return false;
            }
            if(!model.BirthDate.HasValue || DateTime.Now < model.BirthDate.Value)
            {
                return false;
            }
            if (model.Passport == null || string.IsNullOrEmpty(model.Passport.Series) || 
                string.IsNullOrEmpty(model.Passport.Number) || DateTime2.MinSystemDate >= model.Passport.IssuedDate || 
                DateTime.Now < model.Passport.IssuedDate || string.IsNullOrEmpty(model.Passport.Birthplace) || string.IsNullOrEmpty(model.Passport.IssuedPlace) ||
                model.Passport.RegisterAddress == null || !model.Passport.RegisterAddress.IsValid)
            {
                return false;
            }
            return true;
        }        
    }
}
