/*
 * Builds the text of printed documents. GetTagsForDoverennost fills a tag dictionary from a
 * contract through the AddTag helpers and returns the payment-graph context through an out
 * parameter. ReplaceTags then puts those values into a template's %key% placeholders. TryCalc
 * evaluates a formula string with mXparser after writing decimal variables into it as literals
 * through DecimalToString. GetSumWithUpperNds adds a tax amount to a sum.
 */
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Classes;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Clients;
using DRADELIN.Base.FinTech.PaymentGraph;
using DRADELIN.Base.Log;
using DRADELIN.Base.Operations;
using DRADELIN.Base.Payments;
using static RennoLio.Dogovor;
using DRADELIN.Base.FinTech;
using DRADELIN.Base.AddServices;
using DRADELIN.Base.Log;
using DRADELIN.Base.CommonChecks;
using DRADELIN.Base.FinTech.PaymentGraph;
using DRADELIN.Common;
using DRADELIN.Base.FinTech.PaymentGraph;
using DRADELIN.Base.CommonChecks;

/// <summary>
/// Сводное описание для Print
/// </summary>
/// 
public partial class Print
{
    /// <summary>
    /// Keys are replaced one after another and case-sensitively, so a value that itself contains
    /// %otherKey% can be rewritten by a later key.
    /// </summary>
    protected static string ReplaceTags(string template, Dictionary<string, string> tags)
    {
        foreach (string key in tags.Keys)
        {
            template = template.Replace("%" + key + "%", tags[key]);
        }
        return template;
    }

    /// <summary>
    /// Direct tags.Add calls here throw ArgumentException if a helper called earlier has already
    /// added the same key.
    /// </summary>
    public static Dictionary<string, string> GetTagsForDoverennost(Item dog, int printType, DateTime closedDate, DateTime operationDate, out object contextResult)
    {
        contextResult = null;
        DogovorInfo dogovorInfo = new DogovorInfo(dog);
        string numberStr = dogovorInfo.StringNumber;
        Dictionary<string, string> tags = new Dictionary<string, string>();
        AddTagForCurrentDate(tags);
        AddTagsForOperationDate(tags, operationDate);
        AddTagDogovorNumber(tags, dogovorInfo);
        AddTagDate(tags, closedDate);
        // The end date is a year after closedDate and is added under the suffix "3"; AddYears
        // turns 29 February into 28 February in a non-leap year.
        DateTime endAt = closedDate.AddYears(1);
        AddTagDate(tags, endAt, "3");
        // Only Female gets the feminine form; every other gender value prints the masculine one.
        tags.Add("letterClient", dogovorInfo.Client.FIO.Gender == Gender.Female ? "нижеподписавшаяся" : "нижеподписавшийся");
        AddTagForFizLico(tags, dogovorInfo, dogovorInfo.Client, dogovorInfo.CompanySignInfo, null, "");
        var collateral = AddTagForCollateral(tags, dogovorInfo, "");
        contextResult = AddTagsForPaymentGraph(tags, dogovorInfo, collateral, false);
        AddTagsForAttorney(tags, dogovorInfo);
        AddTagsCompany(tags, dogovorInfo, null, false, true);
        AddTagsForFaces(tags, dogovorInfo.Filial.FilialRegion, printType);
        tags.Add("numberDaysForProperty", dogovorInfo.Tarif.CountPeriods.ToString());
        tags.Add("numberDaysForPropertyWritting",
            OBBELOR.Libs.Text.Morfology.ConvertNumericToText(dogovorInfo.Tarif.CountPeriods).Trim());
        tags.Add("periodString", dogovorInfo.Tarif.FullPeriodString);
        // The prolongation clause is printed only when the contract has no current payment graph;
        // otherwise the tag is empty, so its placeholder disappears from the text.
        if (dogovorInfo.CurrentPaymentGraph == null)
        {
            tags.Add("xProlongationString", 
                "Стороны договорились, что при внесении в конце срока действия договора только процентов за пользование микрозаймом настоящий договор пролонгируется на новый срок на прежних условиях, при этом размер полной стоимости кредита и процентная ставка по кредиту не изменяется.");
        }
        else
        {
            tags.Add("xProlongationString", "");
        }

        return tags;
    }

    /// <summary>
    /// A negative value is written as a parenthesized product, so -12,5 becomes (12.5 * (-1));
    /// commas become dots because decimal.ToString uses the culture's separator.
    /// </summary>
    protected static string DecimalToString(decimal value)
    {
        string result = "";

        if (value < 0)
        {
            result = "(" + Math.Abs(value).ToString().Replace(",", ".") + " * (-1))";
        } else
        {
            result = value.ToString().Replace(",", ".");
        }

        return result;
    }

    private static decimal TryCalc(string formula, List<KeyValuePair<string, decimal>> variables)
    {
        decimal result = 0;

        // приводим формулу к нижнему регистру
        string expression = formula.ToLower();
        // заменяем возможные переменные
        foreach (KeyValuePair<string, decimal> variable in variables)
        {

            // Names are matched case-insensitively, since both the formula and the keys are
            // lowercased.
            expression = expression.Replace("%" + variable.Key.ToLower() + "%", DecimalToString(variable.Value));
        }


        expression += " + 0";

        // считаем
        org.mariuszgromada.math.mxparser.Expression exp = new org.mariuszgromada.math.mxparser.Expression(expression, new org.mariuszgromada.math.mxparser.PrimitiveElement[] { });

        // The exception message shows the expression after substitution, not the original formula.
        if (!exp.checkSyntax())
            throw new Exception("ошибка синтаксиса в формуле: " + expression);

        double v = exp.calculate();

        // A NaN result becomes 0, and other results are rounded to 2 places. Infinity makes
        // Convert.ToDecimal throw OverflowException.
        if (double.IsNaN(v))
            result = 0;
        else
            result = Convert.ToDecimal(Math.Round(v, 2));

        return result;
    }

    /// <summary>
    /// Добавляет НДС от суммы
    /// </summary>
    protected static decimal GetSumWithUpperNds(bool needNds, decimal sum, int nds, bool calcWithKop, out decimal ndsSum)
    {
        ndsSum = 0;
        if (needNds)
        {
            double _ndsSum = DRADELIN.Base.FinTech.Nds.CalcNdsUpper(Convert.ToDouble(sum), nds);
            // Without kopecks the tax is rounded to whole units before it is added.
            if (!calcWithKop)
                _ndsSum = Math.Round(_ndsSum, 0);

            ndsSum = Convert.ToDecimal(_ndsSum);
            return sum + ndsSum;
        }

        // If needNds is false, the sum is returned unchanged and ndsSum stays 0.
        return sum;
    }


}
