/*
 * Creates, looks up and lists payment categories, and copies a category's title and profit
 * settings onto the a2_tasks rows that reference it. Lookups by id, title or alias read the shared
 * in-memory Config.CategoriesBuffer dictionary, while GetCategory, GetCategories and AddCategory
 * go to the database inside the caller's transaction. A category counts as system when its id
 * matches one of the PaysStandartCategories fields, and GetCategory and GetCategories set
 * FinCategory.IsSystem that way. The database methods here use the transaction passed in and never
 * commit it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Tortalor.Aquilon2.Core;
using Tortalor.KORM;
using DRADELIN.Base.Money;
using DRADELIN.Base.UtilsContainer;

namespace DRADELIN.Base.PaymentCategories
{
    public class CategoriesFactory
    {
        /// <summary>
        /// Добавление новой категории в базу
        /// </summary>
        /// <param name="title"></param>
        /// <param name="transaction"></param>
        public static FinCategory AddCategory(string title, IDbTransaction transaction)
        {
            // Looks up the group with alias fin_cats; every new category item is placed under it.
            var baseGroup = new Query(BaseInfo.ConfigSettings.DefaultLanguage,
                17).Condition(DbItemField.Alias, "fin_cats").QueryGroup();
            if (baseGroup == null)
            {
                throw new Exception("базовая группа категорий не найдена");
            }
            var item = new Item(BaseInfo.ConfigSettings.DefaultLanguage, 17)
            {
                Title = title,
                GroupId = baseGroup.ID
            };

            // A null identity means the insert produced no row id, so no category is returned.
            if (item.InsertIdentity(transaction) == null)
            {
                throw new Exception("ошибка добавления категории");
            }
            // Reloads the inserted item fully within the same transaction, so the FinCategory is
            // built from the stored fields and not just Title and GroupId.
            item.Select(LoadingType.Full, transaction);
            return new FinCategory(item);
        }

        /// <summary>
        /// Copies the category's title, its NonProfitInBaseObjects flag and a profit type derived
        /// from ProfitType onto every a2_tasks row whose objectid_1 is the category id, split by
        /// payDirection. For example, a ProfitAndExpense category sets Profit on incoming rows,
        /// Expense on outgoing rows and None on rows of any other direction, while an Undefined
        /// category sets None on all of them.
        /// </summary>
        public static void UpdateCategoryValuesToObjects(FinCategory category, IDbTransaction transaction)
        {
            // Shared SET fragment for all the updates below; the flag is inlined as 1 or 0 and the
            // title is bound as @categoryTitle, so every command must add that parameter.
            var commandSqlTextBase =
                $"categoryTitle = @categoryTitle, nonProfitInBaseObjects={(category.NonProfitInBaseObjects ? 1 : 0)}";

            switch (category.ProfitType)
            {
                // A mixed category is split by direction: incoming payments count as profit and
                // outgoing ones as expense.
                case ProfitTypes.ProfitAndExpense:
                {
                    //обновление заголовка в объектах
                    var commandIn = new SqlCommand($"update a2_tasks set {commandSqlTextBase}, profitType = {(int) ProfitTypes.Profit} " +
                                                   $"where objectid_1 = {category.ItemID} and payDirection = {(int) MoneyDirection.In}", (SqlConnection) transaction.Connection)
                    { Transaction = (SqlTransaction) transaction };
                    commandIn.Parameters.AddWithValue("@categoryTitle", category.Title);
                    commandIn.ExecuteNonQuery();

                    var commandOut = new SqlCommand($"update a2_tasks set {commandSqlTextBase}, profitType = {(int) ProfitTypes.Expense} " +
                                                    $"where objectid_1 = {category.ItemID} and payDirection = {(int) MoneyDirection.Out}", (SqlConnection) transaction.Connection)
                    { Transaction = (SqlTransaction) transaction };
                    commandOut.Parameters.AddWithValue("@categoryTitle", category.Title);
                    commandOut.ExecuteNonQuery();
                    break;
                }
                // Any other profit type applies unchanged to both incoming and outgoing rows.
                default:
                {
                    //обновление заголовка в объектах
                    var command = new SqlCommand($"update a2_tasks set {commandSqlTextBase}, profitType = @profitType " +
                                                 $"where objectid_1 = {category.ItemID} and (payDirection = {(int) MoneyDirection.Out} or payDirection = {(int) MoneyDirection.In})", (SqlConnection) transaction.Connection)
                    { Transaction = (SqlTransaction) transaction };
                    command.Parameters.AddWithValue("@categoryTitle", category.Title);
                    var profitTypeToday = category.ProfitType;
                    // Undefined is stored as None, so the Undefined value is not written to rows.
                    if (profitTypeToday == ProfitTypes.Undefined)
                        profitTypeToday = ProfitTypes.None;
                    command.Parameters.AddWithValue("@profitType", (int) profitTypeToday);
                    command.ExecuteNonQuery();
                    break;
                }
            }

            //обновление заголовка в объектах
            var command2 = new SqlCommand($"update a2_tasks set {commandSqlTextBase}, profitType = {(int) ProfitTypes.None} " +
                                          $"where objectid_1 = {category.ItemID} and payDirection <> {(int) MoneyDirection.Out} and payDirection <> {(int) MoneyDirection.In}", (SqlConnection) transaction.Connection)
            { Transaction = (SqlTransaction) transaction };
            // Runs after the switch in every case: rows of any direction other than In or Out get
            // the new title and profit type None.
            command2.Parameters.AddWithValue("@categoryTitle", category.Title);
            command2.ExecuteNonQuery();
        }

        /// <summary>
        /// Case-insensitive match on FinCategory.Title; unlike GetCategoryByTitleFromBuffer it
        /// neither trims nor checks the title for null or empty, and returns the first match in
        /// enumeration order when titles repeat.
        /// </summary>
        public static FinCategory GetCatgoryByTitleFromBuffer(string title)
        {
            if (Config.CategoriesBuffer != null)
            {
                var searchValue = title.ToLower();
                return Config.CategoriesBuffer.Values.FirstOrDefault(x => (x.Title.ToLower() == searchValue));
            }
            return null;
        }

        /// <summary>
        /// Exact, case-sensitive comparison with the underlying item's alias; returns null when the
        /// buffer is not set or nothing matches.
        /// </summary>
        public static FinCategory GetCatgoryByAliasFromBuffer(string alias)
        {
            if (Config.CategoriesBuffer != null)
            {
                return Config.CategoriesBuffer.Values.FirstOrDefault(x => (x.DBItem.Alias == alias));
            }
            return null;
        }

        /// <summary>
        /// Checks ContainsKey first, so a missing id yields null instead of a KeyNotFoundException
        /// from the indexer.
        /// </summary>
        public static FinCategory GetCategoryByIdFromBuffer(long id)
        {
            if ((Config.CategoriesBuffer != null) && Config.CategoriesBuffer.ContainsKey(id))
            {
                return Config.CategoriesBuffer[id];
            }
            return null;
        }

        public static FinCategory GetCategoryByTitleFromBuffer(string title)
        {
            // Null or empty input returns null; otherwise both sides are lowercased and trimmed,
            // so " Fuel " matches a stored title "fuel".
            if (string.IsNullOrEmpty(title))
                return null;
            title = title.ToLower().Trim();
            if (Config.CategoriesBuffer != null)
            {
                return Config.CategoriesBuffer.Values.FirstOrDefault(x => (x.DBItem.Title.ToLower().Trim() == title));
            }
            return null;
        }

        /// <summary>
        /// Superset of GetSystemCategoryIds: it adds DogovorDeposit, ContractPrepayment and the
        /// twelve category ids held in Config, 23 entries in all. Entries are not deduplicated, so
        /// PaysStandartCategories ids still at -1 appear more than once.
        /// </summary>
        public static List<long> GetAllStaticCategoryIds()
        {
            return new List<long>
            {
                PaysStandartCategories.DogovorBill, PaysStandartCategories.DogovorPeny,
                PaysStandartCategories.ClientDiscount,
                PaysStandartCategories.DogovorBaseSummPay, PaysStandartCategories.DogovorPercentPay,
                PaysStandartCategories.Saled, PaysStandartCategories.KomissiaBill,
                PaysStandartCategories.ClientBalanceFlow, PaysStandartCategories.BuyCar,
                PaysStandartCategories.DogovorDeposit, PaysStandartCategories.ContractPrepayment,

                Config.PaysCategoryAcquiringCommission,
                Config.PaysCategoryAddServices,
                Config.PaysCategoryBaseMoneyMove,
                Config.PaysCategoryCarPay,
                Config.PaysCategoryClientsDebtCancellation,
                Config.PaysCategoryClientsDeposit,
                Config.PaysCategoryDefaultServices,
                Config.PaysCategoryInvestorOborotMoney,
                Config.PaysCategoryInvestorPayPercent,
                Config.PaysCategoryPartnerCommission,
                Config.PaysCategoryClientBonus,
                Config.PaysCategoryDefolt
            };
        }

        /// <summary>
        /// The nine standard ids that mark a category as system; a new list is built on each call,
        /// so later changes to PaysStandartCategories are picked up.
        /// </summary>
        public static List<long> GetSystemCategoryIds()
        {
            return new List<long>
            {
                PaysStandartCategories.DogovorBill, PaysStandartCategories.DogovorPeny,
                PaysStandartCategories.ClientDiscount,
                PaysStandartCategories.DogovorBaseSummPay, PaysStandartCategories.DogovorPercentPay,
                PaysStandartCategories.Saled, PaysStandartCategories.KomissiaBill,
                PaysStandartCategories.ClientBalanceFlow, PaysStandartCategories.BuyCar
            };
        }

        public static bool IsSystemCategory(FinCategory cat)
        {
            return IsSystemCategory(cat.ItemID);
        }

        /// <summary>
        /// True when the id equals any system id; while the standard ids are still -1, only id -1
        /// matches.
        /// </summary>
        public static bool IsSystemCategory(long categoryId)
        {
            return GetSystemCategoryIds().Count(x=>x==categoryId)>0;
        }

        /// <summary>
        /// Возвращает отсортированный список категорий
        /// </summary>
        /// <param name="onlyEnabled"></param>
        /// <param name="useForDovorCalculations"></param>
        /// <param name="loadSystemCategories"></param>
        /// <returns></returns>
        public static IEnumerable<FinCategory> GetSortedCategoryList(bool onlyEnabled,
            bool useForDovorCalculations = false, bool loadSystemCategories = true)
        {
            // Each false flag switches its filter off: onlyEnabled drops disabled categories,
            // useForDovorCalculations keeps only those used in contract calculations, and
            // loadSystemCategories=false drops system ones. The buffer is copied when this method
            // is called, but the filter and the sort run on enumeration.
            var collection =
                GetCategoriesFromBuffer().Where(
                    cat =>
                        (!onlyEnabled || !cat.IsDisabled)
                        && (!useForDovorCalculations || cat.UseForDovorCalculations)
                        && (loadSystemCategories || !cat.IsSystem));
            // Money.Config.UseSortIndexCategory picks the sort key: SortIndex when set, otherwise
            // Title.
            if (Money.Config.UseSortIndexCategory)
                return collection.OrderBy(x=>x.SortIndex);
            else
                return collection.OrderBy(x => x.Title);
        }

        /// <summary>
        /// Returns a copy of the buffer's values; it requires CategoriesBuffer to be set, unlike
        /// the lookups above, which return null.
        /// </summary>
        public static List<FinCategory> GetCategoriesFromBuffer()
        {
            return Config.CategoriesBuffer.Values.ToList();
        }

        /// <summary>
        /// Reads categories straight from the database rather than the buffer, ordered by SortIndex
        /// ascending; returns an empty list when Config.BaseGroup is not set.
        /// </summary>
        public static List<FinCategory> GetCategories(IDbTransaction transaction)
        {
            var rList = new List<FinCategory>();
            if (Config.BaseGroup != null)
            {
                var q =
                        new Query(BaseInfo.ConfigSettings.DefaultLanguage,
                            17).OrderBy(DbItemField.SortIndex,
                            SortModes.ASC);
                q.Transaction = transaction;
                foreach (var item in q.QueryItems(Config.BaseGroup.ID).Values)
                {
                    var cat = new FinCategory(item);
                    // IsSystem is derived from the id here, not read from the item.
                    cat.IsSystem = IsSystemCategory(cat);
                    rList.Add(cat);
                }
            }
            return rList;
        }

        /// <summary>
        /// Loads one category fully by id within the transaction and marks IsSystem from its id.
        /// </summary>
        public static FinCategory GetCategory(long id, IDbTransaction transaction)
        {
            var item = new Item(BaseInfo.ConfigSettings.DefaultLanguage,
                17, id);
            item.Select(LoadingType.Full, transaction);
            var cat = new FinCategory(item);
            cat.IsSystem = IsSystemCategory(cat);
            return cat;
        }

        /// <summary>
        /// Используется ли категория в расчётах договоров
        /// </summary>
        /// <param name="categoryId"></param>
        /// <returns></returns>
        public static bool IsUseForContractCulculationCategory(long categoryId)
        {
            // Defaults to false, so an id missing from the buffer counts as not used in contract
            // calculations.
            var res = false;
            var category = GetCategoriesFromBuffer().Where(x => x.ItemID == categoryId).FirstOrDefault();
            if (category != null)
                res = category.UseForDovorCalculations;
            return res;
        }
    }
}
