/*
 * Holds a company registration number with a fixed read-only type code, an issue date defaulting
 * to DateTime2.MinSystemDate, and an empty CompanyOgrn.
 */
using OBBELOR.Libs;
using System;

namespace DRADELIN.Services.Nbki.DataModel.SimpleModel
{
    public class BusinessOgrn
    {
        public string Number { get; set; }
        public string Type { get => "34"; }
        public DateTime IssueDate { get; set; } = DateTime2.MinSystemDate;
        public string CompanyOgrn { get; set; } = "";
    }
}
