/*
 * Holds a number, a validity period and a title, the common data that KASKO and OSAGO extend.
 * Dates are stored as plain DateTime values, with DateTime2.MinSystemDate meaning "unset", and the
 * nullable DateFrom and DateTo properties translate that sentinel to and from null.
 * GetFieldsValues exposes the data as a FieldGroup with codes doc_number, doc_dateFrom, doc_dateTo
 * and doc_title, and SetFieldsValues reads them back by code. Derived classes call the base first,
 * then add or override fields. Expiry and the warning state both derive from DaysToExpired.
 */
namespace DRADELIN.Base.Classes.Documents
{
    using OBBELOR.Libs;
    using LANBEREX.Fields;
    using Newtonsoft.Json;
    using System;
    using static DRADELIN.Base.Classes.Utils;
    using DRADELIN.Base.Utils;

    public class SimpleDocument : JsonObject
	{
		[JsonProperty(nameof(Number))]
		protected string _number = "";

		[JsonProperty(nameof(DateTo))]
		protected DateTime _dateTo = DateTime2.MinSystemDate;

		[JsonProperty(nameof(DateFrom))]
		protected DateTime _dateFrom = DateTime2.MinSystemDate;

		[JsonProperty(nameof(DocumentTitle))]
		protected string _documentTitle = "";

		/// <summary>
		/// The state becomes Danger as soon as IsExpired holds.
		/// </summary>
		public override ObjectWarningState WarningState => IsExpired ? ObjectWarningState.Danger : ObjectWarningState.Normal;

		/// <summary>
		/// IsEmpty needs all four values unset. IsValid needs a number and both dates but not a
		/// title. IsFullyCompleted also needs the title.
		/// </summary>
		public override bool IsEmpty => string.IsNullOrEmpty(this._number) && this._dateFrom == DateTime2.MinSystemDate && this._dateTo == DateTime2.MinSystemDate && string.IsNullOrEmpty(this._documentTitle);

		public override bool IsValid => !string.IsNullOrEmpty(_number) && _dateFrom > DateTime2.MinSystemDate && _dateTo > DateTime2.MinSystemDate;

		public override string ClassDescription { get { return "Документ"; } }

		public override string ShortValue
		{
			get
			{
				// For number N the result is "N, c <from> по <to>" with both dates, "N, по <to>"
				// with only an end date, "N, от <from>" with only a start date, and just "N" with
				// neither. An empty document or a missing number gives EmptyDefaultString.
				string result = Base.Config.EmptyDefaultString;
				if (IsEmpty) return result;

				if (string.IsNullOrEmpty(Number))
				{
					return result;
				}
				result = _number;
				if (DateTo != null)
				{
					if (DateFrom != null)
					{
						result = result + ", c " + DateFrom.Value.ToString(Base.Config.DefaultDateFormat) + " по " + DateTo.Value.ToString(Base.Config.DefaultDateFormat);
					}
					else
					{
						result = result + ", по " + DateTo.Value.ToString(Base.Config.DefaultDateFormat);
					}
				}
				else
				{
					if (DateFrom != null)
					{
						result = result + ", от " + DateFrom.Value.ToString(Base.Config.DefaultDateFormat);
					}
				}
				return result;
			}
		}

		public override void Clear()
		{
			// Setting the dates through their properties turns null into the sentinel. Remove only
			// clears the values in memory and returns true.
			Number = "";
			DateFrom = null;
			DateTo = null;
			DocumentTitle = "";
		}

		public override bool IsFullyCompleted => (!string.IsNullOrEmpty(_number) && !string.IsNullOrEmpty(_documentTitle) && (DateFrom != null && DateTo != null));


		public override bool Remove(System.Data.SqlClient.SqlTransaction tran = null)
		{
			Clear();
			return true;
		}

		[JsonIgnore]
		public string Number { get { return _number ?? ""; } set { _number = value ?? ""; } }
		[JsonIgnore]
		public DateTime? DateTo { get { return DateTime2.MinSystemDate >= _dateTo ? (DateTime?)null : _dateTo; } set { _dateTo = value ?? DateTime2.MinSystemDate; } }
		[JsonIgnore]
		public DateTime? DateFrom { get { return DateTime2.MinSystemDate >= _dateFrom ? (DateTime?)null : _dateFrom; } set { _dateFrom = value ?? DateTime2.MinSystemDate; } }
		[JsonIgnore]
		/// <summary>
		/// Название страховой
		/// </summary>
		public string DocumentTitle { get { return _documentTitle ?? ""; } set { _documentTitle = value ?? ""; } }

		[JsonIgnore]
		public virtual bool IsExpired => DateTo != null && DaysToExpired < 0;

		[JsonIgnore]
		public int DaysToExpired
		{
			get
			{
				int result = 0;
				if (DateTo != null)
				{
					// Counts from today's date, with the time stripped, to DateTo; IsExpired
					// treats a negative count as expired.
					result = DateTools.GetWholeDaysBeetwenDates(DateTime.Now.Date, DateTo.Value);
				}
				return result;
			}
		}

		public override FieldGroup GetFieldsValues()
		{
			FieldGroup result = new FieldGroup() { Title = ClassDescription };
			Field field = new Field("№ документа", _number);
			field.Code = "doc_number";
			field.FieldType = "input";
			field.Size = 1;
			field.IsRequired = true;
			field.Lng = "ru";
			result.Fields.Add(field);
			// Unset dates become empty strings. Set dates are formatted with DefaultDateFormat,
			// and SetFieldsValues parses that text back with CommonTools.GetDate.
			field = new Field("Дата начала", _dateFrom > DateTime2.MinSystemDate ? _dateFrom.ToString(Base.Config.DefaultDateFormat) : "");
			field.Code = "doc_dateFrom";
			field.FieldType = "date-string";
			field.Size = 1;
			field.IsRequired = true;
			result.Fields.Add(field);
			field = new Field("Дата окончания", _dateTo > DateTime2.MinSystemDate ? _dateTo.ToString(Base.Config.DefaultDateFormat) : "");
			field.Code = "doc_dateTo";
			field.FieldType = "date-string";
			field.Size = 1;
			field.IsRequired = true;
			result.Fields.Add(field);
			field = new Field("Название документа", DocumentTitle);
			field.Code = "doc_title";
			field.FieldType = "input";
			field.Lng = "ru";
			field.Size = 1;
			field.IsRequired = false;
			result.Fields.Add(field);
			return result;
		}

		public override void SetFieldsValues(FieldGroup group)
		{
			// A null group or field list leaves the document unchanged. Unmatched codes are
			// ignored, and values are assigned straight to the backing fields.
			if (group != null && group.Fields != null)
			{
				foreach (Field field in group.Fields)
				{
					switch (field.Code)
					{
						case "doc_number":
							_number = field.Value;
							break;
						case "doc_dateFrom":
							_dateFrom = CommonTools.GetDate(field.Value);
							break;
						case "doc_dateTo":
							_dateTo = CommonTools.GetDate(field.Value);
							break;
						case "doc_title":
							_documentTitle = field.Value;
							break;

					}
				}
			}
		}
	}
}
