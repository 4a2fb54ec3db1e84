/*
 * Builds template tag values for printed contract documents: NDS wording, leasing sums, dates and
 * additional service sums. AddTagsForLeasing fills a caller-supplied dictionary with numeric and
 * spelled-out forms through PrintedSumm and PrintedLetterSum. It hands seller tags to
 * AddTagForFizLico, NDS phrases to PrintNDSSum and per-service lookups to AddTagsForAddService.
 * Every tag is added with Dictionary.Add, so a key already present throws ArgumentException, and
 * filling the same dictionary twice fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using static RennoLio.Dogovor;
using DRADELIN.Base;
using DRADELIN.Base.AddServices;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Collaterals;
using DRADELIN.Base.Common.Core;
using DRADELIN.Base.Companies;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.FinTech;
using DRADELIN.Base.Utils;
using Config = DRADELIN.Base.Config;

public partial class Print
{
    /// <summary>
    /// The NDS contained in sum is computed only when company is non-null with a positive NDS rate,
    /// otherwise it stays 0. With onlySum false the result is the words "в том числе НДС", an
    /// optional rate and the amount spelled out, or "НДС не облагается" when the NDS is zero. With
    /// onlySum true only the numeric NDS is returned, which is 0 for a company without NDS.
    /// </summary>
    public static string PrintNDSSum(double sum, Company company, bool printNdsPercent, bool onlySum = false)
    {
        var printedSum = "";
        double ndsSum = 0;

        if (company != null && company.NDS > 0)
            ndsSum = Nds.CalcNdsInSum(sum, company.NDS);

        if (!onlySum)
        {
            if (ndsSum > 0)
            {
                var percentString = "";

                // company cannot be null here, because ndsSum can only be positive after the
                // company check above.
                if (printNdsPercent)
                    percentString = company.NDS + "% - ";

                printedSum = "в том числе НДС " + percentString + PrintedLetterSummWithKop(ndsSum, true, true); 
            }
            else
            {
                printedSum = "НДС не облагается";
            }
        }
        else
            printedSum = PrintedSumm(ndsSum);

        return printedSum;
    }

    /// <summary>
    /// Takes the first opened service whose Code matches serviceCode. A null list or no match
    /// prints 0, so both tags are always added.
    /// </summary>
    protected static void AddTagsForAddService(Dictionary<string, string> tags, DogovorInfo di, string tagName, string serviceCode)
    {
        long serviceSum = 0;

        if (di.OpenedServicesList != null)
        {
            var service = di.OpenedServicesList.FirstOrDefault(x => x.Code == serviceCode);
            if (service != null)
                serviceSum = service.Summ;
        }

        tags.Add(tagName, PrintedSumm(serviceSum));
        tags.Add(tagName + "Writting", PrintedLetterSum(serviceSum));
    }

    public static void AddTagsForLeasing(Dictionary<string, string> tags, DogovorInfo di, CollateralBase collateral)
    {
        // A null collateral counts as 0, and the cast to long drops any fractional part of the
        // buyout cost.
        long contractCostValue = collateral != null ? (long)collateral.BuyoutCostValue : 0;

        // Seller tags are written only for a positive seller id, and the "-ls" suffix keeps their
        // keys apart from other party tags.
        if (di.LeasingSellerId > 0)
        {
            var sellerClient = new ClientItemsFactory().GetById(di.LeasingSellerId);
            AddTagForFizLico(tags, di, sellerClient, di.LeasingSellerSignInfo, null, "-ls");
        }

        tags.Add("LeasingAvansesSum", PrintedSumm(di.LeasingAvansesSum));
        tags.Add("LeasingAvansesSumString", PrintedLetterSum(di.LeasingAvansesSum));
        tags.Add("LeasingAvansesSum-NDS", PrintNDSSum(di.LeasingAvansesSum, di.Company, false));
        // For example, advances of 100000 and a buyout cost of 50000 give 150000.
        var leasingAvansesPlusBuyoutCostSum = contractCostValue + di.LeasingAvansesSum;
        tags.Add("LeasingAvansesPlusBuyoutCostSum", PrintedSumm(leasingAvansesPlusBuyoutCostSum));
        tags.Add("LeasingAvansesPlusBuyoutCostSumString", PrintedLetterSum(leasingAvansesPlusBuyoutCostSum));
        tags.Add("LeasingAvansesPlusBuyoutCostSum-NDS", PrintNDSSum(leasingAvansesPlusBuyoutCostSum, di.Company, false));
        tags.Add("LeasingAvansesX2Sum", PrintedSumm(di.LeasingAvansesSum * 2));
        tags.Add("LeasingAvansesX2SumString", PrintedLetterSum(di.LeasingAvansesSum * 2));
        tags.Add("LeasingAvansesX2Sum-NDS", PrintNDSSum(System.Convert.ToDouble(di.LeasingAvansesSum * 2), di.Company, false));
        tags.Add("LeasingMarketSum", PrintedSumm(di.LeasingMarketSum));
        tags.Add("LeasingMarketSumString", PrintedLetterSum(di.LeasingMarketSum));
        tags.Add("LeasingDKPSum", PrintedSumm(di.LeasingDKPSum));
        tags.Add("LeasingDKPSumString", PrintedLetterSum(di.LeasingDKPSum));
        tags.Add("LeasingDKPSum-NDS", PrintNDSSum(System.Convert.ToDouble(di.LeasingDKPSum), di.Company, false));
        tags.Add("LeasingAvansesPlusZaimSum", PrintedSumm(di.ContractSum + di.LeasingAvansesSum));
        tags.Add("LeasingAvansesPlusZaimSumString", PrintedLetterSum(di.ContractSum + di.LeasingAvansesSum));

        tags.Add("LeasingActDate", di.LeasingActDate.ToString(Config.DefaultDateFormat));
        tags.Add("LeasingDKPDate", di.LeasingDKPDate.ToString(Config.DefaultDateFormat));
        tags.Add("LeasingDKPActDate", di.LeasingDKPActDate.ToString(Config.DefaultDateFormat));

        var leasingAvansesSumPlusAddServicesSum = di.LeasingAvansesSum;

        if (di.OpenedServicesList != null)
        {
            // This adds every opened service, including codes outside the eleven tagged below. For
            // example, advances of 100000 with services of 5000 and 3000 give 108000.
            leasingAvansesSumPlusAddServicesSum += System.Convert.ToInt64(di.OpenedServicesList.Sum(x => x.Summ));

            AddTagsForAddService(tags, di, "addServiceSum1", "settings_CustomServices_1");
            AddTagsForAddService(tags, di, "addServiceSum2", "settings_CustomServices_2");
            AddTagsForAddService(tags, di, "addServiceSum3", "settings_CustomServices_3");
            AddTagsForAddService(tags, di, "addServiceSum4", "settings_CustomServices_4");
            AddTagsForAddService(tags, di, "addServiceSum5", "settings_CustomServices_5");
            AddTagsForAddService(tags, di, "addServiceSum6", "settings_CustomServices_6");
            AddTagsForAddService(tags, di, "addServiceSum7", "settings_CustomServices_7");
            AddTagsForAddService(tags, di, "addServiceSum8", "settings_CustomServices_8");
            AddTagsForAddService(tags, di, "addServiceSum9", "settings_CustomServices_9");

            // Codes 10 and 11 use the "addServiceSumX" prefix. The else branch builds the same key
            // names, so the templates see identical keys in both paths.
            AddTagsForAddService(tags, di, "addServiceSumX10", "settings_CustomServices_10");
            AddTagsForAddService(tags, di, "addServiceSumX11", "settings_CustomServices_11");
        }
        else
        {
            // With no service list, every service key is still filled with zero, so templates
            // referencing them always resolve.
            for (int i = 1; i <= 9; i++)
            {
                tags.Add("addServiceSum" + i, PrintedSumm(0));
                tags.Add("addServiceSum" + i + "Writting", PrintedLetterSum(0));
            }
            for (int i = 10; i <= 11; i++)
            {
                tags.Add("addServiceSumX" + i, PrintedSumm(0));
                tags.Add("addServiceSumX" + i + "Writting", PrintedLetterSum(0));
            }
        }

        // When there is no service list this total equals the advances sum alone.
        tags.Add("LeasingAvansesSumPlusAddServicesSum", PrintedSumm(leasingAvansesSumPlusAddServicesSum));
        tags.Add("LeasingAvansesSumPlusAddServicesSumString", PrintedLetterSum(leasingAvansesSumPlusAddServicesSum));
    }
}
