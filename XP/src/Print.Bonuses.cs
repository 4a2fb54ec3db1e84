/*
 * Fills a template tag dictionary with a client's bonus data and with text forms of amounts.
 * AddTagsForBonuses reads the client's bonus payments once and orders them by accounting date. It
 * renders two row strings, one with every payment and one with write-offs only, and also adds the
 * formatted balance. Dictionary.Add throws on an existing key, so each tag must be absent
 * beforehand.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Configuration;
using System.Collections.Generic;
using System.Data;

using OBBELOR.Libs;

using static RennoLio.Dogovor;

using DRADELIN.Base;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Investors;
using DRADELIN.Base.Payments;
using DRADELIN.Base.Security;
using DRADELIN.Base.Users;
using LANBEREX.Fields;
using DRADELIN.Base.Common.BaseObjects;
using Config = DRADELIN.Base.Config;


using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using OpenXmlPowerTools;

public partial class Print
{
protected static void AddTagsForBonuses(DogovorInfo di, Dictionary<string, string> tags)
{
  // Fields are separated by double tabs and rows end with "###", giving date, flat name,
  // operation, sum.
  StringBuilder sb = new StringBuilder();

  var pays = di.Client.GetClientBonusPayments();

  foreach (PayTask pt in pays.OrderBy(x => x.AccountingDate))
  {
    var rowFill = "";
    rowFill += pt.AccountingDate.ToString(Config.DefaultDateFormat) + '\t' + '\t';

    var tempStr = "";
    // The flat name comes from the first linked object that is a flat. If neither is a flat, the
    // field is empty but its tabs remain.
    if (pt.FirstSlaveObjectType == BaseObjectTypes.Flat)
      tempStr = pt.FirstSlaveObjectName;
    else if (pt.SecondaryObjectType == BaseObjectTypes.Flat)
      tempStr = pt.SecondSlaveObjectName;

    rowFill += tempStr + '\t' + '\t';

    var tempOperStr = "начисление";
    var tempSum = pt.CalculatedBonuses;
    // Client-bonus category payments are write-offs showing Sum; all other payments are accruals
    // showing CalculatedBonuses.
    if (pt.CategoryId == DRADELIN.Base.PaymentCategories.Config.PaysCategoryClientBonus)
    {
      tempSum = pt.Sum;
      tempOperStr = "списание";
    }
    rowFill += tempOperStr + '\t' + '\t';
    rowFill += tempSum.ToString();
    rowFill += "###";

    sb.Append(rowFill);
  }
  tags.Add("clientBonusesTable", sb.ToString());

  sb = new StringBuilder();

  // Same layout, but rows are appended only inside the category branch, so accruals are omitted.
  foreach (PayTask pt in pays.OrderBy(x => x.AccountingDate))
  {
    var rowFill = "";
    rowFill += pt.AccountingDate.ToString(Config.DefaultDateFormat) + '\t' + '\t';

    var tempStr = "";
    if (pt.FirstSlaveObjectType == BaseObjectTypes.Flat)
      tempStr = pt.FirstSlaveObjectName;
    else if (pt.SecondaryObjectType == BaseObjectTypes.Flat)
      tempStr = pt.SecondSlaveObjectName;

    rowFill += tempStr + '\t' + '\t';

    var tempOperStr = "начисление";
    var tempSum = pt.CalculatedBonuses;
    if (pt.CategoryId == DRADELIN.Base.PaymentCategories.Config.PaysCategoryClientBonus)
    {
      tempSum = pt.Sum;
      tempOperStr = "списание";
      rowFill += tempOperStr + '\t' + '\t';
      rowFill += tempSum.ToString();
      rowFill += "###";

      sb.Append(rowFill);

    }
  }
  tags.Add("clientBonusesTableOnlyPayments", sb.ToString());

  var clientBonusesBalance = di.Client.GetClientBonusesBalance();
  tags.Add("clientBonusesBalance",
    PrintedSumm(clientBonusesBalance));

}


protected static void AddTagsForSum(Dictionary<string, string> tags, string tagName, decimal value)
{
  // Math.Abs drops the sign, so -1500.50 and 1500.50 yield identical text for all four tags.
  tags.Add(tagName, PrintedSumm(Convert.ToDouble(Math.Abs(value))));
  tags.Add(tagName + "W", PrintedLetterSum(Math.Abs(value)));
  tags.Add(tagName + "WithKop", PrintedLetterSummWithKop(Math.Abs(value), false, false));
  tags.Add(tagName + "WithKopX", PrintedLetterSummWithKop(Math.Abs(value), true, true));
}

}
