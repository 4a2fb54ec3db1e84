/*
 * Reads per-control group and item ids from the current request's query string and builds URLs
 * that carry such parameters. Each control gets its own keys, made of a fixed prefix, an
 * underscore and the control id, so several controls on one page can hold separate values. Ids
 * that are missing, empty or not parseable as a 64-bit integer are read as 0. CombineUrl appends
 * name=value pairs as a new query string to a URL that has none yet.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using Tortalor.Aquilon2.Core;

namespace Tortalor.Aquilon2.ClientEnvironment
{
    /// <summary>
    /// Класс, отвечающий за считывание параметров из строки запроса
    /// </summary>
    public class CommandString
    {
        #region consts

        public const string GroupIdKey = "gid";
        public const string ItemIdKey = "iid";

        #endregion

        /// <summary>
        /// Request context whose query string the getters read; it is set once, in the constructor.
        /// </summary>
        private HttpContext _context;
        
        public CommandString(HttpContext context)
        {
            this._context = context;
        }

        public long GetCatalogId(long controlId)
        {
            return 0;
        }

        public long GetGroupId(long controlId)
        {
            // For controlId 7 the key read is "gid_7".
            string urlVariable = _context.Request.QueryString[GetGroupParamName(controlId)];
            if ((urlVariable == null) || (urlVariable == ""))
                return 0;
            // Convert.ToInt64 throws on text such as "abc" or on a number beyond the long range,
            // and both cases give 0, as a missing key does.
            try
            {
                return Convert.ToInt64(urlVariable);
            }
            catch
            {
                return 0;
            }
        }

        public long GetItemId(long controlId)
        {
            // Same rules as GetGroupId with the "iid" prefix: controlId 7 reads "iid_7".
            string urlVariable = _context.Request.QueryString[GetItemParamName(controlId)];
            if ((urlVariable == null) || (urlVariable == ""))
            {
                return 0;
            }
            try
            {
                return Convert.ToInt64(urlVariable);
            }
            catch
            {
                return 0;
            }

        }

        public static string GetItemParamName(long controlId)
        {
            return ItemIdKey + "_" + controlId;
        }

        public static string GetGroupParamName(long controlId)
        {
            return GroupIdKey + "_" + controlId;
        }

        public static string CombineUrl(string url, System.Web.UI.Pair[] values)
        {
            string path = url;
            // A URL that already contains "?" is returned as is.
            if (url.IndexOf("?") <= -1)
            {
                // With no pairs the URL is returned unchanged rather than getting a bare "?".
                if (values.Length <= 0)
                    return path;
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("?");
                foreach (System.Web.UI.Pair pair in values)
                    stringBuilder.Append(pair.First.ToString() + "=" + pair.Second.ToString() + "&");
                // Drops the trailing "&": url "list.aspx" with pairs (gid_7, 12) and (iid_7, 3)
                // gives "list.aspx?gid_7=12&iid_7=3".
                stringBuilder.Remove(stringBuilder.Length - 1, 1);
                path += stringBuilder.ToString();
            }
            else
            {
                foreach (System.Web.UI.Pair pair in values)
                    url.IndexOf(pair.First.ToString());
            }
            return path;
        }
    }
}
