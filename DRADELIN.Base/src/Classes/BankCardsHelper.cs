/*
 * Guesses a card type from the leading digits of a card number by testing it against prefix
 * regular expressions.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace DRADELIN.Base.Classes
{
    public static class BankCardsHelper
    {
        private static readonly Dictionary<Regex, CardType> CardRegex = new Dictionary<Regex, CardType>
        {
            {new Regex("^(4026|417500|4405|4508|4844|4913|4917)"), CardType.VisaElectron},
            {new Regex("^(62|88)"), CardType.UnionPay},
            {new Regex("^6(?:011|4|5)"), CardType.Discover},
            {new Regex("^(50|5[6-9]|6)"), CardType.Maestro},
            {new Regex("^4"), CardType.Visa},
            {new Regex("^(5[1-5]|(?:222[1-9]|22[3-9][0-9]|2[3-6][0-9]{2}|27[01][0-9]|2720))"), CardType.MasterCard},
            {new Regex("^3[47]"), CardType.Amex},
            {new Regex("^3(?:0([0-5]|95)|[689])"), CardType.Diners},
            {new Regex("^(?:2131|1800|(?:352[89]|35[3-8][0-9]))"), CardType.Jcb},
            {new Regex("^220[0-4]"), CardType.MIR}
        };

        /// <summary>
        /// Keys are tried in dictionary enumeration order and the first match wins, which matters
        /// where prefixes overlap. For example, a number starting 4026 fits both the first pattern
        /// and the plain "^4" one. No match gives null, and number must not be null because
        /// Regex.IsMatch rejects null.
        /// </summary>
        public static CardType? GetCardTypeByNumber(string number)
        {
            foreach(var regex in CardRegex.Keys)
            {
                if(regex.IsMatch(number))
                {
                    return CardRegex[regex];
                }
            }
            return null;
        }
    }
}
