/*
 * Represents a registration certificate with a number, an issue date and an issuing organisation.
 * It is edited through a FieldGroup whose field codes GetFieldsValues writes and SetFieldsValues
 * reads back. Config.ProgramRegion chooses the validator and formatter for the number, and
 * DateTime2.MinSystemDate marks an unset date. Sts_Full extends the class and builds on the base
 * versions of Clear, GetFieldsValues and SetFieldsValues.
 */
using OBBELOR.Libs;
using LANBEREX.Fields;
using Newtonsoft.Json;
using System;
using System.Data.SqlClient;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.Classes
{
	public class Sts : JsonObject
	{
		#region FIELDS

		protected string _number = "";
		protected DateTime _date = DateTime2.MinSystemDate;
		protected string _organization = "";

		#endregion

		#region PROPERTIES

		public string Number
		{
			get
			{
				return _number;
			}
			set
			{
				_number = NullToEmpty(value);
			}
		}

		public DateTime Date
		{
			get
			{
				return _date;
			}
			set
			{
				_date = value.Date;
			}
		}

		public string Organization
		{
			get
			{
				return _organization;
			}
			set
			{
				_organization = NullToEmpty(value);
			}
		}
		public override ObjectWarningState WarningState
		{
			get
			{
				return ObjectWarningState.Normal;
			}
		}

		#endregion

		#region CONSTRUCTORS

		public Sts()
			: base()
		{ }

		#endregion
		public override bool IsEmpty
		{
			get
			{
				bool isEmpty = false;
				if (string.IsNullOrEmpty(_number) && _date == DateTime2.MinSystemDate && string.IsNullOrEmpty(_organization))
				{
					isEmpty = true;
				}
				return isEmpty;
			}
		}

		public override bool CompareTo(JsonObject other)
		{
			var cast = other as DRADELIN.Base.Classes.Sts;
			if (cast == null)
			{
				return false;
			}
			return _number == cast._number && _date == cast._date && _organization == cast._organization;
		}

		public override bool IsFullyCompleted
		{
			get
			{
				// Completeness here equals validity. Sts_Full additionally requires an owner and
				// an address.
				return IsValid;
			}
		}
		public override bool IsValid
		{
			get
			{
				bool isValid = false;
				bool stsValid = false;
				// Regions "0" and "1" each use their own validator. Any other region leaves
				// stsValid false, so the certificate is never valid there. A valid number still
				// needs an issue date.
				if (Config.ProgramRegion == "0")
				{
					stsValid = DRADELIN.Validator.STS.Validate(_number);
				}
				else if (Config.ProgramRegion == "1")
				{
					stsValid = DRADELIN.Validator.STSRB.Validate(_number);
				}
				if (stsValid && _date > DateTime2.MinSystemDate)
				{
					isValid = true;
				}
				return isValid;
			}
		}
		public override string ClassDescription
		{
			get
			{
				return "Свидетельство о регистрации";
			}
		}
		public override string ShortValue
		{
			get
			{
				string val = "";
				if (!IsEmpty)
				{
					// A date set without a number still shows the empty placeholder, because the
					// date is only appended after a number.
					if (!string.IsNullOrEmpty(_number))
					{
						val = _number;
						if (_date > DateTime2.MinSystemDate)
						{
							val += " от " + _date.ToString(Config.DefaultDateFormat);
						}
					}
					else
					{
						val = Config.EmptyDefaultString;
					}
				}
				else
				{
					val = Config.EmptyDefaultString;
				}

				return val;
			}
		}
		/// <summary>
		/// Sts_Full calls this base version first and then resets its own members.
		/// </summary>
		public override void Clear()
		{
			_number = "";
			_date = DateTime2.MinSystemDate;
			_organization = "";
		}
		/// <summary>
		/// Only clears memory. The transaction is not used, and the call always returns true.
		/// </summary>
		public override bool Remove(SqlTransaction tran = null)
		{
			Clear();
			return true;
		}
		public override FieldGroup GetFieldsValues()
		{
			FieldGroup fg = new FieldGroup();

			fg.Title = ClassDescription;
			Field field = new Field("Серия и номер", _number);
			field.Code = "sts_number";
			field.FieldType = "input";
			string lng = "ru";
			// Region "1" gets the "en" language hint for the number, and every other region gets
			// "ru".
			if (Config.ProgramRegion == "1")
			{
				lng = "en";
			}
			field.Lng = lng;
			field.Size = 1;
			field.IsRequired = true;
			field.Validator = "STS";
			fg.Fields.Add(field);

			// Uses a literal dd.MM.yyyy pattern rather than Config.DefaultDateFormat.
			field = new Field("Дата получения", _date > DateTime2.MinSystemDate ? _date.ToString("dd.MM.yyyy") : "");
			field.Code = "sts_date";
			field.FieldType = "date-string";
			field.Size = 1;
			field.IsRequired = true;
			fg.Fields.Add(field);

			// Region "1" gets no organisation field. Since _organization is set only when an
			// sts_org field comes back, the stored value then stays as it was.
			if (Config.ProgramRegion != "1")
			{
				field = new Field("Выдано ГИБДД", _organization);
				field.Code = "sts_org";
				field.FieldType = "input";
				field.Lng = "ru";
				field.Size = 2;
				fg.Fields.Add(field);
			}

			return fg;
		}
		public override void SetFieldsValues(FieldGroup group)
		{
			if (group != null && group.Fields != null)
			{
				foreach (var field in group.Fields)
				{
					switch (field.Code)
					{
						case "sts_number":
							// A number that passes the region's validator is stored formatted.
							// Anything else, including any number in another region, is kept
							// exactly as typed.
							if (Config.ProgramRegion == "0")
							{
								if (DRADELIN.Validator.STS.Validate(field.Value))
								{
									_number = DRADELIN.Validator.STS.Format(field.Value);
								}
								else
								{
									_number = field.Value;
								}
							}
							else if (Config.ProgramRegion == "1")
							{
								if (DRADELIN.Validator.STSRB.Validate(field.Value))
								{
									_number = DRADELIN.Validator.STSRB.Format(field.Value);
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
						case "sts_date":
							_date = field.Value.GetDate();
							break;
						case "sts_org":
							_organization = field.Value;
							break;
					}
				}
			}
		}

	}
}
