/*
 * Holds a vehicle's VIN, STS and registration number; IsValid is true when any one of them passes
 * its check.
 */
using System;
using System.Linq;
using LANBEREX.Fields;
using Newtonsoft.Json;
using DRADELIN.Validator;

namespace DRADELIN.Base.Classes
{    
    public class MinimalAutoData : ClonnableJsonObject
    {
        [JsonIgnore]
        public bool IsValid
        {
            get
            {
                // A VIN with "/" is accepted if anything besides slashes and whitespace remains,
                // e.g. "/AB" passes but "/ " does not.
                if (Vin.Contains("/") && Vin.Replace("/", "").Trim() != "")
                    return true;
                if (VIN.SimpleValidate(Vin)
                    || STS.Validate(Sts)
                    || RegNumber.Validate(GosNumber, out RegNumber.NumberType _))
                    return true;
                return false;
            }
        }

        public string Vin = "";
        public string Sts = "";
        public string GosNumber = "";
    }
}
