/*
 * Builds the placeholder dictionaries that fill printed forms for a commission contract: the
 * opening document, the low-cost act, the closing act and the return act. Each public method wraps
 * the contract item in a DogovorInfo and calls shared tag helpers one after another. Every helper
 * writes keys into the same dictionary, which the method then returns. Prefixes keep repeated
 * blocks apart: an empty prefix for the client, "88" for the property owner, "prev_" for earlier
 * commission values, and numbers from 6 for guarantors. Keys are added with Dictionary.Add, which
 * throws ArgumentException on a duplicate key, so no two helpers may write the same key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static RennoLio.Dogovor;
using Tortalor.Aquilon2.Core;
using RennoLio;
using DRADELIN.Base;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Dictionaries;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Money;
using DRADELIN.Base.Operations;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Common;
using DRADELIN.Finmonitoring;
using DateTime = System.DateTime;
using Item = Tortalor.Aquilon2.Core.Item;


public partial class Print
{
	//--------------Открытие-------------------
    public static Dictionary<string, string> GetTagsDogKomissia(Item dog)
    {
        var tags = new Dictionary<string, string>();
        var di = new DogovorInfo(dog);
        AddTagDate(tags, di.CreationDate);
        AddTagDogovorNumber(tags, di);
        
        // The client block gets an empty prefix. The "88" block below holds the property owner, or
        // the client again when no owner is set, so the template's owner fields are filled either
        // way.
        AddTagForFizLico(tags, di, di.Client, di.CompanySignInfo, null, "");
        if (di.PropertyOwner!=null)
        {
            AddTagForFizLico(tags, di, di.PropertyOwner, di.CompanySignInfo, null, "88");
        }
        else
            {
                AddTagForFizLico(tags, di, di.Client, di.CompanySignInfo, null, "88");
            }
        AddTagForCollateral(tags, di, "");
        AddTagsForAttorney(tags, di);
        AddTagsForCommision(tags, "", di.CommisionContractValues, di);
        // "openedDate" is the creation date in dd.MM.yyyy with " г." appended for running text,
        // while "oDate" is the same date without the suffix.
        tags.Add("openedDate", di.CreationDate.ToString("dd.MM.yyyy") + " г.");
        tags.Add("oDate", di.CreationDate.ToString("dd.MM.yyyy"));
        // Company tags are taken from the user who signed the contract, through
        // ContractSignUser.CurrentItem.
        AddTagsCompany(tags, di, di.ContractSignUser.CurrentItem, true, true);
        return tags;
    }
    //--------------Открытие LowCost-------------------
    public static Dictionary<string, string> GetTagsDogKomissiaLowCostAct(Item dog, Operation operation)
    {
        var tags = new Dictionary<string, string>();
        var di = new DogovorInfo(dog);
        // This act is dated by the operation's accounting date, while openedDate below still uses
        // the contract's creation date.
        AddTagDate(tags, operation.AccountingDate);
        AddTagsForOperationDate(tags, operation.AccountingDate);
        AddTagDogovorNumber(tags, di);

        AddTagForFizLico(tags, di, di.Client, di.CompanySignInfo, null, "");
        if (di.PropertyOwner != null)
        {
            AddTagForFizLico(tags, di, di.PropertyOwner, di.CompanySignInfo, null, "88");
        }
        else
        {
            AddTagForFizLico(tags, di, di.Client, di.CompanySignInfo, null, "88");
        }
        AddTagForCollateral(tags, di, "");
        AddTagsForAttorney(tags, di);
        // Starts from an empty CommissionContractInfo so the "prev_" tags are still written when
        // the operation stores no previous data. Otherwise the values saved as JSON before the
        // change are restored.
        CommissionContractInfo prevContractInfo = new CommissionContractInfo();
        if (!string.IsNullOrEmpty (operation.PreviousData))
        {
            prevContractInfo = CommissionContractInfo.RestoreFromJson(operation.PreviousData);
        }
        AddTagsForCommision(tags, "", di.CommisionContractValues, di);
        // The same helper runs twice with different prefixes, so the current and earlier
        // commission values sit side by side in one dictionary.
        AddTagsForCommision(tags, "prev_", prevContractInfo, di);
        tags.Add("openedDate", di.CreationDate.ToString("dd.MM.yyyy") + " г.");
        tags.Add("oDate", di.CreationDate.ToString("dd.MM.yyyy"));
        AddTagsCompany(tags, di, di.ContractSignUser.CurrentItem, true, true);
        return tags;
    }
    //-------------Закрытие-------------------------------
    public static Dictionary<string, string> GetTagsDogKomissiaFinishedAct(Item dog, DateTime operationDate)
    {
        var tags = new Dictionary<string, string>();
        AddTagForCurrentDate(tags); //закрытие по нескольким документам
        AddTagsForOperationDate(tags, operationDate); // новая дата закрытия
        var di = new DogovorInfo(dog);
        // Here the general date tag is set from the closing operation date, not from the creation
        // date.
        AddTagDate(tags, operationDate);
        AddTagDogovorNumber(tags, di);
        AddTagForFizLico(tags, di, di.Client, di.CompanySignInfo, null, "");
        if (di.PropertyOwner != null)
        {
            AddTagForFizLico(tags, di, di.PropertyOwner, di.CompanySignInfo, null, "88");
        }
        else
        {
            AddTagForFizLico(tags, di, di.Client, di.CompanySignInfo, null, "88");
        }
        AddTagForCollateral(tags, di, "");
        AddTagsForAttorney(tags, di);
        AddTagsForCommision(tags, "", di.CommisionContractValues, di);
        List<CalculationData> calcDates;
        // Besides the profit, CalculateProfit fills calcDates through its out parameter, and the
        // three sums below all read that list, so this call must come first.
        var profit = di.CommisionContractValues.CalculateProfit(di, out calcDates);
        AddTagsForSum(tags, "commisionProfitSum", (decimal)profit);
        // The sum is negated, so rows stored as negatives give a positive amount, for example rows
        // of -500 and -200 give 700.
        var clientReturned = -1 * calcDates.CalculationsSum();
        AddTagsForSum(tags, "commisionClientReturnedSum", (decimal)clientReturned);
        // Covers only ClientBalanceFlow rows, with the same negation as the total above.
        var clientReturn = -1 * calcDates.Where(x => x.CategoryId == PaysStandartCategories.ClientBalanceFlow).CalculationsSum();
        AddTagsForSum(tags, "commisionClientReturnBaseSum", (decimal)clientReturn);
        // This sum is not negated, so additional-service amounts keep the sign they have in the
        // calculation rows.
        var clientAddServices = calcDates.Where(x => x.CategoryId == DRADELIN.Base.PaymentCategories.Config.PaysCategoryAddServices).CalculationsSum();
        AddTagsForSum(tags, "commisionClientAddServicesSum", (decimal)clientAddServices);

        tags.Add("openedDate", di.CreationDate.ToString("dd.MM.yyyy") + " г.");
        tags.Add("oDate", di.CreationDate.ToString("dd.MM.yyyy"));
        // The closing tags use the operation date, while the opening tags use the contract's
        // creation date.
        tags.Add("closedDate", operationDate.ToString("dd.MM.yyyy") + " г.");
        tags.Add("cDate", operationDate.ToString("dd.MM.yyyy"));
        AddTagsCompany(tags, di, di.ContractSignUser.CurrentItem, true, true);
        return tags;
    }
    //-----------Закрытие Возврат
    public static Dictionary<string, string> GetTagsDogKomissiaActVozvrata(Item dog, DateTime operationDate)
    {
        var tags = new Dictionary<string, string>();
        AddTagForCurrentDate(tags); //закрытие по нескольким документам
        AddTagsForOperationDate(tags, operationDate); // новая дата закрытия
        var di = new DogovorInfo(dog);
        AddTagDate(tags, operationDate);
        AddTagDogovorNumber(tags, di);
        AddTagForFizLico(tags, di, di.Client, di.CompanySignInfo, null, "");
        if (di.PropertyOwner != null)
        {
            AddTagForFizLico(tags, di, di.PropertyOwner, di.CompanySignInfo, null, "88");
        }
        else
        {
            AddTagForFizLico(tags, di, di.Client, di.CompanySignInfo, null, "88");
        }
        AddTagForCollateral(tags, di, "");
        AddTagsForAttorney(tags, di);
        AddTagsForCommision(tags, "", di.CommisionContractValues, di);
        tags.Add("closedDate", operationDate.ToString("dd.MM.yyyy") + " г.");
        tags.Add("cDate", operationDate.ToString("dd.MM.yyyy"));
        tags.Add("openedDate", di.CreationDate.ToString("dd.MM.yyyy") + " г.");
        tags.Add("oDate", di.CreationDate.ToString("dd.MM.yyyy"));
        AddTagsCompany(tags, di, di.ContractSignUser.CurrentItem, true, true);

        return tags;
    }
    //-------Добавить гарантов
    private static void AddTagsForGuarantors(Dictionary<string, string> tags, DogovorInfo di)
    {
        // Guarantor blocks are prefixed "6", "7" and so on, one number per guarantor. With no
        // guarantors, nothing is added.
        var guarI = 6; // Поручители записываются с шестого индекса
        foreach (ClientInfo gc in di.GetGuarantors())
        {
            AddTagForFizLico(tags, di, gc, di.CompanySignInfo, contactPerson: null, prefix: guarI.ToString());
            guarI++;
        }
    }

}
