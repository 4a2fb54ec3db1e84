/*
 * Copies an export template's id, format, text and company into plain settable properties. When
 * given null, it builds the copy from an item-less template instead.
 */
using DRADELIN.Base.Chbs;

namespace DRADELIN.Base.ExportTemplate
{
    public class ExportTemplateItemProxy
    {
        public ExportTemplateItemProxy(ExportTemplateItem template)
        {
	        if (template == null)
            {
                template = new ExportTemplateItem(null);
            }
            
            ID = template.ItemID;
            TemplateFormat = template.TemplateFormat;
            TemplateText = template.TemplateText;
            CompanyId = template.CompanyId;
        }

        public long ID { get; set; }

        /// <summary>
        /// Only a negative id counts as new; 0 does not.
        /// </summary>
        public bool IsNewItem { get { return (ID < 0); } }

        public ChbTypes TemplateFormat { get; set; }

        public string TemplateText { get; set; }

        public long CompanyId { get; set; } 

        public override string ToString()
        {
            return TemplateFormat.ToBaseViewRepresentation();
        }
    }
}
