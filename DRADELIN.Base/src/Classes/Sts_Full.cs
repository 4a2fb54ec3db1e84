/*
 * Extends the registration certificate with an owner name and an address, appending their two form
 * fields after the base ones and reading them after the base fields have been applied.
 */
using LANBEREX.Fields;

namespace DRADELIN.Base.Classes
{
	public class Sts_Full : DRADELIN.Base.Classes.Sts
	{
		#region PROPERTIES

		public string Owner { get; set; } = "";
		public Address Address { get; set; } = new Address();

		#endregion

		#region CONSTRUCTORS

		public Sts_Full()
			: base()
		{ }

		#endregion
		public override void Clear()
		{
			base.Clear();

			Owner = "";
			// A fresh Address is set instead of null, so Address.Json and IsFullyCompleted can
			// read it.
			Address = new DRADELIN.Base.Classes.Address();
		}

		public override bool IsFullyCompleted
		{
			get
			{
				// Needs base validity, a non-empty owner and an address whose source text is
				// filled.
				return IsValid && !string.IsNullOrEmpty(Owner) && Address != null && !string.IsNullOrEmpty(Address.source);
			}
		}

		public override FieldGroup GetFieldsValues()
		{
			FieldGroup fg = base.GetFieldsValues();

			Field field = new Field("Собственник", Owner);
			field.Code = "sts_fio";
			field.FieldType = "input";
			field.Lng = "ru";
			// Region "1" uses width 2 for the owner field, and other regions use 4.
			byte size = 4;
			if (Config.ProgramRegion == "1")
			{
				size = 2;
			}
			field.Size = size;
			fg.Fields.Add(field);

			field = new Field("Адрес", Address != null ? Address.Json : new Address().Json);
			field.Code = "sts_address";
			field.FieldType = "complex_XL.Base|Classes.Address, DRADELIN.Base.UI|Classes.Address.ctrlAddress";
			field.Lng = "ru";
			field.Size = 4;
			fg.Fields.Add(field);

			return fg;
		}
		public override void SetFieldsValues(FieldGroup group)
		{
			base.SetFieldsValues(group);
			if (group != null && group.Fields != null)
			{
				foreach (var field in group.Fields)
				{
					switch (field.Code)
					{
						case "sts_fio":
							Owner = field.Value;
							break;
						case "sts_address":
							// If no complex value arrives, the previous address stays. If the
							// value is not an Address, the cast gives null and a new empty Address
							// replaces it, so Address is never left null.
							if (field.ComplexValue != null)
							{
								Address = field.ComplexValue as DRADELIN.Base.Classes.Address;
							}
							if (Address == null)
							{
								Address = new DRADELIN.Base.Classes.Address();
							}
							break;
					}
				}
			}
		}

	}
}
