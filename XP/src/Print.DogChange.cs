/*
 * Builds the tag map that fills a contract-change document template, from the contract item, the
 * operation being printed and the users involved. Helpers shared through the partial Print class
 * add most of the tags. They cover dates, the client, guarantors, company, user, collateral,
 * payment graph, leasing and attorney. The collateral returned by the collateral helper is reused
 * further down for the vehicle ownership text. The payment-graph helper's result leaves through
 * contextResult. Money history is read inside a transaction only when an operation is passed.
 * Every tag goes in with Dictionary.Add, so a key added twice by the helpers or by this method
 * throws instead of being overwritten.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Serialization;
using OBBELOR.Libs;
using OBBELOR.Libs.Text;
using Tortalor.Aquilon2.Core;
using RennoLio;
using static RennoLio.Config;
using static RennoLio.Dogovor;
using LANBEREX.Fields;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OpenXmlPowerTools;
using DRADELIN.Api;
using DRADELIN.Base.Collaterals;
using DRADELIN.Base.Collaterals.Common;
using DRADELIN.Base.Collaterals.Vehicle;
using DRADELIN.Base.Collaterals.RealEstate;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Contracts;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Classes;
using static DRADELIN.Base.Classes.Sts;
using DRADELIN.Base.Documents;
using DRADELIN.Base.FinTech;
using DRADELIN.Base.FinTech.PaymentGraph;
using DRADELIN.Base.Operations;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.Money;
using DRADELIN.Common;
using DRADELIN.Common.Helpers;
using DRADELIN.Common.Tarifs;
using DRADELIN.Spec;
using Newtonsoft.Json.Converters;
using DRADELIN.Base.Classes.Vehicle;
using DRADELIN.Base.Auto;
using System.Security.Cryptography;

public partial class Print
{    
	/// <summary>
	/// Returns tag names mapped to ready-to-print strings. Many values come in several forms:
	/// digits, digits with kopecks, words, and upper-case words. contextResult is assigned on every
	/// path from the payment-graph helper.
	/// </summary>
	public static Dictionary<string, string> GetTagsForDogChange(Item dog, Item dogUser, DateTime operationDate, Item operationUser, Operation operation, out object contextResult)
	{
		DogovorInfo di = new DogovorInfo(dog);
		string dateFormat = DRADELIN.Base.Config.DefaultDateFormat;

		DRADELIN.Base.Dogovors.BaseDogovor dogovor = di;
		ContractMoneyInfo mInfo = null;

		string dogNumber = dogovor.StringNumber;
		Dictionary<string, string> res = new Dictionary<string, string>();

		AddTagForCurrentDate(res);
		AddTagsForOperationDate(res, operationDate);

		// The document date is the stored contract DATE only when ProlongationType is "1" and that
		// property holds a real date. A MinSystemDate value or any other prolongation type falls
		// back to the creation date.
		if (di.ProlongationType == "1")
		{
			if ((di.DBItem.Properties[DogovorFields.DATE] as DateTimeProperty).TypedValue != OBBELOR.Libs.DateTime2.MinSystemDate)
				AddTagDate(res, (di.DBItem.Properties[DogovorFields.DATE] as DateTimeProperty).TypedValue);
			else
				AddTagDate(res, di.CreationDate);
		}
		else
			AddTagDate(res, di.CreationDate);

		AddTagDogovorNumber(res, di);

		// The helper calls come before the method's own tags, because any key they add cannot be
		// added again below without an exception.
		AddTagForFizLico(res, di, di.Client, di.CompanySignInfo, null, "");
		AddTagsForGuarantors(res, di);
		AddTagsCompany(res, di, dogUser, false, true);
		AddTagsForUser(res, "09", operationUser, di.CompanyId);
		// The collateral from this call is needed twice: by the payment-graph helper and later for
		// the PTS, STS and sale-contract text.
		CollateralBase collateral = AddTagForCollateral(res, di, "");
		contextResult = AddTagsForPaymentGraph(res, di, collateral, false);
		AddTagsForLeasing(res, di, collateral);
		AddTagsForAttorney(res, di);

		res.Add("splitPercentValue", PrintedSumm(di.SplitPercent));
		res.Add("splitPercentValueWritting", OBBELOR.Libs.Text.Morfology.ConvertNumericToText(di.SplitPercent, true).Trim());
		res.Add("splitPercentValueWrittingUpper", OBBELOR.Libs.Text.Morfology.ConvertNumericToText(di.SplitPercent, true).Trim().ToUpper());

		AddTagsForContractAttributes(res, di);

		AddTagActionsTable(res, di);

		// These start at zero so the sum tags below are still printed, as zero, when there is no
		// operation or no earlier graph data.
		double deltaSum = 0;

		decimal debitBaseSumBeforeChange = 0;
		decimal debitPercentSumBeforeChange = 0;
		decimal debitPenySumBeforeChange = 0;
		decimal totalDebitSumBeforeChange = 0;


		if (operation != null)
		{
			res.Add("oSum", PrintedSumm(operation.Sum));
			res.Add("kop_oSum", PrintedSummWithKop(operation.Sum));
			res.Add("oSumWriting", PrintedLetterSum(operation.Sum));
			res.Add("kop_oSumWriting", PrintedLetterSummWithKop(operation.Sum));
			
			OperationItemsFactory f = new OperationItemsFactory();
			// The operation's sequence number is one more than the count of similar operations.
			// With two found, oNumber prints "3".
			List<Operation> similarOperations = f.GetSimilarOperations(operation);            

			res.Add("oNumber", (similarOperations.Count + 1).ToString());

			TransactionHelper.InTransaction(t =>
            {
                // Money info is read inside the transaction callback, and the results flow out
                // through the captured locals.
                mInfo = di.GetMoneyInfo(t);                

                // Both sums cover only incoming payments in the base-sum category. The first sum
                // takes those dated before the operation's accounting date, and the second takes
                // all of them.
                double debitBeforeChanging = mInfo.ClientCalculations
                    .Where(x => x.Direction == MoneyDirection.In && x.CategoryId == PaysStandartCategories.DogovorBaseSummPay && x.AccountingDate < operation.AccountingDate)
                    .Sum(x => x.Sum);
                double debitAfterChanging = mInfo.ClientCalculations
                    .Where(x => x.Direction == MoneyDirection.In && x.CategoryId == PaysStandartCategories.DogovorBaseSummPay)
                    .Sum(x => x.Sum);

                // The difference is the base sum added on or after the operation date. Example:
                // 10000 before plus 5000 later gives 15000 - 10000 = 5000.00.
                deltaSum = Math.Round(debitAfterChanging - debitBeforeChanging, 2);

                // The figures before the change come from the JSON snapshot kept on the operation,
                // and only for payment-graph contracts. If the snapshot is missing or has no kassa
                // payment, they stay at zero.
                if(!string.IsNullOrEmpty(operation.PreviousData) && di.IsPaymentGraphContract)
                {
                    PaymentGraphInfo prev = JsonConvert.DeserializeObject(operation.PreviousData, typeof(PaymentGraphInfo), DRADELIN.Base.Config.JsonDateFormatSettings) as PaymentGraphInfo;
                    if(prev != null && prev.KassaPayment != null)
                    {
                        debitBaseSumBeforeChange = prev.KassaPayment.TotalBaseSumm;
                        // The percent figure adds the extra overdue percent to the total percent
                        // sum, so the printed interest includes overdue charges.
                        debitPercentSumBeforeChange = prev.KassaPayment.TotalPercentSum + prev.KassaPayment.InputSumms.AdditionalPercentForOverdue;
                        debitPenySumBeforeChange = prev.KassaPayment.InputSumms.PenySumm;
                        totalDebitSumBeforeChange = prev.KassaPayment.TotalPaymentSumm;
                    }
                }

            }, null);
		}

		// Each sum goes through AddTagsForSum under its base name, and the conversion to decimal
		// happens here.
		AddTagsForSum(res, "deltaZaimSum", Convert.ToDecimal(deltaSum));
			
		AddTagsForSum(res, "debitBaseSumBeforeChange", Convert.ToDecimal(debitBaseSumBeforeChange));
		AddTagsForSum(res, "debitPercentSumBeforeChange", Convert.ToDecimal(debitPercentSumBeforeChange));
		AddTagsForSum(res, "debitPenySumBeforeChange", Convert.ToDecimal(debitPenySumBeforeChange));
		AddTagsForSum(res, "totalDebitSumBeforeChange", Convert.ToDecimal(totalDebitSumBeforeChange));


		// Without car-sale info the four sale tags are still added with empty values, so templates
		// that use them still resolve.
		if (di.CarSaleInfo != null)
		{
			res.Add("preSaleSum", PrintedSumm(di.CarSaleInfo.PreSaleSumm));
			res.Add("preSaleSumWritting", PrintedLetterSum(di.CarSaleInfo.PreSaleSumm));

			res.Add("minSaleSumm", PrintedSumm(di.CarSaleInfo.MinSaleSumm));
			res.Add("minSaleSummWritting", PrintedLetterSum(di.CarSaleInfo.MinSaleSumm));
		}
		else
		{
			res.Add("preSaleSum", "");
			res.Add("preSaleSumWritting", "");

			res.Add("minSaleSumm", "");
			res.Add("minSaleSummWritting", "");
		}

		// The actual closing date is printed only when it is later than MinSystemDate; otherwise
		// the tag is empty.
		if (dogovor.FactClosedDate > OBBELOR.Libs.DateTime2.MinSystemDate)
			res.Add("factClosedDate", dogovor.FactClosedDate.ToString("dd.MM.yyyy"));
		else
			res.Add("factClosedDate", "");

		res.Add("price", PrintedSumm(dogovor.ContractSum));
		res.Add("kop_price", PrintedSummWithKop(dogovor.ContractSum));
		res.Add("priceWriting", PrintedLetterSum(dogovor.ContractSum));
		res.Add("kop_priceWriting", PrintedLetterSummWithKop(dogovor.ContractSum));

		// The same end payments sum is published under several aliases, so any of these names
		// works in a template.
		res.Add("dogovorSumm", PrintedSumm(dogovor.EndPaymentsSumm));
		res.Add("dSumm", PrintedSumm(dogovor.EndPaymentsSumm));
		res.Add("kop_dSumm", PrintedSummWithKop(dogovor.EndPaymentsSumm));
		res.Add("dogovorSummString", PrintedLetterSum(dogovor.EndPaymentsSumm));
		res.Add("dogovorSummMoneyStringUpper", PrintedMoneySum(dogovor.EndPaymentsSumm, false).ToUpper());

		// zDays, countPeriods and numberDaysForProperty all print the tariff's period count.
		res.Add("zDays", di.Tarif.CountPeriods.ToString());
		res.Add("countPeriods", di.Tarif.CountPeriods.ToString());
		res.Add("numberDaysForProperty", di.Tarif.CountPeriods.ToString());
		res.Add("numberDaysForPropertyWritting", OBBELOR.Libs.Text.Morfology.ConvertNumericToText(di.Tarif.CountPeriods).Trim());
		res.Add("periodString", di.Tarif.FullPeriodString);

		// The fixed prolongation clause is used only when the contract has no current payment
		// graph. Graph contracts get an empty string.
		if (dogovor.CurrentPaymentGraph == null)
            res.Add("xProlongationString", "Стороны договорились, что при внесении в конце срока действия договора только процентов за пользование микрозаймом настоящий договор пролонгируется на новый срок на прежних условиях, при этом размер полной стоимости кредита и процентная ставка по кредиту не изменяется.");
		else
			res.Add("xProlongationString", "");

		string pvStr = PrintedSumm(di.ProlongationPayVal);
		// The prolongation value gets a suffix that depends on the contract type's setting. Type
		// "0" appends the prolongation value in words and "руб."; type "1" appends "%". Any other
		// setting leaves the bare number.
		switch (Settings.ProlongationPayType(dogovor.ContractTypeName))
		{
			case "0":
				pvStr += (" (" + OBBELOR.Libs.Text.Morfology.ConvertNumericToText(Convert.ToDouble(di.ProlongationPayVal), true).Trim() + ") руб.");
				break;
			case "1":
				pvStr += "%";
				break;
		}

		res.Add("prolongationVal", pvStr);

		AddTagsForFaces(res, di.Filial.FilialRegion, (int)FacesTagMode.Representatives);

		res.Add("closedSumm", PrintedSumm(di.EndClosedSumm));
		res.Add("cSumm", PrintedSumm(di.EndClosedSumm));
		res.Add("kop_cSumm", PrintedSummWithKop(di.EndClosedSumm));
		res.Add("closedSummWriting", PrintedLetterSum(di.EndClosedSumm));

		int count = 0;
		res.Add("fine", di.Tarif.PeriodPercent.ToString());
		res.Add("fineWritting", OBBELOR.Libs.Text.Morfology.ConvertNumericToText(di.Tarif.PeriodPercent, true).Trim());

		// When GetFloorPart returns zero, the title word is inflected for the percent cast to int.
		// Any other result uses the fixed form "процента". The same rule is repeated for each
		// percent title below.
		count = DRADELIN.Base.Utils.CommonTools.GetFloorPart(di.Tarif.PeriodPercent);
		if (count == 0)
			res.Add("fineTitle", OBBELOR.Libs.Text.Morfology.GetNumericWordForm("процент", "", "а", "ов", (int)di.Tarif.PeriodPercent));
		else
			res.Add("fineTitle", "процента");

		Tarif tarif = di.Tarif;

		res.Add("yearPercent", DRADELIN.Base.FinTech.PSK.GetPercentString(tarif.YearPercent));
		res.Add("yPer", DRADELIN.Base.FinTech.PSK.GetPercentString(tarif.YearPercent));
		res.Add("yearPercentWritting", OBBELOR.Libs.Text.Morfology.ConvertNumericToText(tarif.YearPercent, true).Trim());
		res.Add("yearPercentWrittingUpper", OBBELOR.Libs.Text.Morfology.ConvertNumericToText(tarif.YearPercent, true).Trim().ToUpper());

		res.Add("pskPercent", DRADELIN.Base.FinTech.PSK.GetPercentString(tarif.PSK));
		res.Add("pskPercentWritting", OBBELOR.Libs.Text.Morfology.ConvertNumericToText(tarif.PSK, true).Trim());
		res.Add("pskPercentWrittingUpper", OBBELOR.Libs.Text.Morfology.ConvertNumericToText(tarif.PSK, true).Trim().ToUpper());

		res.Add("yearPercentByMonth", DRADELIN.Base.FinTech.PSK.GetPercentString(tarif.YearPercentByMonth));
		res.Add("yPerBM", DRADELIN.Base.FinTech.PSK.GetPercentString(tarif.YearPercentByMonth));
		res.Add("yearPercentByMonthWritting", OBBELOR.Libs.Text.Morfology.ConvertNumericToText(tarif.YearPercentByMonth, true).Trim());

		#region CustomPercents

		string customPercentDayPercent = "";
		string CPIP0 = "";
		string CPIP1 = "";
		string CPIP2 = "";

		// The custom-percent tags need a non-null, non-empty PercentData list. Otherwise the four
		// summary tags are empty and no CPIPF tags are added.
		if (di.CustomPercent != null && di.CustomPercent.PercentData != null && di.CustomPercent.PercentData.Count > 0)
		{
			// CPIPF-i tags follow the list's own order and print the unrounded day percent. The
			// number of these keys varies with the list length.
			for (int i = 0; i < di.CustomPercent.PercentData.Count; i++)
				res.Add("CPIPF-" + i, di.CustomPercent.PercentData[i].NotRoundedDayPercent.ToString());

			customPercentDayPercent = "в день:^^^";
			int counter = 0;
			// Rows are walked in DayBegin order. Only the first three fill CPIP-0..2, but every
			// row adds a " с begin - end: percent%" segment, ending in "^^^", to the summary
			// string.
			foreach (var row in di.CustomPercent.PercentData.OrderBy(x => x.DayBegin))
			{
				switch (counter)
				{
					case 0:
						CPIP0 = row.DayPercent + "%";
						break;
					case 1:
						CPIP1 = row.DayPercent + "%";
						break;
					case 2:
						CPIP2 = row.DayPercent + "%";
						break;
				}
				counter++;
				customPercentDayPercent += (" с " + row.DayBegin + " - " + row.DayEnd + ": " + row.DayPercent + "%^^^");
			}

		}

		res.Add("customPercentDayPercent", customPercentDayPercent);
		res.Add("CPIP-0", CPIP0);
		res.Add("CPIP-1", CPIP1);
		res.Add("CPIP-2", CPIP2);
		#endregion

		int rub, kop;

		// SplitSum splits the sum into roubles (rub) and kopecks (kop). Kopecks are padded to two
		// digits, so 5 prints as "05" and 0 as "00".
		DRADELIN.Base.Utils.CommonTools.SplitSum(di.DaylyPaymentSumm, out rub, out kop);

		res.Add("daylyPay", PrintedSumm(rub));
		res.Add("daylyPayKop", (kop == 0) ? "00" : (kop < 10) ? "0" + kop : "" + kop);

		// This daily amount is the tariff's contract sum times 0.0001, rounded to two places.
		// Example: 50000 gives 5.00, printed as "5" and "00".
		double zp = Math.Round(di.Tarif.DogovorSumm * 0.0001, 2);

		DRADELIN.Base.Utils.CommonTools.SplitSum(zp, out rub, out kop);

		res.Add("lp2daylyPay", PrintedSumm(rub));
		res.Add("lp2daylyPayKop", (kop == 0) ? "00" : (kop < 10) ? "0" + kop : "" + kop);


		res.Add("fineDay", di.Tarif.DayPercent.ToString());
		res.Add("fineDayWritting", OBBELOR.Libs.Text.Morfology.ConvertNumericToText(di.Tarif.DayPercent, true).Trim());
		res.Add("fineDayWrittingUpper", OBBELOR.Libs.Text.Morfology.ConvertNumericToText(di.Tarif.DayPercent, true).Trim().ToUpper());

		count = DRADELIN.Base.Utils.CommonTools.GetFloorPart(di.Tarif.DayPercent);
		if (count == 0)
			res.Add("fineDayTitle", OBBELOR.Libs.Text.Morfology.GetNumericWordForm("процент", "", "а", "ов", (int)di.Tarif.DayPercent));
		else
			res.Add("fineDayTitle", "процента");
    
		// The doubled day percent is shown as digits and words, and its title follows the same
		// floor-part rule.
		res.Add("doublefineDay", (2.0 * di.Tarif.DayPercent).ToString());
		res.Add("doublefineDayWritting", OBBELOR.Libs.Text.Morfology.ConvertNumericToText(2.0 * di.Tarif.DayPercent, true).Trim());

		count = DRADELIN.Base.Utils.CommonTools.GetFloorPart(2.0 * di.Tarif.DayPercent);
		if (count == 0)
			res.Add("doublefineDayTitle", OBBELOR.Libs.Text.Morfology.GetNumericWordForm("процент", "", "а", "ов", (int)(2.0 * di.Tarif.DayPercent)));
		else
			res.Add("doublefineDayTitle", "процента");


		bool percentType = false;
		// GetMinPayValue also reports whether the minimum is a percent. A percent gets the
		// inflected percent title, and a money value gets "руб.".
		double minPayVal = di.Tarif.GetMinPayValue(out percentType);

		res.Add("zaimParkingCost", di.ZaimParkingCost.ToString());
		res.Add("zaimParkingCostWritting", PrintedLetterSum(di.ZaimParkingCost));

		res.Add("minPayValue", minPayVal.ToString());
		res.Add("minPayValueWritting", PrintedLetterSum(minPayVal));

		if (percentType)
		{
			count = DRADELIN.Base.Utils.CommonTools.GetFloorPart(minPayVal);
			if (count == 0)
				res.Add("minPayValueTitle", OBBELOR.Libs.Text.Morfology.GetNumericWordForm("процент", "", "а", "ов", (int)minPayVal));
			else
				res.Add("minPayValueTitle", "процента");
		}
		else
			res.Add("minPayValueTitle", "руб.");

		// A double.MinValue result is treated as zero, and zero falls back to the tariff's day
		// percent. So an empty result and an explicit zero both print the tariff rate.
		double epPps = DRADELIN.Base.Utils.CommonTools.GetDouble(di.PreferentialPeriodDayPercent);
		if (epPps == double.MinValue)
			epPps = 0;
		if (epPps == 0)
			epPps = tarif.DayPercent;

		DRADELIN.Base.Utils.CommonTools.SplitSum(di.LegalPeriodDaylyPaymentSumm, out rub, out kop);

		res.Add("legalPeriodDaylyPay", PrintedSumm(rub));
		res.Add("legalPeriodDaylyPayKop", (kop == 0) ? "00" : (kop < 10) ? "0" + kop : "" + kop);

		res.Add("legalPeriodFine", epPps.ToString());
		res.Add("legalPeriodFineWritting", OBBELOR.Libs.Text.Morfology.ConvertNumericToText(epPps, true).Trim());
		count = DRADELIN.Base.Utils.CommonTools.GetFloorPart(epPps);
		if (count == 0)
			res.Add("legalPeriodFineTitle", OBBELOR.Libs.Text.Morfology.GetNumericWordForm("процент", "", "а", "ов", (int)epPps));
		else
			res.Add("legalPeriodFineTitle", "процента");


		// строка с датой до которой действие договора
		res.Add("closedDate", di.ClosedDate.ToString("dd.MM.yyyy") + " г.");
		// дата окончния действия договора
		res.Add("cDate", di.ClosedDate.ToString("dd.MM.yyyy"));

		//дата на одни день раньше закрания договора
		res.Add("closedDateMinusDay", di.ClosedDate.AddDays(-1).ToString("dd.MM.yyyy") + " г.");
		//дата на одни день раньше закрания договора
		res.Add("cDateMinusDay", di.ClosedDate.AddDays(-1).ToString("dd.MM.yyyy"));

		// строка с датой открытия договора
		res.Add("openedDate", di.CreationDate.ToString("dd.MM.yyyy") + " г.");
		// дата открытия договора
		res.Add("oDate", di.CreationDate.ToString("dd.MM.yyyy"));
		// дата открытия первоначального договора
		res.Add("foDate", di.FirstOpenedDate.ToString("dd.MM.yyyy"));

		res.Add("legalPreriodBegin", di.LegalPeriodBegin.ToString("dd.MM.yyyy") + " г.");
		res.Add("lpBegin", di.LegalPeriodBegin.ToString("dd.MM.yyyy"));

		res.Add("legalPreriodEnd", di.LegalPeriodEnd.ToString("dd.MM.yyyy") + " г.");
		res.Add("lpEnd", di.LegalPeriodEnd.ToString("dd.MM.yyyy"));

		//isl:saleDate : дата начала реализации
		res.Add("saleDate", di.BeginRealisationDate.ToString("dd.MM.yyyy") + " г.");
		// With the Bilet_Use29Days setting at "1", the closing date moves back a day and the legal
		// period starts on the closing date. The period count drops by one. The discount is the
		// rounded gap between the two daily payments, so 150.40 - 120.00 prints 30. Otherwise all
		// four tags are empty.
		if (Bilet.Bilet_Use29Days == "1")
		{
			res.Add("29cDate", di.ClosedDate.AddDays(-1).ToString("dd.MM.yyyy"));
			res.Add("29lpBegin", di.ClosedDate.ToString("dd.MM.yyyy"));
			res.Add("29discount", PrintedSumm(Convert.ToInt64(Math.Round(di.LegalPeriodDaylyPaymentSumm - di.DaylyPaymentSumm, 0))));
			res.Add("29zDays", (di.Tarif.CountPeriods - 1).ToString());
		}
		else
		{
			res.Add("29cDate", "");
			res.Add("29lpBegin", "");
			res.Add("29discount", "");
			res.Add("29zDays", "");
		}

		// Vehicle document details exist only for auto collateral. For any other collateral, data
		// stays null and every PTS field becomes an empty string.
		CollateralAutoData data = null;
		if(collateral is CollateralAuto)
			data = (collateral as CollateralAuto).ConcreteData;

		Pts pts = data == null ? null : data.Pts;

		string ptsNumber = pts == null ? "" : pts.Number;
		string ptsGivenFrom = pts == null ? "" : pts.IssueName;
		string ptsGivenDate = pts == null ? "" : pts.IssueDate.ToString("dd.MM.yyyy") + " года";

		// The document title depends on the vehicle type. Car, moto and truck use the
		// vehicle-passport wording, and construction equipment uses the self-propelled-machine
		// wording. When no concrete vehicle data exists, the generic "Документа" is used. Other
		// vehicle types leave it empty.
		string ptsUpper = "";
		var concreteData = data == null ? null : data.ConcreteVehicleData;
        if (concreteData != null)
        {
            switch (concreteData.AutoType)
            {
                case CarTypes.CarType.Car:
                case CarTypes.CarType.Moto:
                case CarTypes.CarType.Truck:
                    ptsUpper = "Паспорта транспортного средства";
					break;
				case CarTypes.CarType.ConstructionEquipment:
					ptsUpper = "Паспорта самоходной машины";
					break;
            }
        }
        else
            ptsUpper = "Документа";

		// fullOwnerString starts with the PTS part. Attorney and sale-contract parts are appended
		// when present, and a final period closes it.
		string ownerString = ptsUpper + " №" + ptsNumber + ", выданного " + ptsGivenFrom + ", " + ptsGivenDate;

		var dov = di.AttorneyLetter;

		if (dov != null && !dov.IsEmpty)
			ownerString += ", Доверенности №" + dov.SeriesNumber +
				" зарегистрированной в реестре за № " + dov.RegistryNumber + ", нотариус " + dov.NotaryName +
				", " + (dov.Date ?? OBBELOR.Libs.DateTime2.MinSystemDate).ToString(dateFormat) + " года";

		var contract = data == null ? null : data.SaleContract;

		if (contract != null)
			ownerString += ", " + contract.DocumentTitle + " №" + contract.Number + " от " + (contract.DateFrom.HasValue ? contract.DateFrom.Value.ToString(dateFormat) : "") + " года";

		ownerString += ".";
		res.Add("fullOwnerString", ownerString);

		string autoOwnerName = "";
		string autoOwnerAddress = "";

		// The owner named on the vehicle tags is the separate property owner when one with a
		// positive ID exists. Otherwise it is the contract's client.
		if (di.PropertyOwner != null && di.PropertyOwner.ID > 0)
		{
			autoOwnerName = di.PropertyOwner.FIO.Result;
			autoOwnerAddress = di.PropertyOwner.Passpost.RegisterAddress.DisplayAddress;
		}
		else
		{
			autoOwnerName = dogovor.Client.FIO.Result;
			autoOwnerAddress = dogovor.Client.Passpost.RegisterAddress.DisplayAddress;
		}

		res.Add("autoOwnerName", autoOwnerName);
		res.Add("autoOwnerAddress", autoOwnerAddress);
		// The attorney and ownership clauses exclude each other. Both sets of keys are always
		// added, and the unused set gets empty strings.
		if (dov != null && !dov.IsEmpty)
		{
			string xDovString1 = "Заемщик распоряжается данным АТС на основании доверенности на бланке " + dov.SeriesNumber + " выдал " +
				AttorneyHelper.GetAttorneyCreationDateString(dov) + " нотариус " + dov.NotaryName + ", рег. номер " + dov.RegistryNumber + ".";

			string xDovString2 = "Заемщик подтверждает, что распоряжается данным АТС на основании доверенности, " +
				"АТС не является предметом споров, не находится в аресте и не обременено другими обязательствами и ограничениями.";

			string xDovString3 = "Доверенность: номер бланка " + dov.SeriesNumber + ", рег. номер " + dov.RegistryNumber + ".";

			res.Add("xDovString1", xDovString1);
			res.Add("xDovString2", xDovString2);
			res.Add("xDovString3", xDovString3);
			res.Add("xBelongString1", "");
			res.Add("xBelongString2", "");
		}
		else
		{
			// The tail of the ownership clause is built in three cases. With STS and a sale
			// contract it is " и св-ва ... года, и <title> № ... года.". With STS only it ends
			// "года.". With neither it is just ".".
			string stsExist = "";
			var sts = data == null ? null : data.Sts;

			if (sts != null)
				stsExist = " и св-ва о регистрации № " + sts.Number + " от " + sts.Date.ToString("dd.MM.yyyy") + " года";

			if (contract != null)
			{
				if (!string.IsNullOrEmpty(stsExist))
					stsExist += ",";

				stsExist += " и " + contract.DocumentTitle + " № " + contract.Number + " от " + (contract.DateFrom.HasValue ? contract.DateFrom.Value.ToString("dd.MM.yyyy") : "") + " года.";
			}
			else
				stsExist += ".";

			string xBelongString1 = "Данное АТС принадлежит Заемщику на основании Паспорта транспортного средства № " + ptsNumber + " от " + ptsGivenDate + stsExist;
			string xBelongString2 = "Заемщик подтверждает, что данное АТС принадлежит ему по праву собственности, не является предметом споров, не находится в аресте и не обременено другими обязательствами и ограничениями.";

			res.Add("xBelongString1", xBelongString1);
			res.Add("xBelongString2", xBelongString2);
			res.Add("xDovString1", "");
			res.Add("xDovString2", "");
			res.Add("xDovString3", "");
		}

		// The series strings refer to the first parent contract only when prolongation uses the
		// original contract and a parent exists. Otherwise they use the current contract's number
		// and the client's short name.
		if (di.UseOriginalDogovorForProlongation && di.ParentContractId > 0)
		{
			BaseDogovor first = di.FirstParentContract;

			// Only the four bilet contract types get the agreement headings with the first
			// contract's number and opening date. Other types get empty headings.
			if (dogovor.ContractTypeName == "bilet" || dogovor.ContractTypeName == "bilet_pts"
				|| dogovor.ContractTypeName == "bilet2" || dogovor.ContractTypeName == "bilet2_pts")
			{
				string biletDString = "";
				string biletXString = "";

				biletDString = "Соглашение к З/Б серия " + first.StringNumber;
				biletXString = "" + first.GetOpenedDate().ToString(dateFormat) + " г. по З/Б " +
					first.StringNumber + " " + di.Client.FIO.ShortValue;

				res.Add("biletDString", biletDString);
				res.Add("biletXString", biletXString);

				res.Add("V1-biletDString", "СОГЛАШЕНИЕ К З/Б " + first.StringNumber);
				res.Add("V1-biletXString", "по З/Б " + first.StringNumber + " от " +
                        first.GetOpenedDate().ToString(dateFormat) + " г. " + di.Client.FIO.ShortValue);

				res.Add("V2-biletDString", "СОГЛАШЕНИЕ К ЗАЛОГОВОМУ БИЛЕТУ серия " + first.StringNumber +
					" от " + first.GetOpenedDate().ToString(dateFormat) + " г.");

				// foNumber is the first parent contract's number here, and the current contract's
				// number in both other branches.
				res.Add("foNumber", first.StringNumber);


			}
			else
			{
				res.Add("biletDString", "");
				res.Add("biletXString", di.Client.FIO.ShortValue);

				res.Add("V1-biletDString", "");
				res.Add("V1-biletXString", di.Client.FIO.ShortValue);

				res.Add("V2-biletDString", "");

				res.Add("foNumber", di.StringNumber);
			}

		}
		else
		{
			res.Add("biletDString", "");
			res.Add("biletXString", di.Client.FIO.ShortValue);

			res.Add("V1-biletDString", "");
			res.Add("V1-biletXString", di.Client.FIO.ShortValue);

			res.Add("V2-biletDString", "");


			res.Add("foNumber", di.StringNumber);
		}

		// The returned map holds only strings. Callers substitute them into the template by key.
		return res;
	}
}
