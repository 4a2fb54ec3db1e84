/*
 * Represents the document described as "Полис КАСКО". It reuses SimpleDocument's number, dates and
 * title, and adds five string values: insured sum, premium, age, experience and franchise.
 * GetFieldsValues builds an editable field group from the base group plus these values.
 * SetFieldsValues reads edits back by field code, so every code used in one method must match the
 * other.
 */
namespace DRADELIN.Base.Classes.Documents
{
	using LANBEREX.Fields;
	using Newtonsoft.Json;
    using static DRADELIN.Base.Classes.Utils;
    using DRADELIN.Base.Utils;

    public class KASKO : SimpleDocument
	{
		/// <summary>
		/// сумма страховки
		/// </summary>
		[JsonProperty(nameof(InsuredSum))]
		protected string _insuredSum = "";
		/// <summary>
		/// Each backing field is serialized under its public property name through JsonProperty,
		/// while the property itself carries JsonIgnore, so each value is written once.
		/// </summary>
		[JsonProperty(nameof(InsuredPremium))]
		protected string _insuredPremium = "";
		[JsonProperty(nameof(InsuredAge))]
		protected string _insuredAge = "";
		[JsonProperty(nameof(InsuredExperience))]
		protected string _insuredExperience = "";
		[JsonProperty(nameof(InsuredFranchise))]
		protected string _insuredFranchise = "";

		public override string ClassDescription { get { return "Полис КАСКО"; } }

		public string InsuranceCompany => this.DocumentTitle;

		/// <summary>
		/// Unlike the other values it has neither JsonProperty nor JsonIgnore; in the field group
		/// it is offered only when ProgramRegion is "1".
		/// </summary>
		public string PolisContractNuber { get; set; } = "";
		[JsonIgnore]
		public string InsuredSum { get { return _insuredSum ?? ""; } set { _insuredSum = value ?? ""; } }
		[JsonIgnore]
		public string InsuredPremium { get { return _insuredPremium ?? ""; } set { _insuredPremium = value ?? ""; } }
		[JsonIgnore]
		public string InsuredAge { get { return _insuredAge ?? ""; } set { _insuredAge = value ?? ""; } }
		[JsonIgnore]
		public string InsuredExperience { get { return _insuredExperience ?? ""; } set { _insuredExperience = value ?? ""; } }
		[JsonIgnore]
		public string InsuredFranchise { get { return _insuredFranchise ?? ""; } set { _insuredFranchise = value ?? ""; } }
		public override FieldGroup GetFieldsValues()
		{
			// The GetField calls below rely on the base group holding the doc_number and doc_title
			// codes.
			var result = base.GetFieldsValues();

			Field field = null;
			if (Base.Config.ProgramRegion == "1")
			{
				field = new Field("Номер договора", this.PolisContractNuber);
				field.Code = "PolisContractNuber";
				field.FieldType = "input";
				field.Size = 1;
				field.IsRequired = false;
				field.Lng = "en";
				// Inserted at index 0 so it comes ahead of the base fields.
				result.Fields.Insert(0, field);
			}
			result.GetField("doc_number").Title = "Номер полиса";
			result.GetField("doc_title").Title = "Страховая компания";
			// The appended fields read the backing values directly; sum, premium and age are typed
			// "summ-int", while experience and franchise are plain input.
			field = new Field("Страх.сумма", _insuredSum);
			field.Code = "insured_sum";
			field.FieldType = "summ-int";
			field.Size = 1;
			field.IsRequired = false;
			field.Lng = "ru";
			result.Fields.Add(field);
			field = new Field("Страх.премия", _insuredPremium);
			field.Code = "insured_premium";
			field.FieldType = "summ-int";
			field.Size = 1;
			field.IsRequired = false;
			field.Lng = "ru";
			result.Fields.Add(field);
			field = new Field("Возраст", _insuredAge);
			field.Code = "insured_age";
			field.FieldType = "summ-int";
			field.Size = 1;
			field.IsRequired = false;
			field.Lng = "ru";
			result.Fields.Add(field);
			field = new Field("Стаж", _insuredExperience);
			field.Code = "insured_experience";
			field.FieldType = "input";
			field.Size = 1;
			field.IsRequired = false;
			field.Lng = "ru";
			result.Fields.Add(field);
			field = new Field("Франшиза", _insuredFranchise);
			field.Code = "insured_franchise";
			field.FieldType = "input";
			field.Size = 1;
			field.IsRequired = false;
			field.Lng = "ru";
			result.Fields.Add(field);
			return result;
		}

		public override void SetFieldsValues(FieldGroup group)
		{
			// The base handles the doc_* codes first; this loop picks up only this class's codes
			// and skips any others.
			base.SetFieldsValues(group);
			if (group != null && group.Fields != null)
			{
				foreach (Field field in group.Fields)
				{
					switch (field.Code)
					{
						case "PolisContractNuber":
							PolisContractNuber = field.Value;
							break;
						case "insured_sum":
							// Sum, premium and age are normalized through CommonTools.GetInt; a
							// result of "0" is stored as empty, so an entry of "0" reads back
							// blank.
							_insuredSum = CommonTools.GetInt(field.Value).ToString();
							if (_insuredSum == "0")
								_insuredSum = "";
							break;
						case "insured_premium":
							_insuredPremium = CommonTools.GetInt(field.Value).ToString();
							if (_insuredPremium == "0")
								_insuredPremium = "";
							break;
						case "insured_age":
							_insuredAge = CommonTools.GetInt(field.Value).ToString();
							if (_insuredAge == "0")
								_insuredAge = "";
							break;
						case "insured_experience":
							// Experience and franchise are kept verbatim, without numeric
							// normalization.
							_insuredExperience = field.Value;
							break;
						case "insured_franchise":
							_insuredFranchise = field.Value;
							break;
					}
				}
			}
		}

	}
}
