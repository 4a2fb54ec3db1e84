/*
 * Exchanges client values with the merge machinery. GetMergeProperties builds keyed items that
 * describe this client, and ApplyChanges writes the chosen targets of such items back through the
 * ClientInfo properties. ApplyChanges sends passport keys to ApplyPassportChanges, and ParseDate
 * reads the date strings for both. Only the request-client and client-client merge types are
 * accepted, and saving the client is left to the caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using OBBELOR.Libs;
using DRADELIN.Base.Classes;
using DRADELIN.Base.MergeUtils;
using Address = DRADELIN.Base.Classes.Address;

namespace DRADELIN.Base.Clients
{
	public partial class ClientInfo
	{
		/// <summary>
		/// Значения клиента для слияния (с заявкой или другим клиентом) - те же ключи, что и у формы
		/// </summary>
		public Dictionary<string, IMergeItem> GetMergeProperties(string mergeTypeCode, bool source)
		{
			// Any other merge type code, null included, throws NotSupportedException, so a new
			// merge type must be allowed both here and in ApplyChanges.
			if (mergeTypeCode != MergeTypes.RequestClientMergeType && mergeTypeCode != MergeTypes.ClientClientMergeType)
				throw new NotSupportedException();

			// The shared helper builds the form-level items, and job place and contact persons are
			// added here under the same key names that ApplyChanges reads back.
			var items = Processor.MergeUtils.GetFormMerdgeItems(ClientLegalStatus, FIO, Birthday, LeavingPlaceValue, MainPassport, Email,
				DriverLicenceInfo, CodeWord, Discount, source);
			var job = JobPlace;
			// An empty job place is passed to CreateItem as null, so an empty object and a missing
			// one give it the same input; contact persons are handled the same way below.
			items.Add(MergeTypes.JobPlacePropertyName, (job?.IsEmpty == true ? null : job).CreateItem(false, false, source, "Место работы"));
			var contacts = ContactPersons;
			items.Add(MergeTypes.ContactPersonsPropertyName, (contacts?.IsEmpty == true ? null : contacts).CreateItem(false, false, source, "Контактные лица"));
			return items;
		}

		/// <summary>
		/// Переносит в клиента целевые значения изменений (ключи GetMergeProperties). Сохраняет вызывающий код.
		/// </summary>
		public void ApplyChanges(Dictionary<string, IMergeItem> changes, string mergeTypeCode)
		{
			if (changes == null)
				throw new ArgumentNullException(nameof(changes));
			if (mergeTypeCode != MergeTypes.RequestClientMergeType && mergeTypeCode != MergeTypes.ClientClientMergeType)
				throw new NotSupportedException();

			// Later lookups see only the entries that FilterNotEquals keeps, and any key missing
			// from its result leaves its property untouched.
			changes = changes.FilterNotEquals();
			IMergeItem item;

			// Every key is optional. A target of the wrong type becomes null for object properties
			// and an empty string for text properties.
			if (changes.TryGetValue(MergeTypes.FioPropertyName, out item))
				FIO = item.Target as Fio;
			if (changes.TryGetValue(MergeTypes.BirthdayPropertyName, out item))
				Birthday = ParseDate(item.Target as string);
			if (changes.TryGetValue(MergeTypes.LivingPlacePropertyName, out item))
				LeavingPlaceValue = item.Target as Address;
			if (changes.TryGetValue(MergeTypes.EMailPropertyName, out item))
				Email = item.Target as string ?? "";
			if (changes.TryGetValue(MergeTypes.DriverLicencePropertyName, out item))
				DriverLicenceInfo = item.Target as DriverLicence;
			if (changes.TryGetValue(MergeTypes.JobPlacePropertyName, out item))
				JobPlace = item.Target as JobPlace;
			if (changes.TryGetValue(MergeTypes.CodeWordPropertyName, out item))
				CodeWord = item.Target as string ?? "";
			if (changes.TryGetValue(MergeTypes.DiscountPropertyName, out item))
				Discount = item.Target == null ? 0 : Convert.ToDouble(item.Target);
			if (changes.TryGetValue(MergeTypes.PassportCitizenshipPropertyName, out item))
				CitizenShip = item.Target as string ?? "";

			ApplyPassportChanges(changes);

			// The contact-person merge receives the whole change set, and the list it returns
			// replaces the stored one.
			if (changes.ContainsKey(MergeTypes.ContactPersonsPropertyName))
				ContactPersons = ContactPersons.ApplyContactPersonsNewObject(changes);
		}

		/// <summary>
		/// Edits one copy of the main passport and writes it back once. The getters rebuild the
		/// document from stored columns or JSON, so the edits would be lost without the final
		/// assignment.
		/// </summary>
		private void ApplyPassportChanges(Dictionary<string, IMergeItem> changes)
		{
			var passport = MainPassport;
			var changed = false;
			// has runs before the null and type checks, so changed becomes true for any passport
			// key that is present, even one the current document type cannot take.
			Func<string, bool> has = key =>
			{
				var exists = changes.ContainsKey(key);
				changed |= exists;
				return exists;
			};

			if (has(MergeTypes.RegistryAddressPropertyName) && passport != null)
				passport.RegisterAddress = changes[MergeTypes.RegistryAddressPropertyName].Target as Address;
			if (has(MergeTypes.PassportNumberPropertyName) && passport != null)
				passport.Number = changes[MergeTypes.PassportNumberPropertyName].Target as string ?? "";
			if (has(MergeTypes.PassportIssuePlacePropertyName) && passport != null)
				passport.IssuedPlace = changes[MergeTypes.PassportIssuePlacePropertyName].Target as string ?? "";
			if (has(MergeTypes.PassportBirthPlacePropertyName) && passport != null)
				passport.Birthplace = changes[MergeTypes.PassportBirthPlacePropertyName].Target as string ?? "";
			// A PassportFull takes the issue date, and any other document type stores it as
			// RegistryDate.
			if (has(MergeTypes.PassportIssueDatePropertyName) && passport != null)
			{
				var date = ParseDate(changes[MergeTypes.PassportIssueDatePropertyName].Target as string);
				if (passport is PassportFull)
					((PassportFull)passport).IssuedDate = date;
				else
					passport.RegistryDate = date;
			}

			var full = passport as PassportFull;
			if (has(MergeTypes.PassportSeriesPropertyName) && full != null)
				full.Series = changes[MergeTypes.PassportSeriesPropertyName].Target as string ?? "";
			if (has(MergeTypes.PassportIssuePlaceNoPropertyName) && full != null)
				full.IssuedPlaceNo = changes[MergeTypes.PassportIssuePlaceNoPropertyName].Target as string ?? "";

			// Only residence and foreign documents take an expiration date; for other types the
			// parsed value is dropped.
			if (has(MergeTypes.PassportExpirationDatePropertyName))
			{
				var date = ParseDate(changes[MergeTypes.PassportExpirationDatePropertyName].Target as string);
				if (passport is PassportResidence)
					((PassportResidence)passport).ExpirationDate = date;
				else if (passport is PassportForegin)
					((PassportForegin)passport).ExpirationDate = date;
			}

			// Assigning through MainPassport stores the document in its own field and sets
			// PassportType to its kind.
			if (changed && passport != null)
				MainPassport = passport;
		}

		/// <summary>
		/// Даты в слиянии передаются строкой в формате Config.DefaultDateFormat; пустая - "нет даты"
		/// </summary>
		private static DateTime ParseDate(string value)
		{
			// Empty or whitespace text, or text not in Config.DefaultDateFormat, gives
			// DateTime2.MinSystemDate, which the client code treats as no date. Surrounding spaces
			// are trimmed before parsing.
			DateTime date;
			if (!string.IsNullOrWhiteSpace(value) &&
				DateTime.TryParseExact(value.Trim(), Config.DefaultDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
				return date;
			return DateTime2.MinSystemDate;
		}
	}
}
