/*
 * Records one bankruptcy with its reason and optional start and end dates; each may be null
 * independently.
 */
using System;

namespace DRADELIN.Services.Nbki.DataModel.SimpleModel.Out.Base
{
    public class BankruptcyData
    {
        public string Reason { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
    }
}
