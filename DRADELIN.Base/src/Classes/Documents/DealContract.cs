/*
 * Adapts the field list inherited from SimpleDocument into a deal form and adds the deal member.
 * GetFieldsValues builds the base fields, then makes four changes: it drops the end date, relabels
 * the start date as the deal date, shrinks the title and appends a deal_member field that carries
 * DealMember as JSON. SetFieldsValues lets the base consume the standard codes first and then
 * reads deal_member back from the same group.
 */
using LANBEREX.Fields;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace DRADELIN.Base.Classes.Documents
{
    public class DealContract : SimpleDocument
    {



        //Кто выступает в сделке в лице субагента
        public Fio DealMember { get; set; } = new Fio();

        public override FieldGroup GetFieldsValues()
        {
            FieldGroup result = base.GetFieldsValues();

            // Each adjustment looks up the field by its code and changes it only when the lookup
            // returned at least one match, so a base form without that code is left as it is.
            List<Field> lstTmp = result.GetFiledsByFieldCode("doc_dateTo");
            if (lstTmp != null && lstTmp.Count > 0)
                result.Fields.Remove(lstTmp[0]);
            lstTmp = result.GetFiledsByFieldCode("doc_dateFrom");
            if (lstTmp != null && lstTmp.Count > 0)
                lstTmp[0].Title = "Дата сделки";
            lstTmp = result.GetFiledsByFieldCode("doc_title");
            if (lstTmp != null && lstTmp.Count > 0)
                lstTmp[0].Size = 2;

            //ФИО участника договора
            Field fld = new Field("Участник сделки", DealMember.Json);
            fld.Code = "deal_member";
            fld.FieldType = "complex_XL.Base|Classes.Fio,DRADELIN.Base.UI|Classes.Fio.ctrlFio";
            fld.Lng = "ru";
            fld.Size = 4;
            result.Fields.Add(fld);



            //То что еще будет предложено к заполнению пользователю
            return result;
        }

        public override void SetFieldsValues(FieldGroup group)
        {
            //Дополняем данные из анкеты вендинг
            base.SetFieldsValues(group);
            if (group != null)
            {
                if (group.Fields != null)
                {
                    foreach (Field fld in group.Fields)
                    {
                        switch (fld.Code)
                        {
                            // A missing complex value resets DealMember to a new empty Fio instead
                            // of keeping the previous participant.
                            case "deal_member":
                                if (fld.ComplexValue != null)
                                    DealMember = fld.ComplexValue as Fio;
                                else
                                    DealMember = new Fio();
                                break;
                           
                        }
                    }
                }
            }
        }
    }
}
