/*
 * Keeps a process-wide cache of payment categories and the IDs of standard categories. Init
 * rebuilds the buffer from the non-excluded categories of the base group and resolves each
 * standard alias to an ID, writing the first eleven to PaysStandartCategories and the rest to this
 * class's fields. It then sets IsSystem on every buffered category. UpdateCategoryInBuffer and
 * DeleteCategoryFromBuffer keep the buffer in step with later edits, so Init must run before them
 * and before anything reads these IDs.
 */
using System.Collections.Generic;
using System.Linq;
using Tortalor.Aquilon2.Core;
using Tortalor.KORM;

namespace DRADELIN.Base.PaymentCategories
{
    /// <summary>
    /// Process-wide static state for payment categories. All fields are filled by Init. Until then,
    /// IDs are -1 and the titles are empty.
    /// </summary>
    public class Config
    {
        // Кэширование данных
        // ------------------

        public static long PaysCategoryCarPay = -1;

        /// <summary>
        /// Like most fields here, this has no fallback: a missing alias makes Init fail before or
        /// at this assignment.
        /// </summary>
        public static long PaysCategoryAddServices = -1;

        public static long PaysCategoryDefaultServices = -1;

        public static long PaysCategoryClientsDeposit = -1;

        public static long PaysCategoryClientBonus = -1;

        public static long PaysCategoryImprest = -1;

        public static long PaysCategoryAcquiringCommission = -1;

        public static long PaysCategoryPartnerCommission = -1;

        public static long PaysCategoryBaseMoneyMove = -1;

        /// <summary>
        /// Copied from the same category as PaysCategoryBaseMoneyMove, so the ID and title always
        /// come from one lookup.
        /// </summary>
        public static string PaysCategoryBaseMoneyMoveTitle = "";

        public static long PaysCategoryInvestorOborotMoney = -1;

        /// <summary>
        /// Set from the Title of the category found under the alias investorOborotMoney, in the
        /// same step as its ID.
        /// </summary>
        public static string PaysCategoryInvestorOborotMoneyTitle = "";

        public static long PaysCategoryInvestorPayPercent = -1;

        /// <summary>
        /// Set from the Title of the category found under the alias investorPayPercent, in the same
        /// step as its ID.
        /// </summary>
        public static string PaysCategoryInvestorPayPercentTitle = "";

        public static long PaysCategoryClientsDebtCancellation = -1;

        /// <summary>
        /// Resolved from the alias paysCategoryDefolt, after ClientsDebtCancellation and before the
        /// commission categories.
        /// </summary>
        public static long PaysCategoryDefolt = -1;

        /// <summary>
        /// Set by Init. CategoriesFactory.GetCategories returns nothing while it is null.
        /// </summary>
        public static Group BaseGroup = null;

        /// <summary>
        /// Буфер категорий
        /// </summary>
        public static Dictionary<long, FinCategory> CategoriesBuffer = null;

        /// <summary>
        /// Обновляет категорию в буффере категорий
        /// </summary>
        /// <param name="category"></param>
        public static void UpdateCategoryInBuffer(FinCategory category)
        {
            // Upsert. Throws if Init has not created the buffer.
            if (CategoriesBuffer.ContainsKey(category.ItemID))
                CategoriesBuffer[category.ItemID] = category;
            else
                CategoriesBuffer.Add(category.ItemID, category);
        }

        /// <summary>
        /// Удаляет категорию из буффера
        /// </summary>
        /// <param name="category"></param>
        public static void DeleteCategoryFromBuffer(FinCategory category)
        {
            // Deleting an ID that is not buffered does nothing. Like the update method, this
            // throws if Init has not created the buffer.
            if (CategoriesBuffer.ContainsKey(category.ItemID))
                CategoriesBuffer.Remove(category.ItemID);
        }

        /// <summary>
        /// Инициализация модуля
        /// </summary>
        /// <param name="error">Сообщение об ошибке</param>
        /// <returns>Успешность выполнения</returns>
        public static bool Init(out string error)
        {
            // Failure is reported through error instead of an exception. The buffer and any IDs
            // assigned before the failure stay as they were left.
            var result = false;
            // Cleared up front so that only a caught exception can make the final check fail.
            error = "";
            // Every lookup and assignment below is inside this try, so the first failure ends Init
            // and leaves later IDs at their previous values.
            try
            {
                // The buffer is recreated first, so a repeated Init drops any cached entries even
                // if it fails later.
                CategoriesBuffer = new Dictionary<long, FinCategory>();

                // Поиск и привязка базовой группы
                var baseGroup = new Query(BaseInfo.ConfigSettings.DefaultLanguage,
                    17).Condition(DbItemField.Alias, "fin_cats")
                    .QueryGroup();
                // On a failed lookup BaseGroup is not cleared, so a repeated Init keeps the group
                // from the last successful run while the buffer is already empty.
                if (baseGroup != null)
                    BaseGroup = baseGroup;
                else
                    throw new System.Exception("ошибка инициализации базовой группы платежный категорий");
                // Aliases below are resolved only among non-excluded categories, so an excluded
                // standard category makes Init fail.
                foreach (var cat in CategoriesFactory.GetCategories(null).Where(cat => !cat.IsExcluded))
                {
                    // Dictionary.Add throws on a repeated ItemID, so duplicate categories make
                    // Init fail with that exception's message.
                    CategoriesBuffer.Add(cat.ItemID, cat);
                }
                // A missing alias throws a NullReferenceException at .ItemID. Its message becomes
                // the error, and the assignments after it are skipped.
                var stdCategory = CategoriesFactory.GetCatgoryByAliasFromBuffer("paysCategoryBaseSummPay");
                // Each alias is resolved in this exact sequence. For example, if
                // paysCategoryDogovorPeny is missing, the five IDs before it are set and every ID
                // after it keeps its old value.
                PaysStandartCategories.DogovorBaseSummPay = stdCategory.ItemID;
                // ----------------------

                stdCategory = CategoriesFactory.GetCatgoryByAliasFromBuffer("paysCategoryPercentPay");
                // The percent-pay category is required; its absence stops Init here.
                PaysStandartCategories.DogovorPercentPay = stdCategory.ItemID;
                // ----------------------

                stdCategory = CategoriesFactory.GetCatgoryByAliasFromBuffer("paysCategoryDogovorDeposit");
                PaysStandartCategories.DogovorDeposit = stdCategory.ItemID;
                // ----------------------

                stdCategory = CategoriesFactory.GetCatgoryByAliasFromBuffer("paysCategoryContractPrepayment");
                PaysStandartCategories.ContractPrepayment = stdCategory.ItemID;
                // ----------------------

                stdCategory = CategoriesFactory.GetCatgoryByAliasFromBuffer("paysCategoryDogovorPeny");
                PaysStandartCategories.DogovorPeny = stdCategory.ItemID;
                // ----------------------

                stdCategory = CategoriesFactory.GetCatgoryByAliasFromBuffer("paysCategoryDogovorBill");
                PaysStandartCategories.DogovorBill = stdCategory.ItemID;
                // ----------------------

                stdCategory = CategoriesFactory.GetCatgoryByAliasFromBuffer("paysCategoryClientDiscount");
                PaysStandartCategories.ClientDiscount = stdCategory.ItemID;
                // ----------------------

                stdCategory = CategoriesFactory.GetCatgoryByAliasFromBuffer("paysCategorySaled");
                PaysStandartCategories.Saled = stdCategory.ItemID;
                // ----------------------

                stdCategory = CategoriesFactory.GetCatgoryByAliasFromBuffer("paysCategoryKomissiaBill");
                PaysStandartCategories.KomissiaBill = stdCategory.ItemID;
                // ----------------------

                stdCategory = CategoriesFactory.GetCatgoryByAliasFromBuffer("paysCategoryClientBalanceFlow");
                PaysStandartCategories.ClientBalanceFlow = stdCategory.ItemID;
                // ----------------------

                stdCategory = CategoriesFactory.GetCatgoryByAliasFromBuffer("paysCategoryBuyCar");
                // BuyCar is the last ID written to PaysStandartCategories; from the next alias on,
                // the values go to this class's own fields.
                PaysStandartCategories.BuyCar = stdCategory.ItemID;
                // ----------------------

                stdCategory = CategoriesFactory.GetCatgoryByAliasFromBuffer("paysCategoryCarPay");
                // From here on, IDs are stored in this class's fields instead of
                // PaysStandartCategories.
                PaysCategoryCarPay = stdCategory.ItemID;
                // ----------------------

                stdCategory = CategoriesFactory.GetCatgoryByAliasFromBuffer("paysCategoryAddServices");
                PaysCategoryAddServices = stdCategory.ItemID;
                // ----------------------

                stdCategory = CategoriesFactory.GetCatgoryByAliasFromBuffer("paysCategoryDefaultServices");
                PaysCategoryDefaultServices = stdCategory.ItemID;
                // ----------------------

                stdCategory = CategoriesFactory.GetCatgoryByAliasFromBuffer("paysCategoryClientsDeposit");
                PaysCategoryClientsDeposit = stdCategory.ItemID;
                // ----------------------

                stdCategory = CategoriesFactory.GetCatgoryByAliasFromBuffer("paysCategoryImprest");
                // The only optional standard category. When absent, the value stays -1 and Init
                // still succeeds.
                PaysCategoryImprest = stdCategory?.ItemID ?? -1;
                // ----------------------

                stdCategory = CategoriesFactory.GetCatgoryByAliasFromBuffer("paysCategoryClientBonus");
                // The bonus category is resolved after the optional imprest category, so a missing
                // bonus alias still leaves PaysCategoryImprest set.
                PaysCategoryClientBonus = stdCategory.ItemID;
                // ----------------------

                stdCategory = CategoriesFactory.GetCatgoryByAliasFromBuffer("paysCategoryClientsDebtCancellation");
                PaysCategoryClientsDebtCancellation = stdCategory.ItemID;
                // ----------------------

                stdCategory = CategoriesFactory.GetCatgoryByAliasFromBuffer("paysCategoryDefolt");
                PaysCategoryDefolt = stdCategory.ItemID;
                // ----------------------

                stdCategory = CategoriesFactory.GetCatgoryByAliasFromBuffer("paysCategoryAcquiringCommission");
                PaysCategoryAcquiringCommission = stdCategory.ItemID;
                // ----------------------

                stdCategory = CategoriesFactory.GetCatgoryByAliasFromBuffer("paysCategoryPartnerCommission");
                PaysCategoryPartnerCommission = stdCategory.ItemID;
                // ----------------------

                stdCategory = CategoriesFactory.GetCatgoryByAliasFromBuffer("paysCategoryBaseMoneyMove");
                PaysCategoryBaseMoneyMove = stdCategory.ItemID;
                // The title is read from the same category object as the ID, so both values always
                // describe one category.
                PaysCategoryBaseMoneyMoveTitle = stdCategory.Title;
                // ----------------------

                stdCategory = CategoriesFactory.GetCatgoryByAliasFromBuffer("investorOborotMoney");
                // These two aliases have no paysCategory prefix. They are looked up exactly as
                // written.
                PaysCategoryInvestorOborotMoney = stdCategory.ItemID;
                PaysCategoryInvestorOborotMoneyTitle = stdCategory.Title;
                // ----------------------

                stdCategory = CategoriesFactory.GetCatgoryByAliasFromBuffer("investorPayPercent");
                // Required like the others: a missing investorPayPercent alias throws here, and
                // its title stays as before.
                PaysCategoryInvestorPayPercent = stdCategory.ItemID;
                PaysCategoryInvestorPayPercentTitle = stdCategory.Title;
                // ----------------------

                foreach (var value in CategoriesBuffer.Values)
                {
                    // This loop is reached only when every required alias has resolved. After a
                    // failed Init, buffered categories keep the IsSystem value they were loaded
                    // with.
                    value.IsSystem = CategoriesFactory.IsSystemCategory(value);
                }
            }
            catch (System.Exception e)
            {
                // Only the message is kept; the exception type and stack trace are lost, and any
                // state changed before the failure is not rolled back.
                error = e.Message;
            }
            // Success is judged only by an empty error message.
            if (string.IsNullOrEmpty(error))
                result = true;
            // True only when no exception was caught during the whole run.
            return result;
        }
    }
}
