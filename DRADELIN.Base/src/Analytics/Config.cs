/*
 * Reads the report templates setting from the shared configuration into a static field. Any error
 * text is collected, prefixed with the analytics label and returned. The method succeeds only when
 * no error arose.
 */
using System;

namespace DRADELIN.Base.Analytics
{
    public class Config
    {
        public static long CatalogId = 10;

        public static string ReportTemplatesValue = "";

        public static bool Init(out string error)
        {
            var result = false;
            error = "";
            var err = "";

            if (!DRADELIN.Base.Config.InitConfigurationValue("ReportTemplatesValue", out ReportTemplatesValue, "", out err))
            {
                error += err + System.Environment.NewLine;
            }

            // Success is decided before the label is added, because the prefix would make the
            // error text non-empty.
            if (string.IsNullOrEmpty(error))
            {
                result = true;
            }
            if (!string.IsNullOrEmpty(error))
            {
                error = "Аналитика:" + error;
            }
            return result;
        }
    }
}
