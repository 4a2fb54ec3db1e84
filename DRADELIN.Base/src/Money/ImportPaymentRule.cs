/*
 * Holds one rule for recognising a bank-statement payment and saves or loads it as a single
 * ';'-separated line. The string constructor reads the fields by position, and ToStringLine writes
 * them back in the same order. Both the constructor and Clone finish by calling InitRuleParams,
 * which restores escaped semicolons in Keyword and splits a client-name template. Match is the
 * entry point for checking a payment: it tests Keyword through KeywordMatch and then filters by
 * INN and KPP. Category is looked up lazily from CategoryTitle and cached until the title changes.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.Utils;
using Newtonsoft.Json;


namespace DRADELIN.Base.Money
{
    /// <summary>
    /// правило для импорта платежей из выписки от банка. используется в ручном и авто режимах
    /// </summary>
    public class ImportPaymentRule
    {
        /// <summary>
        /// для привязки к записи в базе данных
        /// </summary>
        public string RuleId { get; set; } = "";

        /// <summary>
        /// флаги, под которые можно повесить любые настройки. например, "BALANCE_OPERATION";"CONTRACT_CHANGE";"START_CALCULATIONS_IMPORT";"DELAY_CALCULATIONS";"ENABLE_OPERTION_HINT";"WRITE_OFF_BALANCE_OPERATION";"BALANCE_OPERATION_ROUNDING";"SHOW_KASSA_CHECK"
        /// </summary>
        public List<string> Flags { get; set; } = new List<string>();

        /// <summary>
        /// Stays -1 for rules made by the parameterless constructor or read from a line with fewer
        /// than 12 fields.
        /// </summary>
        public long ClientId { get; set; } = -1;

        public string ClientTitle { get; set; } = "";

        public List<string> ClientGroupCodes { get; set; } = new List<string>();

        public string Title { get; set; } = "";

        public string Inn { get; set; } = "";

        public string Kpp { get; set; } = "";

        /// <summary>
        /// _leftPart and _rightPart are the text before and after "%fio%" in Keyword, filled only
        /// by InitRuleParams for SearchByClientFio rules.
        /// </summary>
        private string _leftPart = "";

        private string _rightPart = "";

        public string Keyword { get; set; } = "";

        private string _categoryTitle = "";

        public string SubCategoryTitle { get; set; } = "";

        public ImportPaymentRule() { }

        public ImportPaymentRule(string value)
        {
            // Indices 0–13 must stay in step with the order ToStringLine writes.
            string[] args = value.Split(new char[] { ';' });
            // A line with fewer than 6 fields leaves every property at its default and skips
            // InitRuleParams.
            if (args.Length >= 6)
            {
                // The keyword is lowercased here because KeywordMatch compares it against text
                // that Match has already lowercased.
                this.Keyword = args[0].ToLower().Trim();
                this.CategoryTitle = args[1].Trim();
                this.SubCategoryTitle = args[2].Trim();
                this.Inn = args[3].Trim();
                this.Kpp = args[4].Trim();
                this.Action = (ImportPaymentRuleAction)CommonTools.GetLong(args[5], 0);
                // Field 6 is read only for money-move actions. Convert.ToInt64 throws on
                // non-numeric text, unlike the GetLong calls around it.
                if (args.Length >= 7 && this.Action == ImportPaymentRuleAction.MoneyMoveOperationRule)
                    this.MoneyMoveOperationRuleId = Convert.ToInt64(args[6]);
                if (args.Length >= 8)
                    this.Title = args[7];
                if (args.Length >= 9)
                    this.IsDisabled = args[8] == "1";
                if (args.Length >= 10)
                {
                    this.RuleId = args[9];
                }
                if (args.Length >= 11)
                {
                    // Flags are kept in one field joined by '#'. RemoveEmptyEntries turns an empty
                    // field into an empty list.
                    this.Flags = args[10].Split(new char[] { '#' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                }
                if (args.Length >= 12)
                {
                    this.ClientId = CommonTools.GetLong(args[11], 0);
                }
                if (args.Length >= 13)
                {
                    this.ClientTitle = args[12];
                }
                if (args.Length >= 14)
                {
                    this.ClientGroupCodes = args[13].Split(new char[] { '#' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                }

                // This must come after Keyword and Action are set, since it restores ';' from
                // "+++" and splits the "%fio%" template.
                this.InitRuleParams();
            }
        }

        public ImportPaymentRule Clone()
        {
            ImportPaymentRule rule = new ImportPaymentRule();
            rule.Title = this.Title;
            rule.Inn = this.Inn;
            rule.Kpp = this.Kpp;
            rule.Keyword = this.Keyword;
            rule.CategoryTitle = this.CategoryTitle;
            rule.SubCategoryTitle = this.SubCategoryTitle;
            rule.Action = this.Action;
            rule.IsDisabled = this.IsDisabled;
            rule.MoneyMoveOperationRuleId = this.MoneyMoveOperationRuleId;
            rule.RuleId = this.RuleId;
            // Flags and ClientGroupCodes are assigned by reference, so the clone and the original
            // share the same list objects.
            rule.Flags = this.Flags;
            rule.ClientId = this.ClientId;
            rule.ClientTitle = this.ClientTitle;
            rule.ClientGroupCodes = this.ClientGroupCodes;
            // The private name-template parts are not copied. InitRuleParams rebuilds them from
            // Keyword and Action.
            rule.InitRuleParams();
            return rule;
        }

        /// <summary>
        /// для записи в базу данных. поскольку операция редко выполняется, этот метод вставлен тут, а не в класс для контроллера записей к базе данных
        /// </summary>
        /// <returns></returns>
        public string ToStringLine()
        {
            // Only Keyword has ';' escaped (as "+++"). The string constructor splits every field
            // on ';', so the other values must not contain it. For example, keyword "a;b" is
            // written as "a+++b".
            return string.Concat(new object[]
            {
                this.Keyword.Replace(";","+++"),
                ';',
                this.CategoryTitle,
                ';',
                this.SubCategoryTitle,
                ';',
                this.Inn,
                ';',
                this.Kpp,
                ';',
                (int)this.Action,
                ';',
                this.MoneyMoveOperationRuleId,
                ';',
                this.Title,
                ';',
                this.IsDisabled ? "1" : "0",
                ';',
                this.RuleId,
                ';',
                String.Join("#", this.Flags),
                ';',
                this.ClientId,
                ';',
                this.ClientTitle,
                ';',
                String.Join("#", this.ClientGroupCodes)
            });
        }

        public override string ToString()
        {
            return this.Title;
        }

        public bool IsDisabled { get; set; }

        /// <summary>
        /// если в качестве действия выступает правило для перевода ДС
        /// </summary>
        public long MoneyMoveOperationRuleId { get; set; }

        /// <summary>
        /// действие какого типа выполнять, если подошло
        /// </summary>
        public ImportPaymentRuleAction Action { get; set; }


        public bool Search(string value) // поиск по вводимому слову
        {
            bool result = false;
            // The search text is lowercased, but Inn and Kpp are compared as stored. A null
            // argument throws here.
            value = value.ToLower().Trim();

            if (this.Keyword.ToLower().Contains(value) ||
                this.Inn.Contains(value) ||
                this.Kpp.Contains(value) ||
                this.CategoryTitle.ToLower().Contains(value) ||
                this.SubCategoryTitle.ToLower().Contains(value)
                )
            {
                result = true;
            }

            return result;
        }

        private bool KeywordMatch(string value, out string matchValue)
        {
            bool result = false;
            matchValue = "";

            // Expects value already lowercased by Match. A plain keyword is a substring test.
            if (this.Action != ImportPaymentRuleAction.SearchByClientFio)
            {
                // если есть для условия два ключевых слова и/или разделителя
                if (!(this.Keyword.Contains("&&") || this.Keyword.Contains("||")))
                {
                    if (value.Contains(this.Keyword))
                    {
                        result = true;
                    }
                }
                else if (this.Keyword.Contains("&&"))
                {
                    // When Keyword contains both "&&" and "||", this branch wins and "||" stays
                    // part of the pieces. For example, "аренда && офис" matches only if both
                    // "аренда" and "офис" occur.
                    List<string> keywords = this.Keyword.Split(new string[] { "&&" }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToList();
                    // A keyword made only of separators, such as "&&", splits into nothing and
                    // never matches.
                    if (keywords.Count > 0)
                    {
                        result = true;
                        foreach (string keyword in keywords)
                        {
                            if (!value.Contains(keyword))
                            {
                                result = false;
                                break;
                            }
                        }
                    }
                }
                else if (this.Keyword.Contains("||"))
                {
                    List<string> keywords = this.Keyword.Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToList();
                    if (keywords.Count > 0)
                    {
                        foreach (string keyword in keywords)
                        {
                            if (value.Contains(keyword))
                            {
                                result = true;
                                break;
                            }
                        }
                    }
                }
            }
            else // если нужно найти совпадение по левой и правой частям искомой подстроки
            {
                // Both sides of "%fio%" must be non-empty. A template such as "%fio% оплата" never
                // matches.
                if (!String.IsNullOrEmpty(this._leftPart) && !String.IsNullOrEmpty(this._rightPart))
                {
                    // matchValue is whatever the helper returns for the two parts and the value.
                    // Any non-empty result counts as a match and is passed out to the caller of
                    // Match.
                    matchValue = OBBELOR.Libs.Text.Html.GetTagText(this._leftPart, this._rightPart, value);
                    if (!String.IsNullOrEmpty(matchValue))
                        result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// провери на совпадение фразы в значении, плюс наличие необходимых параметров инн-кпп по правилам перевода денежных средств
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool Match(string value, string inn, string kpp, out string matchValue)
        {
            matchValue = "";
            // Disabled rules never match and return an empty matchValue.
            if (this.IsDisabled)
            {
                return false;
            }
            bool result = false;
            if (!String.IsNullOrEmpty(this.Keyword))
            {
                value = value.ToLower();
                if (this.KeywordMatch(value, out matchValue))
                {
                    result = true;
                    // INN narrows a keyword match only when both the payment and the rule have
                    // one. Rule INN "7700" with an empty payment INN still matches.
                    if (!String.IsNullOrEmpty(inn) && !String.IsNullOrEmpty(this.Inn))
                    {
                        if (inn != this.Inn)
                            result = false;
                    }

                    // KPP "0" on either side counts as absent. Payment KPP "0" against rule KPP
                    // "123" skips the KPP check.
                    string vKpp = kpp;
                    if (vKpp == "0")
                        vKpp = "";
                    string rKpp = this.Kpp;
                    if (rKpp == "0")
                        rKpp = "";

                    if (!String.IsNullOrEmpty(vKpp) && !String.IsNullOrEmpty(rKpp))
                    {
                        if (vKpp != rKpp)
                            result = false;
                    }
                }
                else
                    result = false;
            }
            else // пробуем найти по инн-кпп
            {
                // Without a keyword, a match requires both INNs to be present and equal. KPP is
                // then checked only if the INN matched.
                result = false;
                if (!String.IsNullOrEmpty(inn) && !String.IsNullOrEmpty(this.Inn))
                {
                    if (inn == this.Inn)
                        result = true;
                }

                string vKpp = kpp;
                if (vKpp == "0")
                    vKpp = "";
                string rKpp = this.Kpp;
                if (rKpp == "0")
                    rKpp = "";

                if (result && !String.IsNullOrEmpty(vKpp) && !String.IsNullOrEmpty(rKpp))
                {
                    if (vKpp != rKpp)
                        result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// если грузим из базы данных, то дополнительно инициализируем используемые в связи с ключевыми словами данные. по хорошему, конечно, это функционал контроллера ImportPaymentRulesController
        /// </summary>
        public void InitRuleParams()
        {
            // при записи в файл разделитель ';' подменялся на '+++'. если понадобится в ключевых словах перенести точку с запятой, то прописываем три плюса
            this.Keyword = this.Keyword.Replace("+++", ";");
            // Keyword must contain "%fio%" exactly once, so that the split gives two parts.
            // Otherwise the template fields keep their previous values.
            if (this.Action == ImportPaymentRuleAction.SearchByClientFio && !String.IsNullOrEmpty(this.Keyword))
            {
                string[] parts = this.Keyword.Split(new string[] { @"%fio%" }, StringSplitOptions.None);
                if (parts.Length == 2)
                {
                    this._leftPart = parts[0];
                    this._rightPart = parts[1];
                }
            }
        }

        /// <summary>
        /// по названию категории получаем связанный с ними объект FinCategory. отдельный объект, т.к. при поиске по ключевым словам - его значения нужно брать по типу витрины CategoriesControl.CategoriesShowTypes.AllCategories
        /// </summary>
        public string CategoryTitle
        {
            get { return this._categoryTitle; }
            set
            {
                // Clearing the cache makes the next read of Category look the category up again
                // under the new title.
                this._categoryTitle = value;
                this._category = null;
            }
        }

        private FinCategory _category;

        /// <summary>
        /// объект для хранения параметра связанный с названием категорией CategoryTitle, getter
        /// </summary>
        [JsonIgnore]
        public FinCategory Category
        {
            get
            {
                if (this._category == null && !String.IsNullOrEmpty(this.CategoryTitle))
                {
                    // If the lookup returns null, nothing is cached and the lookup repeats on the
                    // next access.
                    this._category = CategoriesFactory.GetCategoryByTitleFromBuffer(this.CategoryTitle);
                }
                return this._category;
            }
        }

        /// <summary>
        /// проверка правила на корректность
        /// </summary>
        /// <returns>All values is empty - FALSE (not valid)</returns>
        [JsonIgnore]
        public bool IsValid
        {
            get
            {
                // A KPP of "0" counts as filled here, although Match treats it as empty.
                return (!String.IsNullOrEmpty(this.Keyword) || !String.IsNullOrEmpty(this.Inn) || !String.IsNullOrEmpty(this.Kpp));
            }
        }
    }
}
