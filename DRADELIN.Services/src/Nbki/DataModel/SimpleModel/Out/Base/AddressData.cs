/*
 * Holds one reported address as full text plus its type name, type code and location parts; every
 * field, the date included, may be absent.
 */
using System;

namespace DRADELIN.Services.Nbki.DataModel.SimpleModel.Out.Base
{
    public class AddressData
    {
        public string AddressType { get; set; }
        public string AddressTypeCode { get; set; }
        public string AddressValue { get; set; }
        public string Country { get; set; }
        public string Region { get; set; }
        public string District { get; set; }
        public DateTime? AddressDate { get; set; }
    }
}
