/*
 * Represents the document described as "Полис ОСАГО", adding region-dependent number checking and
 * formatting to SimpleDocument. ProgramRegion "0" selects Osago, "1" selects OsagoRB, and any
 * other value falls back to the base rules. IsValid, GetFieldsValues and SetFieldsValues each
 * branch on this setting, so a new region has to be handled in all three.
 */
namespace DRADELIN.Base.Classes.Documents
{
	using LANBEREX.Fields;
	using Newtonsoft.Json;
    using static DRADELIN.Base.Classes.Utils;
    using DRADELIN.Base.Utils;

    public class OSAGO : SimpleDocument
	{
		public override string ClassDescription { get { return "Полис ОСАГО"; } }


		public override bool IsValid
		{
			get
			{
				bool result = base.IsValid;
				// The number is checked only after the base check passes, so a missing number or
				// date fails before any validator runs.
				if (result)
				{
					if (Base.Config.ProgramRegion == "0")
					{
						result = DRADELIN.Validator.Osago.Validate(_number);
					}
					else
						if (Base.Config.ProgramRegion == "1")
					{
						result = DRADELIN.Validator.OsagoRB.Validate(_number);
					}
				}
				return result;
			}
		}

		public string InsuranceCompany => this.DocumentTitle;
		[JsonIgnore]
		public bool IsValidData => !string.IsNullOrEmpty(this.Number) && this.DateFrom != null && this.DateTo != null;

		[JsonIgnore]
		public string DataString => IsValidData ? $"{this.Number}, действует с {this.DateFrom:dd.MM.yyyy} по {this.DateTo:dd.MM.yyyy}" : "нет";

		public override FieldGroup GetFieldsValues()
		{
			var result = base.GetFieldsValues();
			var fld = result.GetField("doc_number");
			fld.Title = "Номер полиса";
			if (Base.Config.ProgramRegion == "1")
				fld.Lng = "en";
			// Tags the number field with the "OSAGO_NUMBER" validator key for whoever consumes the
			// group.
			result.GetField("doc_number").Validator = "OSAGO_NUMBER";
			result.GetField("doc_title").Title = "Страховая компания";
			return result;
		}

		public override void SetFieldsValues(FieldGroup group)
		{
			// The base has already stored the raw number; the case below overwrites it, using the
			// formatted form when the validator accepts it and the raw text otherwise.
			base.SetFieldsValues(group);
			if (group != null && group.Fields != null)
			{
				foreach (Field field in group.Fields)
				{
					switch (field.Code)
					{
						case "doc_number":
							if (Base.Config.ProgramRegion == "0")
							{
								if (DRADELIN.Validator.Osago.Validate(field.Value))
								{
									_number = DRADELIN.Validator.Osago.Format(field.Value);
								}
								else
								{
									_number = field.Value;
								}
							}
							else
							if (Base.Config.ProgramRegion == "1")
							{
								if (DRADELIN.Validator.OsagoRB.Validate(field.Value))
								{
									_number = DRADELIN.Validator.OsagoRB.Format(field.Value);
								}
								else
								{
									_number = field.Value;
								}
							}
							else
							{
								_number = field.Value;
							}
							break;
					}
				}
			}
		}
	}
}
