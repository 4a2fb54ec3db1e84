/*
 * Keeps two role-ID lists for payment requests as '%'-separated strings in static fields, which
 * Init loads and Save writes back under fixed configuration keys. The list properties parse the
 * current strings on each read, so callers change the string fields and then call Save to store
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DRADELIN.Base.PaymentRequests
{
    public class Config
    {
        public static string ApproveRolesIdsValue = "";
        /// <summary>
        /// Each read builds a new list, so changes to the returned list are not kept; for example
        /// "a%%b%" gives ["a","b"], and a null or empty string gives an empty list.
        /// </summary>
        public static List<string> ApproveRolesIds
        {
            get
            {
                var result = new List<string>();
                if (!string.IsNullOrEmpty(ApproveRolesIdsValue))
                    result = ApproveRolesIdsValue.Split(new char[] { '%' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                return result;
            }
        }
        public static string PaymentRolesIdsValue = "";
        public static List<string> PaymentRolesIds
        {
            get
            {
                var result = new List<string>();
                if (!string.IsNullOrEmpty(PaymentRolesIdsValue))
                    result = PaymentRolesIdsValue.Split(new char[] { '%' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                return result;
            }
        }


        /// <summary>
        /// Stores the raw strings, not the parsed lists.
        /// </summary>
        public static void Save()
        {
            DRADELIN.Base.Config.SetConfigurationValue("PaymentRequests-ApproveRolesIds", ApproveRolesIdsValue);
            DRADELIN.Base.Config.SetConfigurationValue("PaymentRequests-PaymentRolesIds", PaymentRolesIdsValue);
        }

        public static bool Init(out string error)
        {
            bool result = false;
            error = "";
            string configerror = "";
            // The two keys are read independently, so a failure on the first still lets the second
            // load, and any messages collect in error, one per line.
            if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentRequests-ApproveRolesIds", out ApproveRolesIdsValue, "", out configerror))
            {
                error += configerror + "\r\n";
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentRequests-PaymentRolesIds", out PaymentRolesIdsValue, "", out configerror))
            {
                error += configerror + "\r\n";
            }

            if (string.IsNullOrEmpty(error))
            {
                result = true;
            }
            // The section label is added once, after both reads, so a successful run returns true
            // with an empty error.
            if (!string.IsNullOrEmpty(error))
            {
                error = "Заявки на оплату:" + error;
            }
            return result;
        }
    }
}
