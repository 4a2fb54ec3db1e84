/*
 * Holds vehicle passport data and moves it between the object and an editable FieldGroup.
 * GetFieldsValues builds one field per property, each tagged with a code such as "pts_vin".
 * SetFieldsValues matches incoming fields by those same codes, so a code changed on one side must
 * change on the other. DateTime2.MinSystemDate marks an unset date: it is the default, it is shown
 * as an empty field, and ShortValue, IsValid and IsFullyCompleted count only later dates as set.
 */
using OBBELOR.Libs;

using LANBEREX.Fields;

using System;
using System.Data.SqlClient;

using DRADELIN.Base.Utils;
using DRADELIN.Base.Common.Utils.String;

using Field = LANBEREX.Fields.Field;

namespace DRADELIN.Base.Classes
{
	public class Pts : JsonObject
	{
		public string Number { get; set; } = "";
		public DateTime IssueDate { get; set; } = OBBELOR.Libs.DateTime2.MinSystemDate;
		public string IssueName { get; set; } = "";
		public string OrganizManufacture { get; set; } = "";
		public string Vin { get; set; } = "";
		public string MarkaModel { get; set; } = "";
		/// <summary>
		/// The 1900 default already passes the Year &gt; 0 test in IsFullyCompleted.
		/// </summary>
		public long Year { get; set; } = 1900;
		public string EngineNumber { get; set; } = "";
		public string ChassisNumber { get; set; } = "";
		public string BodyNumber { get; set; } = "";
		public string Color { get; set; } = "";

		public override ObjectWarningState WarningState => ObjectWarningState.Normal;

		public override bool IsFullyCompleted => !string.IsNullOrEmpty(Number) && !string.IsNullOrEmpty(IssueName) && IssueDate > OBBELOR.Libs.DateTime2.MinSystemDate && Year > 0 && !string.IsNullOrEmpty(Vin) && !string.IsNullOrEmpty(MarkaModel) && !string.IsNullOrEmpty(EngineNumber) && !string.IsNullOrEmpty(ChassisNumber) && !string.IsNullOrEmpty(BodyNumber) && !string.IsNullOrEmpty(Color);
		public bool EmptyPts { get; set; }

		/// <summary>
		/// Weight is left out of CompareTo, IsFullyCompleted and Clear.
		/// </summary>
		public int Weight { get; set; }
		public override bool CompareTo(JsonObject other)
		{
			// Compares every text field, the date and the year, including OrganizManufacture,
			// which IsFullyCompleted does not require. Weight and EmptyPts are not compared.
			if(other is Pts otherPts)
				return Number == otherPts.Number &&
				IssueName == otherPts.IssueName &&
				IssueDate == otherPts.IssueDate &&
				Year == otherPts.Year &&
				Vin == otherPts.Vin &&
				MarkaModel == otherPts.MarkaModel &&
				EngineNumber == otherPts.EngineNumber &&
				ChassisNumber == otherPts.ChassisNumber &&
				BodyNumber == otherPts.BodyNumber &&
				Color == otherPts.Color &&
				OrganizManufacture == otherPts.OrganizManufacture;

			return false;
		}

		public override string ClassDescription
		{
			get
			{
				return "ПТС";
			}
		}
		public override string ShortValue
		{
			get
			{
				string value = "";
				if(!string.IsNullOrEmpty(Number))
				{
					value = Number;
					// Example: number "X" with a set date gives "X от " plus the date in
					// Config.DefaultDateFormat. Without a number the date is not shown and the
					// empty placeholder is returned.
					if(IssueDate > OBBELOR.Libs.DateTime2.MinSystemDate)
						value += " от " + IssueDate.ToString(Config.DefaultDateFormat);
				}

				if(string.IsNullOrEmpty(value))
					value = Config.EmptyDefaultString;

				return value;
			}
		}
		public override bool IsEmpty
		{
			get
			{
				return string.IsNullOrEmpty(Number);
			}
		}
		public override bool IsValid
		{
			get
			{
				// Only the number and a date after the unset marker are needed; the other fields
				// matter only for IsFullyCompleted.
				return !string.IsNullOrEmpty(Number) && IssueDate > OBBELOR.Libs.DateTime2.MinSystemDate ? true : false;
			}
		}
		/// <summary>
		/// Resets only the number and date. IsEmpty depends on Number alone, so the object reads as
		/// empty while the vehicle details keep their values.
		/// </summary>
		public override void Clear()
		{
			Number = "";
			IssueDate = OBBELOR.Libs.DateTime2.MinSystemDate;
		}
		public override FieldGroup GetFieldsValues()
		{
			FieldGroup group = new FieldGroup();
			group.Title = ClassDescription;

			Field field = new Field("Номер", Number);
			field.Code = "pts_number";
			field.FieldType = "input";
			field.Lng = "ru";
			field.Size = 2;
			// Only the number and date are marked required, matching the two values IsValid
			// checks.
			field.IsRequired = true;
			field.Validator = "PTS";
			group.Fields.Add(field);

			// An unset date is sent as an empty string rather than the marker date.
			field = new Field("Дата", IssueDate > OBBELOR.Libs.DateTime2.MinSystemDate ? IssueDate.ToString(Config.DefaultDateFormat) : "");
			field.Code = "pts_issueDate";
			field.FieldType = "date-string";
			field.Size = 1;
			field.IsRequired = true;
			group.Fields.Add(field);

			field = new Field("Выдан", IssueName);
			field.Code = "pts_issueName";
			field.FieldType = "input";
			field.Lng = "ru";
			field.Up = true;
			field.Size = 4;
			group.Fields.Add(field);

			field = new Field("Организация изготовитель", OrganizManufacture);
			field.Code = "pts_organizManufacture";
			field.FieldType = "input";
			field.Lng = "ru";
			field.Up = true;
			field.Size = 4;
			group.Fields.Add(field);

			field = new Field("Марка, Модель ТС", MarkaModel);
			field.Code = "pts_markaModel";
			field.FieldType = "input";
			field.Lng = "en";
			field.Up = true;
			field.Size = 2;
			group.Fields.Add(field);

			field = new Field("Год", Year.ToString());
			field.Code = "pts_year";
			field.FieldType = "number";
			field.Lng = "en";
			field.Size = 1;
			group.Fields.Add(field);

			field = new Field("Цвет", Color);
			field.Code = "pts_color";
			field.FieldType = "input";
			field.Lng = "ru";
			field.Up = true;
			field.Size = 1;
			group.Fields.Add(field);

			field = new Field("VIN", Vin);
			field.Code = "pts_vin";
			field.FieldType = "input";
			field.Lng = "en";
			field.Up = true;
			field.Size = 2;
			field.Validator = "VIN";
			group.Fields.Add(field);

			field = new Field("Номер двигателя", EngineNumber);
			field.Code = "pts_engineNumber";
			field.FieldType = "input";
			field.Lng = "en";
			field.Up = true;
			field.Size = 2;
			group.Fields.Add(field);

			field = new Field("Шасси", ChassisNumber);
			field.Code = "pts_chassisNumber";
			field.FieldType = "input";
			field.Lng = "en";
			field.Up = true;
			field.Size = 2;
			group.Fields.Add(field);

			field = new Field("Кузов", BodyNumber);
			field.Code = "pts_bodyNumber";
			field.FieldType = "input";
			field.Lng = "en";
			field.Up = true;
			field.Size = 2;
			group.Fields.Add(field);

			// Weight is emitted as a field and read back by SetFieldsValues under "pts_weight".
			field = new Field("Масса", Weight.ToString());
			field.Code = "pts_weight";
			field.FieldType = "number";
			field.Lng = "en";
			field.Size = 1;
			group.Fields.Add(field);

			return group;
		}
		public override bool Remove(SqlTransaction tran = null)
		{
			Clear();
			return true;
		}
		public override void SetFieldsValues(FieldGroup group)
		{
			// A null group or field list is ignored. Unknown codes are skipped, and properties
			// with no matching field keep their current values.
			if(group != null && group.Fields != null)
				foreach(Field field in group.Fields)
				{
					switch(field.Code)
					{
						case "pts_number":
							// A number that passes the PTS validator is stored in its formatted
							// form. One that fails is stored as typed rather than rejected.
							if(DRADELIN.Validator.PTS.Validate(field.Value))
								Number = DRADELIN.Validator.PTS.Format(field.Value);
							else
								Number = field.Value;
							break;
						case "pts_issueDate":
							// Whatever CommonTools.GetDate returns becomes the stored date, and
							// only a date after MinSystemDate counts as set elsewhere.
							IssueDate = CommonTools.GetDate(field.Value);
							break;
						case "pts_issueName":
							IssueName = field.Value;
							break;
						case "pts_organizManufacture":
							OrganizManufacture = field.Value;
							break;
						case "pts_markaModel":
							MarkaModel = field.Value;
							break;
						case "pts_year":
							Year = CommonTools.GetLong(field.Value);
							break;
						case "pts_color":
							Color = field.Value;
							break;
						case "pts_vin":
							Vin = field.Value;
							break;
						case "pts_engineNumber":
							EngineNumber = field.Value;
							break;
						case "pts_chassisNumber":
							ChassisNumber = field.Value;
							break;
						case "pts_bodyNumber":
							BodyNumber = field.Value;
							break;
						case "pts_weight":
							Weight = (int)CommonTools.GetLong(field.Value);
							break;
					}
				}
		}
	}
}
