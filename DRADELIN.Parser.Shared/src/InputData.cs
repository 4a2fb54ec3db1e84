/*
 * Defines a check's input as optional person, vehicle, loan, power-of-attorney and driving-licence
 * blocks, each judged by its own IsValid rules or by validators from DRADELIN.Validator. InputData
 * holds the blocks as nullable fields. AviableCheckType picks the check kind only from which of
 * ClientInfo, OwnerInfo and Auto are non-null, and Title maps that kind to a display caption.
 * JsonIgnore keeps the computed IsValid members out of Json.NET output.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using DRADELIN.Validator;

namespace DRADELIN.Parser.Shared
{
    public enum CheckTypes
    {
        AutoCheck,
        DealCheck,
        PersonCheck,
        AutoExpress,
        /// <summary>
        /// Explicit 100 keeps the fallback apart from the sequential values 0 to 3;
        /// AviableCheckType returns it when no relevant block is present.
        /// </summary>
        Undefined = 100
    }

    public class PersonData
    {
        public String FirstName = "";
        public String LastName = "";
        public String MiddleName = "";
        /// <summary>
        /// 1900-01-01 acts as the unset marker: validity checks use strict greater-than, so a
        /// default Birthday always fails them.
        /// </summary>
        public DateTime Birthday = new DateTime(1900, 1, 1);
        public int Gender = 0;
        public Passport Passport = new Passport();

        /// <summary>
        /// Lighter than IsValid: names and birthday only, passport ignored. Lacking JsonIgnore,
        /// Json.NET writes it out with the data.
        /// </summary>
        public bool IsMinimalValid
        {
            get
            {
                return !string.IsNullOrEmpty(FirstName) && !string.IsNullOrEmpty(LastName) && Birthday > new DateTime(1900, 1, 1);
            }
        }

        [JsonIgnore]
        public bool IsValid
        {
            get
            {
                bool result = false;
                if (!String.IsNullOrEmpty(FirstName)
                   && !String.IsNullOrEmpty(LastName)
                   && Birthday > new DateTime(1900, 1, 1)
                   && Passport != null && Passport.IsValid
                   )
                {
                    result = true;
                }

                return result;
            }
        }
    }

    public class LoanData
    {
        public long LoanSum
        {
            get;
            set;
        }
        public long LoanPeriod
        {
            get;
            set;
        }
        public double LoanPercentInPeriod
        {
            get;
            set;
        }
        [JsonIgnore]
        public bool IsValid
        {
            get
            {
                bool result = false;
                // All three must be strictly positive; a zero sum, period or rate makes the loan
                // invalid.
                if (LoanSum > 0 && LoanPeriod >0 && LoanPercentInPeriod>0)
                {
                    result = true;
                }
                return result;
            }
        }
    }
    public class AutoData
    {
        public String Vin = "";
        public String Sts = "";
        public String GosNumber = "";
        [JsonIgnore]
        public bool IsValid
        {
            get
            {
                bool result = false;
                RegNumber.NumberType gosNomerType = RegNumber.NumberType.Undefined;
                // A VIN containing a slash passes without format validation if anything but
                // slashes and outer whitespace remains, e.g. "AB/12" becomes "AB12" and passes,
                // while "/ /" trims to empty and falls through. Otherwise any one of VIN, STS or
                // registration number passing its validator suffices.
                if (Vin.Contains("/") && Vin.Replace("/", "").Trim() != "") result = true;
                else if (VIN.SimpleValidate(Vin) || STS.Validate(Sts) || RegNumber.Validate(GosNumber, out gosNomerType)) 
                    result = true;
                return result;
            }
        }
    }
    public class DriverLicence
    {
        public String DriverNumber = "";
        public DateTime DriverDate = new DateTime(1900, 1, 1);
        [JsonIgnore]
        public bool IsValid
        {
            get
            {
                bool result = false;
                // Fully qualified because the DriverLicence class in this namespace would
                // otherwise be resolved instead of the validator.
                if (DriverDate > new DateTime(1900,1,1) && DRADELIN.Validator.DriverLicence.Validate(DriverNumber))
                {
                    result = true;
                }
                return result;
            }
        }
    }
    public class AttorneyData
    {
        public String NotariusFIO = "";
        public DateTime RegisterDate = new DateTime(1900, 1, 1);
        public String RegNumber = "";
        [JsonIgnore]
        public bool IsValid
        {
            get
            {
                bool result = false;
                // Needs a set register date, a non-empty notary name and a register number the
                // validator accepts.
                if (RegisterDate > new DateTime(1900,1,1) && !String.IsNullOrEmpty(NotariusFIO) && Attortney.ValidateRegisterNumber(RegNumber))
                {
                    result = true;
                }
                return result;
            }
        }
    }
    public class InputData
    {
        public PersonData OwnerInfo;
        public PersonData ClientInfo;
        public AutoData Auto;
        public LoanData Loan;
        public AttorneyData Attorney;
        public DriverLicence DriverLicence;

        [JsonIgnore]
        public CheckTypes AviableCheckType
        {
            get
            {
                var result = CheckTypes.Undefined;
                // Both persons present gives a deal check whether or not Auto is set; only
                // non-null is tested, not IsValid. Loan, Attorney and DriverLicence never affect
                // the result.
                if (ClientInfo != null && OwnerInfo != null) result = CheckTypes.DealCheck;
                else if (ClientInfo != null || OwnerInfo != null)
                {
                    // Exactly one person: with a vehicle this is AutoCheck, without one
                    // PersonCheck; a vehicle alone later yields AutoExpress.
                    if (Auto != null)
                    {
                        result = CheckTypes.AutoCheck;
                    }
                    else
                    {
                        result = CheckTypes.PersonCheck;
                    }
                }
                else if (Auto != null) result = CheckTypes.AutoExpress;

                return result;
            }
        }
        [JsonIgnore]
        public String Title
        {
            get
            {
                String result = "";
                switch(AviableCheckType)
                {
                    case CheckTypes.AutoCheck: result = "проверка ТС и собственника";break;
                    case CheckTypes.DealCheck: result = "проверка сделки"; break;
                    case CheckTypes.AutoExpress: result = "экспресс проверка ТС"; break;
                    case CheckTypes.PersonCheck: result = "проверка физического лица"; break;
                    // AviableCheckType yields only the four handled kinds or Undefined, so this
                    // branch always gives the insufficient-data caption.
                    default:
                        if (AviableCheckType == CheckTypes.Undefined) result = "недостаточно данных";
                        break;
                }
                return result;
            }
        }
    }

    /// <summary>
    /// Explicit numbers fix each kind's integer value regardless of member order.
    /// </summary>
    public enum VinInfoCheckType
    {
        AutoHistory = 0,
        Wanted = 1,
        Restrict = 2,
        Dtp = 3,
        ReestrZalogov = 4,
        FedResurs = 5,
        Arbitr = 6
    }
}
