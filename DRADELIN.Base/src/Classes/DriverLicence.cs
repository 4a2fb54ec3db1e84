/*
 * Represents a driver's licence as a JsonObject: number, issue date, issuing body, a foreign flag
 * and an optional experience start date. GetFieldsValues turns the state into a FieldGroup for an
 * editing form, and SetFieldsValues reads the edited group back by matching each field's Code, so
 * the codes in both methods must stay in step. Number validation and formatting depend on
 * Config.ProgramRegion, and DateTime2.MinSystemDate stands for any date that has not been set.
 */
using OBBELOR.Libs;
using LANBEREX.Fields;
using Newtonsoft.Json;
using System;
using System.Data.SqlClient;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.Classes
{
	public class DriverLicence : JsonObject
	{
		#region FIELDS

		protected string _number = "";
		protected DateTime _date = DateTime2.MinSystemDate;
		protected string _organization = "";
		/// <summary>
		/// Only the property setter and Clear write this value, and IsFullyCompleted requires it to
		/// be above zero.
		/// </summary>
		protected int _experienceBeginYear = 0;
		protected bool _isForeignState = false;

		#endregion

		#region PROPERTIES

		/// <summary>
		/// As an auto-property it is serialized with the other public members, and its setter keeps
		/// any time of day, unlike Date.
		/// </summary>
		public DateTime ExperienceBeginDate { get; set; } = DateTime2.MinSystemDate;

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
				// The setter drops the time of day, so only the calendar date takes part in
				// IsEmpty and CompareTo.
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

		public int ExperienceBeginYear 
		{ 
			get
			{
				return _experienceBeginYear;
			} 
			set
			{
				_experienceBeginYear = value;
			}
		}

		public bool IsForeignState
		{
			get
			{
				return _isForeignState;
			}
			set
			{
				_isForeignState = value;
			}
		}

		#endregion

		#region CONSTRUCTORS

		public DriverLicence()
			: base()
		{ }

		#endregion
		#region Info

		[JsonIgnore]
		public string ExperienceString
		{
			get
			{
				// Prefers the explicit experience start. When that is unset it counts from the
				// issue date, and with neither date it returns an empty string.
				if (ExperienceBeginDate > DateTime2.MinSystemDate)
				{
					return DRADELIN.Base.Utils.CommonTools.GetYearMonthStringBetween(ExperienceBeginDate, DateTime.Now);
				}
				else if (_date > DateTime2.MinSystemDate)
				{
					return DRADELIN.Base.Utils.CommonTools.GetYearMonthStringBetween(_date, DateTime.Now);
				}
				return "";
			}
		}

		[JsonIgnore]
		public TimeSpan Experience
		{
			get
			{
				// Unlike ExperienceString, there is no fallback to the issue date, so a licence
				// with only Date set reports TimeSpan.Zero.
				if (ExperienceBeginDate > DateTime2.MinSystemDate)
				{
					return DateTime.Now - ExperienceBeginDate;
				}
				return TimeSpan.Zero;
			}
		}

		[JsonIgnore]
		public string LicenceInfoSrting
		{
			get
			{
				string info = "";
				if (!IsEmpty)
				{
					info = !string.IsNullOrEmpty(_number) ? _number : "нет номера";
					if (Date > DateTime2.MinSystemDate)
					{
						info += ", дп: " + Date.ToString(Config.DefaultDateFormat);
					}
					if (ExperienceBeginDate > DateTime2.MinSystemDate)
					{
						info += ", стаж: " + ExperienceString;
					}
				}
				else
				{
					info = Config.EmptyDefaultString;
				}
				return info;
			}
		}

		#endregion

		public override FieldGroup GetFieldsValues()
		{
			FieldGroup fg = new FieldGroup();
			fg.Title = ClassDescription;

			// Validator names the rule the form applies to this field, and Code pairs it with the
			// dl_number case in SetFieldsValues.
			Field field = new Field("Серия и номер", _number);
			field.Code = "dl_number";
			field.FieldType = "input";
			field.Size = 1;
			field.IsRequired = true;
			field.Validator = "DriverLicence";
			field.Lng = "ru";
			fg.Fields.Add(field);

			field = new Field("Дата получения", _date > DateTime2.MinSystemDate ? _date.ToString(Config.DefaultDateFormat) : "");
			field.Code = "dl_date";
			field.FieldType = "date-string";
			field.Size = 1;
			field.IsRequired = true;
			fg.Fields.Add(field);

			field = new Field("Стаж с", ExperienceBeginDate > DateTime2.MinSystemDate ? ExperienceBeginDate.ToString(Config.DefaultDateFormat) : "");
			field.Code = "dl_experienceBeginDate";
			field.FieldType = "date-string";
			field.Size = 1;
			field.IsRequired = false;
			fg.Fields.Add(field);

			// This field is disabled because its value is computed from the dates. SetFieldsValues
			// has no case for its code, so any value sent back is ignored.
			field = new Field("Стаж", ExperienceString);
			field.Code = "dl_experience";
			field.FieldType = "number";
			field.Lng = "ru";
			field.Size = 1;
			field.IsRequired = false;
			field.Disabled = true;
			fg.Fields.Add(field);

			// bool.ToString produces True or False, and SetFieldsValues turns that back into a
			// bool with CommonTools.GetBool.
			field = new Field("ВУ иностранного государства", IsForeignState.ToString());
			field.Code = "dl_isForeign";
			field.FieldType = "checkbox";
			field.Lng = "ru";
			field.Size = 1;
			field.IsRequired = false;
			fg.Fields.Add(field);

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
						case "dl_number":
							// For regions "0" and "1", a number that passes that region's
							// validator is stored in its formatted form. A failing number, or any
							// number in another region, is stored exactly as typed, so bad input
							// is kept and only surfaces through IsValid.
							if (Config.ProgramRegion == "0")
							{
								if (DRADELIN.Validator.DriverLicence.Validate(field.Value))
								{
									_number = DRADELIN.Validator.DriverLicence.Format(field.Value);
								}
								else
								{
									_number = field.Value;
								}
							}
							else if (Config.ProgramRegion == "1")
							{
								if (DRADELIN.Validator.DriverLicenceRB.Validate(field.Value))
								{
									_number = DRADELIN.Validator.DriverLicenceRB.Format(field.Value);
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
						case "dl_date":
							// Writes the backing field directly, so the Date setter's trimming to
							// the calendar date is not applied here.
							_date = field.Value.GetDate();
							break;
						case "dl_org":
							_organization = field.Value;
							break;
						case "dl_experienceBeginDate":
							this.ExperienceBeginDate = field.Value.GetDate();
							break;
						case "dl_isForeign":
							this.IsForeignState = DRADELIN.Base.Utils.CommonTools.GetBool(field.Value);
							break;
					}
				}
			}
		}
		public override ObjectWarningState WarningState
		{
			get
			{
				return ObjectWarningState.Normal;
			}
		}
		public override bool IsEmpty
		{
			get
			{
				bool isEmpty = false;
				// All three core fields must be unset. The foreign flag and the experience data do
				// not count.
				if (string.IsNullOrEmpty(_number) && _date == DateTime2.MinSystemDate && string.IsNullOrEmpty(_organization))
				{
					isEmpty = true;
				}
				return isEmpty;
			}
		}

		public override bool CompareTo(JsonObject other)
		{
			var cast = other as DRADELIN.Base.Classes.DriverLicence;
			if (cast == null)
			{
				return false;
			}
			// Equality covers only number, issue date and organisation, ignoring the foreign flag
			// and the experience data.
			return _number == cast._number && _date == cast._date && _organization == cast._organization;
		}

		public override bool IsValid
		{
			get
			{
				bool isValid = false;
				// A domestic licence must pass the region validator, and for regions other than
				// "0" or "1" dlValid stays false, so it is never valid there. A foreign licence
				// only needs a non-empty number. Both kinds also need an issue date.
				if (!_isForeignState)
				{
					bool dlValid = false;
					if (Config.ProgramRegion == "0")
					{
						dlValid = DRADELIN.Validator.DriverLicence.Validate(_number);
					}
					else if (Config.ProgramRegion == "1")
					{
						dlValid = DRADELIN.Validator.DriverLicenceRB.Validate(_number);
					}
					if (dlValid && _date > DateTime2.MinSystemDate)
					{
						isValid = true;
					}
				}
				else
				{
					if(!string.IsNullOrEmpty(_number) && _date > DateTime2.MinSystemDate)
					{
						isValid = true;
					}
				}
				return isValid;
			}
		}
		public override string ClassDescription
		{
			get
			{
				return "Водительское удостоверение";
			}
		}
		/// <summary>
		/// Shorter than LicenceInfoSrting: it leaves out the issue date and shows the number plus
		/// experience only.
		/// </summary>
		public override string ShortValue
		{
			get
			{
				string val = "";
				if (!IsEmpty)
				{
					val = !string.IsNullOrEmpty(_number) ? _number : "нет номера";
					if (ExperienceBeginDate > DateTime2.MinSystemDate)
					{
						val += ", стаж:" + ExperienceString;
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
		/// ExperienceBeginDate is reset here as well, so it does not survive a Clear or Remove.
		/// </summary>
		public override void Clear()
		{
			_isForeignState = false;
			ExperienceBeginDate = DateTime2.MinSystemDate;
			_number = "";
			_date = DateTime2.MinSystemDate;
			_organization = "";
			_experienceBeginYear = 0;
		}

		public override bool IsFullyCompleted
		{
			get
			{
				return !string.IsNullOrEmpty(_number) && !string.IsNullOrEmpty(_organization) && _date > DateTime2.MinSystemDate && _experienceBeginYear > 0;
			}
		}
		/// <summary>
		/// Clears the object in memory only. The transaction is not used, and the call always
		/// returns true.
		/// </summary>
		public override bool Remove(SqlTransaction tran = null)
		{
			Clear();
			return true;
		}
	}
}
