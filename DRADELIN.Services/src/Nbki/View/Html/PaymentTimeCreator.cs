/*
 * Turns an account's payment history into display cells, one per payment, each holding the
 * payment's text, a CSS colour class chosen from its status, and a month label. The labels count
 * backwards one month at a time from the account's state update date, so entry i describes the
 * month i months before that date. Payments are read by index up to PaymentsTotalCount. No cells
 * are produced when the update date is missing.
 */
using System;
using System.Collections.Generic;
using DRADELIN.Services.Nbki.DataModel.SimpleModel.Out.Base;

namespace DRADELIN.Services.Nbki.View.Html
{
    public static class PaymentTimeCreator
    {


        /// <summary>
        /// As an iterator, this method runs the null check only when enumeration begins, not at the
        /// call. Payments must hold at least PaymentsTotalCount entries, or indexing throws.
        /// </summary>
        public static IEnumerable<PaymentTime> CreatePayments(this AccountData instance)
        {
            if (instance == null)
                throw new ArgumentNullException(nameof(instance));

            var stateLastUpdateDate = instance.StateLastUpdateDate;

            for (int i = 0; i < instance.PaymentsTotalCount; i++)
            {
                var value = instance.Payments[i].ToPaymentTime();
                // "color3" is the fallback for any status not listed in the switch below.
                var colorClass = "color3";

                switch (instance.Payments[i])
                {
                    case PaymentTimeEnumeration.New:
                        colorClass = "color2";

                            break;
                    case PaymentTimeEnumeration.Correct:
                        colorClass = "color1";

                        break;
                    case PaymentTimeEnumeration.Expiration1:
                        colorClass = "color9";
                        break;
                    case PaymentTimeEnumeration.Expiration2:
                        colorClass = "color4";
                        break;
                    case PaymentTimeEnumeration.Expiration3:
                        colorClass = "color5";
                        break;
                    case PaymentTimeEnumeration.Expiration4:
                        colorClass = "color6";
                        break;
                    case PaymentTimeEnumeration.Expiration5:
                        colorClass = "color7";
                        break;
                    // These three statuses share one class.
                    case PaymentTimeEnumeration.Hopeles:
                    case PaymentTimeEnumeration.DealChange:
                    case PaymentTimeEnumeration.Guarantee:
                        colorClass = "color8";
                        break;
                }

                var head = "-";

                // The yield sits inside this check, so a null date produces no cells at all, even
                // when payments exist.
                if (stateLastUpdateDate != null)
                {
                    // ReSharper disable once PossibleInvalidOperationException
                    switch (stateLastUpdateDate.Value.Month)
                    {
                        // January shows the two-digit year instead of a month letter, which marks
                        // year boundaries in the row; every other month gets a single letter. For
                        // example, starting from month 3, the labels run month 3's letter, month
                        // 2's letter, the year digits for month 1, then month 12's letter.
                        case 1:
                            head = stateLastUpdateDate.Value.ToString("yy");
                            break;
                        case 2:
                            head = "Ф";
                            break;
                        case 3:
                            head = "М";
                            break;
                        case 4:
                            head = "А";
                            break;
                        case 5:
                            head = "М";
                            break;
                        case 6:
                            head = "И";
                            break;
                        case 7:
                            head = "И";
                            break;
                        case 8:
                            head = "А";
                            break;
                        case 9:
                            head = "С";
                            break;
                        case 10:
                            head = "О";
                            break;
                        case 11:
                            head = "Н";
                            break;
                        case 12:
                            head = "Д";
                            break;
                    }

                    // SUB 1 MONTH
                    stateLastUpdateDate = stateLastUpdateDate.Value.AddMonths(-1);

                    yield return new PaymentTime()
                    {
                        Text = value,
                        Month = head,
                        ColorClass = colorClass
                    };
                }
            }
        }
    }

    /// <summary>
    /// A mutable value type holding one rendered cell: the payment text, its CSS class and the
    /// month label above it.
    /// </summary>
    public struct PaymentTime
    {
        public string ColorClass { get; set; }

        public string Text { get; set; }

        public string Month { get; set; }
    }
}
