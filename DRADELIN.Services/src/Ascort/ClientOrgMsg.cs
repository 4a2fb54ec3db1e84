/*
 * Declares payload types for organisation clients, forgiveness records and pawn agreements, plus
 * the messages that carry them and write a one-line semicolon-separated summary. ClientBaseObject
 * supplies the ID shared by the client payloads. ClientOrgMsg, ForgivenessMsg and
 * AdditionalPawnAgreementMsg each set MsgType in their constructor and override ToCsvFormat to
 * print MsgType and selected payload fields as "Label: value;" pairs. When MsgData is null they
 * write only MsgType. Json.NET turns the pawn object collection into text for the summary.
 */
using Newtonsoft.Json;
using System;
using OBBELOR.Libs;

namespace DRADELIN.Services.Ascort
{
    public class ClientOrg : ClientBaseObject
    {
        public string Name { get; set; } = "";

        public string FullName { get; set; } = "";

        public string RegistrationCountryCode { get; set; } = "RU";

        public string RegistrationDate { get; set; } = "";

        public string RegistrationNumber { get; set; } = "";

        public string LoadDate { get; set; } = "";

        public string RussianTaxpayerID { get; set; } = "";

        public string RussianTaxRegCode { get; set; } = "";

        public string TelephoneNumber { get; set; } = "";

        public string RegirstrationAddress { get; set; } = "";

        public string RegirstrationAddressRegion { get; set; } = "";

        public string Email { get; set; } = "";

        public string Fax { get; set; } = "";

        public string OtherContactInformation { get; set; } = "";

        /// <summary>
        /// Unlike the other strings in this class, NotificationAddress has no initializer and stays
        /// null until set.
        /// </summary>
        public string NotificationAddress { get; set; }

        public bool SMEsubj { get; set; }

        public string SMEcategory { get; set; } = "";

        /// <summary>
        /// Both date fields here start at DateTime2.MinSystemDate rather than at default(DateTime).
        /// </summary>
        public DateTime SMEdate { get; set; } = DateTime2.MinSystemDate;

        public string OKATO { get; set; } = "";

        public string OKTMO { get; set; } = "";

        public DateTime OKATOandOKTMOdate { get; set; } = DateTime2.MinSystemDate;

        public string Comment { get; set; } = "";
    }

    public class ClientBaseObject
    {
        /// <summary>
        /// Starts as an empty string, so a summary built from a fresh payload prints "ID: ;"
        /// instead of failing.
        /// </summary>
        public string ID { get; set; } = "";
    }

    public class ClientOrgMsg : BasicMsg<ClientOrg>
    {
        public ClientOrgMsg()
        {
            this.MsgType = "ClientOrg";
        }

        public override string ToCsvFormat()
        {
            string csv = this.MsgType + ";";
            if(MsgData != null)
            {
                csv += "ID: " + MsgData.ID + ";";
                // Only the ID and the short Name are printed; FullName and the other organisation
                // fields are not part of the summary line.
                csv += "ORG-Name: " + MsgData.Name + ";";
            }
            return csv;
        }
    }

    public class ForgivenessObject
    {
        public string ID { get; set; } = "";

        public string Date { get; set; } = "";

        public string Dept { get; set; } = "";

        public string Client { get; set; } = "";

        public string Loan { get; set; } = "";

        public double PrincipalAmount { get; set; } = 0;

        public double InterestAmount { get; set; } = 0;

        public double FeeAmount { get; set; } = 0;

        public double PenaltyAmount { get; set; } = 0;

        public double PenaltyAmountByCD { get; set; } = 0;

        public double LateFeeAmount { get; set; } = 0;

        public double LateFeeAmountByCD { get; set; } = 0;

        public double OtherIncome { get; set; } = 0;

        public double OtherIncomeByCD { get; set; } = 0;

        public bool LossesAcc { get; set; } = false;

        public string ChargeOffReason { get; set; } = "";
    }

    public class ForgivenessMsg : BasicMsg<ForgivenessObject>
    {
        public ForgivenessMsg()
        {
            this.MsgType = "Forgiveness";
        }

        public override string ToCsvFormat()
        {
            string csv = this.MsgType + ";";
            if (MsgData != null)
            {
                // The summary holds the principal, interest, fee and penalty amounts and the
                // reason. LateFee, OtherIncome, the ByCD amounts and LossesAcc are not written.
                csv += "ID: " + MsgData.ID + ";";
                csv += "Dept: " + MsgData.Dept + ";";
                csv += "Date: " + MsgData.Date + ";";
                csv += "Client: " + MsgData.Client + ";";
                csv += "Loan: " + MsgData.Loan + ";";
                // The amounts are doubles, and string concatenation formats them with the current
                // culture, so the decimal separator can differ between machines.
                csv += "PrincipalAmount: " + MsgData.PrincipalAmount + ";";
                csv += "InterestAmount: " + MsgData.InterestAmount + ";";
                csv += "FeeAmount: " + MsgData.FeeAmount + ";";
                csv += "PenaltyAmount: " + MsgData.PenaltyAmount + ";";
                csv += "ChargeOffReason: " + MsgData.ChargeOffReason + ";";
            }
            return csv;
        }
    }

    public class AdditionalPawnAgreementMsg : BasicMsg<AdditionalPawnAgreement>
    {
        public AdditionalPawnAgreementMsg()
        {
            this.MsgType = "AdditionalPawnAgreement";
        }

        public override string ToCsvFormat()
        {
            string csv = this.MsgType + ";";
            if (MsgData != null)
            {
                csv += "ID: " + MsgData.ID + ";";
                csv += "Client: " + MsgData.Client + ";";
                csv += "Loan: " + MsgData.Loan + ";";
                csv += "Pawn: " + MsgData.Pawn + ";";
                csv += "Dept: " + MsgData.Dept + ";";
                csv += "Type: " + MsgData.Type + ";";
                csv += "AgreementDate: " + MsgData.AgreementDate + ";";
                csv += "RegDate: " + MsgData.RegDate + ";";
                csv += "AgreementNumber: " + MsgData.AgreementNumber + ";";
                csv += "NewEndDate: " + MsgData.NewEndDate + ";";
                csv += "SellingBeginDate: " + MsgData.SellingBeginDate + ";";
                // When PawnObjects is set, its JSON form is added as the last part. When it is
                // null, a fixed placeholder text ending in a semicolon is added instead.
                csv += "PawnObjects: " + (MsgData.PawnObjects != null ? JsonConvert.SerializeObject(MsgData.PawnObjects) : "пусто;");
            }
            return csv;
        }
    }
}
