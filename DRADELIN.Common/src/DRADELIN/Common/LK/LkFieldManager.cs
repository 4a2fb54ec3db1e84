/*
 * Answers UI questions about personal account fields by tag, reading only the cached
 * LkConfig.LkFieldsBuffer: a field's name, its description and whether it is enabled. A tag with
 * no cached field gives an empty string or false.
 */
using System.Linq;

namespace DRADELIN.Common.LK
{
    public class LkFieldManager
    {
        public static string GetFieldName(string tag)
        {
            // The first cached field with the tag is used.
            var field = LkConfig.LkFieldsBuffer.Values.FirstOrDefault(x => x.Tag == tag);
            if (field != null)
            {
                return field.Name;
            }

            return string.Empty;
        }

        public static string GetDescription(string tag)
        {
            var field = LkConfig.LkFieldsBuffer.Values.FirstOrDefault(x => x.Tag == tag);
            if (field != null)
            {
                return field.Description;
            }

            return string.Empty;
        }

        public static string GetIsEnableClass(string tag)
        {
            // Unknown or disabled tags get the "div-hidden" class; enabled ones get an empty
            // class.
            string className = "div-hidden";

            if (IsFieldEnabled(tag))
            {
                className = "";
            }

            return className;
        }

        public static bool IsFieldEnabled(string tag)
        {
            var field = LkConfig.LkFieldsBuffer.Values.FirstOrDefault(x => x.Tag == tag);

            if (field != null)
            {
                return field.IsEnable;
            }

            return false;
        }
    }
}
