/*
 * Cleans free-text Russian company names, splits off their legal-form prefix, and maps
 * ActivitiesTypes values to Russian display labels. TrimCompanyName is the shared cleaning step.
 * IsIndividual and GetCompanyInfo both run it first, then test the lowered result against one
 * table of sole-proprietor prefixes. GetCompanyInfo then goes through an ordered chain of
 * legal-form checks, stops at the first match and re-cleans the rest of the name. Apart from the
 * read-only pattern array, the class holds no state.
 */
using System.Linq;
using System.Runtime.Remoting.Messaging;
using DRADELIN.Base.Companies;

namespace DRADELIN.Base.UtilsContainer
{
    public static class CompanyUtils
    {
        /// <summary>
        /// Turns every quote style into a plain double quote: apostrophes and « » are replaced and
        /// outer quotes are trimmed. Four passes then collapse doubled quotes, and each pass turns
        /// a run of n quotes into ceil(n/2), so runs of up to 16 end as one quote. Null or empty
        /// input is returned unchanged.
        /// </summary>
        public static string TrimCompanyName(string companyName)
        {
            if (!string.IsNullOrEmpty(companyName))
            {
                var res = companyName.
                            Trim().Replace('\'', '\"').Replace("«", "\"").Replace("»", "\"").
                            Trim('\"').Replace("\"\"", "\"").Replace("\"\"", "\"").Replace("\"\"", "\"").Replace("\"\"", "\"").
                            Trim().Trim('\"');

                // A single leftover quote has no partner and is removed. Example: "ООО «Ромашка»"
                // becomes ООО "Ромашка" and loses its trailing quote in the trim. That leaves one
                // quote, so the result is ООО Ромашка.
                if (res.Count(x => x == '\"') == 1)
                {
                    res = res.Replace("\"", "");
                }
                return res;
            }
            return companyName;
        }

        /// <summary>
        /// Lower-case sole-proprietor prefixes: the short form and spelling variants of the full
        /// phrase. Each ends with a space, so "ип петров" matches, but a name that only begins with
        /// those letters, such as "ипотека", does not.
        /// </summary>
        static readonly string[] _individualPatterns = new string[]
        {
            "ип ",
            "индивидуальный предприниматель ",
            "индивидуальный предпрениматель ",
            "индивидуальный предпренематель ",
            "индивидуальный предпринематель ",
            "индевидуальный предприниматель ",
            "индевидуальный предпрениматель ",
            "индевидуальный предпренематель ",
            "индевидуальный предпринематель ",
            "индиведуальный предприниматель ",
            "индиведуальный предпрениматель ",
            "индиведуальный предпренематель ",
            "индиведуальный предпринематель ",
            "индеведуальный предприниматель ",
            "индеведуальный предпрениматель ",
            "индеведуальный предпренематель ",
            "индеведуальный предпринематель "
        };
        /// <summary>
        /// True when the cleaned, lower-cased name starts with any of the patterns. The name must
        /// not be null, because TrimCompanyName passes null through and ToLower then throws.
        /// </summary>
        public static bool IsIndividual(string companyName)
        {
            bool result = false;

            companyName = TrimCompanyName(companyName);

            string companyNameLower = companyName.ToLower();
            foreach (string pattern in _individualPatterns)
            {
                if (companyNameLower.StartsWith(pattern))
                {
                    result = true;
                    break;
                }
            }

            return result;
        }
        /// <summary>
        /// Sets companyType to a short legal-form code through the ref parameters and cuts that
        /// form off companyName. Sole-proprietor patterns are tried first, then each form's full
        /// wording before its abbreviation, and the first hit returns. If nothing matches,
        /// companyType keeps the caller's value and companyName is only cleaned.
        /// </summary>
        public static void GetCompanyInfo(ref string companyType, ref string companyName)
        {
            companyName = TrimCompanyName(companyName);

            string companyNameLower = companyName.ToLower();
            foreach (string pattern in _individualPatterns)
            {
                if (companyNameLower.StartsWith(pattern))
                {
                    companyType = "ИП";
                    // The match uses the lowered copy, but the cut is taken from the original
                    // text, so the name keeps its case. Example: "ИП Иванов И.И." gives type ИП
                    // and name "Иванов И.И.".
                    companyName = companyName.Substring(pattern.Length, companyName.Length - pattern.Length);
                    return;
                }
            }

            if (companyName.StartsWith("\"") && companyName.EndsWith("\""))
            {
                if (companyName.IndexOf("\"",1) == companyName.Length - 1)
                {
                    companyName = companyName.Substring(1, companyName.Length - 2);
                }
                else
                {
                    companyName = companyName.Substring(1, companyName.Length - 1);
                }
            }

            var prefix = "ООО";
            var postfix = "Общество с ограниченной ответственностью";
            // The comparison ignores case, so a lower-case full form matches too. The remainder
            // goes through TrimCompanyName again to drop the separating space and any quotes
            // around the name.
            if (companyName.StartsWith(postfix, System.StringComparison.InvariantCultureIgnoreCase))
            {
                companyName = TrimCompanyName(companyName.Substring(postfix.Length));
                companyType = prefix;
                return;
            }
            postfix = "ООО";
            // Example: "ООО Ромашка" gives Substring(3) = " Ромашка", which is trimmed to
            // "Ромашка" with type ООО.
            if (companyName.StartsWith(postfix, System.StringComparison.InvariantCultureIgnoreCase))
            {
                companyName = TrimCompanyName(companyName.Substring(postfix.Length));
                companyType = prefix;
                return;
            }


            prefix = "ЗАО";
            postfix = "Закрытое акционерное общество";
            if (companyName.StartsWith(postfix, System.StringComparison.InvariantCultureIgnoreCase))
            {
                companyName = TrimCompanyName(companyName.Substring(postfix.Length));
                companyType = prefix;
                return;
            }
            postfix = "ЗАО";
            if (companyName.StartsWith(postfix, System.StringComparison.InvariantCultureIgnoreCase))
            {
                companyName = TrimCompanyName(companyName.Substring(postfix.Length));
                companyType = prefix;
                return;
            }


            prefix = "ОАО";
            postfix = "Открытое акционерное общество";
            if (companyName.StartsWith(postfix, System.StringComparison.InvariantCultureIgnoreCase))
            {
                companyName = TrimCompanyName(companyName.Substring(postfix.Length));
                companyType = prefix;
                return;
            }
            postfix = "ОАО";
            if (companyName.StartsWith(postfix, System.StringComparison.InvariantCultureIgnoreCase))
            {
                companyName = TrimCompanyName(companyName.Substring(postfix.Length));
                companyType = prefix;
                return;
            }

            prefix = "НКО";
            postfix = "Некоммерческая организация";
            if (companyName.StartsWith(postfix, System.StringComparison.InvariantCultureIgnoreCase))
            {
                companyName = TrimCompanyName(companyName.Substring(postfix.Length));
                companyType = prefix;
                return;
            }
            postfix = "НКО";
            if (companyName.StartsWith(postfix, System.StringComparison.InvariantCultureIgnoreCase))
            {
                companyName = TrimCompanyName(companyName.Substring(postfix.Length));
                companyType = prefix;
                return;
            }

            prefix = "АНО";
            postfix = "Автономная некоммерческая организация";
            if (companyName.StartsWith(postfix, System.StringComparison.InvariantCultureIgnoreCase))
            {
                companyName = TrimCompanyName(companyName.Substring(postfix.Length));
                companyType = prefix;
                return;
            }
            postfix = "АНО";
            if (companyName.StartsWith(postfix, System.StringComparison.InvariantCultureIgnoreCase))
            {
                companyName = TrimCompanyName(companyName.Substring(postfix.Length));
                companyType = prefix;
                return;
            }

            // For a partnership, the stored type is the full word itself rather than an
            // abbreviation.
            prefix = "Товарищество";
            postfix = "Товарищество";
            if (companyName.StartsWith(postfix, System.StringComparison.InvariantCultureIgnoreCase))
            {
                companyName = TrimCompanyName(companyName.Substring(postfix.Length));
                companyType = prefix;
                return;
            }
        }

        /// <summary>
        /// Extension method that gives the display label for an ActivitiesTypes value. Any value
        /// not listed returns an empty string instead of throwing.
        /// </summary>
        public static string ToBaseViewRepresentation(this ActivitiesTypes activitiesTypes)
        {
            switch (activitiesTypes)
            {
                case ActivitiesTypes.None:              return "Неважно";
                case ActivitiesTypes.Unspecified:       return "Неопределенный";
                case ActivitiesTypes.Leasing:           return "Лизинг";
                case ActivitiesTypes.MFK:               return "МФК";
                case ActivitiesTypes.MKK:               return "МКК";
                case ActivitiesTypes.Pawnshop:          return "Ломбард";
                case ActivitiesTypes.Rent:              return "Прокат (аренда)";
                case ActivitiesTypes.Provider:          return "Поставщик";
                case ActivitiesTypes.IP:                return "ИП";
                case ActivitiesTypes.vatIP:             return "ИП с НДС";
                case ActivitiesTypes.SZ_IP:             return "ИП на налоге на профессиональный доход";
                case ActivitiesTypes.PartsOnlyRetail:   return "Розничная торговля запчастями";
                case ActivitiesTypes.PartsAndCarsCommission: return "Комиссионная торговля запчастями и автомобилями";
                default:
                    return string.Empty;
            }
        }
    }
}
