/*
 * Holds one contract together with the client, collateral, payment and prohibition data gathered
 * around it. It has no logic of its own, so its defaults are the main rules a maintainer needs.
 * Most strings start empty, and most dates start at DateTime2.MinSystemDate. The opening payment,
 * the list of payments and the closing payment start as new empty instances, so they are never
 * null unless a caller assigns null.
 */
using static RennoLio.Dogovor;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using OBBELOR.Libs;
using DRADELIN.Base.Calculations;

namespace DRADELIN.Common.Contracts.NbkiExport2
{
    public class ModelNbki2Contract
    {
        /// <summary>
        /// Has no initializer, so it stays null until a caller assigns a DogovorInfo.
        /// </summary>
        public DogovorInfo Contract { get; set; }

        public string ClientINN { get; set; } = "";

        public bool IsIndividual { get; set; }

        public string ClientPhone { get; set; } = "";
        public string ClientEmail { get; set; } = "";
        public bool IsCompany { get; set; }
        public string OGRNIP { get; set; } = "";

        public DateTime DateOGRNIP { get; set; } = DateTime2.MinSystemDate;
        public string ClientAddressFias { get; set; } = "";
        public string CientAddressCityOkato { get; set; } = "";
        public long CodeCollateral { get; set; }
        /// <summary>
        /// NumCollateral, NameCollateral and ContractNumberLocal have no initializer, so they start
        /// null rather than empty like the client strings above.
        /// </summary>
        public string NumCollateral { get; set; }
        public string NameCollateral { get; set; }
        public double PdnResult { get; set; }
        public string ContractNumberLocal { get; set; }
        public bool IsReject { get; set; }
        public string CBRFUniqueId { get; set; } = "";

        public ModelNbki2ContractPayment ContractOpen { get; set; } = new ModelNbki2ContractPayment();
        public List<ModelNbki2ContractPayment> ContractPayments { get; set; } = new List<ModelNbki2ContractPayment>();
        public ModelNbki2ContractPayment ContractClose { get; set; } = new ModelNbki2ContractPayment();
        public string ClientProhibitionTime { get; set; }
        public string ClientProhibitionType { get; set; }
        public DateTime ClientProhibitionDate { get; set; } = DateTime2.MinSystemDate;
        public DateTime ClientProhibitionStartDate { get; set; } = DateTime2.MinSystemDate;

        /// <summary>
        /// Has no initializer, so unlike the other dates it starts at default(DateTime), not
        /// DateTime2.MinSystemDate.
        /// </summary>
        public DateTime DefoltDate { get; set; }

        public DateTime LeasingActDate { get; set; } = DateTime2.MinSystemDate;

        public double DefoltSaldo { get; set; }

        /// <summary>
        /// These two sums are decimal while PdnResult and DefoltSaldo are double, so arithmetic
        /// that mixes them needs an explicit conversion.
        /// </summary>
        public decimal AvansesSum { get; set; }
        public decimal TotalSumWithPercents { get; set; }
    }
}
