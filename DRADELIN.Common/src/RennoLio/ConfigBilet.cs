/*
 * Holds application settings as static strings and manages the percent-rate tables for loan
 * contracts. Percents maps a document type to per-filial, per-car-type and per-day-count groups,
 * and each group holds six PercentItem rows. Each row is backed by a core item: its Description
 * stores a threshold sum, and its MetaDescription packs day percent, interval percent, minimum pay
 * value and minimum pay type separated by colons. Init first runs a SQL batch that moves older
 * percent groups under a dkpo root, then caches core items and groups by alias, rebuilds Percents
 * and copies dkpo values into document groups flagged Added. The static lookups walk that tree,
 * and AddSystemService separately creates a system additional service and puts it into the
 * services cache.
 */
namespace RennoLio
{
    using System;
    using DRADELIN.Base.Filials;
    using static DRADELIN.Base.Auto.CarTypes;
    using DRADELIN.Base.AddServices;
    using DRADELIN.Base.Common.CoreLink;
    using System.Linq;
    using Tortalor.KORM;
    using DRADELIN.Base.Dogovors;
    using System.Collections.Generic;
    using DRADELIN.Base.Auto;
    using DRADELIN.Base.Utils;
    using System.Text;
    using DRADELIN.Base.Documents;
    using Tortalor.Aquilon2.Core;

    public partial class Config
    {
        public partial class Bilet2
        {
            /// <summary>
            /// Every setting here is a static string, so switches and counts are kept as text
            /// rather than as bool or int. Most start empty; CustomPercentSumCalcType,
            /// GenerateCustomBiletNumber, GenerateCustomBiletNumberWithPrefix and MaxPeriodOneYear
            /// start as "0".
            /// </summary>
            public static string Title = "";
            public static string TitlePts = "";
            public static string CustomPercentSumCalcType = "0";
            public static string ZaimBSOSeria = "";
            public static string UseBSOReestr = "";
            public static string UseZaimBSO = "";

            public static string Bilet_Use = "";
            public static string Bilet_BiletPts_Enable = "";
            public static string Bilet_OneDayPlus = ""; // - добавлять один лишний день
            public static string Bilet_UseOriginalDogovorForProlongation = ""; // - новый договор продления на основе договора до которого его продлевают а не на основе договора продления
            public static string Bilet_UseOriginalDogovorPrintOpenedDocuments = ""; // - печатать документы открытия первоначального договора при расчете процентной ставки после продления
            public static string Bilet_UseCustomPercent = ""; // - использовать дополнительную процентную ставку
            public static string Bilet_LegalPeriodType = ""; // - способ поиска панельного периода договора (0-минимальный интервал, 1-диапазон)
            public static string Bilet_CustomPercentDefaultPeriodsCount = ""; // - количество продлений для построения дополнительной шкалы процентной ставки
            public static string Bilet_CustomPercentFormulaType = "";
            public static string Bilet_AfterLegalPeriodPercent = ""; // - процентная ставка после окончания льготного периода
            public static string Bilet_CustomPercentAccuracy = "";
            public static string Bilet_CreateCustomPKOForAdditionalServices = "";
            public static string Bilet_GenerateCustomBiletNumber = "0";
            public static string Bilet_GenerateCustomBiletNumberWithPrefix = "0";
            public static string Bilet_DocumentName = ""; // - шаблон открытия договора
            public static string Bilet_OpenedDocsName = ""; // - шаблон документов открытия договора
            /// <summary>
            /// Eight numbered slots for extra opening-document templates, followed by eight for
            /// closing-document templates; each starts empty.
            /// </summary>
            public static string Bilet_OpenedDocsName_Custom1 = "";
            public static string Bilet_OpenedDocsName_Custom2 = "";
            public static string Bilet_OpenedDocsName_Custom3 = "";
            public static string Bilet_OpenedDocsName_Custom4 = "";
            public static string Bilet_OpenedDocsName_Custom5 = "";
            public static string Bilet_OpenedDocsName_Custom6 = "";
            public static string Bilet_OpenedDocsName_Custom7 = "";
            public static string Bilet_OpenedDocsName_Custom8 = "";
            public static string Bilet_ClosedDocsName_Custom1 = "";
            public static string Bilet_ClosedDocsName_Custom2 = "";
            public static string Bilet_ClosedDocsName_Custom3 = "";
            public static string Bilet_ClosedDocsName_Custom4 = "";
            public static string Bilet_ClosedDocsName_Custom5 = "";
            public static string Bilet_ClosedDocsName_Custom6 = "";
            public static string Bilet_ClosedDocsName_Custom7 = "";
            public static string Bilet_ClosedDocsName_Custom8 = "";
            public static string Bilet_ProlongationDocumentName = ""; // - шаблон продления
            public static string Bilet_ProlongationOtherDocumentName = ""; // - шаблон продления если тело пролонгации второго договора пустое
            public static string Bilet_ClosedDocumentName = ""; // - шаблон закрытия
            public static string Bilet_ClosedOtherDocumentName = ""; // - шаблон закрытия если тело гашения второго договора пустое
            public static string Bilet_ProlongationType = ""; // - тип продления (0 - описание, 1 - квитанция)
            public static string Bilet_NewDogProlongationStartedDateType = ""; // - дата создания договора при продлении
            public static string Bilet_NewDogProlongationStartedDateType_After = ""; // - дата создания договора при продлении договора, который был создан в результате продления
            public static string Bilet_ClosedDogovorDocuments = ""; // - мультидокументность для документов закрытия основного договора
            public static string Bilet_Use29Days = ""; // - использовать 29 дней
            public static string Bilet_UseDayPercent = ""; // - использовать посуточный метод расчета процентной ставки
            public static string Bilet_DayPercentAutoCalc = ""; // - расчитывать посуточный метод расчета процентной ставки автоматически
            public static string Bilet_DayPercentAutoCalcAccuracy = ""; // - точность автоматического расчета посуточного метода расчета процентной ставки
            public static string Bilet_UsePreferentialPeriod = ""; // - использовать льготный период
            public static string Bilet_PreferentialPeriodDayPercent = ""; // - процентная ставка льготного периода для договоров с интервальным начислением процентов
            public static string Bilet_PreferentialPeriodDayAlterPercent = ""; // - процентная ставка льготного периода для договоров с суточным начислением процентов
            public static string Bilet_AutoCalcPercentInPreferentialPeriod = ""; // - автоматически начислять проценты за льготный период
            public static string Bilet_AutoCalcPercentInPreferentialPeriodOnlyClose = ""; // - автоматически начислять проценты за льготный период только при закрытии договора
            public static string Bilet_AutoCalcPercentInPreferentialPeriodType = ""; // - правило округления расчета процентов за льготный период
            public static string Bilet_DontCalcPercentInPreferentialPeriodOnWeeknd = ""; // - не начислять проценты за выходные дни в рамках льготного периода
            public static string Bilet_MinDogovorPay = ""; // - добавлять минимальную сумму на процентную ставку в документ
            public static string Bilet_MinDogovorPayType = ""; // - правило округления для минимальной суммы на процентную ставку
            public static string Bilet_UseStrongZaymPeriod = ""; // - использовать строгий счет дней при закрытии (договор не может быть закрыт раньше, чем заканчивается период на один день)
            public static string Bilet_FirstDayWithotPercent = "";  // - проценты не начисляются в день выдачи
            public static string Bilet_MinusOneDayToCalcPercent = ""; // - для расчета процентной ставки из срока договора вычитается один день
            public static string Bilet_MinusOneDayToCalcPercentOnlyForOpen = ""; // - при расчете процентной ставки учитывать только документы открытия документа
            public static string Bilet_MaxPeriodOneYear = "0"; // - ограничивать максимальный период закладываемого автомобиля одним годом
            public static string Bilet_ProlongationPay = ""; // - сумма комиссии за продление договора
            public static string Bilet_ProlongationPayType = ""; // - правило округления для суммы комиссии за продление договора
            public static string Bilet_AppendPayWithOverdueCloused = ""; // - взимать полный процент при закрытии с просрочкой
            public static string Bilet_PreferentialPeriodBeginDayNumber = ""; // - номер дня, с которого предоставляется льготный период
        }

        /// <summary>
        /// A second settings set for pledge contracts. It mirrors many Bilet2 names with a Zalog_
        /// prefix and adds pledge-only switches such as the micro-loan scheme and the fixed overdue
        /// charge.
        /// </summary>
        public class Zalog
        {
            /// <summary>
            /// The constructor does nothing because every member of the class is static.
            /// </summary>
            public Zalog()
            { }
            public static string Zalog_Use = "";
            public static string Zalog_ZaymPts_Enable = "";
            public static string Zalog_LegalPeriodCountDays = "";
            public static string Zalog_Title_Zalog = "";
            public static string PDP_required_Zalog = "";
            public static string PDP_disabled_Zalog = "";
            public static string PDP_required_Zalog_Pts = "";
            public static string PDP_disabled_Zalog_Pts = "";
            public static string Zalog_Title_Zalog_Pts = "";
            /// <summary>
            /// Unlike most settings here, these two document-name defaults and
            /// Zalog_ClosedDocumentName start with non-empty text, so a check for an empty value
            /// does not treat them as unset.
            /// </summary>
            public static string Zalog_DocumentName = "-->Шаблон документа для открытия договора займа<--";
            public static string Zalog_OpenedDocsName = "-->Документы при открытии (через запятую)<--";
            public static string Zalog_OpenedDocsName_Custom1 = "";
            public static string Zalog_OpenedDocsName_Custom2 = "";
            public static string Zalog_OpenedDocsName_Custom3 = "";
            public static string Zalog_OpenedDocsName_Custom4 = "";
            public static string Zalog_OpenedDocsName_Custom5 = "";
            public static string Zalog_OpenedDocsName_Custom6 = "";
            public static string Zalog_OpenedDocsName_Custom7 = "";
            public static string Zalog_OpenedDocsName_Custom8 = "";
            public static string Zalog_ClosedDocsName_Custom1 = "";
            public static string Zalog_ClosedDocsName_Custom2 = "";
            public static string Zalog_ClosedDocsName_Custom3 = "";
            public static string Zalog_ClosedDocsName_Custom4 = "";
            public static string Zalog_ClosedDocsName_Custom5 = "";
            public static string Zalog_ClosedDocsName_Custom6 = "";
            public static string Zalog_ClosedDocsName_Custom7 = "";
            public static string Zalog_ClosedDocsName_Custom8 = "";
            public static string Zalog_ProlongationDocumentName = "";
            public static string Zalog_ClosedDocumentName = "--> Шаблон документа для закрытия <--";
            public static string Zalog_UseMicroZaimScheme = ""; // - использовать схему микрокредитования залогов
            public static string Zalog_ProlongationType = ""; // - тип продления (0 - описание, 1 - квитанция)
            public static string Zalog_NewDogProlongationStartedDateType = ""; // - дата создания договора при продлении
            public static string Zalog_NewDogProlongationStartedDateType_After = ""; // - дата создания договора при продлении договора, который был создан в результате продления
            public static string Zalog_ClosedDogovorDocuments = ""; // - мультидокументность для документов закрытия основного договора
            
            public static string Zalog_UseDayPercent = ""; // - использовать посуточный метод расчета процентной ставки
            public static string Zalog_DayPercentAutoCalc = ""; // - расчитывать посуточный метод расчета процентной ставки автоматически
            public static string Zalog_DayPercentAutoCalcAccuracy = ""; // - точность автоматического расчета посуточного метода расчета процентной ставки
            public static string Zalog_UsePreferentialPeriod = ""; // - использовать льготный период
            public static string Zalog_PreferentialPeriodDayPercent = ""; // - процентная ставка льготного периода
            public static string Zalog_AutoCalcPercentInPreferentialPeriod = ""; // - автоматически начислять проценты за льготный период
            public static string Zalog_AutoCalcPercentInPreferentialPeriodType = ""; // - правило округления расчета процентов за льготный период
            public static string Zalog_DontCalcPercentInPreferentialPeriodOnWeeknd = ""; // - не начислять проценты за выходные дни в рамках льготного периода
            public static string Zalog_MinDogovorPay = ""; // - добавлять минимальную сумму на процентную ставку в документ
            public static string Zalog_MinDogovorPayType = ""; // - правило округления для минимальной суммы на процентную ставку
            public static string Zalog_UseStrongZaymPeriod = ""; // - использовать строгий счет дней при закрытии (договор не может быть закрыт раньше, чем заканчивается период на один день)
            public static string Zalog_OneDayPlus = ""; // - добавлять один лишний день
            public static string Zalog_ProlongationPay = ""; // - сумма комиссии за продление договора
            public static string Zalog_ProlongationPayType = ""; // - правило округления для суммы комиссии за продление договора
            public static string Zalog_AppendFixedPayAtOverdueOperation = ""; // - использовать фиксированную сумму при начислении пени при закрытии с просрочкой
            public static string Zalog_AppendFixedPayAtOverdueOperationType = ""; // - сумма фиксированного начисления пени при закрытии с просрочкой
            public static string Zalog_AppendPayWithOverdueCloused = ""; // - взимать полный процент при закрытии с просрочкой
            public static string Zalog_PreferentialPeriodBeginDayNumber = ""; // - номер дня, с которого предоставляется льготный период
        }

        /// <summary>
        /// Cash-order basis texts. Each purpose has a pair of fields, and the close text can carry
        /// two values joined by a vertical bar.
        /// </summary>
        public class KO1
        {
            public static string KO1ZaimProlongationOsn = "";
            public static string KO1ZaimProlongationOsn2 = "";
            public static string KO1SaleOsn = "";
            public static string KO1SaleOsn2 = "";
            public static string KO1AddServicesOsn = "";
            public static string KO1AddServicesOsn2 = "";
            public static string KO1ZaimCloseOsn = "";
            public static string KO1ZaimCloseOsn2 = "";

            /// <summary>
            /// Returns the part of KO1ZaimCloseOsn before the bar. For example, "principal|penalty"
            /// gives "principal".
            /// </summary>
            public static string KO1ZaimCloseOsnForZaymSumm
            {
                get
                {
                    string ret = "";
                    if (!string.IsNullOrEmpty(KO1ZaimCloseOsn))
                    {
                        // RemoveEmptyEntries drops blank segments, so "|x" yields a single part
                        // and fails the two-part check below.
                        string[] ss = KO1ZaimCloseOsn.Split(new[]{ '|' }, StringSplitOptions.RemoveEmptyEntries);
                        // Only exactly two parts count. A value with no bar, or with three parts
                        // such as "a|b|c", gives an empty result.
                        if (ss.Length == 2)
                        { ret = ss[0]; }
                    }
                    return ret;
                }
            }

            /// <summary>
            /// Returns the part after the bar, using the same two-part rule as
            /// KO1ZaimCloseOsnForZaymSumm. For "a|b" it gives "b"; otherwise it gives an empty
            /// string.
            /// </summary>
            public static string KO1ZaimCloseOsnForZaymPeny
            {
                get
                {
                    string ret = "";
                    if (!string.IsNullOrEmpty(KO1ZaimCloseOsn))
                    {
                        string[] ss = KO1ZaimCloseOsn.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                        if (ss.Length == 2)
                        { ret = ss[1]; }
                    }
                    return ret;
                }
            }
        }

        /// <summary>
        /// Codes and a helper for additional services that the system itself defines.
        /// </summary>
        public class AddServices
        {
            public const string Code_RegisterReestrZalogov = "settings_RegisterReestrZalogov";
            /// <summary>
            /// Prefix for service codes; a full code is this text followed by a custom suffix.
            /// </summary>
            public const string Code_OtherCustomPrefix = "settings_CustomServices_";

            /// <summary>
            /// Creates a system additional service, stores it, and on success adds it to the shared
            /// services cache under its ItemID. It returns true when no error text was set;
            /// otherwise error holds either the text from a failed Update or an exception message.
            /// </summary>
            public static bool AddSystemService(string title, string code, bool fixedBasePrice, long basePrice, AddCalculationEventTypes calculationEventType, bool calcByValue,
                string unitType, out string error)
            {
                error = "";
                var sqlConnection = new System.Data.SqlClient.SqlConnection(Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.ConnectionString);
                System.Data.SqlClient.SqlTransaction transaction = null;
                try
                {
                    // The new core item is created under the additional-services base group, and
                    // that item seeds the AddServiceInfo whose fields are filled below.
                    var serviceNew = new AddServiceInfo(CoreValues.AddCoreItem(17L, DRADELIN.Base.AddServices.Config.AddServicesBaseGroup.ID, transaction));
                    serviceNew.Title = title;
                    serviceNew.Code = code;
                    // IsSystem is always true here, whatever the caller passes.
                    serviceNew.IsSystem = true;
                    serviceNew.CalcByValue = calcByValue;
                    serviceNew.UnitType = unitType;
                    serviceNew.CalculationEventType = calculationEventType;
                    serviceNew.FixedBasePrice = fixedBasePrice;
                    serviceNew.BasePrice = basePrice;
                    // Passing null as the StringBuilder selects this Update overload. When it
                    // returns false, a generic error text is used unless an earlier step already
                    // set one.
                    if (!serviceNew.Update(transaction, (StringBuilder)null))
                    {
                        if (string.IsNullOrEmpty(error)) error = "ошибка обновления системной услуги";
                    }
                    else
                        DRADELIN.Base.AddServices.Config.AddServicesCache.Add(serviceNew.ItemID, serviceNew);
                }
                catch (Exception ex)
                {
                    // Any exception becomes the error text and the method returns false instead of
                    // rethrowing.
                    error = ex.Message;
                }
                finally
                {
                    if (transaction != null)
                    {
                        // The transaction outcome follows the error text: commit when it is empty,
                        // roll back when it is not.
                        if (string.IsNullOrEmpty(error))
                            transaction.Commit();
                        else
                            transaction.Rollback();
                    }
                    // The connection is closed in finally, so it is released on success and on
                    // exception alike.
                    if (sqlConnection.State != System.Data.ConnectionState.Closed) sqlConnection.Close();
                }
                return string.IsNullOrEmpty(error);
            }
        }

        public partial class PercentConfig
        {
            /// <summary>
            /// Root of the percent tree, keyed by document type (the pack alias). Init replaces it;
            /// the getters below only read it.
            /// </summary>
            public static Dictionary<string, DocumentTypeGroup> Percents = new Dictionary<string, DocumentTypeGroup>();

            /// <summary>
            /// Finds the rate row for a contract sum. If daysCount has no exact group, it falls
            /// back to a smaller day count. Within the chosen group it returns the last item whose
            /// Summ does not exceed dogovorSumm, or null when nothing matches.
            /// </summary>
            public static PercentItem GetPercentItem(int dogovorSumm, string documentType, long filialId, CarType carType, int daysCount)
            {
                PercentItem percentItem = null;
                // Each level of the tree is checked before it is indexed, so an unknown document
                // type, filial or car type gives null instead of a KeyNotFoundException.
                if (Percents.ContainsKey(documentType) &&
                    Percents[documentType].FilialsData.ContainsKey(filialId) &&
                    Percents[documentType].FilialsData[filialId].PercentValues.ContainsKey(carType))
                {
                    if (!Percents[documentType].FilialsData[filialId].PercentValues[carType].DaysGroups.ContainsKey(daysCount))
                    {
                        // Despite its name, min ends up as the last key, in enumeration order,
                        // that is below daysCount. With keys 7, 14, 30 and daysCount 20 it becomes
                        // 7 and then 14, and 30 is skipped. If daysCount is below every key, it
                        // stays unchanged and no group matches.
                        int min = int.MaxValue;
                        foreach (int key in Percents[documentType].FilialsData[filialId].PercentValues[carType].DaysGroups.Keys)
                        {
                            if (daysCount > key) min = key;
                        }
                        if (min < int.MaxValue) daysCount = min;
                    }

                    // Checked again because the fallback may have found no smaller key.
                    if (Percents[documentType].FilialsData[filialId].PercentValues[carType].DaysGroups.ContainsKey(daysCount))
                    {
                        foreach (PercentItem item in Percents[documentType].FilialsData[filialId].PercentValues[carType].DaysGroups[daysCount].Items)
                        {
                            // The walk stops at the first item above the sum, which relies on
                            // Items being in ascending Summ order. With the default sums 0,
                            // 100000, 300000 and so on, a sum of 250000 picks the item with Summ
                            // 100000.
                            if (item.Summ > dogovorSumm) break;
                            else percentItem = item;
                        }
                    }
                }
                return percentItem;
            }

            /// <summary>
            /// Returns the Summ of the item with the given Index in an exact day-count group.
            /// Unlike GetPercentItem there is no fallback, and any missing key or index gives 0.
            /// </summary>
            public static int GetSumm(string documentType, long filialId, CarType carType, int daysCount, int index)
            {
                int summ = 0;
                if (Percents.ContainsKey(documentType) &&
                    Percents[documentType].FilialsData.ContainsKey(filialId) &&
                    Percents[documentType].FilialsData[filialId].PercentValues.ContainsKey(carType) &&
                    Percents[documentType].FilialsData[filialId].PercentValues[carType].DaysGroups.ContainsKey(daysCount))
                {
                    foreach (PercentItem _pi in Percents[documentType].FilialsData[filialId].PercentValues[carType].DaysGroups[daysCount].Items)
                    {
                        if (_pi.Index == index)
                        {
                            summ = _pi.Summ;
                            break;
                        }
                    }
                }
                return summ;
            }

            /// <summary>
            /// Lists, for each day group of the car type, the day count as First and the matching
            /// PercentItem as Second. It uses the same last-not-above-sum rule as GetPercentItem,
            /// and Third stays unset.
            /// </summary>
            public static List<System.Web.UI.Triplet> GetPercentForSumm(string documentType, long filialId, CarType carType, long summ)
            {
                List<System.Web.UI.Triplet> result = new List<System.Web.UI.Triplet>();
                if (Percents.ContainsKey(documentType) &&
                    Percents[documentType].FilialsData.ContainsKey(filialId) &&
                    Percents[documentType].FilialsData[filialId].PercentValues.ContainsKey(carType))
                {
                    // Entries come out in the DaysGroups dictionary's enumeration order.
                    foreach (DaysGroup value in Percents[documentType].FilialsData[filialId].PercentValues[carType].DaysGroups.Values)
                    {
                        System.Web.UI.Triplet t = new System.Web.UI.Triplet();
                        t.First = value.DaysCount;

                        PercentItem percentItem = null;
                        foreach (PercentItem item in value.Items)
                        {
                            if (item.Summ > summ) break;
                            else percentItem = item;
                        }
                        // A group whose first item already exceeds the sum yields no match and is
                        // left out of the list. A group whose first Summ is 0 always matches a
                        // non-negative sum.
                        if (percentItem != null)
                        {
                            t.Second = percentItem;
                            result.Add(t);
                        }
                    }
                }
                return result;
            }

            /// <summary>
            /// Returns MinPayType for the item at Index in an exact day-count group, or 0 when the
            /// item is absent. Note that 0 is also what MinPayType itself returns when the value is
            /// missing or cannot be parsed.
            /// </summary>
            public static int GetMinPayType(string documentType, long filialId, CarType carType, int daysCount, int index)
            {
                int minPayType = 0;
                if (Percents.ContainsKey(documentType) &&
                    Percents[documentType].FilialsData.ContainsKey(filialId) &&
                    Percents[documentType].FilialsData[filialId].PercentValues.ContainsKey(carType) &&
                    Percents[documentType].FilialsData[filialId].PercentValues[carType].DaysGroups.ContainsKey(daysCount))
                {
                    foreach (PercentItem _pi in Percents[documentType].FilialsData[filialId].PercentValues[carType].DaysGroups[daysCount].Items)
                    {
                        if (_pi.Index == index)
                        {
                            minPayType = _pi.MinPayType;
                            break;
                        }
                    }
                }
                return minPayType;
            }

            /// <summary>
            /// Same lookup as GetMinPayType, but it returns MinPayValue, falling back to 0.
            /// </summary>
            public static double GetMinPayValue(string documentType, long filialId, CarType carType, int daysCount, int index)
            {
                double minPayValue = 0;
                if (Percents.ContainsKey(documentType) &&
                    Percents[documentType].FilialsData.ContainsKey(filialId) &&
                    Percents[documentType].FilialsData[filialId].PercentValues.ContainsKey(carType) &&
                    Percents[documentType].FilialsData[filialId].PercentValues[carType].DaysGroups.ContainsKey(daysCount))
                {
                    foreach (PercentItem _pi in Percents[documentType].FilialsData[filialId].PercentValues[carType].DaysGroups[daysCount].Items)
                    {
                        if (_pi.Index == index)
                        {
                            minPayValue = _pi.MinPayValue;
                            break;
                        }
                    }
                }
                return minPayValue;
            }

            /// <summary>
            /// Same lookup, but it returns the item's DayPercent, or 0 when there is no matching
            /// item.
            /// </summary>
            public static double GetDayPercent(string documentType, long filialId, CarType carType, int daysCount, int index)
            {
                double value = 0;
                if (Percents.ContainsKey(documentType) &&
                    Percents[documentType].FilialsData.ContainsKey(filialId) &&
                    Percents[documentType].FilialsData[filialId].PercentValues.ContainsKey(carType) &&
                    Percents[documentType].FilialsData[filialId].PercentValues[carType].DaysGroups.ContainsKey(daysCount))
                {
                    foreach (PercentItem _pi in Percents[documentType].FilialsData[filialId].PercentValues[carType].DaysGroups[daysCount].Items)
                    {
                        if (_pi.Index == index)
                        {
                            value = _pi.DayPercent;
                            break;
                        }
                    }
                }
                return value;
            }

            /// <summary>
            /// Same lookup, but it returns the item's IntervalPercent, or 0 when there is no
            /// matching item.
            /// </summary>
            public static double GetIntervalPercent(string documentType, long filialId, CarType carType, int daysCount, int index)
            {
                double value = 0;
                if (Percents.ContainsKey(documentType) &&
                    Percents[documentType].FilialsData.ContainsKey(filialId) &&
                    Percents[documentType].FilialsData[filialId].PercentValues.ContainsKey(carType) &&
                    Percents[documentType].FilialsData[filialId].PercentValues[carType].DaysGroups.ContainsKey(daysCount))
                {
                    foreach (PercentItem _pi in Percents[documentType].FilialsData[filialId].PercentValues[carType].DaysGroups[daysCount].Items)
                    {
                        if (_pi.Index == index)
                        {
                            value = _pi.IntervalPercent;
                            break;
                        }
                    }
                }
                return value;
            }

            /// <summary>
            /// Loads the percent tables. It returns false if the SQL batch fails or if no filials
            /// are buffered; otherwise it returns true.
            /// </summary>
            public static bool Init()
            {
                // When percent calculation is switched off, Init reports success without touching
                // Percents or the caches.
                if (Config.MoneySettings.DisablePercentCalc == "1")
                    return true;

                bool result = true;
                // The batch must run first so that the items and groups loaded below already carry
                // the dkpo+ alias prefix. If the batch fails, nothing is loaded.
                if (FixMultyDocumentPercents())
                {
                    // The caches are rebuilt before any DocumentTypeGroup is built, because
                    // PercentItem.InitPercentsByDayCount looks up _cachedItems by alias and throws
                    // while that field is still null.
                    _cachedItems = new Dictionary<string, Tortalor.Aquilon2.Core.Item>();
                    var query = new Tortalor.Aquilon2.Core.Query(Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.DefaultLanguage, 17);
                    System.Collections.Generic.Dictionary<long, Tortalor.Aquilon2.Core.Item> items = query.QueryItems();
                    // When two items share an alias, the first one enumerated is kept and the
                    // later ones are ignored.
                    foreach (Tortalor.Aquilon2.Core.Item item in items.Values)
                        if (!_cachedItems.ContainsKey(item.Alias))
                            _cachedItems.Add(item.Alias, item);

                    _cachedGroups = new Dictionary<string, Tortalor.Aquilon2.Core.Group>();
                    System.Collections.Generic.Dictionary<long, Tortalor.Aquilon2.Core.Group> groups = query.QueryGroups();
                    // Groups follow the same first-alias-wins rule as the items.
                    foreach (Tortalor.Aquilon2.Core.Group gr in groups.Values)
                        if (!_cachedGroups.ContainsKey(gr.Alias))
                            _cachedGroups.Add(gr.Alias, gr);

                    Percents = new Dictionary<string, DocumentTypeGroup>();
                    // With no filials buffered, Percents stays empty and the result becomes false.
                    // The dkpo merge below then finds nothing to merge.
                    if (DRADELIN.Base.Filials.Config.FilialsBuffer.Count > 0)
                    {
                        foreach (DocumentsPack pack in DocumentUtils.GetAviablePacks(DogovorFamily.Loan))
                        {
                            var dtg = new DocumentTypeGroup(pack.Alias);
                            // Packs whose DocumentTypeCoreGroup could not be resolved are left out
                            // of Percents.
                            if (dtg.DocumentTypeCoreGroup != null)
                            Percents.Add(pack.Alias, dtg);
                        }
                    }
                    else
                        result = false;

                    // The dkpo group serves as the template: every other group with Added set
                    // takes its values through MergeValues. Nothing is copied when no dkpo group
                    // exists.
                    var zaimDtg = Percents.Values.Where(x => x.DocumentType == "dkpo").FirstOrDefault();
                    if (zaimDtg != null)
                    {
                        foreach (DocumentTypeGroup dtg in Percents.Values)
                            if (dtg.Added && dtg.DocumentType != "dkpo")
                                dtg.MergeValues(zaimDtg);
                    }
                }
                else
                    result = false;
                return result;
            }

            /// <summary>
            /// Alias-keyed caches filled by Init and read when PercentItems are created. Both stay
            /// null until Init gets past the SQL batch.
            /// </summary>
            protected static Dictionary<string, Tortalor.Aquilon2.Core.Item> _cachedItems = null;
            protected static Dictionary<string, Tortalor.Aquilon2.Core.Group> _cachedGroups = null;
            
            /// <summary>
            /// Runs a T-SQL batch in one transaction. The batch works only when no root group with
            /// alias dkpo_precents exists. It then creates that root and walks every root group
            /// whose alias matches percentBaseGroup_%, along with its car-type children and their
            /// day children. It adds the dkpo+ prefix to items and groups, then moves each filial
            /// group under the new root. Returns true only after a successful commit.
            /// </summary>
            protected static bool FixMultyDocumentPercents()
            {
                bool result = false;
                using (var sqlConnection = new System.Data.SqlClient.SqlConnection(Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.ConnectionString))
                {
                    System.Data.SqlClient.SqlTransaction transaction = null;
                    try
                    {
                        sqlConnection.Open();
                        transaction = sqlConnection.BeginTransaction();

                        // Each alias update skips values that already begin with dkpo+, so the
                        // batch never doubles the prefix. An item alias X becomes dkpo+X, the form
                        // PercentItem.Alias builds when DocumentType is dkpo. The bare select
                        // statements inside the cursors return result sets that ExecuteNonQuery
                        // discards.
                        string query = @"
                            declare @prefix varchar(5)
                            set @prefix = 'dkpo+'

                            declare @id bigint
                            select @id = id from Groups_17 where Alias = 'dkpo_precents' and ParentId = 0
                            if ISNULL(@id, 1) = 1
                            begin
                              INSERT INTO [dbo].[Groups_17]([CatalogId],[ParentId],[IsPublic],[Status],[CreationDate],[LastChangeAuthorId]
                                       ,[IsSystem],[ReadOnly],[LastModification],[OwnerId],[SortIndex],[Alias],[Description_1],[Title_1]
                                       ,[MetaDescription_1],[MetaKeywords_1],[MetaTitle_1],[Property_1_2],[Property_1_3])
                                 VALUES
                                       (17, 0, 1, 1, GETDATE(),1, 0,0,GETDATE(), 1, 1, 'dkpo_precents', '', 'dkpo_precents', '', '', '', '', '')

	                            set @id = @@IDENTITY
	
  		   
                              declare @filialId bigint
                              declare filial_cursor cursor for select id from groups_17 where alias like 'percentBaseGroup_%' and ParentId = 0
                              open filial_cursor
                              fetch next from filial_cursor into @filialId
                              while @@FETCH_STATUS = 0
                              begin
                                 select @filialId

	                             declare @cartypeId bigint
	                             declare cartype_cursor cursor for select id from groups_17 where ParentId = @filialId
	                             open cartype_cursor
	                             fetch next from cartype_cursor into @cartypeId
	                             while @@FETCH_STATUS = 0
                                 begin
                                   select @cartypeId

	                               declare @daygroupId bigint
	                               declare day_cursor cursor for select id from groups_17 where ParentId = @cartypeId
	                               open day_cursor

	                               fetch next from day_cursor into @daygroupId
	                               while @@FETCH_STATUS = 0
	                               begin
	                                 select @daygroupId

		                             update items_17 set Alias = @prefix + Alias where GroupId = @daygroupId and Alias not like @prefix + '%'
		                             update groups_17 set Alias = @prefix + Alias where Id = @daygroupId and Alias not like @prefix + '%'

		                             fetch next from day_cursor into @daygroupId
	                               end
	                               close day_cursor
	                               deallocate day_cursor

	                               update groups_17 set Alias = @prefix + Alias where Id = @cartypeId and Alias not like @prefix + '%'

	                               fetch next from cartype_cursor into @cartypeId
                                 end      

	                             close cartype_cursor
	                             deallocate cartype_cursor

	                             update groups_17 set Alias = @prefix + Alias, ParentId = @id where Id = @filialId and Alias not like @prefix + '%'

	                             fetch next from filial_cursor into @filialId
                              end
                              close filial_cursor
                              deallocate filial_cursor
  
                            end
                            ";

                        var sqlComm = new System.Data.SqlClient.SqlCommand(query, sqlConnection);
                        sqlComm.Transaction = transaction;
                        // The command runs on the open transaction; SqlClient rejects a command on
                        // a connection with a pending transaction unless the command is enlisted
                        // in that transaction.
                        sqlComm.ExecuteNonQuery();

                        transaction.Commit();
                        // Clearing the variable after commit keeps the catch block from trying to
                        // roll back a transaction that was already committed.
                        transaction = null;
                        result = true;
                    }
                    catch
                    {
                        // The error is swallowed, and a failure in the rollback is swallowed too.
                        // The caller only sees false.
                        try
                        {
                            if (transaction != null) transaction.Rollback();
                        }
                        catch { }
                    }
                }

                return result;
            }

            /// <summary>
            /// One threshold row in a day group. The data lives in a core item whose Description is
            /// the threshold sum and whose MetaDescription is "day:interval:minValue:minType", for
            /// example "1.5:12:200:1".
            /// </summary>
            public class PercentItem
            {
                public Tortalor.Aquilon2.Core.Item PercentCoreItem = null;
                /// <summary>
                /// Position in the group's list, from 0 to 5 when created by DaysGroup. It also
                /// selects the default sum when a new core item has to be created.
                /// </summary>
                public int Index = -1;
                public long FilialId;
                public CarType CarType;
                public int DaysCount;
                public string DocumentType = "";

                /// <summary>
                /// The fields that feed Alias are set before InitPercentsByDayCount runs. Reversing
                /// that order would make the cache lookup and the new item use an alias built from
                /// empty or default fields.
                /// </summary>
                public PercentItem(DaysGroup daysGroup, int index, long filialId)
                {
                    this.CarType = daysGroup.ParentGroup.CarType;
                    this.DaysCount = daysGroup.DaysCount;
                    this.DocumentType = daysGroup.DocumentType;
                    this.FilialId = filialId;

                    this.Index = index;
                    this.PercentCoreItem = InitPercentsByDayCount(daysGroup.DaysCoreGroup);
                }

                /// <summary>
                /// Applies DayPercent to a sum. For example, 10000 at 1.5 gives 150. Math.Round
                /// rounds halves to even, so 25 at 10 gives 2.5, which becomes 2.
                /// </summary>
                public long GetDaySumm(long summ)
                {
                    return Convert.ToInt64(Math.Round(summ * this.DayPercent / 100));
                }

                /// <summary>
                /// Same as GetDaySumm, but it uses IntervalPercent. For example, 20000 at 12 gives
                /// 2400.
                /// </summary>
                public long GetIntervalSumm(long summ)
                {
                    return Convert.ToInt64(Math.Round(summ * this.IntervalPercent / 100));
                }

                public string Alias
                {
                    // Builds an alias such as "dkpo+percent_5_1_30_2" for document type dkpo,
                    // filial 5, car type 1, 30 days and index 2. The cached-item lookup depends on
                    // this exact format.
                    get { return this.DocumentType + "+percent_" + this.FilialId.ToString() + "_" + ((int)this.CarType).ToString() + "_" + this.DaysCount.ToString() + "_" + this.Index.ToString(); }
                }
                /// <summary>
                /// Returns the cached core item for this alias, or creates and inserts a new one in
                /// the day group. If the group is null it returns a blank unsaved Item rather than
                /// null, so Summ and the percent getters fall back to 0.
                /// </summary>
                protected Tortalor.Aquilon2.Core.Item InitPercentsByDayCount(Tortalor.Aquilon2.Core.Group dayCountGroup)
                {
                    Tortalor.Aquilon2.Core.Item item = new Tortalor.Aquilon2.Core.Item();
                    if (dayCountGroup != null)
                    {
                        item = (PercentConfig._cachedItems.ContainsKey(this.Alias) ? PercentConfig._cachedItems[this.Alias] : null);
                        if (item == null)
                        {
                            // A new item gets the index as its title and a default threshold in
                            // Description; MetaDescription is left unset, so its percents read as
                            // 0 until Update writes them.
                            item = new Tortalor.Aquilon2.Core.Item(Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.DefaultLanguage, 17);
                            item.Title = this.Index.ToString();
                            item.Alias = this.Alias;
                            item.GroupId = dayCountGroup.ID;

                            int summ = 0;
                            // The defaults rise with the index: 0, 100000, 300000, 500000, 1000000
                            // and 1500000 for indices 0 to 5. Any other index gets 0.
                            switch (this.Index)
                            {
                                case 0: summ = 0; break;
                                case 1: summ = 100000; break;
                                case 2: summ = 300000; break;
                                case 3: summ = 500000; break;
                                case 4: summ = 1000000; break;
                                case 5: summ = 1500000; break;
                            }
                            item.Description = summ.ToString();

                            // The item is reloaded in full only when the insert returns an
                            // identity. Otherwise the unsaved in-memory item is returned.
                            if (item.InsertIdentity() != null)
                                item.Select(Tortalor.Aquilon2.Core.LoadingType.Full);
                        }
                    }
                    return item;
                }

                /// <summary>
                /// Threshold sum read from Description. An empty value, a missing item or
                /// non-numeric text gives 0.
                /// </summary>
                public int Summ
                {
                    get
                    {
                        int _summ = 0;
                        if (this.PercentCoreItem != null &&
                            !string.IsNullOrEmpty(this.PercentCoreItem.Description))
                            int.TryParse(this.PercentCoreItem.Description, out _summ);
                        return _summ;
                    }
                }

                /// <summary>
                /// Reads the first colon-separated field, but only when at least two fields exist.
                /// A lone "1.5" therefore gives 0, and a parse failure also gives 0.
                /// </summary>
                public double DayPercent
                {
                    get
                    {
                        double _ret = 0;
                        if (this.PercentCoreItem != null &&
                            !string.IsNullOrEmpty(this.PercentCoreItem.MetaDescription))
                        {
                            // RemoveEmptyEntries drops blank fields. Update always writes all four
                            // fields, so text stored by Update splits into four parts.
                            string[] parts = this.PercentCoreItem.MetaDescription.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                            if (parts.Length >= 2)
                            {
                                try
                                {
                                    _ret = CommonTools.GetDouble(parts[0]);
                                }
                                catch
                                {
                                    _ret = 0;
                                }
                            }
                        }
                        return _ret;
                    }
                }

                /// <summary>
                /// Reads the second colon-separated field; it also needs at least two parts and
                /// returns 0 otherwise or when parsing fails.
                /// </summary>
                public double IntervalPercent
                {
                    get
                    {
                        double _ret = 0;
                        if (this.PercentCoreItem != null &&
                            !string.IsNullOrEmpty(this.PercentCoreItem.MetaDescription))
                        {
                            string[] parts = this.PercentCoreItem.MetaDescription.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                            if (parts.Length >= 2)
                            {
                                try
                                {
                                    _ret = CommonTools.GetDouble(parts[1]);
                                }
                                catch
                                {
                                    _ret = 0;
                                }
                            }
                        }
                        return _ret;
                    }
                }

                /// <summary>
                /// Reads the third field, and it needs at least three parts. For "1.5:12:200:1"
                /// this gives 200.
                /// </summary>
                public double MinPayValue
                {
                    get
                    {
                        double _ret = 0;
                        if (this.PercentCoreItem != null &&
                            !string.IsNullOrEmpty(this.PercentCoreItem.MetaDescription))
                        {
                            string[] parts = this.PercentCoreItem.MetaDescription.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                            if (parts.Length >= 3)
                            {
                                try
                                {
                                    _ret = CommonTools.GetDouble(parts[2]);
                                }
                                catch
                                {
                                    _ret = 0;
                                }
                            }
                        }
                        return _ret;
                    }
                }
                /// <summary>
                /// Reads the fourth field as an integer after trimming. Fewer than four parts, or
                /// text that is not an integer, gives 0.
                /// </summary>
                public int MinPayType
                {
                    get
                    {
                        int _ret = 0;
                        if (this.PercentCoreItem != null &&
                            !string.IsNullOrEmpty(this.PercentCoreItem.MetaDescription))
                        {
                            string[] parts = this.PercentCoreItem.MetaDescription.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                            if (parts.Length >= 4)
                            {
                                try
                                {
                                    _ret = Convert.ToInt32(parts[3].Trim());
                                }
                                catch
                                {
                                    _ret = 0;
                                }
                            }
                        }
                        return _ret;
                    }
                }

                /// <summary>
                /// Writes all five values into the core item and saves it, returning the save
                /// result. It returns false without saving when no core item is attached.
                /// </summary>
                public bool Update(int summ, double dayPercent, double intPercent, double minPayValue, int minPayType)
                {
                    bool result = false;
                    if (this.PercentCoreItem != null)
                    {
                        this.PercentCoreItem.Description = summ.ToString();
                        // Doubles are formatted with the current culture and then any comma
                        // becomes a dot, so 1,5 is stored as 1.5 in the colon-separated text.
                        this.PercentCoreItem.MetaDescription = dayPercent.ToString().Replace(",", ".") + ":" + intPercent.ToString().Replace(",", ".") + ":" + minPayValue.ToString().Replace(",", ".") + ":" + minPayType.ToString();
                        result = this.PercentCoreItem.Update();
                    }
                    return result;
                }
                /// <summary>
                /// Copies every value from another row, read through that row's getters, so
                /// template fields that are missing or unparsable arrive as 0.
                /// </summary>
                public bool MergeValues(PercentItem templateItem)
                {
                    return Update(templateItem.Summ, templateItem.DayPercent, templateItem.IntervalPercent, templateItem.MinPayValue, templateItem.MinPayType);
                }
            }

            public partial class DaysGroup
            {
                public int DayCount;
                /// <summary>
                /// Builds one day-count group and always fills it with six PercentItems, indices 0
                /// to 5. Each item finds or creates its core item, so constructing a group can
                /// insert rows.
                /// </summary>
                public DaysGroup(CarTypeGroup carTypeGroup, int daysCount, long filialId)
                {
                    // The field initializers below run before this body, so these assignments win
                    // over the "" and 0 defaults.
                    this.CarType = carTypeGroup.CarType;
                    this.DocumentType = carTypeGroup.DocumentType;
                    this.FilialId = filialId;

                    ParentGroup = carTypeGroup;
                    DaysCount = daysCount;
                    // ParentGroup and DaysCount are set first because the day group is resolved
                    // from the parent's car-type item and the day count.
                    DaysCoreGroup = InitGroupByDayCount(this.ParentGroup.CarTypeGroupItem);
                    Items = new List<PercentItem>();
                    // The six indices match the six default thresholds in InitPercentsByDayCount.
                    // Items keeps index order, which puts the default sums in ascending order, as
                    // the GetPercentItem walk needs.
                    for (int i = 0; i <= 5; i++)
                    {
                        PercentItem perentItem = new PercentItem(this, i, this.FilialId);
                        Items.Add(perentItem);
                    }
                }
                /// <summary>
                /// Core group for this day count. It may be null, in which case each item falls
                /// back to a blank unsaved Item.
                /// </summary>
                public Tortalor.Aquilon2.Core.Group DaysCoreGroup;
                /// <summary>
                /// Threshold rows in index order. The lookups above rely on Summ rising along this
                /// list.
                /// </summary>
                public List<PercentItem> Items;
                public int DaysCount = 0;
                public CarTypeGroup ParentGroup;
                public long FilialId = 0;
                public CarType CarType;
                public string DocumentType = "";
            }
        }
    }
}
