/*
 * Describes one entry of a contract's prolongation history, which is either a prolongation period
 * or a ban entry (IsBan), and converts it to and from a single prolongation XML element. The
 * owning list chains entries through PrevItem and NextItem; Number and PrevProlongation walk that
 * chain backwards and skip ban entries. TotalSumm combines the stored amounts into the sum to pay.
 * The string constructor fills the fields from XML and sets IsValid only when the whole parse
 * succeeds. The Xml property writes the same attribute names back, with dates as dd.MM.yyyy, so
 * the time of day is not kept.
 */
using System;
using OBBELOR.Libs;
using System.Globalization;
using static Tortalor.Aquilon2.Core.Utils;
using Newtonsoft.Json;
using DRADELIN.Base.Utils;
using System.Xml;
using Exception = System.Exception;

// ReSharper disable once CheckNamespace
namespace RennoLio
{
    public partial class Dogovor
    {
        public class ProlongationInfo
        {
            /// <summary>
            /// Кем была совершена пролонгация
            /// </summary>
            public long ProlongationUserId = 0;

            /// <summary>
            /// Id договора, к которому относится пролонгация
            /// </summary>
            public long DogId = -1;

            /// <summary>
            /// Начало пролонгации
            /// </summary>
            public DateTime ProngationDate = DateTime2.MinSystemDate;

            /// <summary>
            /// ФИО сотрудника
            /// </summary>
            public String ProlongationUserName = "";

            /// <summary>
            /// Договор продлевается до этой даты
            /// </summary>
            public DateTime ProlongationToDate = DateTime2.MinSystemDate;

            /// <summary>
            /// Id кассовой операции из памятки пролонгации
            /// </summary>
            public long ObjectId = 0;

            /// <summary>
            /// Идентификатор "флаг кассира"                      
            /// </summary>
            public bool KassirFlag = false;
            
            /// <summary>
            /// Marked JsonIgnore and not written by Xml, so this flag lives only in memory and is
            /// false for every entry loaded from XML.
            /// </summary>
            [JsonIgnore]
            public bool IsProcessed { get; set; }
            /// <summary>
            /// Counts the non-ban entries from the head of the chain up to and including this one,
            /// recursing through PrevItem. For the chain prolongation, ban, prolongation the
            /// numbers are 1, 1 and 2. A ban repeats the number of the entry before it, and a ban
            /// at the head gets 0.
            /// </summary>
            public int Number
            {
                get
                {
                    var number = 0;

                    if (PrevItem != null)
                    {
                        number = PrevItem.Number;
                    }

                    if (!IsBan)
                        number++;

                    return number;
                }
            }

            /// <summary>
            /// Two entries are equal when the user id, both period dates, the original sum and the
            /// action date match. IsBan, Key, ObjectId and the other sums are not compared, so a
            /// ban and a prolongation with the same values count as equal.
            /// Prolongations.ProlongationPayd relies on this to find an entry in its list.
            /// </summary>
            public override bool Equals(object o)
            {
                bool result = false;
                if (o is ProlongationInfo)
                {
                    ProlongationInfo pi = o as ProlongationInfo;
                    if (pi.ProlongationUserId == ProlongationUserId &&
                        pi.ProlongationToDate == ProlongationToDate &&
                        pi.ProngationDate == ProngationDate &&
                        pi._originalSumm == _originalSumm &&
                        pi.ActionDate == ActionDate
                        )
                    {
                        result = true;
                    }
                }
                return result;
            }

            public override int GetHashCode()
            {
                // A constant hash keeps GetHashCode consistent with Equals, whose compared fields
                // are all mutable; every instance lands in the same hash bucket.
                return 0;
            }
            public string Title = "";
            public BanPeriodType BanType;
            /// <summary>
            /// Ban entries do not count in Number, are skipped by PrevProlongation, and are ignored
            /// by the owning list's date and operation lookups.
            /// </summary>
            public bool IsBan = false;
            /// <summary>
            /// Условная сумма (Начисленная сумма по дате по копейкам * к-во дней )
            /// </summary>
            protected double _originalSumm = 0;
            /// <summary>
            /// For a ban entry the sign matters to the owning list: GetPenySumm sums positive
            /// values as penalties and GetDiscountSumm sums negative ones as discounts. In XML the
            /// value is stored as BanSumm.
            /// </summary>
            public double OriginalSumm
            {
                get { return _originalSumm; }
                set { _originalSumm = value; }
            }

            /// <summary>
            /// Сумма по всем скидкам (Вычитается из общей суммы)
            /// </summary>
            public double ActionsDiscountSumm = 0;

            public string ActionsDiscountComment = "";

            /// <summary>
            /// Итоговая сумма  к оплате
            /// </summary>
            public double TotalSumm
            {
                get
                {
                    // Example: an original sum of 1000, plus 200 for the legal period, 50 for
                    // services and 30 of penalty, less a discount of 100 and 80 of action
                    // discounts, gives 1100. Nothing is clamped, so the total can be negative.
                    return OriginalSumm + LegalPeriodPercentSumm + AdditionalServiceSumm + PenySumm - DiscountSumm - ActionsDiscountSumm;
                }
            }

            /// <summary>
            /// Сумма Услуг (Комментарий услуги)
            /// </summary>
            public double DiscountSumm = 0;

            /// <summary>
            /// Описание бана
            /// </summary>
            public String Comment = "";

            /// <summary>
            /// Дата выполнения операции
            /// </summary>
            public DateTime ActionDate = DateTime2.MinSystemDate;

            /// <summary>
            /// Доп. Услуги (Включенные в Пролонгацию в виде доп. услуги (Начисление))
            /// </summary>
            public double AdditionalServiceSumm = 0;

            /// <summary>
            /// Начислено за найм (период льготы)
            /// </summary>
            public double LegalPeriodPercentSumm = 0;

            /// <summary>
            /// Штрафная сумма
            /// </summary>
            public double PenySumm = 0;

            /// <summary>
            /// Идентификатор ПРОлонгации
            /// </summary>
            public Guid Key = new Guid();

            /// <summary>
            /// Предыдущая пролонгация
            /// </summary>
            public ProlongationInfo PrevItem = null;

            /// <summary>
            /// Следующая пролонгация
            /// </summary>
            public ProlongationInfo NextItem = null;

            /// <summary>
            /// Walks back through PrevItem until it finds a non-ban entry, returning null when only
            /// bans, or nothing, come before this one. For the chain A, ban, ban, this entry, the
            /// result is A.
            /// </summary>
            public ProlongationInfo PrevProlongation
            {
                get
                {
                    ProlongationInfo result = null;
                    if (PrevItem != null)
                    {
                        if (!PrevItem.IsBan)
                        {
                            result = PrevItem;
                        }
                        else
                        {
                            result = PrevItem.PrevProlongation;
                        }
                    }
                    return result;
                }
            }

            /// <summary>
            /// Set only by the XML constructor, so an entry made with the parameterless constructor
            /// reports IsValid as false even when filled in by hand.
            /// </summary>
            protected bool _isValid = false;

            public ProlongationInfo()
            {

            }

            /// <summary>
            /// Any exception while parsing, such as malformed XML, a missing required attribute or
            /// a date not in dd.MM.yyyy form, is caught and leaves IsValid false with whatever
            /// fields were already set. A root element other than prolongation, compared
            /// case-insensitively, also leaves IsValid false without an exception.
            /// </summary>
            public ProlongationInfo(string xml)
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(xml);
                    if (doc.DocumentElement != null && doc.DocumentElement.Name.ToLower() == "prolongation")
                    {
                        // These four attributes are required: for a missing one the attribute
                        // indexer returns null, and reading Value then throws, which ends the
                        // parse as invalid.
                        ProngationDate = DateTime.ParseExact(doc.DocumentElement.Attributes["ProngationDate"].Value, "dd.MM.yyyy", CultureInfo.InvariantCulture);
                        ProlongationToDate = DateTime.ParseExact(doc.DocumentElement.Attributes["ProlongationToDate"].Value, "dd.MM.yyyy", CultureInfo.InvariantCulture);
                        ProlongationUserId = Convert.ToInt64(doc.DocumentElement.Attributes["ProlongationUserId"].Value);
                        ProlongationUserName = doc.DocumentElement.Attributes["ProlongationUserName"].Value;

                        if (doc.DocumentElement.Attributes["Title"] != null)
                        {
                            Title = doc.DocumentElement.Attributes["Title"].Value;
                        }

                        if (doc.DocumentElement.Attributes["IsBan"] != null)
                        {
                            // Only the exact text 1 sets the flag; any other value clears it, and
                            // a missing attribute keeps the default false.
                            if (doc.DocumentElement.Attributes["IsBan"].Value == "1")
                            {
                                IsBan = true;
                            }
                            else
                            {
                                IsBan = false;
                            }
                        }

                        // Заполнение ObjectId
                        if (doc.DocumentElement.Attributes["ObjectId"] != null
                            && !string.IsNullOrEmpty(doc.DocumentElement.Attributes["ObjectId"].Value))
                        {
                            ObjectId = CommonTools.GetLong(doc.DocumentElement.Attributes["ObjectId"].Value, false);
                        }

                        if (doc.DocumentElement.Attributes["Key"] != null
                            && !string.IsNullOrEmpty(doc.DocumentElement.Attributes["Key"].Value))
                        {
                            try
                            {
                                // An unparsable Key is replaced with an empty Guid, so a bad key
                                // alone does not make the entry invalid.
                                Key = new Guid(doc.DocumentElement.Attributes["Key"].Value);
                            }
                            catch (Exception)
                            {
                                Key = new Guid();
                            }
                        }                        

                        // Unlike IsBan, a missing KassirFlag counts as true, while a present
                        // attribute must be exactly 1 to be true.
                        if (doc.DocumentElement.Attributes["KassirFlag"] != null)
                        {
                            if (doc.DocumentElement.Attributes["KassirFlag"].Value == "1")
                            {
                                KassirFlag = true;
                            }
                            else
                            {
                                KassirFlag = false;
                            }
                        }
                        else // если тег не существует, то всегда ставим ставим по умолчанию - оплачено
                        {
                            KassirFlag = true;

                        }

                        if (doc.DocumentElement.Attributes["BanSumm"] != null)
                        {
                            double summ = CommonTools.GetDouble(doc.DocumentElement.Attributes["BanSumm"].Value);
                            // BanSumm feeds OriginalSumm for every entry, ban or not; without the
                            // attribute OriginalSumm keeps its default of 0.
                            OriginalSumm = summ;
                        }

                        if (doc.DocumentElement.Attributes["ActionDate"] != null)
                        {
                            ActionDate = DateTime.ParseExact(doc.DocumentElement.Attributes["ActionDate"].Value, "dd.MM.yyyy", CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            // Entries written without ActionDate take the prolongation start date
                            // as their action date.
                            ActionDate = ProngationDate;
                        }

                        if (doc.DocumentElement.Attributes["ActionsDiscountSumm"] != null)
                        {
                            double summ = CommonTools.GetDouble(doc.DocumentElement.Attributes["ActionsDiscountSumm"].Value);
                            ActionsDiscountSumm = summ;
                        }
                        else
                        {
                            ActionsDiscountSumm = 0;
                        }

                        if (doc.DocumentElement.Attributes["lpSumm"] != null)
                        {
                            double summ = CommonTools.GetDouble(doc.DocumentElement.Attributes["lpSumm"].Value);
                            LegalPeriodPercentSumm = summ;
                        }
                        else
                        {
                            LegalPeriodPercentSumm = 0;
                        }

                        if (doc.DocumentElement.Attributes["PenySumm"] != null)
                        {
                            double summ = CommonTools.GetDouble(doc.DocumentElement.Attributes["PenySumm"].Value);
                            PenySumm = summ;
                        }
                        else
                        {
                            PenySumm = 0;
                        }
                        if (doc.DocumentElement.Attributes["DiscountSumm"] != null)
                        {
                            double summ = CommonTools.GetDouble(doc.DocumentElement.Attributes["DiscountSumm"].Value);
                            DiscountSumm = summ;
                        }
                        else
                        {
                            DiscountSumm = 0;
                        }
                        if (doc.DocumentElement.Attributes["ActionsDiscountComment"] != null)
                        {
                            // Reverses the &lt;/&gt; replacement done on write; removed double
                            // quotes cannot be restored.
                            ActionsDiscountComment = doc.DocumentElement.Attributes["ActionsDiscountComment"].Value.Replace("&gt;", ">").Replace("&lt;", "<");
                        }
                        if (doc.DocumentElement.Attributes["Comment"] != null)
                        {
                            Comment = doc.DocumentElement.Attributes["Comment"].Value.Replace("&gt;", ">").Replace("&lt;", "<");
                        }
                        if (doc.DocumentElement.Attributes["adSumm"] != null)
                        {
                            double summ = CommonTools.GetDouble(doc.DocumentElement.Attributes["adSumm"].Value);
                            AdditionalServiceSumm = summ;
                        }
                        else
                        {
                            AdditionalServiceSumm = 0;
                        }

                        // BanType is read only for ban entries. A ban without the attribute is
                        // treated as a fixed-sum ban, and a non-ban entry gets None whatever the
                        // attribute says. IsBan must therefore be parsed before this point.
                        if (IsBan)
                        {
                            if (doc.DocumentElement.Attributes["BanType"] != null)
                            {
                                BanType = (BanPeriodType)Convert.ToInt32(doc.DocumentElement.Attributes["BanType"].Value);
                            }
                            else
                            {
                                BanType = BanPeriodType.FixSumm;
                            }
                        }
                        else
                        {
                            BanType = BanPeriodType.None;
                        }
                        // Reached only after every attribute above was read without an exception.
                        _isValid = true;
                    }
                }
                catch
                {
                    _isValid = false;
                }
            }

            /// <summary>
            /// Пролонгация или бан в xml
            /// </summary>
            public string Xml
            {
                get
                {
                    // The element is built by string concatenation. Text fields escape & first, so
                    // the entities added after it are not escaped again. Title keeps double quotes
                    // as &quot;, while Comment and ActionsDiscountComment drop them. Sums that
                    // replace a comma with a dot write a dot even under a culture with a decimal
                    // comma.
                    string result = @"<prolongation ProngationDate=""" + ProngationDate.ToString("dd.MM.yyyy")
                                    + @""" ProlongationToDate=""" + ProlongationToDate.ToString("dd.MM.yyyy")
                                    + @""" ProlongationUserId=""" + ProlongationUserId.ToString()
                                    + @""" ProlongationUserName=""" + ProlongationUserName
                                    + @""" IsBan=""" + (IsBan ? "1" : "0")
                                    + @""" KassirFlag=""" + (KassirFlag ? "1" : "0")
                                    + @""" ObjectId=""" + ObjectId.ToString()
                                    + @""" Key=""" + Key.ToString()
                                    + @""" BanType=""" + ((int)BanType).ToString()
                                    + @""" BanSumm=""" + OriginalSumm.ToString().Replace(",", ".")
                                    + @""" ActionDate=""" + ActionDate.ToString("dd.MM.yyyy")
                                    + @""" Title=""" + Title.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;")
                                    + @""" Comment=""" + Comment.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "")
                                    + @""" adSumm=""" + AdditionalServiceSumm.ToString()
                                    + @""" ActionsDiscountComment=""" + ActionsDiscountComment.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "")
                                    + @""" ActionsDiscountSumm=""" + ActionsDiscountSumm.ToString().Replace(",", ".")
                                    + @""" lpSumm=""" + LegalPeriodPercentSumm.ToString().Replace(",", ".")
                                    + @""" PenySumm=""" + PenySumm.ToString().Replace(",", ".")
                                    + @""" DiscountSumm=""" + DiscountSumm.ToString().Replace(",", ".")
                                    + @""" />";
                    return result;
                }
            }

            /// <summary>
            /// True only when the XML constructor parsed the element completely; Prolongations.Init
            /// uses it to drop entries that failed.
            /// </summary>
            public bool IsValid
            {
                get { return _isValid; }
            }
        }
    }

}
