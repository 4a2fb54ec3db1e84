/*
 * Holds one reported identity document: passport series and number as text, issue date, issuer, a
 * type description and a last-update date.
 */
using System;

namespace DRADELIN.Services.Nbki.DataModel.SimpleModel.Out.Base
{
    public class IdData
    {
        public DateTime? LastUpdateDate { get; set; }
        public string PassportSerNum { get; set; }
        public DateTime? PassportWhen { get; set; }
        public string PassportWho { get; set; }
        public string IdTypeText { get; set; }
    }
}
