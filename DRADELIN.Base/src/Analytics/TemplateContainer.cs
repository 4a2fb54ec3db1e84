/*
 * Wraps a stored group whose Description holds the JSON of a ReportTemplate and whose Title
 * mirrors the template's title. Template deserializes that JSON once and caches it. Assigning
 * Template, or calling Update, serializes the current template back before the base update, so
 * changes made in place on Template are saved too.
 */
using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;
using OBBELOR.Libs;
using DRADELIN.Base.Common.CoreLink;

namespace DRADELIN.Base.Analytics
{
    public class TemplateContainer: CoreGroup
    {
        public TemplateContainer(Group group) : base(group)
        {
        }

        protected ReportTemplate _template;

        public ReportTemplate Template
        {
            get 
            {
                // An empty Description leaves the template null; the next read tries again.
                if (_template == null && !string.IsNullOrEmpty(base.Description))
                {
                    _template = (ReportTemplate)Newtonsoft.Json.JsonConvert.DeserializeObject(Description, typeof(ReportTemplate), Base.Config.JsonDateFormatSettings);
                }
                return _template;
            }
            set 
            {
                _template = value;
                // Description is cleared before SetValues because SetValues reads Template. If the
                // old JSON were still there, that getter would deserialize it and restore the
                // removed template.
                if (value == null)
                    Description = "";
                SetValues();
            }
        }

        protected void SetValues()
        {
            // Reading through the getter means a template not yet loaded is deserialized and
            // serialized again before being stored.
            if (Template != null)
            {
                Title = _template.Title;
                Description = Newtonsoft.Json.JsonConvert.SerializeObject(_template, Base.Config.JsonDateFormatSettings);
            }
            else 
            {
                Title = "";
                Description = "";
            }
        }

        public override void Update(System.Data.IDbTransaction transaction)
        {
            SetValues();
            base.Update(transaction);
        }

        public override string ToString()
        {
            return Title;
        }
    }
}
