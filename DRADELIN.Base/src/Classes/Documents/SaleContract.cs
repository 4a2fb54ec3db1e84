/*
 * Presents a SimpleContract as a sale contract. When the base form leaves doc_title empty, it
 * fills that field with the contract-type name, so a new contract opens with a title already set.
 */
using System;
using System.Data.SqlClient;
using OBBELOR.Libs;
using LANBEREX.Fields;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace DRADELIN.Base.Classes.Documents
{
    /// <summary>
    /// Договор купли-продажи
    /// </summary>
    public class SaleContract : SimpleContract
    {
        public override string ClassDescription
        {
            get
            {
                return "Договор купли-продажи";
            }
        }
    public override FieldGroup GetFieldsValues() {
      FieldGroup result = base.GetFieldsValues();
      if (String.IsNullOrEmpty(result.GetField("doc_title").Value)) {
        result.GetField("doc_title").Value = "Договор купли-продажи";
      }
      return result;
    }
  }
}
