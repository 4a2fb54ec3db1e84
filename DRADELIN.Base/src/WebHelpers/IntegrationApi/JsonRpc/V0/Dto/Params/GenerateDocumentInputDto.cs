/*
 * Carries the parameters for generating a document for a client. Most members are public fields
 * rather than properties, and Newtonsoft.Json handles both alike through their JsonProperty names.
 * Defaults mark unset values: 0 for most ids and numbers, -1 for OperationId, CalcOperationId,
 * ClientLegalType, CompanyId and BaseObjectId, empty strings, and DateTime2.MinSystemDate for
 * dates. StringDocumentNumber falls back to the numeric DocumentNumber when no string has been
 * set.
 */
using System;
using OBBELOR.Libs;
using Newtonsoft.Json;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0.Dto.Params
{
	public class GenerateDocumentInputDto : BasicClientInputDto
	{
		[JsonProperty("DocumentObjectId")]
		public long DocumentObjectId = 0;   //ID договора, если требуется

		[JsonProperty("DocumentId")]
		public int DocumentId = 0;          //ID типа документа

		[JsonProperty("Summ")]
		public double Summ = 0;

		[JsonProperty("CurrentUserId")]
		public long CurrentUserId = 0;

		[JsonProperty("DocumentNumber")]
		public long DocumentNumber = 0;     //номер договора, если требуется

		[JsonProperty("DogovorSignUserId")]
		public long DogovorSignUserId = 0;

		[JsonProperty("LongAttribute_1")]
		public long LongAttribute_1 = 0;    //Месячное/Квитанция за доставку

		[JsonProperty("LongAttribute_2")]
		public long LongAttribute_2 = 0;    //Только долги

		[JsonProperty("BoolAttribute_1")]
		public bool BoolAttribute_1 = false;   //Основной
		
		[JsonProperty("BoolAttribute_2")]
		public bool BoolAttribute_2 = false;   //Складской

		[JsonProperty("FilialId")]
		public long FilialId = 0;  //Отделение

		[JsonProperty("BaseObjectType")]
		public int BaseObjectType = 0;   //Объект-ключ

		[JsonProperty("IsNds")]
		public bool IsNds = false;   //НДС, только для выверки

		/// <summary>
		/// Nullable and separate from DocumentObjectId; the class does not keep the two in step.
		/// </summary>
		[JsonProperty("ContractId")]
		public long? ContractId { get; set; }

		[JsonProperty("AdditionalType")]
		public string AdditionalType { get; set; } = "";

		/// <summary>
		/// The getter returns the stored string if it is non-empty and otherwise DocumentNumber as
		/// text. With DocumentNumber 157 and nothing set it yields "157"; after setting "A-12" it
		/// yields "A-12". Setting null or "" brings back the fallback, so serialization always
		/// writes a value, and a round trip turns an unset string into the number's text.
		/// </summary>
		[JsonProperty("StringDocumentNumber")]
		public string StringDocumentNumber
		{
			get
			{
				if (!string.IsNullOrEmpty(_stringDocumentNumber))
				{
					return _stringDocumentNumber;
				}
				return DocumentNumber.ToString();
			}
			set { _stringDocumentNumber = value; }
		}
		/// <summary>
		/// Protected so derived classes can read the raw value that the property hides behind its
		/// fallback; ignored by JSON because the property already carries it.
		/// </summary>
		[JsonIgnore]
		protected string _stringDocumentNumber = "";

		[JsonProperty("StructTitle")]
		public string StructTitle = "";

		[JsonProperty("DocumentTitle")]
		public string DocumentTitle = "";

		[JsonProperty("Text1")]
		public string Text1 = "";

		[JsonProperty("Text2")]
		public string Text2 = "";   //для создания в условия

		[JsonProperty("Date")]
		public DateTime Date = DateTime2.MinSystemDate;

		[JsonProperty("Date2")]
		public DateTime Date2 = DateTime2.MinSystemDate;   //дата начала действия

		[JsonProperty("AdditionalParams")]
		public string AdditionalParams = "";   //строка доп параметров для заявки

		/// <summary>
		/// Unlike the 0-default ids above, OperationId and CalcOperationId default to -1, so a test
		/// for "unset" must compare with -1, not 0.
		/// </summary>
		[JsonProperty("OperationId")]
		public long OperationId = -1;         // ид_Операции

		[JsonProperty("PaymentCategories")]
		public string PaymentCategories = "";

		[JsonProperty("CalcOperationId")]
		public long CalcOperationId = -1;         // ид доп операции

		[JsonProperty("OperationDate")]
		public DateTime OperationDate = DateTime2.MinSystemDate;

		[JsonProperty("ClientLegalType")]
		public int ClientLegalType = -1;

		[JsonProperty("FilialTitle")]
		public string FilialTitle = "";				// вывеска

		[JsonProperty("CompanyId")]
		public long CompanyId = -1;					//ид компании

		[JsonProperty("CompanyName")]
		public string CompanyName = "";				// полное имя компании без ОПФ

		[JsonProperty("CompanyShortName")]
		public string CompanyShortName = "";		// короткое имя компании без ОПФ

		[JsonProperty("CompanyOkpo")]
		public string CompanyOkpo = "";				//ОКПО

		[JsonProperty("Director")]
		public string Director = "";

		[JsonProperty("Accountant")]
		public string Accountant = "";

		[JsonProperty("Kassir")]
		public string Kassir = "";

		[JsonProperty("OrderGroupName")]
		public string OrderGroupName = "";

		/// <summary>
		/// Defaults to -1, while BaseObjectType defaults to 0.
		/// </summary>
		[JsonProperty("BaseObjectId")]
		public long BaseObjectId = -1;   

		[JsonProperty("BaseObjectName")]
		public string BaseObjectName = "";                 //квартира

		[JsonProperty("DateAttribute_1")]
		public DateTime DateAttribute_1 = DateTime2.MinSystemDate;

		[JsonProperty("DateAttribute_2")]
		public DateTime DateAttribute_2 = DateTime2.MinSystemDate;
	}
}
