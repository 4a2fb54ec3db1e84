/*
 * Maps a document pack name to the matching contract setting kept in Config. Every method uses the
 * same switch: a pack name and its _pts variant read the same Config group (DKP, Zalog, Bilet or
 * Bilet2). Any other name, including null, falls through to a fixed default. Values are returned
 * as the stored strings, except in ProlongationPay, which converts its string to a number. A new
 * pack name has to be added to every method to be recognised everywhere.
 */
using DRADELIN.Base.Utils;


// ReSharper disable once CheckNamespace
namespace RennoLio
{
    public partial class Dogovor
    {
        public partial class Settings
        {
            /// <summary>
            /// Минимальный платеж по договору(например, в день) 
            /// </summary>
            /// <param name="docPackName"></param>
            /// <returns></returns>
            public static string MinDogovorPayType(string docPackName)
            {
                string result = "0";
                // Matching is exact and case-sensitive, so dkpo and dkpo_pts give the DKP value,
                // while DKPO returns the default 0.
                switch (docPackName)
                {
                    case "dkpo":
                    case "dkpo_pts":
                        // Both DKP pack names share one Config value, so changing
                        // DKP_MinDogovorPayType affects dkpo and dkpo_pts alike.
                        result = Config.DKP.DKP_MinDogovorPayType;
                        break;
                    case "zalog":
                    case "zalog_pts":
                        result = Config.Zalog.Zalog_MinDogovorPayType;
                        break;
                    case "bilet":
                    case "bilet_pts":
                        result = Config.Bilet.Bilet_MinDogovorPayType;
                        break;
                    case "bilet2":
                    case "bilet2_pts":
                        // The bilet2 packs read Config.Bilet2, whose members carry the Bilet_
                        // prefix; the containing class, not the member name, tells the two groups
                        // apart.
                        result = Config.Bilet2.Bilet_MinDogovorPayType;
                        break;
                }
                // When no case matched, the initial 0 is returned untouched.
                return result;
            }

            /// <summary>
            ///  Минимальная сумма процентов по договору
            /// </summary>
            /// <param name="docPackName"></param>
            /// <returns></returns>
            public static string MinDogovorPay(string docPackName)
            {
                // Same mapping as MinDogovorPayType, returning the configured minimum interest sum
                // as a string, or 0 for an unknown pack.
                string result = "0";
                switch (docPackName)
                {
                    case "dkpo":
                    case "dkpo_pts":
                        result = Config.DKP.DKP_MinDogovorPay;
                        break;
                    case "zalog":
                    case "zalog_pts":
                        result = Config.Zalog.Zalog_MinDogovorPay;
                        break;
                    case "bilet":
                    case "bilet_pts":
                        result = Config.Bilet.Bilet_MinDogovorPay;
                        break;
                    case "bilet2":
                    case "bilet2_pts":
                        result = Config.Bilet2.Bilet_MinDogovorPay;
                        break;
                }
                return result;
            }

            /// <summary>
            /// Returns the pack's preferential-period day percent as the configured string,
            /// unparsed, or 0 for an unknown pack.
            /// </summary>
            public static string PreferentialPeriodDayPercent(string docPackName)
            {
                string result = "0";
                switch (docPackName)
                {
                    case "dkpo":
                    case "dkpo_pts":
                        result = Config.DKP.DKP_PreferentialPeriodDayPercent;
                        break;
                    case "zalog":
                    case "zalog_pts":
                        result = Config.Zalog.Zalog_PreferentialPeriodDayPercent;
                        break;
                    case "bilet":
                    case "bilet_pts":
                        result = Config.Bilet.Bilet_PreferentialPeriodDayPercent;
                        break;
                    case "bilet2":
                    case "bilet2_pts":
                        result = Config.Bilet2.Bilet_PreferentialPeriodDayPercent;
                        break;
                }
                return result;
            }

            public static string DayPercentAutoCalcAccuracy(string docPackName)
            {
                // Unlike the other settings the default here is 3, so an unknown pack name still
                // yields an accuracy of 3.
                string result = "3";
                switch (docPackName)
                {
                    case "dkpo":
                    case "dkpo_pts":
                        result = Config.DKP.DKP_DayPercentAutoCalcAccuracy;
                        break;
                    case "zalog":
                    case "zalog_pts":
                        result = Config.Zalog.Zalog_DayPercentAutoCalcAccuracy;
                        break;
                    case "bilet":
                    case "bilet_pts":
                        result = Config.Bilet.Bilet_DayPercentAutoCalcAccuracy;
                        break;
                    case "bilet2":
                    case "bilet2_pts":
                        result = Config.Bilet2.Bilet_DayPercentAutoCalcAccuracy;
                        break;
                }
                return result;
            }

            /// <summary>
            /// Returns the pack's DayPercentAutoCalc setting as stored in Config, or 0 when the
            /// pack is unknown.
            /// </summary>
            public static string DayPercentAutoCalc(string docPackName)
            {
                string result = "0";
                switch (docPackName)
                {
                    case "dkpo":
                    case "dkpo_pts":
                        result = Config.DKP.DKP_DayPercentAutoCalc;
                        break;
                    case "zalog":
                    case "zalog_pts":
                        result = Config.Zalog.Zalog_DayPercentAutoCalc;
                        break;
                    case "bilet":
                    case "bilet_pts":
                        result = Config.Bilet.Bilet_DayPercentAutoCalc;
                        break;
                    case "bilet2":
                    case "bilet2_pts":
                        result = Config.Bilet2.Bilet_DayPercentAutoCalc;
                        break;
                }
                return result;
            }

            /// <summary>
            /// Returns the pack's UseDayPercent setting unchanged, or 0 for an unknown pack.
            /// </summary>
            public static string UseDayPercent(string docPackName)
            {
                string result = "0";
                switch (docPackName)
                {
                    case "dkpo":
                    case "dkpo_pts":
                        result = Config.DKP.DKP_UseDayPercent;
                        break;
                    case "zalog":
                    case "zalog_pts":
                        result = Config.Zalog.Zalog_UseDayPercent;
                        break;
                    case "bilet":
                    case "bilet_pts":
                        result = Config.Bilet.Bilet_UseDayPercent;
                        break;
                    case "bilet2":
                    case "bilet2_pts":
                        result = Config.Bilet2.Bilet_UseDayPercent;
                        break;
                }
                return result;
            }

            public static double ProlongationPay(string docPackName)
            {
                // Starts from an empty string rather than 0, so an unknown pack passes an empty
                // string to CommonTools.GetDouble.
                string result = "";
                switch (docPackName)
                {
                    case "dkpo":
                    case "dkpo_pts":
                        result = Config.DKP.DKP_ProlongationPay;
                        break;
                    case "zalog":
                    case "zalog_pts":
                        result = Config.Zalog.Zalog_ProlongationPay;
                        break;
                    case "bilet":
                    case "bilet_pts":
                        result = Config.Bilet.Bilet_ProlongationPay;
                        break;
                    case "bilet2":
                    case "bilet2_pts":
                        result = Config.Bilet2.Bilet_ProlongationPay;
                        break;
                }
                // The configured text is converted by CommonTools.GetDouble with 0 as its second
                // argument; this is the only method here that returns a number.
                return CommonTools.GetDouble(result, 0);
            }

            public static string ProlongationPayType(string docPackName)
            {
                // An unknown pack yields an empty string here rather than 0; for a known pack the
                // stored text is returned as is.
                string result = "";
                switch (docPackName)
                {
                    case "dkpo":
                    case "dkpo_pts":
                        result = Config.DKP.DKP_ProlongationPayType;
                        break;
                    case "zalog":
                    case "zalog_pts":
                        result = Config.Zalog.Zalog_ProlongationPayType;
                        break;
                    case "bilet":
                    case "bilet_pts":
                        result = Config.Bilet.Bilet_ProlongationPayType;
                        break;
                    case "bilet2":
                    case "bilet2_pts":
                        result = Config.Bilet2.Bilet_ProlongationPayType;
                        break;
                }
                return result;
            }
        }
    }
}
