/*
 * Models a person's full name split into last, first and middle parts, together with whole-name
 * case forms (genitive, dative, ablative), gender and a recognition quality. Instances are built
 * from a DaData.Fio response or from plain text, and the text path fills the parts and then
 * rebuilds Result and Source from them. The per-part case forms are not stored: each is cut from
 * the whole-name case string by counting the words of the parts before it, so this relies on that
 * string keeping the last, first, middle order.
 */
using LANBEREX.Fields;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using DRADELIN.Base.Common.Utils.String;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.Classes
{
	public class Fio : JsonObject
	{
		#region CONST

		public const string ClassDescriptionConst = "Клиент - ФИО";

		#endregion

		#region PROPERTIES

		public string Source { get; set; } = "";
		public string Result { get; set; } = "";
		public string ResultGenitive { get; set; } = "";
		public string ResultDative { get; set; } = "";
		public string ResultAblative { get; set; } = "";
		public string LastName { get; set; } = "";
		public string FirstName { get; set; } = "";
		public string MiddleName { get; set; } = "";
		public Gender Gender { get; set; }

		public DaData.RecognitionResult RecognitionResult { get; set; }

		#endregion

		#region CONSTRUCTORS

		public Fio()
			: base()
		{ }

		#endregion
		public static Fio CreateFromDaData( DaData.Fio fio )
		{
			Fio rFio = new Fio();
			if (fio != null)
			{
				rFio.Source = fio.Source;
				rFio.Result = fio.Result;
				// This split of Result is used only as a fallback for parts the response left
				// empty, with indexes 0, 1 and 2 taken as last, first and middle name.
				var result = DRADELIN.Validator.Fio.FormatAny(rFio.Result);
				rFio.ResultGenitive = fio.ResultGenitive;
				rFio.ResultDative = fio.ResultDative;
				rFio.ResultAblative = fio.ResultAblative;
				rFio.LastName = fio.Surname;
				if (string.IsNullOrEmpty(rFio.LastName) && result.Length > 0)
				{
					rFio.LastName = result[0];
				}
				rFio.FirstName = fio.Name;
				if (string.IsNullOrEmpty(rFio.FirstName) && result.Length > 1)
				{
					rFio.FirstName = result[1];
				}
				rFio.MiddleName = fio.Patronymic;
				if (string.IsNullOrEmpty(rFio.MiddleName) && result.Length > 2)
				{
					rFio.MiddleName = result[2];
				}
				// Gender and the quality code are mapped to this program's enums by
				// RecognitionHelper.
				rFio.Gender = Base.DaData.RecognitionHelper.GetGender(fio.Gender);
				rFio.RecognitionResult = Base.DaData.RecognitionHelper.GetRecognitionResult(fio.Qc);
			}
			return rFio;
		}

		public static Fio CreateFromString( string fioString, Gender gender = Gender.Unknown )
		{
			Fio rFio = new Fio();
			if (string.IsNullOrEmpty(fioString))
			{
				return rFio;
			}

			// Splits on single spaces, passes each word through FirstCharToUpper and drops empty
			// entries, so repeated spaces leave no blank parts. Example: "w1  w2 w3 w4" yields
			// LastName "W1", FirstName "W2" and MiddleName "W3 W4", because every word after the
			// second goes into the middle name.
			var fioStringList = fioString.Split(' ').Select(w => w.Trim().FirstCharToUpper()).Where(w => !string.IsNullOrEmpty(w)).ToList();
			if (0 < fioStringList.Count)
			{
				rFio.LastName = fioStringList[0];
			}
			if (1 < fioStringList.Count)
			{
				rFio.FirstName = fioStringList[1];
			}
			if (2 < fioStringList.Count)
			{
				rFio.MiddleName = string.Join(" ", fioStringList.Skip(2));
			}

			rFio.Gender = gender;
			// Plain text carries no recognition quality, so None is set. Result and Source are
			// then rebuilt from the parts, while the case forms stay empty.
			rFio.RecognitionResult = DaData.RecognitionResult.None;
			rFio.RebuildResult();
			rFio.RebuildSource();

			return rFio;
		}

		public static Fio CreateFromStringArray( string[] fioStrings, Gender gender = Gender.Unknown )
		{
			if (fioStrings == null)
			{
				return new Fio();
			}
			if (fioStrings.Length == 0)
			{
				return new Fio();
			}

			// The elements are joined with spaces and parsed as one text, so an element holding
			// several words is split like free text.
			return CreateFromString(string.Join(" ", fioStrings), gender);
		}

		#region PRIVATE

		/// <summary>
		/// Returns the words of all that belong to item. It skips as many words as the skips hold
		/// in total, then takes as many as item has, capped by what is left. Example: all "X Y Z",
		/// item of one word and one skip of one word gives skipCount 1, commonWords min(2, 1) = 1,
		/// and the result "Y". If nothing is left or item has no words, it returns an empty string.
		/// </summary>
		private static string CutResultPart(string all, string item, params string[] skips)
		{
			var partsList = all.GetWords().ToList();

			int totalCount = partsList.Count();
			int itemCount = item.GetWordsCount();
			int skipCount = skips == null ? 0 : skips.Select(s => s.GetWordsCount()).Aggregate(0, (a, i) => a + i);
			int commonWords = Math.Min(totalCount - skipCount, itemCount);

			if (0 > skipCount || 0 >= commonWords)
			{
				return "";
			}

			// Each word is prefixed with a space and the leading space is removed, so the words
			// end up joined by single spaces.
			return partsList.Skip(skipCount).Take(commonWords).Aggregate(new StringBuilder(), (sb, s) => sb.Append(' ').Append(s)).Remove(0, 1).ToString();
		}

		/// <summary>
		/// Returns the first character upper-cased, or an empty string for a null or empty part.
		/// </summary>
		private static string CutInitial( string item )
		{
			if (string.IsNullOrEmpty(item))
			{
				return "";
			}
			return item.Substring(0, 1).ToUpper().ToUpper();
		}

		#endregion

		#region GENITIVE PARTS
		// разрезает полный ответ на части, сначала на кандмдат на здачение, потом оставшееся без первых 
		// и без первых вторых соответственно

		[JsonIgnore]
		public string FirstAndMiddle {
			// With one or two words, the whole Result is returned unchanged. With three or more,
			// the first word is dropped, so "A B C" gives "B C" while "A B" stays "A B".
			get {
				string firstAndMiddle = "";
				var parts = Result.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length <= 2)
				{
					firstAndMiddle = Result;
				}
				else
				{
					for (int i = 1; i < parts.Length; i++)
					{
						firstAndMiddle += parts[i] + " ";
					}
					firstAndMiddle = firstAndMiddle.Trim();
				}
				return firstAndMiddle;
            }
        }

		[JsonIgnore]
		public string ResultGenitiveForce { get { return string.IsNullOrEmpty(ResultGenitive) ? Result ?? "" : ResultGenitive; } }
		[JsonIgnore]
		public string LastNameGenitive { get { return CutResultPart(ResultGenitive, LastName); } }
		[JsonIgnore]
		public string LastNameDative { get { return CutResultPart(ResultDative, LastName); } }
		[JsonIgnore]
		public string LastNameAblative { get { return CutResultPart(ResultAblative, LastName); } }
		[JsonIgnore]
		public string LastNameInitial { get { return CutInitial(LastName); } }
		/// <summary>
		/// Skipping the word count of LastName assumes the case string begins with the last name.
		/// </summary>
		[JsonIgnore]
		public string FirstNameGenitive { get { return CutResultPart(ResultGenitive, FirstName, LastName); } }
		[JsonIgnore]
		public string FirstNameDative { get { return CutResultPart(ResultDative, FirstName, LastName); } }
		[JsonIgnore]
		public string FirstNameAblative { get { return CutResultPart(ResultAblative, FirstName, LastName); } }
		[JsonIgnore]
		public string FirstNameInitial { get { return CutInitial(FirstName); } }
		[JsonIgnore]
		public string MiddleNameGenitive { get { return CutResultPart(ResultGenitive, MiddleName, LastName, FirstName); } }
		[JsonIgnore]
		public string MiddleNameDative { get { return CutResultPart(ResultDative, MiddleName, LastName, FirstName); } }
		[JsonIgnore]
		public string MiddleNameAblative { get { return CutResultPart(ResultAblative, MiddleName, LastName, FirstName); } }
		[JsonIgnore]
		public string MiddleNameInitial { get { return CutInitial(MiddleName); } }

		#endregion

		public void RebuildResult()
		{
			Result = GetCraftedResult();
		}

		public void RebuildSource()
		{
			Source = GetCraftedResult();
		}

		/// <summary>
		/// Parts are added only in order: a first name only after a last name, and a middle name
		/// only after both. A missing last name therefore yields an empty string even when the
		/// other parts are set.
		/// </summary>
		public string GetCraftedResult()
		{
			StringBuilder sb = new StringBuilder();
			if (!string.IsNullOrEmpty(LastName))
			{
				sb.Append(LastName);
				if (!string.IsNullOrEmpty(FirstName))
				{
					sb.Append(" ");
					sb.Append(FirstName);
					if (!string.IsNullOrEmpty(MiddleName))
					{
						sb.Append(" ");
						sb.Append(MiddleName);
					}
				}
			}
			return sb.ToString();

		}
		public override void Clear()
		{
			Source = "";
			Result = "";
			ResultGenitive = "";
			ResultDative = "";
			ResultAblative = "";
			LastName = "";
			FirstName = "";
			MiddleName = "";
			Gender = Gender.Unknown;
			RecognitionResult = DaData.RecognitionResult.None;
		}

		public override bool CompareTo(JsonObject other)
		{
			var cast = other as DRADELIN.Base.Classes.Fio;
			if (cast == null)
			{
				return false;
			}
			// RecognitionResult is left out of the comparison, unlike in IsEmpty.
			return Source == cast.Source && Result == cast.Result && ResultGenitive == cast.ResultGenitive && ResultDative == cast.ResultDative && ResultAblative == cast.ResultAblative && LastName == cast.LastName && FirstName == cast.FirstName && MiddleName == cast.MiddleName && Gender == cast.Gender;
		}

		public override bool IsFullyCompleted
		{
			get
			{
				return false;
			}
		}
		public override bool Remove(SqlTransaction tran = null)
		{
			Clear();
			return true;
		}
		public override string ClassDescription
		{
			get
			{
				return ClassDescriptionConst;
			}
		}
		public override string SummaryValue
		{
			get
			{
				return Result;
			}
		}
		/// <summary>
		/// Example: parts "A", "Bb" and "Cc" give "A B. C.". Without a last name the result is
		/// empty, and without a first name only the last name appears.
		/// </summary>
		public override string ShortValue
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				string part = LastName;
				if (!string.IsNullOrEmpty(part))
				{
					sb.Append(part);
					part = FirstNameInitial;
					if (!string.IsNullOrEmpty(part))
					{
						sb.Append(" " + part + ".");
						part = MiddleNameInitial;
						if (!string.IsNullOrEmpty(part))
						{
							sb.Append(" " + part + ".");
						}
					}
				}
				return sb.ToString();
			}
		}

		/// <summary>
		/// Initials come first, so "A", "Bb" and "Cc" give "B.C. A". Unlike ShortValue, the
		/// initials still appear when the last name is empty.
		/// </summary>
		public string ShortReversedValue
		{
			get
			{
				string result = "";
				string initials = "";
				if (!string.IsNullOrEmpty(FirstNameInitial))
				{
					initials += FirstNameInitial + ".";
				}
				if (!string.IsNullOrEmpty(MiddleNameInitial))
				{
					initials += MiddleNameInitial + ".";
				}
				if (!string.IsNullOrEmpty(initials))
				{
					initials += " ";
				}
				if (!string.IsNullOrEmpty(LastName))
				{
					result = initials + LastName;
				}
				else
				{
					result = initials;
				}

				return result;
			}
		}

		/// <summary>
		/// Every stored member must be blank or at its default for the name to count as empty.
		/// </summary>
		public override bool IsEmpty { get { return string.IsNullOrEmpty(Source) && string.IsNullOrEmpty(Result) && string.IsNullOrEmpty(ResultGenitive) && string.IsNullOrEmpty(ResultDative) && string.IsNullOrEmpty(ResultAblative) && string.IsNullOrEmpty(LastName) && string.IsNullOrEmpty(FirstName) && string.IsNullOrEmpty(MiddleName) && Gender == Gender.Unknown && RecognitionResult == DaData.RecognitionResult.None; } }
		public override bool IsValid
		{
			get
			{
				return !IsEmpty;
			}
		}
		public override void SetFieldsValues(FieldGroup group)
		{

		}
		/// <summary>
		/// No form fields: this returns null rather than an empty group, so callers must handle
		/// null.
		/// </summary>
		public override FieldGroup GetFieldsValues()
		{
			return null;

		}
		public override ObjectWarningState WarningState
		{
			get
			{
				return ObjectWarningState.Normal;
			}
		}
	}
}
