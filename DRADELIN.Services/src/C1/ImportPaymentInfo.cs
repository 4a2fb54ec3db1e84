/*
 * Holds one payment document read from a text export of "Key=Value" lines and works out, relative
 * to one account number, which way the payment goes, its effective date, signed sum and the other
 * side's details. Parse reads lines from a shared index, fills the same-named public fields and
 * stops at "КонецДокумента" or at the end of the list, so repeated calls can walk through a list
 * of documents. The account number given to the constructor is compared with ПолучательСчет in
 * IsOutPayment, and most derived properties branch on that result. SearchPattern is built on first
 * read and cached.
 */
namespace DRADELIN.Services.C1
{
    using OBBELOR.Libs;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    public class ImportPaymentInfo
    {
        /// <summary>
        /// Compared in IsOutPayment with ПолучательСчет: when they differ, the payment counts as
        /// outgoing. The "" default is always replaced by the constructor.
        /// </summary>
        private string _currentAccountNumber = "";
        /// <summary>
        /// Cache for SearchPattern; null means it has not been built yet.
        /// </summary>
        private string _searchPattern;
        
        public ImportPaymentInfo(string currentAccountNumber)
        {
            _currentAccountNumber = currentAccountNumber;
        }

        public CategoryReactorTypes CategoryReactorType { get; set; }
        /// <summary>
        /// -1 is the starting value until a caller sets an id.
        /// </summary>
        public long AlreadyLoadedPaymentId { get; set; } = -1;

        /// <summary>
        /// Parse fills these fields from keys with the same names. Strings start as "" so an absent
        /// key leaves an empty value rather than null. Dates start at DateTime2.MinSystemDate,
        /// which PaymentDate and HasErrors treat as unset.
        /// </summary>
        public string СекцияДокумент = "";
        public string Номер = "";
        public DateTime Дата = DateTime2.MinSystemDate;
        public DateTime ДатаСписано = DateTime2.MinSystemDate;
        public DateTime ДатаПоступило = DateTime2.MinSystemDate;
        /// <summary>
        /// Stays 0 when the document has no "Сумма" line.
        /// </summary>
        public decimal Сумма;
        public string ПлательщикСчет = "";
        public string Плательщик = "";
        public string Плательщик1 = "";
        public string ПлательщикИНН = "";
        public string ПлательщикКПП = "";
        public string ПлательщикРасчСчет = "";
        public string ПлательщикБанк1 = "";
        public string ПлательщикБИК = "";
        public string ПлательщикКорсчет = "";
        public string ПолучательСчет = "";
        public string Получатель = "";
        public string Получатель1 = "";
        public string ПолучательИНН = "";
        public string ПолучательКПП = "";
        public string ПолучательРасчСчет = "";
        public string ПолучательБанк1 = "";
        public string ПолучательБИК = "";
        public string ПолучательКорсчет = "";
        public string ВидПлатежа = "";
        public string ВидОплаты = "";
        public string Код = "";
        public string СтатусСоставителя = "";
        public string ПоказательКБК = "";
        public string ОКАТО = "";
        public string ПоказательОснования = "";
        public string КодВидаВалютнойОперации = "";
        public string ПоказательПериода = "";
        public string ПоказательНомера = "";
        public string ПоказательДаты = "";
        public string ПоказательТипа = "";
        /// <summary>
        /// Stays 0 when the document has no "Очередность" line.
        /// </summary>
        public int Очередность;
        public string НазначениеПлатежа = "";
        public string НазначениеПлатежа1 = "";
        public string НазначениеПлатежа2 = "";
        public string PaymentCategoryTitle { get; set; } = "";
        public string PaymentSubCategory { get; set; } = "";

        /// <summary>
        /// Left out of JSON output, as are Rule and AlreadyLoadedPayment below.
        /// </summary>
        [JsonIgnore]
        public string RuleMatchValue { get; set; } = "";

        /// <summary>
        /// Date checks run in order and the last set date wins, so ДатаПоступило beats ДатаСписано,
        /// which beats Дата. Example: Дата and ДатаСписано parsed, ДатаПоступило left at
        /// MinSystemDate, gives ДатаСписано.
        /// </summary>
        public DateTime PaymentDate
        {
            get
            {
                DateTime date = Дата;
                if (ДатаСписано > DateTime2.MinSystemDate)
                {
                    date = ДатаСписано;
                }
                if (ДатаПоступило > DateTime2.MinSystemDate)
                {
                    date = ДатаПоступило;
                }

                return date;
            }
        }

        /// <summary>
        /// Ordinal string comparison. An empty ПолучательСчет also makes the payment outgoing
        /// whenever the current account is not empty.
        /// </summary>
        public bool IsOutPayment
        {
            get { return _currentAccountNumber != ПолучательСчет; }
        }

        /// <summary>
        /// Joins Номер, НазначениеПлатежа, category, subcategory and the contragent's pattern with
        /// "_", using "-" when Contragent is null, then lowercases the result. Because it is
        /// cached, later changes to those values do not show until the setter is given null. A
        /// value passed to the setter is stored as given, without lowercasing.
        /// </summary>
        public string SearchPattern
        {
            get
            {
                if (_searchPattern == null)
                {
                    _searchPattern = Номер + "_" + НазначениеПлатежа + "_" + PaymentCategoryTitle + "_" + PaymentSubCategory + "_" + (Contragent?.SearchPattern ?? "-");
                    _searchPattern = _searchPattern.ToLower();
                }

                return _searchPattern;
            }
            set
            {
                _searchPattern = value;
            }
        }

        /// <summary>
        /// In effect the result is true when ПолучательСчет is null or empty, and otherwise true
        /// only when PaymentDate is still MinSystemDate, meaning no date key was parsed.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                bool hasErrors = false;

                if (string.IsNullOrEmpty(ПолучательСчет))
                {
                    hasErrors = true;
                }

                if (hasErrors && IsOutPayment && ДатаСписано == DateTime2.MinSystemDate)
                {
                    hasErrors = true;
                }

                if (hasErrors && !IsOutPayment && ДатаПоступило == DateTime2.MinSystemDate)
                {
                    hasErrors = true;
                }

                if (!hasErrors && PaymentDate == DateTime2.MinSystemDate)
                {
                    hasErrors = true;
                }

                return hasErrors;
            }
        }

        /// <summary>
        /// Outgoing payments are negated. Example: Сумма 150.00 on an outgoing payment gives
        /// -150.00; on an incoming one it stays 150.00.
        /// </summary>
        public decimal DirectionSum
        {
            get
            {
                if (IsOutPayment)
                {
                    return Сумма * -1;
                }
                else
                {
                    return Сумма;
                }
            }
        }

        [JsonIgnore]
        public object Rule { get; set; }
        /// <summary>
        /// Can only be set inside this assembly. It feeds SearchPattern and PaymentUniqNumber, and
        /// both tolerate null.
        /// </summary>
        public ContragentInfo Contragent { get; internal set; }

        [JsonIgnore]
        public object AlreadyLoadedPayment { get; set; }

        /// <summary>
        /// Format is account-Номер-Дата-Inn-Kpp, with Дата written as dd.MM.yyyy. Дата is used here
        /// rather than PaymentDate. A null Contragent leaves the last two parts empty, giving a
        /// string that ends in "--".
        /// </summary>
        public string PaymentUniqNumber
        {
            get
            {
                return ContragentAccountNumber + "-" + Номер + "-" + Дата.ToString("dd.MM.yyyy") + "-" + Contragent?.Inn + "-" + Contragent?.Kpp;
            }
        }

        /// <summary>
        /// Returns the side that is not the current account: the recipient's account for outgoing
        /// payments and the payer's for incoming ones. ContragentName, ContragentInn and
        /// ContragentKpp below follow the same rule.
        /// </summary>
        public string ContragentAccountNumber
        {
            get
            {
                if (IsOutPayment)
                {
                    return ПолучательСчет;
                }

                return ПлательщикСчет;
            }
        }

        public string ContragentName
        {
            get
            {
                if (IsOutPayment)
                {
                    return ПолучательРезультат;
                }

                return ПлательщикРезультат;
            }
        }

        public string ContragentInn
        {
            get
            {
                if (IsOutPayment)
                {
                    return ПолучательИНН;
                }

                return ПлательщикИНН;
            }
        }

        public string ContragentKpp
        {
            get
            {
                if (IsOutPayment)
                {
                    return ПолучательКПП;
                }

                return ПлательщикКПП;
            }
        }

        /// <summary>
        /// Uses Плательщик1 when Плательщик is null or empty. ПолучательРезультат does the same for
        /// the recipient.
        /// </summary>
        public string ПлательщикРезультат
        {
            get
            {
                string pRes = Плательщик;
                if (string.IsNullOrEmpty(pRes))
                {
                    pRes = Плательщик1;
                }

                return pRes;
            }
        }

        public string ПолучательРезультат
        {
            get
            {
                string pRes = Получатель;
                if (string.IsNullOrEmpty(pRes))
                {
                    pRes = Получатель1;
                }

                return pRes;
            }
        }

        /// <summary>
        /// Starts at index and advances it through the shared list. On "КонецДокумента" it stops
        /// with index still pointing at that line, so the caller must move past it before the next
        /// call, or that call stops at once. It returns an instance even when no key matched.
        /// </summary>
        public static ImportPaymentInfo Parse(List<string> data, string currentAccountNumber, ref int index)
        {
            ImportPaymentInfo p = new ImportPaymentInfo(currentAccountNumber);

            while (index < data.Count)
            {
                // Exact comparison, so a terminator line with extra spaces is treated as an
                // ordinary line.
                if (data[index] == "КонецДокумента")
                {
                    break;
                }

                // RemoveEmptyEntries turns "Key=" into a single part, so the line is skipped and
                // the field keeps its default. A value that itself contains '=' gives three or
                // more parts, and the whole line is ignored.
                string[] pair = data[index].Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                if (pair.Length == 2)
                {
                    // Keys are matched case-sensitively and are not trimmed. Unknown keys fall
                    // through without effect.
                    switch (pair[0])
                    {
                        case "СекцияДокумент":
                            p.СекцияДокумент = pair[1].Trim();
                            break;

                        case "Номер":
                            p.Номер = pair[1].Trim();
                            break;

                        case "Дата":
                            // A value of only spaces is skipped. Any other text that is not
                            // exactly dd.MM.yyyy makes ParseExact throw, which aborts the whole
                            // Parse.
                            if (!string.IsNullOrEmpty(pair[1].Trim()))
                            {
                                p.Дата = DateTime.ParseExact(pair[1].Trim(), "dd.MM.yyyy", CultureInfo.InvariantCulture);
                            }
                            break;

                        case "ДатаСписано":
                            if (!string.IsNullOrEmpty(pair[1].Trim()))
                            {
                                p.ДатаСписано = DateTime.ParseExact(pair[1].Trim(), "dd.MM.yyyy", CultureInfo.InvariantCulture);
                            }
                            break;

                        case "ДатаПоступило":
                            if (!string.IsNullOrEmpty(pair[1].Trim()))
                            {
                                p.ДатаПоступило = DateTime.ParseExact(pair[1].Trim(), "dd.MM.yyyy", CultureInfo.InvariantCulture);
                            }
                            break;

                        case "Сумма":
                            // A comma becomes a dot before invariant parsing, so "1234,56" gives
                            // 1234.56. Text that is not a number throws.
                            p.Сумма = Convert.ToDecimal(pair[1].Trim().Replace(",", "."), CultureInfo.InvariantCulture);
                            break;

                        case "ПлательщикСчет":
                            p.ПлательщикСчет = pair[1].Trim();
                            break;

                        case "Плательщик":
                            p.Плательщик = pair[1].Trim();
                            break;

                        case "Плательщик1":
                            p.Плательщик1 = pair[1].Trim();
                            break;

                        case "ПлательщикИНН":
                            p.ПлательщикИНН = pair[1].Trim();
                            break;

                        case "ПлательщикКПП":
                            p.ПлательщикКПП = pair[1].Trim();
                            break;

                        case "ПлательщикРасчСчет":
                            p.ПлательщикРасчСчет = pair[1].Trim();
                            break;

                        case "ПлательщикБанк1":
                            p.ПлательщикБанк1 = pair[1].Trim();
                            break;

                        case "ПлательщикБИК":
                            p.ПлательщикБИК = pair[1].Trim();
                            break;

                        case "ПлательщикКорсчет":
                            p.ПлательщикКорсчет = pair[1].Trim();
                            break;

                        case "ПолучательСчет":
                            p.ПолучательСчет = pair[1].Trim();
                            break;

                        case "Получатель":
                            p.Получатель = pair[1].Trim();
                            break;

                        case "Получатель1":
                            p.Получатель1 = pair[1].Trim();
                            break;

                        case "ПолучательИНН":
                            p.ПолучательИНН = pair[1].Trim();
                            break;

                        case "ПолучательКПП":
                            p.ПолучательКПП = pair[1].Trim();
                            break;

                        case "ПолучательРасчСчет":
                            p.ПолучательРасчСчет = pair[1].Trim();
                            break;

                        case "ПолучательБанк1":
                            p.ПолучательБанк1 = pair[1].Trim();
                            break;

                        case "ПолучательБИК":
                            p.ПолучательБИК = pair[1].Trim();
                            break;

                        case "ПолучательКорсчет":
                            p.ПолучательКорсчет = pair[1].Trim();
                            break;

                        case "ВидПлатежа":
                            p.ВидПлатежа = pair[1].Trim();
                            break;

                        case "ВидОплаты":
                            p.ВидОплаты = pair[1].Trim();
                            break;

                        case "Код":
                            p.Код = pair[1].Trim();
                            break;

                        case "СтатусСоставителя":
                            p.СтатусСоставителя = pair[1].Trim();
                            break;

                        case "ПоказательКБК":
                            p.ПоказательКБК = pair[1].Trim();
                            break;

                        case "ОКАТО":
                            p.ОКАТО = pair[1].Trim();
                            break;

                        case "ПоказательОснования":
                            p.ПоказательОснования = pair[1].Trim();
                            break;

                        case "КодВидаВалютнойОперации":
                            p.КодВидаВалютнойОперации = pair[1].Trim();
                            break;

                        case "ПоказательПериода":
                            p.ПоказательПериода = pair[1].Trim();
                            break;

                        case "ПоказательНомера":
                            p.ПоказательНомера = pair[1].Trim();
                            break;

                        case "ПоказательДаты":
                            p.ПоказательДаты = pair[1].Trim();
                            break;

                        case "ПоказательТипа":
                            p.ПоказательТипа = pair[1].Trim();
                            break;

                        case "Очередность":
                            // Uses the current culture; text that is not an integer throws.
                            p.Очередность = Convert.ToInt32(pair[1].Trim());
                            break;

                        case "НазначениеПлатежа":
                            p.НазначениеПлатежа = pair[1].Trim();
                            break;

                        case "НазначениеПлатежа1":
                            p.НазначениеПлатежа1 = pair[1].Trim();
                            break;

                        case "НазначениеПлатежа2":
                            p.НазначениеПлатежа2 = pair[1].Trim();
                            break;
                    }
                }

                // Runs for every line except the terminator, including lines that were skipped or
                // not recognised.
                index++;
            }

            return p;
        }
    }
}
