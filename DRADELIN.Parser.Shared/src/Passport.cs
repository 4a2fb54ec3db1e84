/*
 * Holds passport data in public fields whose defaults are empty strings and 1 Jan 1900. IsValid is
 * left out of JSON and is true only when series, number, issuing place and its code are all
 * non-empty and the issue date is later than that default.
 */
using System;
using Newtonsoft.Json;

namespace DRADELIN.Parser.Shared
{
    public class Passport
    {
        public string Series = "";
        public string Number = "";
        public string IssuedPlace = "";
        public string IssuedPlaceNo = "";
        public DateTime IssuedDate = new DateTime(1900, 01, 01);
        public string Birthplace = "";

        [JsonIgnore]
        public bool IsValid 
        { 
            get 
            {
                bool res = false;
                if(!String.IsNullOrEmpty(Series) && !String.IsNullOrEmpty(Number) && !String.IsNullOrEmpty(IssuedPlace) && !String.IsNullOrEmpty(IssuedPlaceNo) && IssuedDate > new DateTime(1900, 01, 01))
                {
                    res = true;
                }
                return res;
            } 
        }
    }
}
