/*
 * Holds passport details for a request; When is non-nullable, so an unset date stays
 * DateTime.MinValue rather than null.
 */
using System;

namespace DRADELIN.Services.Nbki.DataModel.SimpleModel
{
    public class Passport
    {
        public string Series { get; set; }
        public string Number { get; set; }
        public string Where { get; set; }
        public string Who { get; set; }
        public string WhoCode { get; set; }
        public DateTime When { get; set; }
    }
}
