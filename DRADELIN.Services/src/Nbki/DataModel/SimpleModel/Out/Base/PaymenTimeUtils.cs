/*
 * Converts between single-character payment status codes and PaymentTimeEnumeration in both
 * directions. Decoding accepts a Cyrillic or a Latin A for Expiration1 and maps every unlisted
 * character, '6' included, to Unknown. Encoding writes the Cyrillic А for Expiration1 and "-" for
 * Unknown or any other value, so a Latin 'A' or an unlisted character does not round-trip to the
 * same text.
 */
namespace DRADELIN.Services.Nbki.DataModel.SimpleModel.Out.Base
{
    public static class PaymenTimeUtils
    {
        /// <summary>
        /// An extension on char, so a status string can be decoded character by character: "01A"
        /// yields New, Correct, Expiration1.
        /// </summary>
        public static PaymentTimeEnumeration ToPaymentTime(this char instance)
        {
            switch (instance)
            {
                case '0':
                    return PaymentTimeEnumeration.New;
                case '1':
                    return PaymentTimeEnumeration.Correct;
                case '2':
                    return PaymentTimeEnumeration.Expiration2;
                case '3':
                    return PaymentTimeEnumeration.Expiration3;
                case '4':
                    return PaymentTimeEnumeration.Expiration4;
                case '5':
                    return PaymentTimeEnumeration.Expiration5;
                case '7':
                    return PaymentTimeEnumeration.DealChange;
                case '8':
                    return PaymentTimeEnumeration.Guarantee;
                case '9':
                    return PaymentTimeEnumeration.Hopeles;
                //кириллическое А или латинское A
                case 'А':
                case 'A':
                    return PaymentTimeEnumeration.Expiration1;
                default:
                    return PaymentTimeEnumeration.Unknown;
            }
        }
        /// <summary>
        /// Returns a string, not a char; Unknown falls to the default branch and becomes "-", which
        /// the char overload then decodes back to Unknown.
        /// </summary>
        public static string ToPaymentTime(this PaymentTimeEnumeration instance)
        {
            switch (instance)
            {
                case PaymentTimeEnumeration.New:
                    return "0";
                case PaymentTimeEnumeration.Correct:
                    return "1";
                case PaymentTimeEnumeration.Expiration2:
                    return "2";
                case PaymentTimeEnumeration.Expiration3:
                    return "3";
                case PaymentTimeEnumeration.Expiration4:
                    return "4";
                case PaymentTimeEnumeration.Expiration5:
                    return "5";
                case PaymentTimeEnumeration.DealChange:
                    return "7";
                case PaymentTimeEnumeration.Guarantee:
                    return "8";
                case PaymentTimeEnumeration.Hopeles:
                    return "9";
                //Кириллический А  - русская буква, первая буква русского алфавита.
                case PaymentTimeEnumeration.Expiration1:
                    return "А";
                default:
                    return "-";
            }
        }
    }
}
