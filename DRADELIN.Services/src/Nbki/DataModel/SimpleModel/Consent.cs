/*
 * Holds consent and expiry dates as plain values, so unset ones stay DateTime.MinValue.
 */
using System;

namespace DRADELIN.Services.Nbki.DataModel.SimpleModel
{
    public class Consent
    {
        public DateTime ConsentDate { get; set; }
        public DateTime ConsentExpirationDate { get; set; }
    }
}
