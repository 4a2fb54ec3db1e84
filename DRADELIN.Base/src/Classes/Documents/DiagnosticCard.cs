/*
 * Reuses the SimpleDocument form for a diagnostic card. The document title doubles as the issuing
 * company, the number and start date get card-specific labels, and a mileage field is appended.
 * SetFieldsValues runs the base loader and then parses mileage from the same group, so both
 * methods have to agree on the diagnosticCard_milleage code.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using OBBELOR.Libs;

namespace DRADELIN.Base.Classes.Documents
{
    /// <summary>
    /// Здесь указывается компания которая выдала диагностическую карту, вместо организации
    /// </summary>
    public class DiagnosticCard : SimpleDocument
    {
        public override string ClassDescription
        {
            get
            {
                return "Диагностическая карта";
            }
        }

        /// <summary>
        /// Read-only alias of DocumentTitle, so changing the company means editing the doc_title
        /// field.
        /// </summary>
        public string IssueCompany { get {
                return this.DocumentTitle;
            } }

        public int Milleage { get; set; }
        public override LANBEREX.Fields.FieldGroup GetFieldsValues()
        {
            var result = base.GetFieldsValues();

            var field = result.GetField("doc_number");
            field.Title = "Номер";

            field = result.GetField("doc_dateFrom");
            field.Title = "Дата осмотра";

            // The title field holds the issuing company.
            field = result.GetField("doc_title");
            field.Title = "Компания, выдавшая карту";

            //Пробег
            var fld = new LANBEREX.Fields.Field("Пробег при осмотре", this.Milleage > 0 ? this.Milleage.ToString() : "");
            fld.Code = "diagnosticCard_milleage";
            fld.FieldType = "number";
            fld.Size = 1;
            fld.IsRequired = false;
            fld.Lng = "ru";
            result.Fields.Add(fld);

            return result;
        }

        public override void SetFieldsValues(LANBEREX.Fields.FieldGroup group)
        {
            // Here the base loader runs only when the group and its field list are both non-null.
            if (group != null)
            {
                if (group.Fields != null)
                {
                    base.SetFieldsValues(group);
                    //Устанавливаем
                    foreach (LANBEREX.Fields.Field fld in group.Fields)
                    {
                        switch (fld.Code)
                        {
                            case "diagnosticCard_milleage":
                                this.Milleage = Base.Utils.CommonTools.GetInt(fld.Value);
                                break;
                        }
                    }
                }
            }
        }
    }
}
