/*
 * Builds deal records from requests and sends lists of them as JSON through Processor.SendData.
 * GetDeal copies a request's id, last action date, amount, first phone and UTM fields, and gets
 * the status word from GetMangoStatus. Callers collect the deals and pass them to AddDeals.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using DRADELIN.Services.Mango;
using DRADELIN.Services.Mango.Models;
using DRADELIN.Base.Requests;
using Tortalor.Aquilon2.Core;


namespace DRADELIN.Base.Integration
{
    public class Mango
    {
        /// <summary>
        /// A non-zero dealSum replaces the request's own DealSum; the default of 0 keeps the
        /// request's sum.
        /// </summary>
        public static Deal GetDeal(Request request, decimal dealSum = 0)
        {
            Deal deal = null;
            if(request != null)
            {
                // Requests in the Unknown state give null, like a null request, so callers must
                // handle a null deal.
                if (request?.WorkingState != RequestWorkingState.Unknown)
                {
                    // Amount always has two decimals and a dot separator whatever the culture, so
                    // 1500.5 becomes "1500.50". The timestamp always ends in a literal ".000Z",
                    // and the date is not converted to UTC here. ContactPhone is null when the
                    // request has no phones.
                    deal = new Deal
                    {
                        Id = request.ItemID.ToString(),
                        Status = GetMangoStatus(request.WorkingState),
                        Timestamp = request.LastActionDate.ToString("yyyy-MM-ddTHH:mm:ss.000Z"),
                        Amount = (dealSum == decimal.Zero ? request.DealSum : dealSum).ToString("F2").Replace(",","."),
                        ContactPhone = request.Phones?.FirstPhone?.ClearingPhone,
                        UtmSource = request.Utm_source,
                        UtmMedium = request.Utm_medium,
                        UtmCampaign = request.Utm_campaign,
                        UtmContent = request.Utm_content,
                        UtmTerm = request.Utm_term
                    };
                }
            }
            return deal;
        }

        /// <summary>
        /// States not listed here, such as Unknown, map to an empty string.
        /// </summary>
        private static string GetMangoStatus(RequestWorkingState status)
        {
            string result = "";
            switch (status)
            {
                case RequestWorkingState.New:
                    result = "new";
                    break;

                case RequestWorkingState.InProcess:
                    result = "accepted";
                    break;

                case RequestWorkingState.Success:
                case RequestWorkingState.Complete:
                    result = "closed";
                    break;

                case RequestWorkingState.ClientFailure:
                case RequestWorkingState.CompanyFailure:
                case RequestWorkingState.ClientLoss:
                case RequestWorkingState.ProcessingCancel:
                    result = "declined";
                    break;
            }
            return result;
        }

        /// <summary>
        /// The whole list goes out as one JSON array in a single call, so an empty list sends "[]".
        /// </summary>
        public static void AddDeals(List<Deal> deals)
        {
            string responceResult ="";
            // The response text is read and then discarded; only an exception from SendData would
            // show a failure.
            Processor.SendData(JsonConvert.SerializeObject(deals), out responceResult);
        }
    }
}
