/*
 * Builds the tag dictionaries (tag name to printed text) that fill a cash document print form.
 * Both builders look up the payment order for the document object, replace the sentinel minimum
 * date with today, and add date, numbering, amount and account tags, and then director tags last.
 * GetTagsForKO2 takes contract, company and filial data from the contract item, the company buffer
 * and the client info. GetTagsForKO2_Inner is given the company details as arguments and loads the
 * contract only through the payment order. Dictionary.Add throws on a repeated key, so each key
 * may come from only one helper or statement.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;

using OBBELOR.Libs;

using DRADELIN.Base;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Collaterals;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Companies;
using static DRADELIN.Base.Companies.Config;
using DRADELIN.Base.Contracts;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Filials;
using DRADELIN.Base.FinTech.PaymentGraph;
using DRADELIN.Base.Operations;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.Payments;
using DRADELIN.Base.Utils;
using DRADELIN.Common;
using static DRADELIN.Common.Utils;
using DRADELIN.Finmonitoring;
using DRADELIN.Base.Users;
using Tortalor.Aquilon2.ClientEnvironment;
using Tortalor.Aquilon2.Core;



using LANBEREX.Fields;
using DRADELIN.Base.Common.Core;
using DRADELIN.Base.AddServices;
using static DRADELIN.Base.AddServices.Config;
using DRADELIN.Spec;
using static DRADELIN.Base.Clients.Config;
using static DRADELIN.Base.Dogovors.Config;
using DRADELIN.Base.Helpers;
using DRADELIN.Base.Money;
using static DRADELIN.Base.Money.Config;
using DRADELIN.Finmonitoring;
using DRADELIN.Base.Documents;
using DRADELIN.Base.FinTech;
using DRADELIN.Base.Common;
using static DRADELIN.Base.Filials.Config;
using System.Data.SqlClient;
using OBBELOR.Libs.Services.Tasks;
using static RennoLio.Dogovor;

//Класс печати
public partial class Print
{
    /// <summary>
    /// A payment schedule row for printing. Most amounts come as a formatted string and a decimal
    /// value, and the strings start as "" so that an unset value prints empty rather than null.
    /// </summary>
    public class PaymentGraphPrintRow
    {
        public int NumberPayment;
        public string NumberPaymentString = "";
        public string BaseSumm = "";
        public decimal BaseSumValue;
        public string PercentSumm = "";
        public decimal PercentSummValue;
        public string SplitPercentVal1Sum = "";
        public decimal SplitPercentVal1;
        public string SplitPercentVal2Sum = "";
        public decimal SplitPercentVal2;
        public string PaymentSumm = "";
        public string PaymentSum_NDS = "";
        public string SplitPaymentSumm1 = "";
        public string SplitPaymentSumm2 = "";
        public string SaldoAndPaymentSum = "";
        public decimal PaymentSummValue;
        public string PaymentDate = "";
        public string IntervalBeginDate = "";
        public string PaymentDateM3 = "";
        public string TotalCloseSum = "";
        public decimal TotalCloseSumValue;
        public string OtherSum = "";
        public decimal OtherSumValue;
        public string Saldo = "";
        public decimal SaldoValue;
        public string PreviousSaldo = "";
        public string FormulaResult = "";
        public decimal FormulaResultValue;
        public string FormulaResult_NDS = "";
    }


    public static Dictionary<string, string> GetTagsForKO2(long documentObjectId, Item dog, DateTime date, DateTime operationDate,
        string kassirFio, long docNumber, string docStringNumber, string accountNumber, double summ = 0, string osn = "", 
        string osn2 = "", ClientInfo ci = null)
    {
        // The payment order can be null. Every later use goes through ?. with fallbacks, so the
        // director tags then get empty names and owner ids of -1.
        PayOrder payOrder = GetPaymentOrder(documentObjectId);

        DogovorInfo di = new DogovorInfo(dog);
        // The minimum system date serves as the "no date given" value and is replaced by today's
        // date without a time.
        if (date == DateTime2.MinSystemDate)
            date = DateTime.Now.Date;

        Dictionary<string, string> result = new Dictionary<string, string>();

        AddTagForCurrentDate(result);
        AddTagsFilialOnly(result, di.Filial);

        AddTagForCollateral(result, di, "");
        AddTagsForAttorney(result, di);
        AddTagsForOperationDate(result, operationDate);


        AddTagDate(result, date);

        result.Add("contractNumber", di.StringNumber);


        //Блок генерации доступной нумерации документов
        
        //Если для филиала необходимо генерировать номер -  добавляем его
        if (di.Filial.AdditionalSettings.PrintNumbersInKassaDocs)
        {
            // The number is printed only when the filial setting is on and docNumber is positive.
            // The printed text comes from docStringNumber, so docNumber only decides whether it
            // appears.
            if (docNumber > 0)
                result.Add("num", docStringNumber.ToString());
            else
                result.Add("num", "");
        }
        else
            result.Add("num", "");

        result.Add("date", date.ToString("dd.MM.yyyy"));
        result.Add("oDate", di.CreationDate.ToString("dd.MM.yyyy"));

        // The first call tags the client ci. The second call, marked by the "88" argument, uses
        // the contract's property owner when one exists, otherwise ci again, and passes the
        // company signing info.
        AddTagForFizLico(result, di,ci, null, null, "");
        if (di.PropertyOwner != null)
            AddTagForFizLico(result, di, di.PropertyOwner, di.CompanySignInfo, null, "88");
        else
            AddTagForFizLico(result, di, ci, di.CompanySignInfo, null, "88");

        AddTagsForGuarantors(result, di);

        result.Add("summString", CommonTools.FirstCharToUpper(PrintedLetterSum(summ)));
        result.Add("summ", PrintedSumm(summ));
        result.Add("kop_summString", CommonTools.FirstCharToUpper(PrintedLetterSummWithKop(summ)));
        result.Add("kop_summ", PrintedSummWithKop(summ));
        int r_summ = 0, k_summ = 0;
        CommonTools.SplitSum(summ, out r_summ, out k_summ);
        result.Add("r_summ", PrintedSumm(r_summ));

        // A zero kopeck part is written as the literal "00". Any other value goes through
        // PrintedSumm.
        if (k_summ == 0)
            result.Add("k_summ", "00");
        else
            result.Add("k_summ", PrintedSumm(k_summ));

        Company compInfo = null;

        // If the contract's company is not in the buffer, the org, cshortname, structname and okpo
        // keys are never added. The template then finds no value for them, unlike in
        // GetTagsForKO2_Inner, where they are always present.
        if (DRADELIN.Base.Companies.Config.CompaniesBuffer.ContainsKey(di.CompanyId))
            compInfo = DRADELIN.Base.Companies.Config.CompaniesBuffer[di.CompanyId];

        if (compInfo != null)
        {
            result.Add("org", compInfo.CompanyName);
            result.Add("cshortname", compInfo.CompanyShortName);
            /*  
                AQ-1107 Проблема с печатью документов для организаций в статусе Ликвидировано
                либо Реорганизовано.*/
            string strucTitle;
            // When the company has no structure title, the filial's structure name is used
            // instead.
            if (string.IsNullOrEmpty(compInfo.StructTitle) == true)
                strucTitle = di.Filial.StructName;
            else
                strucTitle = compInfo.StructTitle;

            // Under this one registration key, fixed company and filial ids override the cashier
            // name and the structure title. This happens after the buffer lookup, so the overrides
            // win over both sources.
            if (DRADELIN.Base.Config.RegKey == "17ec413a-1a26-4d50-b296-d2d455823a58")
            {

                if (di.CompanyId == 16561 || di.CompanyId == 20320)
                {
                    kassirFio = "Иванов Иван Иванович";
                }

                if (di.FilialId == 10078)
                {
                    strucTitle = "Обособленное подразделение Пример";
                }
                else if (di.FilialId == 10076)
                {
                    strucTitle = "Основное подразделение";
                }
            }
                result.Add("structname", strucTitle);
            result.Add("okpo", compInfo.OKPO);
        }

        string ka = "";
        string ca = "";

        if (!string.IsNullOrEmpty(accountNumber))
        {
            // The account argument is expected as "ka:ca". For example, "A:B" gives ka="A" and
            // ca="B", and "A::B" gives the same because empty entries are dropped. "A" alone or
            // "A:B:C" leaves both empty.
            string[] accs = accountNumber.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
            if (accs.Length == 2)
            {
                ka = accs[0];
                ca = accs[1];
            }
        }

        //AQ-2342 Зависимость от филиала в Печатных формах
        if (DRADELIN.Base.Config.RegKey == "17ec413a-1a26-4d50-b296-d2d455823a58")
        {
            // Under this registration key, the parsed account values are always replaced: two
            // filials get an empty ka and a fixed ca, and every other filial gets both empty.
            if (di.FilialId == 10078)
            {

                ka = "";
                ca = "50.01";
            }
            else if (di.FilialId == 10076)
            {
                ka = "";
                ca = "50.01";
            }
            else
            {
                ka = "";
                ca = "";
            }          

            // A basis that starts with the sale-contract phrase is rewritten with the "П-" number
            // prefix and the sale date. Contracts of the listed dkpo types instead get the plain
            // number and the creation date. In both cases the wording depends on whether the
            // collateral is Auto.
            if (osn.StartsWith("Оплата по договору купли-продажи автотранспортного средства"))
            {
                if ((di.CollateralType == CollateralTypes.Auto))
                    osn = "Оплата по договору купли-продажи автотранспортного средства, бывшего в эксплуатации П-" 
                        + di.StringNumber + " от " + di.SaledDateSt.ToString("dd.MM.yyyy");
                else
                    osn = "Оплата по договору купли-продажи имущества, бывшего в употреблении П-" 
                        + di.StringNumber + " от " + di.SaledDateSt.ToString("dd.MM.yyyy");
            }
            else if (di.ContractTypeName == "dkpo" || di.ContractTypeName == "dkpo2" || di.ContractTypeName == "dkpo_pts" || di.ContractTypeName == "dkpo2_pts")
            {
                if ((di.CollateralType == CollateralTypes.Auto))
                    osn = "Оплата по договору купли-продажи автотранспортного средства, бывшего в эксплуатации " 
                        + di.StringNumber + " от " + di.CreationDate.ToString("dd.MM.yyyy");
                else
                    osn = "Оплата по договору купли-продажи имущества, бывшего в употреблении " 
                        + di.StringNumber + " от " + di.CreationDate.ToString("dd.MM.yyyy");
            }
        }

        // These four keys are added after the registration-key block so that they carry the
        // overridden values.
        result.Add("ka", ka);
        result.Add("ca", ca);
        result.Add("osn", osn);
        result.Add("osn2", osn2);

        //В любом случае кассиром подставляем инициировавшего.
        AddTagsForDirector(result, payOrder?.Director ?? "", payOrder?.Accountant ?? "", kassirFio, 
            payOrder?.OwnerId ?? -1, payOrder?.DogovorSignUserId ?? -1);

        return result;
    }

    /// <summary>
    /// Unlike GetTagsForKO2, this builder takes the filial id and all company and signer texts as
    /// arguments. It adds no client, collateral, attorney, guarantor or oDate tags.
    /// </summary>
    public static Dictionary<string, string> GetTagsForKO2_Inner(long documentObjectId, long filialId, DateTime date, 
        long docNumber, string docStringNumber, string accountNumber, double summ, 
        string osn, string companyName, string companyShortName, string structTitle, 
        string director, string accountant, string kassir, string okpo, DateTime operationDate)
    {
        PayOrder payOrder = GetPaymentOrder(documentObjectId);

        // The contract comes only from the payment order. Without an order, di stays null and
        // contractNumber prints empty.
        DogovorInfo di = payOrder != null ? (DogovorInfo)(new ContractItemsFactory().GetById(payOrder.DogovorId)) : null;
        if (date == DateTime2.MinSystemDate)
            date = DateTime.Now.Date;

        Dictionary<string, string> result = new Dictionary<string, string>();

        AddTagForCurrentDate(result);
        AddTagsForOperationDate(result, operationDate);

        AddTagDate(result, date);

        string contractNumber = "";
        if (di != null)
            contractNumber = di.StringNumber;

        result.Add("contractNumber", contractNumber);

        Filial filial = null;

        // A filial missing from the buffer adds no filial tags and forces an empty "num", whatever
        // the docNumber value.
        if (DRADELIN.Base.Filials.Config.FilialsBuffer.ContainsKey(filialId))
            filial = DRADELIN.Base.Filials.Config.FilialsBuffer[filialId];

        if (filial != null)
        {
            AddTagsFilialOnly(result, filial);

            if (filial.AdditionalSettings.PrintNumbersInKassaDocs)
            {
                // The same numbering rule as in GetTagsForKO2: the filial flag and a positive
                // docNumber must both hold before docStringNumber is printed.
                if (docNumber > 0)
                    result.Add("num", docStringNumber.ToString());
                else
                    result.Add("num", "");   
            }
            else
                result.Add("num", "");
           
        }
        else
            result.Add("num", "");

        result.Add("date", date.ToString("dd.MM.yyyy"));

        result.Add("summString", CommonTools.FirstCharToUpper(PrintedLetterSum(summ)));
        result.Add("summ", PrintedSumm(summ));
        result.Add("kop_summString", CommonTools.FirstCharToUpper(PrintedLetterSummWithKop(summ)));
        result.Add("kop_summ", PrintedSummWithKop(summ));
        int r_summ = 0, k_summ = 0;
        CommonTools.SplitSum(summ, out r_summ, out k_summ);
        result.Add("r_summ", PrintedSumm(r_summ));

        if (k_summ == 0)
            result.Add("k_summ", "00");
        else
            result.Add("k_summ", PrintedSumm(k_summ));

        result.Add("osn", osn);
        result.Add("org", companyName);
        result.Add("cshortname", companyShortName);
        // These company values are added as given, even when null or empty. The fallbacks and
        // registration-key overrides of GetTagsForKO2 are not applied here.
        result.Add("structname", structTitle);
        result.Add("okpo", okpo);

        string ka = "";
        string ca = "";

        if (!string.IsNullOrEmpty(accountNumber))
        {
            // The same "ka:ca" parsing as in GetTagsForKO2, without the registration-key override,
            // so the caller's account string always decides both values.
            string[] accs = accountNumber.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
            if (accs.Length == 2)
            {
                ka = accs[0];
                ca = accs[1];
            }
        }

        result.Add("ka", ka);
        result.Add("ca", ca);

        //В любом случае кассиром подставляем инициировавшего.
        AddTagsForDirector(result, director, accountant, kassir, payOrder?.OwnerId ?? -1, payOrder?.DogovorSignUserId ?? -1);
        // The director, accountant and cashier names are the arguments as given. The payment order
        // supplies only the owner and signing user ids, which are -1 when there is no order.
        return result;
    }
}
