/*
 * Loads, queries and stores the prolongation history of a contract, kept as XML in one property of
 * the contract's DBItem. Init parses the prolongations root into PList, drops entries that fail to
 * parse, and links neighbours through PrevItem and NextItem. It also records the non-ban entry
 * with the latest end date as LastProlongation. The lookups scan PList forward or through
 * ReverseList and mostly skip ban entries, while GetPenySumm and GetDiscountSumm sum the trailing
 * bans. AddNew appends in memory; SetXml copies the serialized list back into the property, and
 * Update does the same and saves the contract in a transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using OBBELOR.Libs;
using Tortalor.Aquilon2.Core;
using static Tortalor.Aquilon2.Core.Utils;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Utils;
using Exception = System.Exception;


// ReSharper disable once CheckNamespace
namespace RennoLio
{
    public partial class Dogovor
    {
        public class Prolongations
        {
            /// <summary>
            /// List order is the stored XML order and defines the Prev/Next chain; entries are not
            /// re-sorted by date.
            /// </summary>
            public List<ProlongationInfo> PList = new List<ProlongationInfo>();

            /// <summary>
            /// Highest ProlongationToDate among the non-ban entries seen by TrackLast; it starts at
            /// the system minimum date, so any later-dated non-ban entry replaces it.
            /// </summary>
            protected DateTime _lastToDate = OBBELOR.Libs.DateTime2.MinSystemDate;
            /// <summary>
            /// Проверка возможности отказаться от оплаты пролонгации
            /// и вернуть её назад (отменить оплату пролонгации)
            /// </summary>
            /// <param name="prolong"></param>
            /// <returns></returns>
            public bool CanBeChangedProlongation(ProlongationInfo prolong)
            {
                bool result = false;

                // A change is allowed only for a ban entry that ProlongationPayd does not report
                // as paid, and only while the contract's CASH_STATUS flag is false.
                if (prolong.IsBan
                    && !ProlongationPayd(prolong)
                    && !((BooleanProperty)_di.DBItem.Properties[DogovorFields.CASH_STATUS]).TypedValue)
                {
                    result = true;
                }

                return result;
            }

            /// <summary>
            /// Проверяет, если перед этой пролонгацией есть еще пролонгации
            /// на дату бана
            /// </summary>
            /// <param name="pi"></param>
            /// <returns></returns>
            protected bool ContainsNextProlongations(ProlongationInfo pi)
            {
                bool result = false;

                // Walks forward from pi over ban entries only and returns true as soon as a
                // non-ban entry follows. Started at the first of ban, ban, prolongation the result
                // is true; for two bans at the end of the list it is false. The entry passed in is
                // not itself examined.
                if (pi != null)
                {
                    if (pi.NextItem != null)
                    {
                        if (!pi.NextItem.IsBan)
                        {
                            result = true;
                        }
                        else
                        {
                            result = ContainsNextProlongations(pi.NextItem);
                        }
                    }
                }
                return result;
            }

            /// <summary>
            /// Проверка на что пролонгация оплачена
            /// </summary>
            /// <param name="prolong"></param>
            /// <returns></returns>
            public bool ProlongationPayd(ProlongationInfo prolong)
            {
                bool result = false;

                // The entry is located with Equals, so it matches on dates, user, original sum and
                // action date rather than by reference. Only the first match in PList is checked,
                // and no match returns false.
                foreach (ProlongationInfo pi in PList)
                {
                    if (pi.Equals(prolong))
                    {
                        // The result depends on the contract state: Registered, NotWork,
                        // Realisation and Free count every entry as paid, NotCameBack counts none,
                        // and any state not listed returns false.
                        switch (_di.State)
                        {
                            //Вообще не оплачен договор
                            case DogovorState.Registered:
                            case DogovorState.NotWork:
                            case DogovorState.Realisation:
                            case DogovorState.Free:
                                result = true;
                                break;
                            case DogovorState.NotCameBack:
                                result = false;
                                break; //Не оплачен, надо оплатить 
                            case DogovorState.NotCameBackBanned:
                            case DogovorState.Extended:
                                // A ban counts as paid only when a non-ban entry follows it,
                                // through any number of bans, and CASH_STATUS is false.
                                if (pi.IsBan)
                                {
                                    if (ContainsNextProlongations(pi) &&
                                        !(((BooleanProperty)_di.DBItem.Properties[DogovorFields.CASH_STATUS]).TypedValue))
                                    {
                                        result = true;
                                    }
                                }
                                else
                                {
                                    // A non-ban entry with any successor counts as paid; the last
                                    // entry counts as paid only while CASH_STATUS is false.
                                    if (pi.NextItem != null)
                                    {
                                        result = true;
                                    }
                                    else
                                    {
                                        if (!((BooleanProperty)_di.DBItem.Properties[DogovorFields.CASH_STATUS]).TypedValue)
                                        {
                                            result = true;
                                        }
                                    }
                                }
                                break;
                        }

                        break;
                    }
                }

                return result;
            }

            protected DogovorInfo _di = null;
            protected long _propertyId = -1;
            /// <summary>
            /// Exceptions from Init, including those from reading the property or parsing its XML,
            /// are caught, so a caller can get an object with an empty PList and no
            /// LastProlongation.
            /// </summary>
            public Prolongations(DogovorInfo di, long propertyId)
            {
                try
                {
                    _propertyId = propertyId;
                    _di = di;
                    Init();
                }
                catch
                {
                }
            }

            /// <summary>
            /// When the alias is not among the item's alias properties, _propertyId stays -1 and
            /// Init still runs with it; exceptions are caught as in the other constructor.
            /// </summary>
            public Prolongations(DogovorInfo di, string propertyAlias)
            {
                try
                {
                    if (di.DBItem.AliasProperties.ContainsKey(propertyAlias))
                    {
                        _propertyId = di.DBItem.AliasProperties[propertyAlias].ID;
                    }
                    _di = di;
                    Init();
                }
                catch
                {
                }
            }

            /// <summary>
            /// Список в обратном порядке ( последняя -> первая)
            /// </summary>
            public List<ProlongationInfo> ReverseList
            {
                // Builds a new list on every access, so iterating it while AddNew appends to PList
                // is not disturbed, and each access costs a copy of PList.
                get
                {
                    List<ProlongationInfo> result = new List<ProlongationInfo>();

                    if (PList.Count > 0)
                    {
                        for (int i = PList.Count - 1; i >= 0; i--)
                        {
                            result.Add(PList[i]);
                        }
                    }

                    return result;
                }
            }

            /// <summary>
            /// Returns the last non-ban entry in list order whose ActionDate equals date exactly,
            /// time of day included; returns null when none matches.
            /// </summary>
            public ProlongationInfo GetProlongationByOperationDate(DateTime date)
            {
                ProlongationInfo result = null;

                foreach (ProlongationInfo pi in ReverseList)
                {
                    if (!pi.IsBan)
                    {
                        if (pi.ActionDate == date)
                        {
                            result = pi;
                            break;
                        }
                    }
                }

                return result;
            }

            /// <summary>
            /// Same backward search as by operation date, but matching the cash operation id kept
            /// in ObjectId; bans are skipped even if they carry the id.
            /// </summary>
            public ProlongationInfo GetProlongationByOperationId(long operationId)
            {
                ProlongationInfo result = null;

                foreach (ProlongationInfo pi in ReverseList)
                {
                    if (!pi.IsBan)
                    {
                        if (pi.ObjectId == operationId)
                        {
                            result = pi;
                            break;
                        }
                    }
                }

                return result;
            }

            public ProlongationInfo GetProlongationByDate(DateTime date)
            {
                ProlongationInfo result = null;

                // Any date on or after the end of LastProlongation maps to it, even far beyond
                // that end.
                if (LastProlongation != null)
                {
                    if (date >= LastProlongation.ProlongationToDate)
                    {
                        result = LastProlongation;
                    }
                }

                if (result == null)
                {
                    // Otherwise the latest non-ban entry whose period contains the date, both ends
                    // inclusive, wins. With periods from the 1st to the 10th and from the 10th to
                    // the 20th, the 10th maps to the second period. A date before every period
                    // returns null.
                    foreach (ProlongationInfo pi in ReverseList)
                    {
                        if (!pi.IsBan)
                        {
                            if (date >= pi.ProngationDate && date <= pi.ProlongationToDate)
                            {
                                result = pi;
                                break;
                            }
                        }
                    }
                }


                return result;
            }

            public ProlongationInfo GetProlongationByClosedDate(DateTime prolongationClosedDate)
            {
                ProlongationInfo result = null;
                // Unlike the other lookups this one scans forward, so with several entries ending
                // on the same date the earliest in the list is returned.
                foreach (ProlongationInfo pi in PList)
                {
                    if (!pi.IsBan)
                    {
                        if (pi.ProlongationToDate == prolongationClosedDate)
                        {
                            result = pi;
                            break;
                        }
                    }
                }
                return result;
            }

            public ProlongationInfo GetPreviousProlongation(DateTime currentProlongationClosedDate)
            {
                ProlongationInfo result = null;

                // Returns the last non-ban entry in list order that ends strictly before the given
                // date; this is the latest-dated such entry only when the list is in date order.
                foreach (ProlongationInfo pi in ReverseList)
                {
                    if (!pi.IsBan)
                    {
                        if (pi.ProlongationToDate < currentProlongationClosedDate)
                        {
                            result = pi;
                            break;
                        }
                    }
                }

                return result;
            }

            /// <summary>
            /// Штрафная сумма в пролонгации по дате
            /// </summary>
            /// <param name="prolongationClosedDate"></param>
            /// <returns></returns>
            public double GetPenySumm(DateTime prolongationClosedDate)
            {
                double result = 0;

                bool needToAdd = false;
                // Penalties are added when there is no prolongation yet or when the date falls
                // within or after the period of LastProlongation; for an earlier date the result
                // is 0.
                if (LastProlongation == null)
                {
                    needToAdd = true;
                }
                else
                {
                    if ((LastProlongation.ProngationDate <= prolongationClosedDate && prolongationClosedDate <= LastProlongation.ProlongationToDate) ||
                        prolongationClosedDate > LastProlongation.ProlongationToDate)
                    {
                        needToAdd = true;
                    }
                }

                if (needToAdd)
                {
                    // Only the run of bans at the end of the list is summed, stopping at the first
                    // non-ban entry from the end. For prolongation, ban +300, ban -100, ban +200
                    // the result is 500.
                    foreach (ProlongationInfo pi in ReverseList)
                    {
                        if (pi.IsBan)
                        {
                            if (pi.OriginalSumm > 0)
                            {
                                result += pi.OriginalSumm;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                if (result < 0)
                {
                    result = 0;
                }

                return result;
            }

            /// <summary>
            /// Сумма скидок в пролонгации по дате
            /// </summary>
            /// <param name="prolongationClosedDate"></param>
            /// <returns></returns>
            public double GetDiscountSumm(DateTime prolongationClosedDate)
            {
                double result = 0;

                bool needToAdd = false;
                if (LastProlongation == null)
                {
                    needToAdd = true;
                }
                else
                {
                    if ((LastProlongation.ProngationDate <= prolongationClosedDate && prolongationClosedDate <= LastProlongation.ProlongationToDate) ||
                        prolongationClosedDate > LastProlongation.ProlongationToDate)
                    {
                        needToAdd = true;
                    }
                }

                if (needToAdd)
                {
                    // Mirrors GetPenySumm but sums the negative ban amounts and flips the sign.
                    // For prolongation, ban +300, ban -100, ban +200 the result is 100; with no
                    // negative trailing bans it is 0.
                    foreach (ProlongationInfo pi in ReverseList)
                    {
                        if (pi.IsBan)
                        {
                            if (pi.OriginalSumm < 0)
                            {
                                result += pi.OriginalSumm;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                result = result*-1;

                if (result < 0)
                {
                    result = 0;
                }

                return result;
            }

            public DateTime LastToDate
            {
                get { return _lastToDate; }
            }

            protected DateTime _lastFromDate = OBBELOR.Libs.DateTime2.MinSystemDate;
            public DateTime LastFromDate
            {
                get { return _lastFromDate; }
            }


            protected ProlongationInfo _lastProlongation = null;
            public ProlongationInfo LastProlongation
            {
                get { return _lastProlongation; }
            }

            /// <summary>
            /// Only a non-ban entry whose end date is strictly later replaces the tracked one, so
            /// among equal end dates the first one seen stays; LastFromDate and LastProlongation
            /// change together with LastToDate.
            /// </summary>
            private void TrackLast(ProlongationInfo pi)
            {
                if (pi.ProlongationToDate > _lastToDate && pi.IsBan == false)
                {
                    _lastToDate = pi.ProlongationToDate;
                    _lastFromDate = pi.ProngationDate;
                    _lastProlongation = pi;
                }
            }

            public void Init()
            {
                _lastToDate = OBBELOR.Libs.DateTime2.MinSystemDate;
                PList = new List<ProlongationInfo>();
                // An empty string leaves PList empty; malformed XML makes LoadXml throw out of
                // Init.
                String xml = _di.DBItem.Properties[_propertyId].StringValue;
                if (xml != "")
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(xml);
                    if (doc.DocumentElement != null && doc.DocumentElement.Name.ToLower() == "prolongations")
                    {
                        foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                        {
                            // Each child node is parsed on its own; nodes that are not a complete
                            // prolongation element, such as comments, fail to load and are dropped
                            // through IsValid.
                            ProlongationInfo pi = new ProlongationInfo(node.OuterXml);

                            if (pi.IsValid)
                            {
                                TrackLast(pi);
                                PList.Add(pi);
                            }
                        }
                    }

                    //Прописываем у пролонгаций порядок
                    for (int i = 0; i < PList.Count; i++)
                    {
                        // Links are set after invalid nodes were dropped, so PrevItem and NextItem
                        // point to neighbours in PList, not in the raw XML.
                        ProlongationInfo pi = PList[i];
                        if (i + 1 < PList.Count)
                        {
                            pi.NextItem = PList[i + 1];
                        }
                        if (i - 1 >= 0)
                        {
                            pi.PrevItem = PList[i - 1];
                        }
                    }
                }
            }

            /// <summary>
            /// Xml для записи
            /// </summary>
            public string Xml
            {
                get
                {
                    // Entries are written in PList order, and Init reads them back in the same
                    // order, so the Prev/Next chain survives a round trip.
                    String result = "<prolongations>";
                    foreach (ProlongationInfo pi in PList)
                    {
                        result += pi.Xml;
                    }
                    result += "</prolongations>";
                    return result;
                }
            }

            /// <summary>
            /// Записать в контекст Xml
            /// </summary>
            public void SetXml()
            {
                // Changes only the in-memory property value; nothing is saved until the contract
                // itself is updated.
                _di.DBItem.Properties[_propertyId].StringValue = Xml;
            }

            /// <summary>
            /// Записывает Xml в базу сразу
            /// </summary>
            /// <param name="transaction"></param>
            /// <returns></returns>
            public bool Update(IDbTransaction transaction)
            {
                Exception exception;
                // Returns whatever ExceptionsEater.TryCallDefault reports. A missing contract or a
                // failed _di.Update is turned into an exception inside the transaction so that it
                // reaches that wrapper, and the exception it passes out is not used.
                return ExceptionsEater.TryCallDefault(() =>
                {
                    TransactionHelper.InTransaction((transaction1) =>
                    {
                        if(_di == null) throw new Exception();
                        _di.DBItem.Properties[_propertyId].StringValue = Xml;
                        if (!_di.Update(transaction1)) throw new Exception();
                    }, transaction);
                }, out exception);
            }

            public ProlongationInfo AddNew(DateTime prolongationDate, DateTime prolongationToDate, long userId, string userFio, DateTime actionDate,
                bool isBan, double summ, string comment, BanPeriodType banType,
                double additionalServiceSumm, double legalPeriodPercentSumm, double penySumm, double discountSumm, double actionsSumm, string actionsSummDescription,
                long operationId)
            {
                ProlongationInfo result = new ProlongationInfo();

                result.ProngationDate = prolongationDate;
                result.ProlongationToDate = prolongationToDate;
                result.ProlongationUserId = userId;
                result.ProlongationUserName = userFio;
                result.ActionDate = actionDate;
                result.IsBan = isBan;
                result.OriginalSumm = summ;
                result.AdditionalServiceSumm = additionalServiceSumm;
                result.LegalPeriodPercentSumm = legalPeriodPercentSumm;
                result.PenySumm = penySumm;
                result.DiscountSumm = discountSumm;
                result.ActionsDiscountSumm = actionsSumm;
                result.ActionsDiscountComment = actionsSummDescription;
                result.Comment = comment;
                result.BanType = banType;
                // Each new entry gets a fresh Key, and ObjectId ties it to the cash operation the
                // caller passes in.
                result.Key = Guid.NewGuid();
                result.ObjectId = operationId;

                // Links the new item with the previous one in both directions.
                PList.Add(result);

                // TrackLast reads only the entry's own dates and ban flag, so it does not need the
                // links set below.
                TrackLast(result);

                //Прописываем у пролонгаций порядок
                if (PList.Count > 1)
                {
                    // The previous list element, ban or not, becomes the new entry's PrevItem, so
                    // Number and PrevProlongation work for it at once; the entry goes last
                    // regardless of its dates.
                    ProlongationInfo prev = PList[PList.Count - 2];
                    result.PrevItem = prev;
                    prev.NextItem = result;
                }

                return result;
            }
        }

    }
}
