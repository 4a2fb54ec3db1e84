/*
 * Turns the passport JSON from the client form into a typed passport and checks its dates,
 * validity and citizenship, writing any failure onto the form fields. ComplexValidation calls
 * ValidatePassport only for Person and Individual clients. The passport it returns drives the
 * later lock and required-data checks, and null means no usable passport.
 */
using System;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Validation;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Validator.Validation;
using DRADELIN.Base.Utils;
using OBBELOR.Libs;
using DRADELIN.Base;

namespace DRADELIN.Base.Clients.Processor
{
	public partial class SaveClient
	{
		/// <summary>
		/// Picks the concrete class from the document type and deserializes with the shared date
		/// settings; a type other than Rf, Residence or Foregin yields null.
		/// </summary>
		public static IPassport GetPassport(string passportJson, PassportType passportType)
		{
			switch (passportType)
			{
				case PassportType.Rf:
					return JsonExtension.Deserialize<PassportFull>(passportJson, DRADELIN.Base.Config.JsonDateFormatSettings, null);
				case PassportType.Residence:
					return
						JsonExtension.Deserialize<PassportResidence>(passportJson, DRADELIN.Base.Config.JsonDateFormatSettings, null);
				case PassportType.Foregin:
					return JsonExtension.Deserialize<PassportForegin>(passportJson, DRADELIN.Base.Config.JsonDateFormatSettings, null);
			}

			return null;
		}

		/// <summary>
		/// Works only when both fields passed their own checks; otherwise it returns null without
		/// touching them. Each failing rule sets the passport field's error and returns null at
		/// once, so only the first failure is reported.
		/// </summary>
		private IPassport ValidatePassport(FieldValidResult fieldPassport, FieldValidResult fieldDocumentType)
		{
			if (fieldDocumentType.State == FieldValidStates.Ok && fieldPassport.State == FieldValidStates.Ok)
			{
				var passport = GetPassport(fieldPassport.StringValue, (PassportType)fieldDocumentType.LongValue.Value);

				var p = passport as PassportFull;
				if (p != null)
				{
					// The issue date must lie after the system minimum date and no later than
					// today; e.g. an issue date of tomorrow is rejected.
					if (DateTime.Now.Date < p.IssuedDate || p.IssuedDate <= DateTime2.MinSystemDate)
					{
						fieldPassport.State = FieldValidStates.Error;
						fieldPassport.ErrorCode = ValidErrorCodes.ValidationError;
						fieldPassport.ErrorDesription = "Дата получения паспорта указана некорректно";
						return null;
					}
					// A Russian passport's own IsValid is always enforced, while the residence and
					// foreign kinds below check theirs only when SaveClientOnlyPassportSuccess is
					// "1".
					if (!p.IsValid)
					{
						fieldPassport.State = FieldValidStates.Error;
						fieldPassport.ErrorCode = ValidErrorCodes.ValidationError;
						fieldPassport.ErrorDesription = "Паспорт не валиден";
						return null;
					}
				}

				var pr = passport as PassportResidence;
				if (pr != null)
				{
					if (DateTime.Now.Date < pr.RegistryDate || pr.RegistryDate <= DateTime2.MinSystemDate)
					{
						fieldPassport.State = FieldValidStates.Error;
						fieldPassport.ErrorCode = ValidErrorCodes.ValidationError;
						fieldPassport.ErrorDesription = "Дата получения паспорта указана некорректно";
						return null;
					}
					if (Config.SaveClientOnlyPassportSuccess == "1" && !pr.IsValid)
					{
						fieldPassport.State = FieldValidStates.Error;
						fieldPassport.ErrorCode = ValidErrorCodes.ValidationError;
						fieldPassport.ErrorDesription = "Паспорт не валиден";
						return null;
					}
					if (string.IsNullOrEmpty(pr.Citizenship))
					{
						fieldPassport.State = FieldValidStates.Error;
						fieldPassport.ErrorCode = ValidErrorCodes.ValidationError;
						fieldPassport.ErrorDesription = "Гражданство не задано";
						return null;
					}
				}

				var pf = passport as PassportForegin;
				if (pf != null)
				{
					if (DateTime.Now.Date < pf.RegistryDate || pf.RegistryDate <= DateTime2.MinSystemDate)
					{
						fieldPassport.State = FieldValidStates.Error;
						fieldPassport.ErrorCode = ValidErrorCodes.ValidationError;
						fieldPassport.ErrorDesription = "Дата получения паспорта указана некорректно";
						return null;
					}
					// A foreign passport also fails once its expiration date is before today or
					// was never set.
					if (DateTime.Now.Date > pf.ExpirationDate || pf.ExpirationDate <= DateTime2.MinSystemDate)
					{
						fieldPassport.State = FieldValidStates.Error;
						fieldPassport.ErrorCode = ValidErrorCodes.ValidationError;
						fieldPassport.ErrorDesription = "Датаы паспорта указаны некорректно";
						return null;
					}
					if (Config.SaveClientOnlyPassportSuccess == "1" && !pf.IsValid)
					{
						fieldPassport.State = FieldValidStates.Error;
						fieldPassport.ErrorCode = ValidErrorCodes.ValidationError;
						fieldPassport.ErrorDesription = "Паспорт не валиден";
						return null;
					}
					if (string.IsNullOrEmpty(pf.Citizenship))
					{
						fieldPassport.State = FieldValidStates.Error;
						fieldPassport.ErrorCode = ValidErrorCodes.ValidationError;
						fieldPassport.ErrorDesription = "Гражданство не задано";
						return null;
					}
				}

				// When none of the three known kinds came back, both the passport and the document
				// type fields are flagged. The method still returns the unmatched value, which is
				// null whenever GetPassport found no type.
				if (p == null && pr == null && pf == null)
				{
					fieldPassport.State = FieldValidStates.Error;
					fieldPassport.ErrorCode = ValidErrorCodes.ValidationError;
					fieldPassport.ErrorDesription = "Паспорт не валиден";

					fieldDocumentType.State = FieldValidStates.Error;
					fieldDocumentType.ErrorCode = ValidErrorCodes.ValidationError;
					fieldDocumentType.ErrorDesription = "Паспорт не валиден";
				}

				return passport;
			}
			return null;
		}
	}
}
