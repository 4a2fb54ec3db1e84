/*
 * Holds contract-numbering settings as static strings and reads them from configuration in Init.
 * Init also fills the static prefix fields of FamilyPrefix and DogovorTypePrefix. Each setting is
 * read by DRADELIN.Base.Config.InitConfigurationValue with a default, and failures are gathered
 * into one error text instead of stopping the run. Init assigns ContractFactory only when every
 * read succeeded, so callers must run Init before relying on it. The two computed properties
 * interpret the raw strings again on every access.
 */
using System;
using DRADELIN.Base.Contracts;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.Dogovors
{
    public class Config
    {
        /// <summary>
        /// Init fills this from the key "viewIndexInDogNumber", whose name differs from this
        /// field's, with a default of "0".
        /// </summary>
        public static string ViewPrefixInDogNumber = "";
        public static string IndexType = "";
        public static string DogovorNumber_AddNonResidentPrefix = "";
        /// <summary>
        /// Init never reads this value, so it keeps this literal unless other code assigns it.
        /// </summary>
        public static string DogovorNumber_NonResidentPrefixValue = "-Н";
        public static string DogovorNumber_IgnoreFilialForNumberValue = "";
        public static string DogNumberType = "";
        public static string DogovorNumberDateFormat = "";
        public static string CountZeroSingInContractNumberValue = "";
        public static string NonCheckUniqueDogovorNumber = "";
        public static string CheckOnlyStringNumberFromContract = "";

        /// <summary>
        /// Init sets this to a DefaultContractsFactory only after a fully successful read, and
        /// until then it stays null.
        /// </summary>
        public static IContractItemsFactory ContractFactory;

        /// <summary>
        /// Init assigns neither this factory nor the two Type properties below.
        /// </summary>
        public static IBaseContractDtoItemsFactory ContractDtoFactory;
        public static Type HistoryItemType { get; set; }
        public static Type HistoryItemsFactoryType { get; set; }

        public static bool DogovorNumber_IgnoreFilialForNumber
        {
            // Only the exact string "1" counts as true. The Init default "0", an empty string or
            // any other text gives false.
            get { return DogovorNumber_IgnoreFilialForNumberValue == "1"; }
        }

        /// <summary>
        /// Количество нулей перед номером договора
        /// </summary>
        public static int CountZeroSingInContractNumber
        {
            get
            {
                // CommonTools.GetInt converts the raw string, with 4 passed as the second
                // argument, the same figure Init uses as this setting's default.
                return CommonTools.GetInt(CountZeroSingInContractNumberValue, 4);
            }
        }

        /// <summary>
        /// Инициализация
        /// </summary>
        /// <param name="error">Ошибка</param>
        public static bool Init(out string error)
        {
            // Returns true only when error is still empty after all reads. Otherwise it returns
            // false, and error holds every failure message, each ending in a line break, behind a
            // "Договора:" heading.
            bool result = false;
            error = "";
            string curError = "";
            #region Префиксы

            // Each read runs whether or not an earlier one failed, so one call reports all bad
            // settings at once.
            if (!DRADELIN.Base.Config.InitConfigurationValue("nonCheckUniqueDogovorNumber", out NonCheckUniqueDogovorNumber, "0", out curError))
            {
                error += curError + "\r\n";
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("CheckOnlyStringNumberFromContract", out CheckOnlyStringNumberFromContract, "0", out curError))
            {
                error += curError + "\r\n";
            }

            // The out argument writes straight into FamilyPrefix's static field, so these prefix
            // values are stored there and not in this class.
            if (!DRADELIN.Base.Config.InitConfigurationValue("prefix_Zaym", out FamilyPrefix.Prefix_Zaym, "", out curError))
            {
                error += curError + "\r\n";
            }
            if (!DRADELIN.Base.Config.InitConfigurationValue("prefix_Vikup", out FamilyPrefix.Prefix_Vikup, "A", out curError))
            {
                error += curError + "\r\n";
            }
            if (!DRADELIN.Base.Config.InitConfigurationValue("prefix_Komissia", out FamilyPrefix.Prefix_Komissia, "A", out curError))
            {
                error += curError + "\r\n";
            }
            if (!DRADELIN.Base.Config.InitConfigurationValue("prefix_Third", out FamilyPrefix.Prefix_Third, "T", out curError))
            {
                error = error + curError + "\r\n";
            }
            // All the contract type prefixes default to an empty string.
            if (!DRADELIN.Base.Config.InitConfigurationValue("Prefix_DogType_Dkpo", out DogovorTypePrefix.Prefix_Dkpo, "", out curError))
            {
                error = "" + error + curError + "\r\n";
            }
            if (!DRADELIN.Base.Config.InitConfigurationValue("Prefix_DogType_Dkpo_Pts", out DogovorTypePrefix.Prefix_Dkpo_Pts, "", out curError))
            {
                error = error + curError + "\r\n";
            }
            if (!DRADELIN.Base.Config.InitConfigurationValue("Prefix_DogType_Zalog", out DogovorTypePrefix.Prefix_Zalog, "", out curError))
            {
                error = "" + error + curError + "\r\n";
            }
            if (!DRADELIN.Base.Config.InitConfigurationValue("Prefix_DogType_Zalog_Pts", out DogovorTypePrefix.Prefix_Zalog_Pts, "", out curError))
            {
                error = error + curError + "\r\n";
            }
            if (!DRADELIN.Base.Config.InitConfigurationValue("Prefix_DogType_Bilet2", out DogovorTypePrefix.Prefix_Bilet2, "", out curError))
            {
                error = "" + error + curError + "\r\n";
            }
            if (!DRADELIN.Base.Config.InitConfigurationValue("Prefix_DogType_Bilet2Pts", out DogovorTypePrefix.Prefix_Bilet2Pts, "", out curError))
            {
                error = error + curError + "\r\n";
            }


            #endregion


            // Defaults to "0" when the key cannot be read successfully.
            if (!DRADELIN.Base.Config.InitConfigurationValue("DogovorNumber_AddNonResidentPrefix", out DogovorNumber_AddNonResidentPrefix, "0", out curError))
            {
                error += curError + "\r\n";
            }

         

            if (!DRADELIN.Base.Config.InitConfigurationValue("DogovorNumber_IgnoreFilialForNumberValue", out DogovorNumber_IgnoreFilialForNumberValue, "0", out curError))
            {
                error += curError + "\r\n";
            }

            // The default is "1" for the index type, while the number type below defaults to "0".
            if (!DRADELIN.Base.Config.InitConfigurationValue("indexType", out IndexType, "1", out curError))
            {
                error += curError + "\r\n";
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("dogNumberType", out DogNumberType, "0", out curError))
            {
                error += curError + "\r\n";
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("viewIndexInDogNumber", out ViewPrefixInDogNumber, "0", out curError))
            {
                error += curError + "\r\n";
            }

            // The default format writes the day, month and two-digit year as six digits with no
            // separators.
            if (!DRADELIN.Base.Config.InitConfigurationValue("dogovorNumberDateFormat", out DogovorNumberDateFormat, "ddMMyy", out curError))
            {
                error += curError + "\r\n";
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("CountZeroSingInContractNumberValue", out CountZeroSingInContractNumberValue, "4", out curError))
            {
                error += curError + "\r\n";
            }

            // The factory is created only in this branch, so a failed Init leaves ContractFactory
            // as it was before the call.
            if (string.IsNullOrEmpty(error))
            {
                ContractFactory = new DefaultContractsFactory();
                result = true;
            }


            // The heading is added once, after all reads, and sits directly before the first
            // message. For example, two failures give "Договора:" followed by both messages, each
            // ending in "\r\n".
            if (!String.IsNullOrEmpty(error))
                error = "Договора:" + error;

            return result;
        }
    }






}
