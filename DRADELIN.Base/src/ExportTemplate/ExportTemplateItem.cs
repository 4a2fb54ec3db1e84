/*
 * Wraps a catalog item as an export template. The company id and the format sit in two generic
 * integer property slots, and the template text sits in the item's MetaDescription. ToString shows
 * the format's display text.
 */
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Chbs;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;

namespace DRADELIN.Base.ExportTemplate
{
    public class ExportTemplateItem : CoreValues
    {
        public const string COMPANY_ID_ALIAS = "intValue0";
        public const string TEMPLATE_FORMAT_ALIAS = "intValue1";

        public ExportTemplateItem(Item item)
            : base(item)
        {
        }

        public long CompanyId
        {
            get
            {
                var result = GetLongPropertyValue(COMPANY_ID_ALIAS);
                // long.MinValue from the property reader is treated as unset, so CompanyId reads
                // -1 when nothing was stored.
                return result == long.MinValue ? -1 : result;
            }
            set
            {
                SetProperty(COMPANY_ID_ALIAS, value);
            }
        }

        public ChbTypes TemplateFormat
        {
            get
            {
                var result = GetLongPropertyValue(TEMPLATE_FORMAT_ALIAS);
                // An unset format maps to 0, the value CreateItem refuses.
                return (ChbTypes)(result != long.MinValue ? result : 0L);
            }
            set
            {
                SetProperty(TEMPLATE_FORMAT_ALIAS, value);
            }
        }

        public string TemplateText
        {
            get
            {
                // Without a backing item, the text reads as an empty string and the setter below
                // drops assignments.
                return DBItem?.MetaDescription ?? "";
            }
            set
            {
                if (DBItem != null)
                    DBItem.MetaDescription = value;
            }
        }

        public override string ToString()
        {
            return TemplateFormat.ToBaseViewRepresentation();
        }
    }
}
